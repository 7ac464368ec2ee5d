using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Stubs.CloudServer;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>Runs the server stand-in on 127.0.0.1 (free port) and goes through the routes the clients call.</summary>
    public class CloudServerTests : IAsyncLifetime
    {
        private WebApplication _app;
        private HttpClient _http;
        private string _base;

        public async Task InitializeAsync()
        {
            _app = CloudServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await _app.StartAsync();
            _base = _app.Urls.First();
            _http = new HttpClientFactoryBuilder().Build().Find(new Uri(_base));
        }

        public async Task DisposeAsync()
        {
            _http.Dispose();
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private async Task<JToken> Send(HttpMethod method, string route, string json = null, HttpStatusCode expected = HttpStatusCode.OK, string token = null)
        {
            using var request = new HttpRequestMessage(method, _base + route);
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            using var response = await _http.SendAsync(request);
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(expected == response.StatusCode, $"{method} {route}: {(int)response.StatusCode} {body}");
            return string.IsNullOrEmpty(body) || !body.TrimStart().StartsWith("{") && !body.TrimStart().StartsWith("[") ? null : JToken.Parse(body);
        }

        private async Task<string> SignIn(string user) =>
            (string)(await Send(HttpMethod.Post, "/atp/token", $"{{\"grant_type\":\"refresh_token\",\"user_id\":\"{user}\",\"refresh_token\":\"r\"}}"))["access_token"];

        [Fact]
        public async Task NetworkConfigNamesTheServerItself()
        {
            var config = await Send(HttpMethod.Get, "/network-config/global?opco=dalradex");
            Assert.Equal(_base, (string)config["carriers"]["serviceUrl"]);
            Assert.Equal(_base + "/nab", (string)config["carriers"]["nabUrl"]);
            Assert.Equal("dv/", (string)config["config"]["dvEndpointPrefix"]);
        }

        [Fact]
        public async Task VaultStoresFilesAndBacktrackRestoresThem()
        {
            var token = await SignIn("alice");
            await Send(HttpMethod.Post, "/dv/repositories", "{\"name\":\"PC1\",\"attributes\":{}}", token: token);
            await Send(HttpMethod.Post, "/dv/repositories/PC1/folders", "{\"name\":\"Docs\",\"parentPath\":\"/\"}", token: token);
            await Send(HttpMethod.Put, "/dv/repositories/PC1/files?path=/Docs/a.txt", "one", token: token);
            var target = DateTime.UtcNow;
            await Task.Delay(20);
            await Send(HttpMethod.Put, "/dv/repositories/PC1/files?path=/Docs/a.txt", "two", token: token);

            var job = await Send(HttpMethod.Post, "/dv/repositories/PC1/backtrack", $"{{\"target\":\"{target:O}\",\"timezone\":\"UTC\"}}", token: token);
            for (var i = 0; i < 50 && (string)(await Send(HttpMethod.Get, $"/dv/repositories/PC1/backtrack/{job["jobId"]}", token: token))["status"] == "running"; i++)
            {
                await Task.Delay(50);
            }

            using var download = await _http.SendAsync(new HttpRequestMessage(HttpMethod.Get, _base + "/dv/repositories/PC1/files?path=/Docs/a.txt")
            {
                Headers = { Authorization = new AuthenticationHeaderValue("Bearer", token) }
            });
            Assert.Equal("one", await download.Content.ReadAsStringAsync());
            var history = await Send(HttpMethod.Get, "/dv/backtrack/history?timezone=UTC", token: token);
            Assert.Equal("PC1", (string)history[0]["repositoryName"]);
        }

        [Fact]
        public async Task PurchaseAnswersUnpaidAndQuotaIsEnforced()
        {
            var token = await SignIn("carol");
            await Send(HttpMethod.Post, "/nab/plans", "{\"planCode\":\"CLOUD_500GB\"}", HttpStatusCode.PaymentRequired, token);
            await Send(HttpMethod.Put, "/nab/plans", "{\"planCode\":\"CONTACTS\"}", token: token);
            await Send(HttpMethod.Post, "/dv/repositories", "{\"name\":\"PC2\"}", token: token);
            var error = await Send(HttpMethod.Put, "/dv/repositories/PC2/files?path=/a.txt", "data", HttpStatusCode.RequestEntityTooLarge, token);
            Assert.Equal(2306, (int)error["code"]);
            await Send(HttpMethod.Get, "/nab/plans", expected: HttpStatusCode.Unauthorized);
        }

        [Fact]
        public async Task DeletedAccountAnswers1008()
        {
            var token = await SignIn("erin");
            await Send(HttpMethod.Delete, "/nab/account", token: token);
            var error = await Send(HttpMethod.Get, "/nab/plans", expected: HttpStatusCode.NotFound, token: token);
            Assert.Equal(1008, (int)error["code"]);
        }

        [Fact]
        public async Task ApmIntakeKeepsEvents()
        {
            using var post = await _http.PostAsync(_base + "/apm/intake/v2/events", new StringContent("{\"metadata\":{}}\n{\"span\":{}}\n", Encoding.UTF8, "application/x-ndjson"));
            Assert.Equal(HttpStatusCode.Accepted, post.StatusCode);
            var events = await _http.GetStringAsync(_base + "/apm/intake/v2/events");
            Assert.Equal(2, events.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        }
    }
}
