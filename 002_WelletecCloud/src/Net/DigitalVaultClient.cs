using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Net
{
    /// <summary>
    /// HTTP client of the digital vault at <c>{Carriers.ServiceUrl}/{Config.DvEndpointPrefix}</c>. Requests carry
    /// <c>Authorization: Bearer</c> with the session's access token; on 401 the session is renewed once and the request
    /// repeated. Failures throw <see cref="CrossCutting.ServiceException"/> from service <see cref="ServiceExceptionType.Reinvent"/>.
    /// </summary>
    public class DigitalVaultClient : IDigitalVaultClient, IEnableLogger
    {
        private static readonly TimeSpan BacktrackPollInterval = TimeSpan.FromSeconds(2);
        private readonly HttpClientFactoryBuilder.HttpClientFactory _factory = new HttpClientFactoryBuilder().WithTimeout(TimeSpan.FromMinutes(10)).Build();
        private string _baseUrl;
        private IAuthenticatedSession _session;
        private IReadOnlyDictionary<string, string> _headers;

        public static IDigitalVaultClient Create() => new DigitalVaultClient();

        public void Init(string serviceUrl, string dvEndpointPrefix, IAuthenticatedSession session, IReadOnlyDictionary<string, string> defaultRequestHeaders)
        {
            _baseUrl = serviceUrl.TrimEnd('/') + "/" + (dvEndpointPrefix ?? string.Empty).Trim('/');
            _session = session;
            _headers = defaultRequestHeaders;
        }

        public async Task<List<Servers.Repository>> GetRepositoriesFromServer(CancellationToken cancellationToken) =>
            (await SendJsonAsync<Servers>(HttpMethod.Get, "repositories", null, null, cancellationToken).ConfigureAwait(false))?.Repositories
            ?? new List<Servers.Repository>();

        public async Task<List<Command>> GetRepositoryItems(string repositoryName, CancellationToken cancellationToken) =>
            await SendJsonAsync<List<Command>>(HttpMethod.Get, $"repositories/{Uri.EscapeDataString(repositoryName)}/items", null, null, cancellationToken).ConfigureAwait(false)
            ?? new List<Command>();

        public Task<RepositoryResponse> CreateRepository(string repositoryName, Dictionary<string, string> attributes, CancellationToken cancellationToken) =>
            SendJsonAsync<RepositoryResponse>(HttpMethod.Post, "repositories", new { name = repositoryName, attributes }, null, cancellationToken);

        public Task UpdateRepositoryName(string repositoryName, Dictionary<string, string> attributes, CancellationToken cancellationToken) =>
            SendJsonAsync<RepositoryResponse>(HttpMethod.Put, $"repositories/{Uri.EscapeDataString(repositoryName)}", new { attributes }, null, cancellationToken);

        public Task<SCFolderCreateResponse> CreateFolder(string repositoryName, string batchETag, string folderName, string parentServerPath,
            Dictionary<string, string> clientAttributes = null, CancellationToken cancellationToken = default) =>
            SendJsonAsync<SCFolderCreateResponse>(HttpMethod.Post, $"repositories/{Uri.EscapeDataString(repositoryName)}/folders",
                new { name = folderName, parentPath = parentServerPath, clientAttributes }, batchETag, cancellationToken);

        public async Task<RepositoryResponse> UploadFile(string repositoryName, string batchETag, string serverPath, Stream content, CancellationToken cancellationToken)
        {
            var buffer = new MemoryStream();
            await content.CopyToAsync(buffer, cancellationToken).ConfigureAwait(false);
            using var response = await SendAsync(HttpMethod.Put, FileRoute(repositoryName, serverPath),
                () => new ByteArrayContent(buffer.ToArray()), batchETag, cancellationToken).ConfigureAwait(false);
            return await ReadJsonAsync<RepositoryResponse>(response, cancellationToken).ConfigureAwait(false);
        }

        public Task<RepositoryResponse> MoveFile(string repositoryName, string batchETag, string serverPath, string newServerPath, CancellationToken cancellationToken) =>
            SendJsonAsync<RepositoryResponse>(HttpMethod.Post, $"repositories/{Uri.EscapeDataString(repositoryName)}/files/move",
                new { path = serverPath, newPath = newServerPath }, batchETag, cancellationToken);

        public async Task<Stream> DownloadFile(string repositoryName, string serverPath, CancellationToken cancellationToken)
        {
            using var response = await SendAsync(HttpMethod.Get, FileRoute(repositoryName, serverPath), null, null, cancellationToken).ConfigureAwait(false);
            var stream = new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false));
            return stream;
        }

        public Task<List<BacktrackHistoryItem>> GetBacktrackHistory(string ianaTimezoneId, CancellationToken cancellationToken) =>
            SendJsonAsync<List<BacktrackHistoryItem>>(HttpMethod.Get, $"backtrack/history?timezone={Uri.EscapeDataString(ianaTimezoneId ?? "UTC")}", null, null, cancellationToken);

        /// <summary>The changes per day; each day is a day of the time zone asked for, read as a local date.</summary>
        public async Task<List<BacktrackChangeCount>> GetBacktrackChangeCounts(string repositoryName, string ianaTimezoneId, CancellationToken cancellationToken)
        {
            var counts = await SendJsonAsync<List<BacktrackChangeCount>>(HttpMethod.Get,
                $"repositories/{Uri.EscapeDataString(repositoryName)}/backtrack/changes?timezone={Uri.EscapeDataString(ianaTimezoneId ?? "UTC")}", null, null, cancellationToken)
                .ConfigureAwait(false);
            counts?.ForEach(count => count.Date = DateTime.SpecifyKind(count.Date, DateTimeKind.Local));
            return counts;
        }

        /// <summary>Starts a backtrack to <paramref name="target"/>, which the caller gives already turned into UTC.</summary>
        public async Task<string> TriggerBacktrack(string repositoryName, DateTime target, string ianaTimezoneId, CancellationToken cancellationToken)
        {
            var job = await SendJsonAsync<BacktrackJob>(HttpMethod.Post, $"repositories/{Uri.EscapeDataString(repositoryName)}/backtrack",
                new { target = DateTime.SpecifyKind(target, DateTimeKind.Utc), timezone = ianaTimezoneId }, null, cancellationToken).ConfigureAwait(false);
            return job.JobId;
        }

        /// <summary>Polls the job until it is no longer running; true when it completed.</summary>
        public async Task<bool> WaitForBacktrackCompletion(string repositoryName, string backtrackJobId, CancellationToken cancellationToken)
        {
            while (true)
            {
                var job = await SendJsonAsync<BacktrackJob>(HttpMethod.Get,
                    $"repositories/{Uri.EscapeDataString(repositoryName)}/backtrack/{Uri.EscapeDataString(backtrackJobId)}", null, null, cancellationToken).ConfigureAwait(false);
                if (!string.Equals(job.Status, BacktrackJob.Running, StringComparison.OrdinalIgnoreCase))
                {
                    return string.Equals(job.Status, BacktrackJob.Completed, StringComparison.OrdinalIgnoreCase);
                }

                await Task.Delay(BacktrackPollInterval, cancellationToken).ConfigureAwait(false);
            }
        }

        private static string FileRoute(string repositoryName, string serverPath) =>
            $"repositories/{Uri.EscapeDataString(repositoryName)}/files?path={Uri.EscapeDataString(serverPath)}";

        private async Task<T> SendJsonAsync<T>(HttpMethod method, string route, object body, string batchETag, CancellationToken cancellationToken)
        {
            Func<HttpContent> content = body == null
                ? null
                : () => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var response = await SendAsync(method, route, content, batchETag, cancellationToken).ConfigureAwait(false);
            return await ReadJsonAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        private static async Task<T> ReadJsonAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string route, Func<HttpContent> content, string batchETag, CancellationToken cancellationToken)
        {
            if (_baseUrl == null)
            {
                throw new InvalidOperationException("The vault client is not initialised.");
            }

            var uri = new Uri(_baseUrl + "/" + route);
            for (var attempt = 0; ; attempt++)
            {
                using var request = new HttpRequestMessage(method, uri) { Content = content?.Invoke() };
                NabClientBase.AddHeaders(request.Headers, _headers, _session?.AuthenticationToken, _session?.UserIdentifier);
                if (!string.IsNullOrEmpty(batchETag))
                {
                    request.Headers.TryAddWithoutValidation("If-Match", batchETag);
                }

                using var client = _factory.Find(uri);
                var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return response;
                }

                var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                response.Dispose();
                if (response.StatusCode == HttpStatusCode.Unauthorized && attempt == 0 && _session != null
                    && await _session.ReAuthenticate(_session.RefreshToken, cancellationToken).ConfigureAwait(false))
                {
                    continue;
                }

                this.Log().Warn($"{method} {uri.AbsolutePath} answered {(int)response.StatusCode}");
                var error = NabClientBase.ToServiceException(ServiceExceptionType.Reinvent, response.StatusCode, json);
                error.ServiceError.RetryAfter = response.Headers.RetryAfter?.Delta;
                throw error;
            }
        }

        private class BacktrackJob
        {
            public const string Running = "running";
            public const string Completed = "completed";

            [JsonProperty("jobId")]
            public string JobId { get; set; }

            [JsonProperty("status")]
            public string Status { get; set; }
        }
    }
}
