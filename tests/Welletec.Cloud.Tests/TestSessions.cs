using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Devices.CpuUsage;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Update;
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

        /// <summary>
        /// What AppBootstrapper.OnStartup and App.Init register (the program's own Container.RegisterAll), minus the
        /// shell; the hosts are doubles. The Windows installer host answers not eligible, so no update check runs
        /// beside the jobs (UpdateTests registers its own).
        /// </summary>
        public static void BuildContainer()
        {
            Locator.SetLocator(new ModernDependencyResolver());
            Locator.CurrentMutable.RegisterLazySingleton<IReportHandler, Welletec.Cloud.Metrics.ReportHandler>();
            Locator.CurrentMutable.RegisterLazySingleton(() => ClientInfo.Instance);
            Welletec.Cloud.UI.Startup.Container.RegisterAll(withShell: false);
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IPlatform>());
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<ICloudSyncProvider>());
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IVirtualFilesystem>());
            WindowsDouble.Shown = null;
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IWindowViewManager, WindowsDouble>());
            Locator.CurrentMutable.RegisterConstant<ICredentialStore>(new MemoryCredentialStore());
            Locator.CurrentMutable.RegisterConstant<IDeviceProtector>(new PlainDeviceProtector());
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IPlatformUpdateInstaller>());
        }

        /// <summary>
        /// In the container (<see cref="BuildContainer"/>): signs a new user in (<see cref="SignIn"/>), then builds the
        /// per-user sync stack and loads the plans.
        /// </summary>
        public static async Task<SyncDataContext> SignInAsync(string name)
        {
            await Locator.Current.GetService<NetworkConfigUpdater>().UpdateGlobalSettingsAsync(true);
            var app = Locator.Current.GetService<AppDataContext>();
            var user = (await SignIn(app, name + "-")).UserId;
            Locator.Current.GetService<IDigitalVaultClient>().Init(app.NetworkConfig.Carriers.ServiceUrl, app.NetworkConfig.Config.DvEndpointPrefix,
                app.AuthenticatedSession, ClientInfo.Instance.DefaultRequestHeaders);

            var sync = Locator.Current.GetService<SyncDataContext>();
            var folder = Path.Combine(TestEnvironment.Root, user);
            Directory.CreateDirectory(folder);
            await sync.Initialize(Path.Combine(folder, "devices"), folder, Locator.Current.GetService<IUpstreamLimitEnforcer>());
            Assert.True(await Locator.Current.GetService<IStoragePlanProvider>().LoadPlansAsync(None));
            return sync;
        }

        /// <summary>
        /// Acts as the sign-in window (a WPF host) on the program's sign-in screen: opens the screen's page at the
        /// server stand-in, signs the user in there and hands the reply shown at the OAuth-response address to the
        /// screen, read as the window's parser reads it.
        /// </summary>
        public static async Task SignInOn(SsoWebViewModel screen, string user)
        {
            using var http = new HttpClient();
            var page = new Uri(screen.LoginUrl);
            var action = Regex.Match(await http.GetStringAsync(page), "action=\"([^\"]*)\"").Groups[1].Value;
            var response = await http.GetAsync(new Uri(page, action + "?user=" + Uri.EscapeDataString(user)));
            Assert.True(screen.IsAuthResponseUrl(response.RequestMessage.RequestUri.AbsoluteUri));
            var shown = await response.Content.ReadAsStringAsync();
            var reply = XDocument.Parse(shown.Substring(shown.IndexOf('<')));
            string Value(string name) => reply.Descendants(name).FirstOrDefault()?.Value;
            screen.CompleteAuthentication(Value("lcid"), Value("refreshtoken"), Value("locationuri"), (string)reply.Root.Attribute("userid"),
                (string)reply.Root.Attribute("type"), Value("lob"), Value("nabtoken"), Value("dvtoken"));
        }

        /// <summary>
        /// Signs a new user in on the program's sign-in screen (<see cref="SignInOn"/>), stores the details as the
        /// authentication state does once the screen completes, then opens the session and loads the user's settings
        /// as the logged-in state does.
        /// </summary>
        public static async Task<AuthenticationDetails> SignIn(AppDataContext app, string userPrefix)
        {
            var user = userPrefix + Guid.NewGuid().ToString("N")[..8];
            var screen = new SsoWebViewModel(app, InlineUiPlatform.Create(), Locator.Current.GetService<UpdateStatesManager>(),
                Locator.Current.GetService<IWindowViewManager>(), new NetworkConfigUpdater(app));
            await SignInOn(screen, user);
            var details = app.AuthenticationDetails;
            Assert.Equal(AuthenticationDetails.AuthenticationCompleteResult.Success, await details.GetAuthenticationCompleteAwaiter(None));
            details.Store();
            app.SetAuthenticatedSession(AtpOAuthClient.CreateSession(app.NetworkConfig.Carriers.AtpUrl, user, details.RefreshToken,
                details.DvToken, details.LocationUri, details, app.ClientInfo.DefaultRequestHeaders, None));
            await app.LoadUserSettings();
            return details;
        }

        /// <summary>
        /// Chooses a folder for backup as the folder screen records it (AbstractBackupViewModel: the backup repository's
        /// record, then the root), then runs the first pass (<see cref="SetupSync"/>), which creates the repository on
        /// the server.
        /// </summary>
        public static async Task AddBackupFolder(SyncDataContext sync, IUpstreamLimiter limiter, string local, string serverPath)
        {
            var clientInfo = ClientInfo.Instance;
            Directory.CreateDirectory(local);
            var repository = sync.ServerMetadata.GetOrCreateRepositoryByName(clientInfo.BackupRepositoryName);
            if (!repository.IsStored())
            {
                repository.DeviceType = clientInfo.DeviceType;
                repository.DisplayName = clientInfo.BackupRepositoryDisplayName;
                repository.Platform = clientInfo.OsFamily;
                await sync.RepoDbProvider.RepositoryCache.GetOrCreateRepositoryRecord(repository);
            }
            await sync.ClientMetadata.AddSyncRoot(new SyncRoot { Path = local, ServerPath = serverPath, RepositoryName = repository.Name, Active = true },
                repository.DeviceType, null);
            await new SetupSync(sync.ServerMetadata, sync.ClientMetadata, limiter, sync.CloudFileVerifier, sync.CreateSyncServiceFactory(),
                sync.SyncProgressProxy.TransferProgressObserver, repository.Name).Execute(None);
        }

        /// <summary><see cref="AddBackupFolder(SyncDataContext, IUpstreamLimiter, string, string)"/> for the folder of that name in the user's folder, at /name on the server.</summary>
        public static async Task<string> AddBackupFolder(TestSession s, string folderName)
        {
            var local = Path.Combine(s.Root, folderName);
            await AddBackupFolder(s.Sync, s.Limiter, local, "/" + folderName);
            return local;
        }

        /// <summary>Signs a new user in (<see cref="SignIn"/>) and builds the per-user stack the way the sync states do.</summary>
        public static async Task<TestSession> Start(string userPrefix, IVirtualFilesystem cloudFiles = null)
        {
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IMetricsEventManager, SyncJobTests.MetricsDouble>());
            var clientInfo = ClientInfo.Instance;
            var userSettings = new UserSettings(new SettingsDbConnection());
            var appStatus = new AppStatus();
            var clientStatus = new ClientStatus(userSettings, clientInfo);
            var app = new AppDataContext(userSettings, appStatus, clientStatus, clientInfo, null);
            await new NetworkConfigUpdater(app).UpdateGlobalSettingsAsync(true);
            var user = (await SignIn(app, userPrefix)).UserId;
            var root = Path.Combine(TestEnvironment.Root, user);
            Directory.CreateDirectory(root);
            // The devices folder the program chooses at a Windows start (SyncInitializationState), empty as on a new profile.
            Directory.Delete(clientInfo.GetUserAvailableDefaultDevicesPath(), true);
            userSettings.DevicesFolderPath = clientInfo.GetUserAvailableDefaultDevicesPath();
            clientStatus.UserInfo.AllowedSpace = 1L << 30;
            var session = new TestSession { Root = root, User = user, App = app, Authenticated = app.AuthenticatedSession };
            var client = DigitalVaultClient.Create();
            client.Init(session.Config.Carriers.ServiceUrl, session.Config.Config.DvEndpointPrefix, session.Authenticated, clientInfo.DefaultRequestHeaders);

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
