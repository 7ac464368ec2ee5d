using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Welletec.Cloud.Abstractions
{
    public static class StringExtensions
    {
        public static bool ContainsAny(this string value, params string[] parts)
        {
            return value != null && parts.Any(value.Contains);
        }

        public static string NullIfEmpty(this string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// SHA-256 of the text as lower-case hex, so a name can be reported without revealing it.
        /// </summary>
        public static string ToHashedString(this string value)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty))).ToLowerInvariant();
        }

        public static DateTime FirstDayOfMonth(this DateTime value)
        {
            return new DateTime(value.Year, value.Month, 1, 0, 0, 0, value.Kind);
        }
    }
}
