using System.Net.Http;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Builds the factory that hands out HTTP clients sharing one connection pool.</summary>
    public class HttpClientFactoryBuilder
    {
        private static readonly List<WeakReference<HttpClientFactory>> _factories = new List<WeakReference<HttpClientFactory>>();
        private TimeSpan _timeout = TimeSpan.FromSeconds(100);

        public HttpClientFactoryBuilder WithTimeout(TimeSpan timeout)
        {
            _timeout = timeout;
            return this;
        }

        public HttpClientFactory Build()
        {
            var factory = new HttpClientFactory(_timeout);
            lock (_factories)
            {
                _factories.RemoveAll(f => !f.TryGetTarget(out _));
                _factories.Add(new WeakReference<HttpClientFactory>(factory));
            }

            return factory;
        }

        /// <summary>Cancels every request still running through any factory built, e.g. on sign-out.</summary>
        public static void CancelAllPendingRequests()
        {
            lock (_factories)
            {
                foreach (var reference in _factories)
                {
                    if (reference.TryGetTarget(out var factory))
                    {
                        factory.CancelPendingRequests();
                    }
                }
            }
        }

        /// <summary>
        /// Hands out clients for an endpoint; a client may be disposed after use, the pooled connections stay.
        /// Requests still running can be cancelled all at once (<see cref="CancelAllPendingRequests"/>).
        /// </summary>
        public class HttpClientFactory
        {
            private readonly SocketsHttpHandler _handler = new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(5) };
            private readonly TimeSpan _timeout;
            private CancellationTokenSource _pending = new CancellationTokenSource();

            internal HttpClientFactory(TimeSpan timeout)
            {
                _timeout = timeout;
            }

            /// <summary>A client whose requests to <paramref name="endpoint"/> go through the shared pool.</summary>
            public HttpClient Find(Uri endpoint)
            {
                var client = new HttpClient(new CancellingHandler(this) { InnerHandler = _handler }, disposeHandler: false)
                {
                    Timeout = _timeout
                };
                if (endpoint.IsAbsoluteUri)
                {
                    client.BaseAddress = new Uri(endpoint.GetLeftPart(UriPartial.Authority));
                }

                return client;
            }

            internal void CancelPendingRequests()
            {
                var old = Interlocked.Exchange(ref _pending, new CancellationTokenSource());
                old.Cancel();
            }

            private sealed class CancellingHandler : DelegatingHandler
            {
                private readonly HttpClientFactory _factory;

                public CancellingHandler(HttpClientFactory factory)
                {
                    _factory = factory;
                }

                protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                {
                    using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _factory._pending.Token);
                    return await base.SendAsync(request, linked.Token).ConfigureAwait(false);
                }
            }
        }
    }
}
