namespace Welletec.Cloud.Core.HttpClientFactoryBuilder
{
    /// <summary>The program's handle on the HTTP client factories; forwards to <see cref="Abstractions.HttpClientFactoryBuilder"/>.</summary>
    public static class HttpClientFactory
    {
        /// <summary>Cancels every request still running, e.g. on sign-out.</summary>
        public static void CancelPendingRequests() => Abstractions.HttpClientFactoryBuilder.CancelAllPendingRequests();
    }
}
