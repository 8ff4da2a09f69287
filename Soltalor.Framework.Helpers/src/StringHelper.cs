/*
 * Converts text to and from Base64 through UTF-16 little-endian bytes, so FromBase64String
 * reverses ToBase64String.
 */
using System;
using System.Text;

namespace Soltalor.Framework.Helpers
{
    public class StringHelper
    {
        public static string ToBase64String(string data)
        {
            // Each char becomes two bytes with no byte-order mark, so "A" gives 41 00 and encodes
            // as "QQA=".
            byte[] bytes = UnicodeEncoding.Unicode.GetBytes(data.ToCharArray());
            return Convert.ToBase64String(bytes);
        }

        public static string FromBase64String(string data)
        {
            byte[] bytes = Convert.FromBase64String(data);
            return UnicodeEncoding.Unicode.GetString(bytes);
        }
    }
}
