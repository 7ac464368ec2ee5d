using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Client of the token service at <c>Carriers.AtpUrl</c>: exchanges a refresh token for a vault access token
    /// (<c>POST {atp}/token</c>) and ends a session (<c>DELETE {atp}/sessions/current</c>).
    /// </summary>
    public static class AtpOAuthClient
    {
        private const string ServiceName = "Atp";
        private static readonly HttpClientFactoryBuilder.HttpClientFactory _factory = new HttpClientFactoryBuilder().Build();

        /// <summary>A session on the given tokens; it renews them on <see cref="Session.ReAuthenticate"/> and writes them back to <paramref name="details"/>.</summary>
        public static IAuthenticatedSession CreateSession(string atpUrl, string userId, string refreshToken, string dvToken,
            string locationUri, AuthenticationDetails details, IReadOnlyDictionary<string, string> headers, CancellationToken cancellationToken) =>
            new Session(atpUrl, userId, refreshToken, dvToken, locationUri, details, headers);

        /// <summary>Renews the tokens right away; null when the user has no refresh token.</summary>
        public static Task<TokenResponse> CreateOnDemandSession(string atpUrl, string userId, string refreshToken,
            AuthenticationDetails details, IReadOnlyDictionary<string, string> headers, CancellationToken cancellationToken) =>
            string.IsNullOrEmpty(refreshToken)
                ? Task.FromResult<TokenResponse>(null)
                : RequestTokenAsync(atpUrl, userId, refreshToken, headers, cancellationToken);

        public static async Task<TokenResponse> RequestTokenAsync(string atpUrl, string userId, string refreshToken,
            IReadOnlyDictionary<string, string> headers, CancellationToken cancellationToken)
        {
            var body = new { grant_type = "refresh_token", user_id = userId, refresh_token = refreshToken };
            using var response = await SendAsync(HttpMethod.Post, atpUrl, "token", null, headers,
                new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"), cancellationToken).ConfigureAwait(false);
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TokenResponse>(json);
        }

        private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string atpUrl, string route, string bearerToken,
            IReadOnlyDictionary<string, string> headers, HttpContent content, CancellationToken cancellationToken)
        {
            var uri = new Uri(atpUrl.TrimEnd('/') + "/" + route);
            using var request = new HttpRequestMessage(method, uri) { Content = content };
            NabClientBase.AddHeaders(request.Headers, headers, bearerToken, null);
            using var client = _factory.Find(uri);
            var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                response.Dispose();
                throw NabClientBase.ToServiceException(ServiceName, response.StatusCode, json);
            }

            return response;
        }

        /// <summary>Answer of the token service.</summary>
        public class TokenResponse
        {
            public string access_token { get; set; }
            public string refresh_token { get; set; }
            public string locationuri { get; set; }
            public string user_identifier { get; set; }
            public int expires_in { get; set; }
        }

        /// <summary>The signed-in session the vault client authenticates with.</summary>
        public class Session : IAuthenticatedSession, IEnableLogger
        {
            private readonly string _atpUrl;
            private readonly string _userId;
            private readonly AuthenticationDetails _details;
            private readonly IReadOnlyDictionary<string, string> _headers;

            public Session(string atpUrl, string userId, string refreshToken, string dvToken, string locationUri,
                AuthenticationDetails details, IReadOnlyDictionary<string, string> headers)
            {
                _atpUrl = atpUrl;
                _userId = userId;
                _details = details;
                _headers = headers;
                RefreshToken = refreshToken;
                AuthenticationToken = dvToken;
                LocationUri = locationUri;
                UserIdentifier = userId;
            }

            public string AuthenticationToken { get; private set; }
            public string RefreshToken { get; private set; }
            public string LocationUri { get; private set; }
            public string UserIdentifier { get; private set; }

            /// <summary>Gets new tokens with <paramref name="refreshToken"/>; false when the token service refuses.</summary>
            public async Task<bool> ReAuthenticate(string refreshToken, CancellationToken cancellationToken)
            {
                var tokens = await RequestTokenAsync(_atpUrl, _userId, refreshToken ?? RefreshToken, _headers, cancellationToken).ConfigureAwait(false);
                if (string.IsNullOrEmpty(tokens?.access_token))
                {
                    return false;
                }

                AuthenticationToken = tokens.access_token;
                RefreshToken = tokens.refresh_token ?? RefreshToken;
                LocationUri = tokens.locationuri ?? LocationUri;
                UserIdentifier = tokens.user_identifier ?? UserIdentifier;
                if (_details != null)
                {
                    _details.DvToken = AuthenticationToken;
                    _details.RefreshToken = RefreshToken;
                }

                return true;
            }

            /// <summary>Ends the session on the token service (sign-out).</summary>
            public async Task DeleteSession(CancellationToken cancellationToken)
            {
                using var response = await SendAsync(HttpMethod.Delete, _atpUrl, "sessions/current", AuthenticationToken, _headers, null, cancellationToken).ConfigureAwait(false);
                this.Log().Info("Session ended.");
            }
        }
    }
}
