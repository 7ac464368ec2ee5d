using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Splat;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Client of the terms-and-conditions service. The base URL comes from the network
    /// configuration and is also the terms page shown to the user: GET {url}/version answers the
    /// latest version, GET {url}/accepted?userId= the version the user accepted, POST {url}/accepted
    /// records an acceptance. Answers are JSON objects with a "version" field.
    /// </summary>
    public class TermsAndConditions : ITermsAndConditions, IEnableLogger
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly AppDataContext _appDataContext;

        public TermsAndConditions(AppDataContext appDataContext)
        {
            _appDataContext = appDataContext;
        }

        public async Task<string> GetLatestTermsAndConditionsVersion(string termsAndConditionUrl, CancellationToken cancellationToken)
        {
            using var request = CreateRequest(HttpMethod.Get, $"{termsAndConditionUrl.TrimEnd('/')}/version");
            return await ReadVersionAsync(request, cancellationToken).ConfigureAwait(false);
        }

        public async Task<string> GetPreviouslyAcceptedTermsAndConditionsVersion(string termsAndConditionUrl, CancellationToken cancellationToken)
        {
            var userId = Uri.EscapeDataString(_appDataContext.AuthenticationDetails.UserId ?? string.Empty);
            using var request = CreateRequest(HttpMethod.Get, $"{termsAndConditionUrl.TrimEnd('/')}/accepted?userId={userId}");
            return await ReadVersionAsync(request, cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> StoreTermsConditionsInfo(CancellationToken cancellationToken)
        {
            var details = _appDataContext.AuthenticationDetails;
            var url = _appDataContext.NetworkConfig.Carriers.TermsAndConditionUrl;
            var body = new JObject
            {
                ["userId"] = details.UserId,
                ["version"] = details.TermsAndConditionsVersionFromServer,
                ["acceptedDate"] = details.TermsAndConditionsDate,
            };

            using var request = CreateRequest(HttpMethod.Post, $"{url.TrimEnd('/')}/accepted");
            request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
            using var response = await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                this.Log().Warn($"Storing the terms and conditions acceptance failed: {(int)response.StatusCode}.");
            }

            return response.IsSuccessStatusCode;
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string url)
        {
            var request = new HttpRequestMessage(method, url);
            var token = _appDataContext.AuthenticationDetails?.NabToken;
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            return request;
        }

        private static async Task<string> ReadVersionAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using var response = await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            return JObject.Parse(content).Value<string>("version") ?? string.Empty;
        }
    }
}
