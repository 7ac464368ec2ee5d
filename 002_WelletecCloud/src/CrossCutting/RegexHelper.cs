using System.Text.RegularExpressions;

namespace Welletec.CrossCutting
{
    public static class RegexHelper
    {
        /// <summary>
        /// One "@" with text on both sides, no spaces, and a dot in the domain: "a@b.co" passes,
        /// "a@b" and "a b@c.d" do not.
        /// </summary>
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static bool ValidateEmail(this string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
        }
    }
}
