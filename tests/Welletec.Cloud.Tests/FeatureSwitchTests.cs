using System.Collections.Concurrent;
using System.Reflection;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Metrics;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// Feature switches and the metrics destination as a signed-in user of the server stand-in gets them, through the
    /// program's container. The override is off by design (nothing reads it), so the server is the source here.
    /// </summary>
    [Collection("Locator")]
    public class FeatureSwitchTests : IClassFixture<CloudServerFixture>, IEnableMetricsEventManager
    {
        private static readonly Type ContainerType = typeof(AppDataContext).Assembly.GetType("Welletec.Cloud.UI.Startup.Container");
        private static CancellationToken Ct => CancellationToken.None;
        private readonly CloudServerFixture _server;
        private readonly ConcurrentQueue<string> _shown = new();

        public FeatureSwitchTests(CloudServerFixture server)
        {
            _server = server;
            Locator.SetLocator(new ModernDependencyResolver());
            Locator.CurrentMutable.RegisterLazySingleton(() => ClientInfo.Instance);
            var container = Activator.CreateInstance(ContainerType, true);
            foreach (var step in new[] { "Register", "RegisterDataContexts", "RegisterStateFactories", "RegisterViewModels", "RegisterToolbarViewModels", "RegisterStates", "RegisterTasks" })
            {
                ContainerType.GetMethod(step).Invoke(container, null);
            }
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IPlatform>());
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<ICloudSyncProvider>());
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IVirtualFilesystem>());
            WindowsDouble.Shown = m => _shown.Enqueue(m.IsGenericMethod ? m.GetGenericArguments().Last().Name : m.Name);
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IWindowViewManager, WindowsDouble>());
            Locator.CurrentMutable.RegisterConstant<ICredentialStore>(new MemoryCredentialStore());
            Locator.CurrentMutable.RegisterConstant<IDeviceProtector>(new PlainDeviceProtector());
        }

        private static T Get<T>() => Locator.Current.GetService<T>();

        /// <summary>Signs a new user in as the sign-in and post-login states do and enters the logged-in state.</summary>
        private static async Task<SyncDataContext> SignInAsync(string name)
        {
            await Get<NetworkConfigUpdater>().UpdateGlobalSettingsAsync(true);
            var app = Get<AppDataContext>();
            var config = (NetworkConfig)TestSessions.Internal(app, "NetworkConfig");
            var user = name + "-" + Guid.NewGuid().ToString("N")[..8];
            var headers = ClientInfo.Instance.DefaultRequestHeaders;
            var granted = await AtpOAuthClient.RequestTokenAsync(config.Carriers.AtpUrl, user, "sign-in", headers, Ct);
            var details = AuthenticationDetails.Empty(Get<ISecureStorageService>());
            details.UserId = user;
            details.RefreshToken = granted.refresh_token;
            typeof(AppDataContext).GetProperty("AuthenticationDetails", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app, details);
            await app.LoadUserSettings();
            details.Update(await Get<IAccountApi>().GetTokensAsync(Ct));
            var session = AtpOAuthClient.CreateSession(config.Carriers.AtpUrl, user, details.RefreshToken, details.DvToken, details.LocationUri, details, headers, Ct);
            app.SetAuthenticatedSession(session);
            Get<IDigitalVaultClient>().Init(config.Carriers.ServiceUrl, config.Config.DvEndpointPrefix, session, headers);

            var sync = Get<SyncDataContext>();
            var folder = Path.Combine(TestEnvironment.Root, user);
            Directory.CreateDirectory(folder);
            await sync.Initialize(Path.Combine(folder, "devices"), folder, Get<IUpstreamLimitEnforcer>());
            Assert.True(await Get<IStoragePlanProvider>().LoadPlansAsync(Ct));
            var states = Get<IStateFactory<AppStates, AppTriggers, AppDataContext>>();
            states.Initialize();
            await states.GetStateInstance(AppStates.LoggedIn).OnEntry(AppTriggers.AuthenticationCompleted, app);
            return sync;
        }

        [Fact]
        public async Task ServerSwitchesShowSettingsPreferencesBacktrackAndTheAddDeviceAndRestoreOnboarding()
        {
            var sync = await SignInAsync("sue");
            await sync.Client.CreateRepository("OTHER-PC", new Dictionary<string, string>
            {
                ["deviceType"] = "DESKTOP", ["platform"] = ClientInfo.Instance.OsFamily, ["deviceDisplayName"] = "Office"
            }, Ct);

            Get<BetaService>().Init();

            await TestSessions.WaitFor(() => Get<UserManagementFeature>().IsEnabled);
            Assert.True(Get<BacktrackFeature>().ShowBacktrackFeature);
            var menus = Get<CommandItemManager>();
            Assert.True(menus.GetCommand("Settings").IsVisible);
            Assert.True(menus.GetCommand("Open_Preferences").IsVisible);
            // The metadata sync's user-info task learns from the listed repositories that the user can backtrack.
            await Get<UserInfoTask>().Execute(Ct);
            await TestSessions.WaitFor(() => menus.IsBacktrackEnabled);

            var onboarding = Get<AddDeviceSetup>().Execute(SyncTriggers.AddDeviceSetupPage);
            await TestSessions.WaitFor(() => _shown.Contains(nameof(AddDeviceViewModel)));
            var screen = Get<AddDeviceViewModel>();
            await ((Caliburn.Micro.IActivate)screen).ActivateAsync(Ct);
            Assert.True(screen.HasCompatibleRepositories);
            screen.RestoreDeviceCommand.Execute().Subscribe();
            Assert.Contains(nameof(RestoreFromViewModel), _shown);
            screen.NotNowCommand.Execute().Subscribe();
            Assert.Equal(SyncTriggers.AddDeviceSetupPage, await onboarding.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task MetricsOfTheRunningClientReachTheIntakeTheNetworkConfigurationNames()
        {
            await SignInAsync("max");
            var markers = new[] { Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N") };

            // The first is only stored (as window events are) and goes out with the publish the second starts.
            this.CreateSingleEventInfo(MetricsEvent.OverrideSettings, true, (MetricsEventProperties.REASON, markers[0]));
            this.CreateSingleEventInfo(MetricsEvent.OverrideSettings, (MetricsEventProperties.REASON, markers[1]));

            using var http = new HttpClient();
            await TestSessions.WaitFor(async () =>
            {
                var intake = await http.GetStringAsync(_server.BaseUrl + "/apm/intake/v2/events");
                return markers.All(intake.Contains);
            });
        }
    }
}
