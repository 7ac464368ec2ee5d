using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Devices.CpuUsage;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>A signed-in user with the per-user stack the sync states build.</summary>
    public sealed class TestSession
    {
        public string Root;
        public string User;
        public AppDataContext App;
        public IAuthenticatedSession Authenticated;
        public SyncDataContext Sync;
        public UpstreamSyncLimits Limits;
        public UpstreamLimitEnforcer Enforcer;
        public UpstreamLimiter Limiter;
        public NetworkConfig Config => (NetworkConfig)TestSessions.Internal(App, "NetworkConfig");
    }

    internal static class TestSessions
    {
        private static readonly CancellationToken None = CancellationToken.None;

        /// <summary>Reads a property the program keeps internal to its assembly.</summary>
        public static object Internal(object owner, string name) =>
            owner.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>Waits up to fifteen seconds for the program to reach a condition, then asserts it.</summary>
        public static Task WaitFor(Func<bool> condition) => WaitFor(() => Task.FromResult(condition()));

        /// <summary>Waits up to fifteen seconds for a condition that is checked asynchronously, then asserts it.</summary>
        public static async Task WaitFor(Func<Task<bool>> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for the program.");
                await Task.Delay(50);
            }
        }

        /// <summary>Signs a new user in and builds the per-user stack the way the sync states do.</summary>
        public static async Task<TestSession> Start(string userPrefix, IVirtualFilesystem cloudFiles = null)
        {
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IMetricsEventManager, SyncJobTests.MetricsDouble>());
            var user = userPrefix + Guid.NewGuid().ToString("N");
            var root = Path.Combine(TestEnvironment.Root, user);
            Directory.CreateDirectory(root);
            var clientInfo = ClientInfo.Instance;
            var userSettings = await new UserSettings(new SettingsDbConnection()).LoadAsync(user);
            userSettings.DevicesFolderPath = Path.Combine(root, "Devices");
            var appStatus = new AppStatus();
            var clientStatus = new ClientStatus(userSettings, clientInfo);
            clientStatus.UserInfo.AllowedSpace = 1L << 30;
            var app = new AppDataContext(userSettings, appStatus, clientStatus, clientInfo, null);
            await new NetworkConfigUpdater(app).UpdateGlobalSettingsAsync(true);
            var session = new TestSession { Root = root, User = user, App = app };
            var carriers = session.Config.Carriers;

            var tokens = await AtpOAuthClient.RequestTokenAsync(carriers.AtpUrl, user, "refresh", clientInfo.DefaultRequestHeaders, None);
            var authenticated = AtpOAuthClient.CreateSession(carriers.AtpUrl, user, tokens.refresh_token, tokens.access_token,
                tokens.locationuri, null, clientInfo.DefaultRequestHeaders, None);
            app.SetAuthenticatedSession(authenticated);
            session.Authenticated = authenticated;
            var client = DigitalVaultClient.Create();
            client.Init(carriers.ServiceUrl, session.Config.Config.DvEndpointPrefix, authenticated, clientInfo.DefaultRequestHeaders);

            var appSettings = new AppSettings();
            session.Sync = new SyncDataContext(app, appStatus, clientStatus, InlineUiPlatform.Create(), appSettings, client, new DummyBlacklistProvider(),
                new HashingHelper(), new FileDropWatcher(), cloudFiles ?? (IVirtualFilesystem)Activator.CreateInstance(typeof(SyncDataContext).Assembly.GetType("Welletec.Cloud.UI.Models.VirtualFilesystem"), new object[] { null }), new SyncProgressService(appSettings),
                new FileConflictExtractor());
            session.Limits = new UpstreamSyncLimits(app);
            session.Enforcer = new UpstreamLimitEnforcer(app, session.Limits, session.Sync);
            await session.Sync.Initialize(userSettings.DevicesFolderPath, root, session.Enforcer);
            session.Limiter = new UpstreamLimiter(session.Limits, new UpstreamSpaceLimiter(app, session.Sync, clientStatus), session.Enforcer, session.Sync);
            session.Limiter.Init();
            return session;
        }
    }
}
