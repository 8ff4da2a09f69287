/*
 * Converts strings to base64 and back, using UTF-16 little-endian bytes in both directions.
 */
using System;
using System.Text;

namespace Selsano.IMDB.Helpers
{
    public class StringHelper 
    {
        public static string ToBase64String(string data)
        {
            Char[] cc = data.ToCharArray();
            // Encoding.Unicode is UTF-16, so "ab" becomes four bytes; FromBase64String must decode
            // with the same encoding.
            byte[] b = Encoding.Unicode.GetBytes(cc);
            return Convert.ToBase64String(b);
        }

        public static string FromBase64String(string data)
        {
            byte[] b = Convert.FromBase64String(data);
            return Encoding.Unicode.GetString(b);            
        }
    }
}
