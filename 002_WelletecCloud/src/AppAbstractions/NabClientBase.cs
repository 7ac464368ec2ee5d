using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Sends JSON requests to the account service (plans, invites, e-mail, preferences, tokens). The base URL is the
    /// network configuration's <c>Carriers.NabUrl</c> (before a configuration is loaded, the configured service
    /// address); requests carry <c>Authorization: Bearer</c> with the account token, the user id and the client's
    /// default headers. A failed request throws <see cref="ServiceException"/> with the HTTP status and JSON error.
    /// </summary>
    public class NabClientBase : IEnableLogger
    {
        public const string ServiceName = "Nab";
        private static readonly HttpClientFactoryBuilder.HttpClientFactory _factory = new HttpClientFactoryBuilder().Build();

        protected AppDataContext Context => Locator.Current.GetService<AppDataContext>();

        /// <summary>Base URL of the account service.</summary>
        public virtual string BaseUrl => Context?.NetworkConfig?.Carriers?.NabUrl ?? ClientInfo.Instance.NabUrl;

        /// <summary>Token sent as <c>Authorization: Bearer</c>.</summary>
        protected virtual string BearerToken => Context?.AuthenticationDetails?.NabToken;

        protected virtual string UserId => Context?.AuthenticationDetails?.UserId;

        public Task<T> GetAsync<T>(string route, CancellationToken cancellationToken) =>
            SendAsync<T>(HttpMethod.Get, route, null, cancellationToken);

        public Task<T> PostAsync<T>(string route, object body, CancellationToken cancellationToken) =>
            SendAsync<T>(HttpMethod.Post, route, body, cancellationToken);

        public Task<T> PutAsync<T>(string route, object body, CancellationToken cancellationToken) =>
            SendAsync<T>(HttpMethod.Put, route, body, cancellationToken);

        public Task<T> DeleteAsync<T>(string route, CancellationToken cancellationToken) =>
            SendAsync<T>(HttpMethod.Delete, route, null, cancellationToken);

        public async Task<T> SendAsync<T>(HttpMethod method, string route, object body, CancellationToken cancellationToken, string bearerToken = null)
        {
            var uri = new Uri(BaseUrl.TrimEnd('/') + "/" + route.TrimStart('/'));
            using var request = new HttpRequestMessage(method, uri);
            AddHeaders(request.Headers, ClientInfo.Instance.DefaultRequestHeaders, bearerToken ?? BearerToken, UserId);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            using var client = _factory.Find(uri);
            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var json = response.Content == null ? null : await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                this.Log().Warn($"{method} {uri.AbsolutePath} answered {(int)response.StatusCode}");
                throw ToServiceException(ServiceName, response.StatusCode, json);
            }

            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }

        internal static void AddHeaders(System.Net.Http.Headers.HttpRequestHeaders headers, IReadOnlyDictionary<string, string> defaultHeaders, string bearerToken, string userId)
        {
            if (defaultHeaders != null)
            {
                foreach (var header in defaultHeaders)
                {
                    headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            if (!string.IsNullOrEmpty(bearerToken))
            {
                headers.TryAddWithoutValidation("Authorization", "Bearer " + bearerToken);
            }

            if (!string.IsNullOrEmpty(userId))
            {
                headers.TryAddWithoutValidation("X-WELLETEC-User-Id", userId);
            }
        }

        /// <summary>The exception for a failed answer; a JSON body <c>{"code": n, "message": "..."}</c> becomes its JsonError.</summary>
        internal static ServiceException ToServiceException(string service, HttpStatusCode status, string json)
        {
            ServiceException.JsonErrorInfo jsonError = null;
            try
            {
                jsonError = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<ServiceException.JsonErrorInfo>(json);
            }
            catch (JsonException)
            {
            }

            return new ServiceException(new ServiceException.ServiceErrorInfo
            {
                Service = service,
                Code = (int)status,
                JsonError = jsonError
            });
        }
    }
}
