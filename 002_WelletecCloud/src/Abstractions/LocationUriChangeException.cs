using System;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Thrown when the server moved the account to another location, so the current one no longer answers.
    /// </summary>
    public class LocationUriChangeException : Exception
    {
        public LocationUriChangeException()
        {
        }

        public LocationUriChangeException(string message)
            : base(message)
        {
        }

        public LocationUriChangeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
