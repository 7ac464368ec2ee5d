using Microsoft.AspNetCore.Builder;
using Welletec.Stubs.CloudServer;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// Starts the server stand-in in-process on 127.0.0.1 (a free port) and points the program's
    /// network-config and network-check settings at it. Share it with <c>IClassFixture&lt;CloudServerFixture&gt;</c>.
    /// </summary>
    public sealed class CloudServerFixture : IAsyncLifetime
    {
        private WebApplication _app;

        public string BaseUrl { get; private set; }

        public async Task InitializeAsync()
        {
            _app = CloudServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await _app.StartAsync();
            BaseUrl = _app.Urls.First();
            Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", BaseUrl);
            Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CHECK_URL", BaseUrl + "/");
            // A new stand-in is a new server: the client starts fresh (the program's --reset), so nothing that an
            // earlier stand-in's address left on disk is read.
            Welletec.Cloud.Net.ClientInfo.Instance.Reset();
        }

        public async Task DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
