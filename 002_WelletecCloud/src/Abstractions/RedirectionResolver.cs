using System.Net.Http;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Follows the redirects of a URL one hop at a time and stops at the first answer that is no
    /// redirect, at a target outside the allowed hosts, or after the given number of hops.
    /// </summary>
    public class RedirectionResolver : IRedirectionResolver
    {
        private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false });

        public async Task<string> FollowRedirects(string url, IReadOnlyCollection<Uri> allowedHosts, int maxRedirects)
        {
            var current = new Uri(url);
            for (var i = 0; i < maxRedirects && allowedHosts.Any(h => h.IsBaseOf(current)); i++)
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, current);
                using var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var location = response.Headers.Location;
                if ((int)response.StatusCode / 100 != 3 || location == null)
                {
                    break;
                }

                current = new Uri(current, location);
            }

            return current.ToString();
        }
    }
}
