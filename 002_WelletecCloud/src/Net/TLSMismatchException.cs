namespace Welletec.Cloud.Net
{
    /// <summary>The server's certificate does not match the pinned keys.</summary>
    public class TLSMismatchException : Exception
    {
        public TLSMismatchException(string host, Exception innerException = null)
            : base($"The certificate of {host} does not match the pinned keys.", innerException)
        {
            Host = host;
        }

        public string Host { get; }
    }
}
