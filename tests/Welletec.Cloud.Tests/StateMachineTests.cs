using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.Metrics;
using Welletec.Cloud.Net;
using Welletec.Cloud.Net.Nab;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Tools;
using Welletec.Cloud.UI.Common;
using Welletec.Cloud.UI.Devices.CpuUsage;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.States;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.SysTray.Update;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.CrossCutting;
using Welletec.Cloud.UI.Models;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// A host double for any interface the program reaches a host through: every call does
    /// nothing and answers the default (a completed task for async members).
    /// </summary>
    public class HostDouble : DispatchProxy
    {
        public static T Create<T>() where T : class => DispatchProxy.Create<T, HostDouble>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            foreach (var p in targetMethod.GetParameters().Where(p => p.IsOut && p.ParameterType.GetElementType().IsValueType))
            {
                args[p.Position] = Activator.CreateInstance(p.ParameterType.GetElementType());
            }
            var type = targetMethod.ReturnType;
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>))
            {
                return typeof(System.Reactive.Linq.Observable).GetMethods().First(m => m.Name == "Never" && m.GetParameters().Length == 0)
                    .MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, null);
            }
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// Drives the app and sync state machines through the program's own managers, factories and
    /// states as the container registers them; only the hosts (Windows APIs, the WPF dispatcher
    /// and windows) are test doubles.
    /// </summary>
    /// <summary>
    /// The windows host: records which view each call shows and lets a test act as that view.
    /// </summary>
    public class WindowsDouble : HostDouble
    {
        public static Action<MethodInfo> Shown;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Shown?.Invoke(targetMethod);
            return base.Invoke(targetMethod, args);
        }
    }

    [Collection("Locator")]
    public class StateMachineTests : IClassFixture<CloudServerFixture>
    {
        private static readonly Type ContainerType =
            typeof(AppStateManager).Assembly.GetType("Welletec.Cloud.UI.Startup.Container");

        /// <summary>
        /// What AppBootstrapper.OnStartup and App.Init register, minus the views and windows.
        /// </summary>
        private static void BuildContainer()
        {
            Locator.SetLocator(new ModernDependencyResolver());
            UseProgramStrings();
            Locator.CurrentMutable.RegisterLazySingleton<IReportHandler, Welletec.Cloud.Metrics.ReportHandler>();
            Locator.CurrentMutable.RegisterLazySingleton(() => ClientInfo.Instance);
            RegisterServices();
            var container = Activator.CreateInstance(ContainerType, true);
            foreach (var step in new[] { "RegisterDataContexts", "RegisterStateFactories", "RegisterStateManagers", "RegisterStates", "RegisterTasks" })
            {
                ContainerType.GetMethod(step).Invoke(container, null);
            }
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IPlatform>());
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<ICloudSyncProvider>());
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IVirtualFilesystem>());
            WindowsDouble.Shown = null;
            Locator.CurrentMutable.RegisterConstant(DispatchProxy.Create<IWindowViewManager, WindowsDouble>());
            Locator.CurrentMutable.RegisterConstant<ICredentialStore>(new MemoryCredentialStore());
            Locator.CurrentMutable.RegisterConstant<IDeviceProtector>(new PlainDeviceProtector());
        }

        /// <summary>
        /// The generated string table looks up the neutral-language attribute among assembly
        /// attributes that need WPF; read the same embedded strings directly instead.
        /// </summary>
        private static void UseProgramStrings()
        {
            var program = typeof(AppStateManager).Assembly;
            var strings = new System.Resources.ResourceSet(program.GetManifestResourceStream("Welletec.Cloud.UI.Localization.Strings.resources"));
            program.GetType("Welletec.Cloud.UI.Localization.Strings")
                .GetField("_resourceManager", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new EmbeddedStrings(strings));
        }

        /// <summary>
        /// Container.Register without the lines that need WPF or WinForms at run time.
        /// </summary>
        private static void RegisterServices()
        {
            ContainerExtensions.RegisterLazySingleton<BackupCustomizationParams>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICryptoProvider, CryptoProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ISecureStorageService, WindowsSecureStorageService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICloudSyncProvider, CloudSyncProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IHydrationProgressService, HydrationProgressService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IFileConflictExtractor, FileConflictExtractor>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IEventAggregator, EventAggregator>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IMetricsEventPublisher, MetricsEventPublisher>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IMetricsEventManager, MetricsEventManager>(Locator.CurrentMutable);
            ContainerExtensions.Register<IFileSystemWatcher, FileSystemWatcherDefault>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Core.IWatcher, FileDropWatcher>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IFeatureValueProvider, OverrideConfigProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<DeviceStorageCalculator>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IDehydrationService, DehydrationService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IHydrationService, HydrationService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<AppSettings>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IStoragePlanProvider, StoragePlansProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<NabClientBase>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IAccountApi, Net.Nab.AccountApi>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ITermsAndConditions, TermsAndConditions>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IBlacklistProvider, DummyBlacklistProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IDevicesHelper, DevicesHelper>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IFileDownloader, FileDownloader>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ToolbarFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<PwaFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<BacktrackFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUserPreferencesServices, UserPreferencesAPI>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Abstractions.UserManagement.IInviteService, InviteAPI>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<PlansApi>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICaptureEmailService, CaptureEmailAPI>(Locator.CurrentMutable);
            Locator.CurrentMutable.RegisterConstant<IDigitalVaultClient>(DigitalVaultClient.Create());
            ContainerExtensions.Register<IPathResolver, WindowsPathResolver>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<PlanSelectionFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<UserManagementFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<FeedbackProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ApmSettingsFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Abstractions.INetworkEventsListener, SharedModel.Services.NetworkEventsListener>(Locator.CurrentMutable);
            Locator.CurrentMutable.RegisterLazySingleton(() => Locator.Current.GetService<PlanSelectionFeature>().PlansApi);
            ContainerExtensions.RegisterLazySingleton<Abstractions.UserInteraction.IFirstDeleteDialogService, FirstDeleteDialogService>(Locator.CurrentMutable);
            ContainerExtensions.Register<Abstractions.IInstallService, WindowsInstallService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<MetricsEventService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<BetaService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Abstractions.Backtrack.IBacktrackService, BacktrackService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Abstractions.Backtrack.ITimezoneConverterService, WindowsTimezoneConverterService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IMetricsMetadataProvider, MetricsMetadataProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUploadDelayer, Welletec.Cloud.UI.Models.UploadDelayer>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUpstreamLimiter, UpstreamLimiter>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUpstreamSpaceLimiter, UpstreamSpaceLimiter>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUpstreamLimitEnforcer, UpstreamLimitEnforcer>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUpstreamSyncLimits, UpstreamSyncLimits>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICpuUsageMonitor, CpuUsageMonitor>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IHighCpuUsageMonitor, HighCpuUsageMonitor>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ISyncingCpuUsageMonitor, SyncingCpuUsageMonitor>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Welletec.CrossCutting.IHashingHelper, Welletec.Cloud.UI.Devices.CpuUsage.HashingHelper>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IVirtualFileProvider, VirtualFileProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IProjectionUpgrade, ProjectionUpgrade>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICloudSyncCallbackCenter, CloudSyncCallbackCenter>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICloudRemoteServerHandler, CloudRemoteServerHandler>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IDownStreamFolderNotify, DownStreamFolderNotify>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IThumbnailConnector, ThumbnailConnector>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<RecentFileListService>(Locator.CurrentMutable);
            Locator.CurrentMutable.Register<IFileLevelProgressService>(() => Locator.Current.GetService<ToolbarFeature>().ProgressService);
            ContainerExtensions.RegisterLazySingleton<ISystemEventsListener, Welletec.Cloud.SharedModel.Services.SystemEventsListener>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IStorageCalculationService, WindowsStorageCalculationService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ISyncProgressService, SyncProgressService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ISelectiveSync, SelectiveSync>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<UpdateInstaller>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<NetworkConfigUpdater>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<UpdateManager>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<InstallerDownloader>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IPlatformUpdateInstaller, WindowsInstaller>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<SilentAutoUpdater>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<UpdateStatesManager>(Locator.CurrentMutable);
            ContainerExtensions.Register<UpdateAvailableViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<UrgentUpdateAvailableViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<UpdateMetrics>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<UpdateSettings>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ToolbarContentManager>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<CommandItemManager>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<CommandItemActions>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ToolbarManager>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<DownloadRepoService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<TooltipManager>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ISettingsDbConnection, SettingsDbConnection>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ILoginDbSettings, LoginDbSettings>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IMigrateSettingsToDBService, Welletec.Cloud.SharedModel.Services.MigrateSettingsToDBService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ILocationUriChangeService, Welletec.Cloud.UI.Models.LocationUriChangeService>(Locator.CurrentMutable);
        }

        private static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public async Task AppStartsInitializesAuthenticatesWaitsForSignInAndEndsOnQuit()
        {
            var networkConfigUrl = Environment.GetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL");
            Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", null);
            try
            {
                BuildContainer();
                var appStatus = Locator.Current.GetService<AppStatus>();
                var published = new System.Collections.Concurrent.ConcurrentQueue<AppStates>();
                appStatus.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(AppStatus.CurrentAppState)) published.Enqueue(appStatus.CurrentAppState);
                };
                var app = Locator.Current.GetService<AppStateManager>();

                await app.Initialize();
                var run = app.Execute();
                // No stored session and no network settings: sign-in cannot be shown, so the app
                // waits logged out until the user asks to sign in.
                await WaitFor(() => appStatus.CurrentAppState == AppStates.LoggedOut);
                Assert.Equal(LoginStatus.LoggedOut, appStatus.LoginStatus);
                appStatus.SignIn();
                await WaitFor(() => published.Count(x => x == AppStates.Authentication) == 2);

                await WaitFor(() => appStatus.CurrentAppState == AppStates.LoggedOut);
                appStatus.Terminate();

                Assert.Equal(AppTriggers.Exit, await run.WaitAsync(TimeSpan.FromSeconds(10)));
                // Initialization is the first value, so only the states after it raise a change.
                Assert.Equal(new[] { AppStates.Authentication, AppStates.LoggedOut, AppStates.Authentication, AppStates.LoggedOut },
                    published.Take(4));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", networkConfigUrl);
            }
        }

        [Fact]
        public async Task SyncMachineRunsThroughItsStatesPausesResumesParksRetriesAndShutsDownOnQuit()
        {
            BuildContainer();
            // Signed in: the network settings come from the server stand-in.
            await Locator.Current.GetService<NetworkConfigUpdater>().Execute();
            var context = Locator.Current.GetService<SyncDataContext>();
            var status = Locator.Current.GetService<ClientStatus>();
            var appStatus = Locator.Current.GetService<AppStatus>();
            var folder = Path.Combine(TestEnvironment.Root, "sync-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            await context.Initialize(Path.Combine(folder, "devices"), folder, Locator.Current.GetService<IUpstreamLimitEnforcer>());
            var sync = Locator.Current.GetService<SyncStateManager>();

            await sync.Initialize();
            Assert.Equal(SyncStates.Initialization, status.CurrentSyncState);

            // Each trigger a state returns enters the state its name implies, built by the factory
            // from the container and publishing its own name.
            async Task Step(SyncTriggers trigger, SyncStates expected)
            {
                Assert.True(await sync.ChangeState(trigger), trigger.ToString());
                Assert.Equal(expected, status.CurrentSyncState);
                Assert.Equal(expected, appStatus.CurrentSyncState);
            }
            await Step(SyncTriggers.FileInitialization, SyncStates.RecoveringState);
            await Step(SyncTriggers.AddDeviceSetupPage, SyncStates.Sync_State);
            await Step(SyncTriggers.VFSSetupSucceeded, SyncStates.PreSync_State);
            await Step(SyncTriggers.Sync, SyncStates.Syncing);
            await Step(SyncTriggers.VersionIsUpToDate, SyncStates.Synced);
            await Step(SyncTriggers.ScheduleIdleTimer, SyncStates.Idle);
            var idleDelay = context.StateDelays.IdleStateDelay;
            Assert.Equal(idleDelay.Initial, idleDelay.Current);
            await Step(SyncTriggers.IdleTimeout, SyncStates.PreSync_State);
            await Step(SyncTriggers.Idle, SyncStates.Idle);
            // An idle pass straight after a pre-sync that found nothing lengthens the wait.
            Assert.True(idleDelay.Current > idleDelay.Initial);
            await Step(SyncTriggers.LocalChange, SyncStates.PreSync_State);
            await Step(SyncTriggers.NotFound, SyncStates.DeviceTroubleshoot);
            await Step(SyncTriggers.DeviceTroubleshootCompleted, SyncStates.Synced);
            await Step(SyncTriggers.ConfigFetch, SyncStates.ConfigurationUpdate);
            await Step(SyncTriggers.ReportSyncState, SyncStates.Synced);
            await Step(SyncTriggers.ServerUpdate, SyncStates.Backtracking_State);
            await Step(SyncTriggers.Progress, SyncStates.PreSync_State);
            await Step(SyncTriggers.PinExpired, SyncStates.RestoreSecureSync);
            await Step(SyncTriggers.NoFeaturesPlan, SyncStates.DoNotSync);

            // Park on an error: the parked state reports it and waits; a resume retries with a
            // new pre-sync.
            var factory = Locator.Current.GetService<IStateFactory<SyncStates, SyncTriggers, SyncDataContext>>();
            var parked = factory.GetStateInstance(SyncStates.Parked);
            await parked.OnEntry(SyncTriggers.CommunicationFailure, context);
            var token = appStatus.LogInCancellationToken;
            var parkedRun = parked.Execute();
            await WaitFor(() => token.IsCancellationRequested);
            Assert.NotEqual(SyncError.None, status.SyncStateError);
            await appStatus.Resume();
            var retry = await parkedRun.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(SyncError.None, status.SyncStateError);
            await Step(retry, SyncStates.PreSync_State);

            // Pause while idle, resume back to idle, then quit: the machine shuts the sync session
            // down and ends with the trigger the app maps to its own exit.
            await Step(SyncTriggers.Idle, SyncStates.Idle);
            var paused = appStatus.Pause(waitUntilPaused: true);
            var run = sync.Execute();
            await paused.WaitAsync(TimeSpan.FromSeconds(10));
            await appStatus.Resume(waitUntilResumed: true).WaitAsync(TimeSpan.FromSeconds(10));
            await WaitFor(() => status.CurrentSyncState == SyncStates.Idle);
            appStatus.Terminate();

            Assert.Equal(SyncTriggers.QuitApplication, await run.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(SyncStates.ShuttingDownState, status.CurrentSyncState);
        }

        [Fact]
        public async Task SignInOnTheSignInScreenUpdatesNetworkSettingsBeforeThePostLoginChecks()
        {
            BuildContainer();
            var context = Locator.Current.GetService<AppDataContext>();
            await Locator.Current.GetService<NetworkConfigUpdater>().Execute();
            // The sign-in screen reports success as the web view does once the user signed in.
            WindowsDouble.Shown = shown =>
            {
                if (shown.IsGenericMethod && shown.GetGenericArguments().Last() == typeof(SsoWebViewModel))
                {
                    var details = (AuthenticationDetails)typeof(AppDataContext)
                        .GetProperty("AuthenticationDetails", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
                    details.UserId = "sso-" + Guid.NewGuid().ToString("N");
                    details.SetAuthenticationComplete(AuthenticationDetails.AuthenticationCompleteResult.Success);
                }
            };
            var appStatus = Locator.Current.GetService<AppStatus>();
            var published = new System.Collections.Concurrent.ConcurrentQueue<AppStates>();
            appStatus.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(AppStatus.CurrentAppState)) published.Enqueue(appStatus.CurrentAppState);
            };
            var app = Locator.Current.GetService<AppStateManager>();

            await app.Initialize();
            var run = app.Execute();
            await WaitFor(() => published.Contains(AppStates.LoggedIn));
            appStatus.Terminate();

            Assert.Equal(AppTriggers.Exit, await run.WaitAsync(TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { AppStates.Authentication, AppStates.NetworkConfigUpdate, AppStates.LoggedIn }, published.Take(3));
        }

        [Fact]
        public async Task AppSignsInWithAStoredSessionAndEndsOnQuit()
        {
            BuildContainer();
            var user = "state-" + Guid.NewGuid().ToString("N");
            JsonSettingsManager.SaveSettings(new JsonLISettings { UserId = user });
            var stored = AuthenticationDetails.Empty(Locator.Current.GetService<ISecureStorageService>());
            stored.UserId = user;
            stored.RefreshToken = "refresh-" + user;
            stored.DvToken = "dv-" + user;
            stored.NabToken = "nab-" + user;
            stored.KeepMeLoggedIn = true;
            stored.Store();
            var appStatus = Locator.Current.GetService<AppStatus>();
            var app = Locator.Current.GetService<AppStateManager>();

            await app.Initialize();
            var run = app.Execute();
            // The stored session needs no sign-in screen: authentication hands straight over to
            // the post-login checks.
            await WaitFor(() => appStatus.LoginStatus == LoginStatus.LoggedIn);
            appStatus.Terminate();

            Assert.Equal(AppTriggers.Exit, await run.WaitAsync(TimeSpan.FromSeconds(20)));
        }
    }

    /// <summary>The Windows Credential Manager, kept in memory.</summary>
    public class MemoryCredentialStore : ICredentialStore
    {
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte[]> _store = new();

        public byte[] Read(string targetName) => _store.TryGetValue(targetName, out var data) ? data : null;

        public void Write(string targetName, byte[] data) => _store[targetName] = data;

        public void Delete(string targetName) => _store.TryRemove(targetName, out _);
    }

    /// <summary>DPAPI without the encryption.</summary>
    public class PlainDeviceProtector : IDeviceProtector
    {
        public byte[] Protect(string clearText) => clearText == null ? null : System.Text.Encoding.UTF8.GetBytes(clearText);

        public string Unprotect(byte[] cipherData) => cipherData == null ? null : System.Text.Encoding.UTF8.GetString(cipherData);
    }

    public class EmbeddedStrings : System.Resources.ResourceManager
    {
        private readonly System.Resources.ResourceSet _strings;

        public EmbeddedStrings(System.Resources.ResourceSet strings)
        {
            _strings = strings;
        }

        public override string GetString(string name) => _strings.GetString(name);

        public override string GetString(string name, System.Globalization.CultureInfo culture) => _strings.GetString(name);
    }
}
