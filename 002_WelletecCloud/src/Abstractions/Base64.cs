using System;
using System.Text;

namespace Welletec.Cloud.Abstractions
{
    public static class Base64
    {
        /// <summary>
        /// Base64 of the UTF-8 bytes of <paramref name="text"/>.
        /// </summary>
        public static string Encode(string text)
        {
            return text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Decode(string base64)
        {
            return base64 == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
