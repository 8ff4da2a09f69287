/*
 * Converts strings to and from Base64 over their UTF-16 little-endian bytes; null passes through
 * unchanged in both directions.
 */
using System;
using System.Text;

namespace LicenseUtils
{
    public class StringHelper
    {
        public static string ToBase64String(string data)
        {
            if (data == null)
                return null;
            byte[] mydata = Encoding.Unicode.GetBytes(data.ToCharArray());
            return Convert.ToBase64String(mydata);
        }

        public static string FromBase64String(string data)
        {
            if (data == null)
                return null;
            // Throws FormatException when the input is not valid Base64.
            byte[] mydata = Convert.FromBase64String(data);
            // Must decode with the same Unicode encoding that ToBase64String used.
            return Encoding.Unicode.GetString(mydata);
        }
    }
}
