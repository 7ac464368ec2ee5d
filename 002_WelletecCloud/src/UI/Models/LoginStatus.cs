/*
 * Defines the four login states as fixed Enumeration instances with ids 0 to 3, and derives two
 * checks from the id.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models
{
    public class LoginStatus : Enumeration
    {
        public static readonly LoginStatus LoggedOut = new LoginStatus(0, nameof(LoggedOut));

        public static readonly LoginStatus Authentication = new LoginStatus(1, nameof(Authentication));

        public static readonly LoginStatus LoggingIn = new LoginStatus(2, nameof(LoggingIn));

        public static readonly LoginStatus LoggedIn = new LoginStatus(3, nameof(LoggedIn));

        public bool IsLoggedOut
        {
            // Authentication (1) also counts as logged out, while LoggingIn (2) is neither logged
            // out nor logged in.
            get { return Id == 0 || Id == 1; }
        }

        public bool IsLoggedIn
        {
            get { return Id == 3; }
        }

        private LoginStatus(int id, string status)
            : base(id, status)
        {
        }
    }
}
