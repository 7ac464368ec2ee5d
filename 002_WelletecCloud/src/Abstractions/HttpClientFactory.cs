using System.Net.Http;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>The process-wide HTTP client factory: all clients share its pool; <see cref="CancelPendingRequests"/> forwards to every factory built.</summary>
    public static class HttpClientFactory
    {
        private static readonly List<WeakReference<HttpClientFactoryBuilder.HttpClientFactory>> _factories = new List<WeakReference<HttpClientFactoryBuilder.HttpClientFactory>>();
        private static readonly Lazy<HttpClientFactoryBuilder.HttpClientFactory> _default = new Lazy<HttpClientFactoryBuilder.HttpClientFactory>(() => new HttpClientFactoryBuilder().Build());

        /// <summary>A client from the shared factory.</summary>
        public static HttpClient Find(Uri endpoint) => _default.Value.Find(endpoint);

        /// <summary>Cancels every request still running, e.g. on sign-out.</summary>
        public static void CancelPendingRequests()
        {
            lock (_factories)
            {
                _factories.RemoveAll(f => !f.TryGetTarget(out _));
                foreach (var reference in _factories)
                {
                    if (reference.TryGetTarget(out var factory))
                    {
                        factory.CancelPendingRequests();
                    }
                }
            }
        }

        internal static void Register(HttpClientFactoryBuilder.HttpClientFactory factory)
        {
            lock (_factories)
            {
                _factories.Add(new WeakReference<HttpClientFactoryBuilder.HttpClientFactory>(factory));
            }
        }
    }
}
