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
    }
}
