/*
 * Builds the client's object graph by filling Splat's process-wide resolver,
 * Locator.CurrentMutable, with services, settings, data contexts, state factories and managers,
 * view models, views and states. RegisterAll runs the steps as one chain, and each step returns
 * the same Container so the next can be called on it. Entries given as lambdas run only when first
 * resolved, while the logger and the vault client are built during registration. Several entries
 * are not classes but properties read from other resolved objects, which ties their identity to
 * the object that owns them.
 */
using Caliburn.Micro;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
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
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.States;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.SysTray.Update;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.Cloud.UI.Views;
using Welletec.Cloud.UI.Views.Toolbar;
using Welletec.CrossCutting;
using Splat;
using System.Windows.Forms;

namespace Welletec.Cloud.UI.Startup
{
    /// <summary>
    /// Has no fields: every method writes into the static Locator.CurrentMutable, so two Container
    /// instances, or two runs of RegisterAll, add to one shared resolver. With Splat's default
    /// resolver a second registration of a type does not remove the first; GetService returns the
    /// newest one and GetServices returns both. Running the chain twice therefore doubles every
    /// entry.
    /// </summary>
    internal class Container
    {
        /// <summary>
        /// The program's whole composition in the order the bootstrapper makes it (later steps may
        /// resolve earlier ones); the shell's windows and tray come right after Register() where
        /// there is a desktop to show them.
        /// </summary>
        public static Container RegisterAll(bool withShell)
        {
            // Register runs first on a fresh instance and returns that same instance, so the
            // variable and the new Container are one object for the rest of the chain.
            var container = new Container().Register();
            // With withShell false, IWindowManager, NotifyIcon and the three tray and toolbar
            // views are never registered. Splat's GetService then yields null for them instead of
            // an instance, so code that runs in that mode cannot rely on any of them.
            if (withShell)
            {
                container.RegisterShell();
            }

            // Each step only adds registrations and hands back the same Container. Lambda
            // factories run at resolve time, so the order here mainly decides which entry is
            // newest when a type is registered twice. RegisterToolbarViewModels is reached through
            // RegisterViewModels, which is why it is not in this chain.
            return container
                .RegisterDataContexts()
                .RegisterStateFactories()
                .RegisterStateManagers()
                .RegisterViewModels()
                .RegisterViews()
                .RegisterStates()
                .RegisterTasks();
        }

        /// <summary>
        /// Registers core services, settings, feature objects and update components in
        /// Splat's Locator.CurrentMutable. It returns this so the Register* methods can be chained.
        /// </summary>
        public Container Register()
        {

            // The logger is built and given LogLevel.Error immediately, before anything can
            // resolve it, so every consumer receives the instance already at that level.
            var logger = new DebugLogger { Level = LogLevel.Error };
            // RegisterConstant infers its type argument from the variable, so the instance is
            // registered under DebugLogger itself and not under an interface; a lookup has to ask
            // for DebugLogger to get it.
            Locator.CurrentMutable.RegisterConstant(logger);
            ContainerExtensions.RegisterLazySingleton<BackupCustomizationParams>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICryptoProvider, CryptoProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICredentialStore, WindowsCredentialStore>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IDeviceProtector, HardwareDpapiProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ISecureStorageService, WindowsSecureStorageService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IVirtualFilesystem, VirtualFilesystem>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICloudSyncProvider, CloudSyncProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IHydrationProgressService, HydrationProgressService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IFileConflictExtractor, FileConflictExtractor>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IWindowViewManager, WindowViewManager>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IEventAggregator, EventAggregator>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IMetricsEventPublisher, MetricsEventPublisher>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IMetricsEventManager, MetricsEventManager>(Locator.CurrentMutable);
            // Goes through ContainerExtensions.Register, like IPathResolver and IInstallService
            // below, while most services in this method use RegisterLazySingleton. The helper is
            // chosen entry by entry, so keep the same one when moving or copying a line.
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
            ContainerExtensions.RegisterLazySingleton<IRedirectionResolver, RedirectionResolver>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ToolbarFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<PwaFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<BacktrackFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUserPreferencesServices, UserPreferencesAPI>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Abstractions.UserManagement.IInviteService, InviteAPI>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<PlansApi>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICaptureEmailService, CaptureEmailAPI>(Locator.CurrentMutable);
            // DigitalVaultClient.Create() runs here, while Register executes, not when
            // IDigitalVaultClient is first requested. Anything it throws therefore stops
            // composition at this point, and the registrations after it are never made. The
            // explicit type argument files the result under IDigitalVaultClient, whatever concrete
            // type Create returns.
            Locator.CurrentMutable.RegisterConstant<IDigitalVaultClient>(DigitalVaultClient.Create());
            ContainerExtensions.Register<IPathResolver, WindowsPathResolver>(Locator.CurrentMutable);

            ContainerExtensions.RegisterLazySingleton<PlanSelectionFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<UserManagementFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<FeedbackProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ApmSettingsFeature>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Abstractions.INetworkEventsListener, SharedModel.Services.NetworkEventsListener>(Locator.CurrentMutable);
            // Registers a value taken from another service. On the first request the lambda
            // resolves PlanSelectionFeature and reads its PlansApi property, and the lazy
            // singleton keeps that one object from then on. The service key is the property's
            // declared type, inferred from the lambda. If that type is the PlansApi class
            // registered above, this later entry is the one GetService returns.
            // PlanSelectionFeature is looked up at resolve time, so its registration only has to
            // exist before the first request, not before this line.
            Locator.CurrentMutable.RegisterLazySingleton(() => Locator.Current.GetService<PlanSelectionFeature>().PlansApi);
            ContainerExtensions.RegisterLazySingleton<Abstractions.UserInteraction.IFirstDeleteDialogService, FirstDeleteDialogService>(Locator.CurrentMutable);
            ContainerExtensions.Register<Abstractions.IInstallService, WindowsInstallService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<MetricsEventService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<BetaService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Abstractions.Backtrack.IBacktrackService, BacktrackService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<Abstractions.Backtrack.ITimezoneConverterService, WindowsTimezoneConverterService>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IMetricsMetadataProvider, MetricsMetadataProvider>(Locator.CurrentMutable);

            ContainerExtensions.RegisterLazySingleton<IUploadDelayer, Models.UploadDelayer>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUpstreamLimiter, UpstreamLimiter>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUpstreamSpaceLimiter, UpstreamSpaceLimiter>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUpstreamLimitEnforcer, UpstreamLimitEnforcer>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IUpstreamSyncLimits, UpstreamSyncLimits>(Locator.CurrentMutable);

            ContainerExtensions.RegisterLazySingleton<ICpuUsageMonitor, CpuUsageMonitor>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IHighCpuUsageMonitor, HighCpuUsageMonitor>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ISyncingCpuUsageMonitor, SyncingCpuUsageMonitor>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<CrossCutting.IHashingHelper, Devices.CpuUsage.HashingHelper>(Locator.CurrentMutable);

            ContainerExtensions.RegisterLazySingleton<IVirtualFileProvider, VirtualFileProvider>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IProjectionUpgrade, ProjectionUpgrade>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICloudSyncCallbackCenter, CloudSyncCallbackCenter>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ICloudRemoteServerHandler, CloudRemoteServerHandler>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IDownStreamFolderNotify, DownStreamFolderNotify>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<IThumbnailConnector, ThumbnailConnector>(Locator.CurrentMutable);

            ContainerExtensions.RegisterLazySingleton<RecentFileListService>(Locator.CurrentMutable);
            // Splat's Register calls this lambda on every GetService, unlike the lazy singletons
            // around it. Each request resolves ToolbarFeature again and re-reads its
            // ProgressService property, so callers always see whatever object that property holds
            // at that moment. ToolbarFeature is registered earlier in this method, but only its
            // presence at resolve time matters.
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

            // These update view models sit in Register rather than in RegisterViewModels. Since
            // RegisterAll runs both steps every time, moving them would change only their place in
            // the resolver's order, which matters only if a type is registered twice.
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

            ContainerExtensions.RegisterLazySingleton<ILocationUriChangeService, Models.LocationUriChangeService>(Locator.CurrentMutable);
            return this;
        }

        /// <summary>
        /// Registers the window manager, the tray icon and the tray and toolbar windows: the only
        /// registrations that name WPF or WinForms types, kept apart so the rest of the composition
        /// loads without them.
        /// </summary>
        public Container RegisterShell()
        {
            // Caliburn.Micro's IWindowManager is served by WindowManagerExtended, and only when
            // RegisterAll is called with withShell true.
            ContainerExtensions.RegisterLazySingleton<IWindowManager, WindowManagerExtended>(Locator.CurrentMutable);
            ContainerExtensions.Register<SystrayIconView>(Locator.CurrentMutable);
            ContainerExtensions.Register<ToolbarView>(Locator.CurrentMutable);
            ContainerExtensions.Register<SysTrayContextMenuView>(Locator.CurrentMutable);

            // The lambda's return type makes NotifyIcon the key. The icon is created on the first
            // request and cached, so every consumer shares one tray icon. A new WinForms
            // NotifyIcon stays hidden until its Visible property is set, so registering or
            // resolving it does not show anything.
            Locator.CurrentMutable.RegisterLazySingleton(() => new NotifyIcon());
            return this;
        }

        /// <summary>
        /// Registers the shared status and settings objects and the two data contexts the state
        /// machines carry. It then exposes two properties of AppDataContext as services of their
        /// own.
        /// </summary>
        public Container RegisterDataContexts()
        {
            ContainerExtensions.RegisterLazySingleton<UserSettings>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<AppStatus>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<ClientStatus>(Locator.CurrentMutable);

            ContainerExtensions.RegisterLazySingleton<AppDataContext>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<SyncDataContext>(Locator.CurrentMutable);

            // Exposes AuthenticationDetails under the property's declared type. The lazy singleton
            // reads the property once, on the first request, and keeps that object. If
            // AppDataContext later assigns a new object to the property, the locator keeps
            // returning the old one, while code reading AppDataContext directly sees the new one.
            Locator.CurrentMutable.RegisterLazySingleton(() => Locator.Current.GetService<AppDataContext>().AuthenticationDetails);

            // Same pattern for AuthenticatedSession. The first resolve fixes the instance for the
            // whole process, so resolving it before a session is set up caches whatever the
            // property held then, including null.
            Locator.CurrentMutable.RegisterLazySingleton(() => Locator.Current.GetService<AppDataContext>().AuthenticatedSession);
            return this;
        }

        /// <summary>
        /// Binds one factory per state machine. Each key is the closed generic IStateFactory built
        /// from that machine's state, trigger and data-context types, so requests for the app
        /// machine and for the sync machine cannot reach each other's factory.
        /// </summary>
        public Container RegisterStateFactories()
        {
            // AppStates, AppTriggers and AppDataContext together form the key. A request for
            // IStateFactory with any other combination of type arguments finds nothing from this
            // line. The AppDataContext in the key is the data context registered in
            // RegisterDataContexts.
            ContainerExtensions.RegisterLazySingleton<IStateFactory<AppStates, AppTriggers, AppDataContext>, AppStatesFactory>(Locator.CurrentMutable);
            // The sync machine's key pairs SyncStates and SyncTriggers with SyncDataContext, the
            // second data context from RegisterDataContexts.
            ContainerExtensions.RegisterLazySingleton<IStateFactory<SyncStates, SyncTriggers, SyncDataContext>, SyncStatesFactory>(Locator.CurrentMutable);

            return this;
        }

        /// <summary>
        /// Both managers use the lazy-singleton helper, like the factories above, whereas the state
        /// classes in RegisterStates use Register.
        /// </summary>
        public Container RegisterStateManagers()
        {
            ContainerExtensions.RegisterLazySingleton<AppStateManager>(Locator.CurrentMutable);
            ContainerExtensions.RegisterLazySingleton<SyncStateManager>(Locator.CurrentMutable);


            return this;
        }

        /// <summary>
        /// Every line here uses ContainerExtensions.Register. The method ends by returning
        /// RegisterToolbarViewModels(), so a call to RegisterViewModels always registers both
        /// groups.
        /// </summary>
        public Container RegisterViewModels()
        {
            ContainerExtensions.Register<SsoWebViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<SystrayIconViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<MasterViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ContinueToDalradexViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<WhatToBackupViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<AddDeviceViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<DeviceNameViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<SettingsViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<MyAccountViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<MyDevicesViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<OtherSettingsViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<PlanSelectionViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<UserManagementViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<EditNickNameViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<EditEmailViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<OverrageViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<CaptureEmailViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ViewModels.Pwa.PwaViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<MessageBoxViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<RestoreFromViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<AboutCloudViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<NoTransitionViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<CancelPlanDialogViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<Instructional1ViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<Instructional2ViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<Instructional3ViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<FirstDeleteDialogArchiveViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<FirstDeleteDialogTrashViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<LargeFileMessageViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ContinueCurrentPlanViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<GenericErrorViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<HelpViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncDebugViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncDebugMasterViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<FeedbackViewModel>(Locator.CurrentMutable);

            ContainerExtensions.Register<UnArchiveCloudViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<UnArchiveErrorViewModel>(Locator.CurrentMutable);

            // AddDeviceSetup, EmailSetup and VfsInitializationSetup are registered in this batch
            // with the view models. Any composition that skips RegisterViewModels therefore lacks
            // them too.
            ContainerExtensions.Register<AddDeviceSetup>(Locator.CurrentMutable);
            ContainerExtensions.Register<EmailSetup>(Locator.CurrentMutable);
            ContainerExtensions.Register<VfsInitializationSetup>(Locator.CurrentMutable);



            ContainerExtensions.Register<SignoutViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<QuitViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ReleaseNotesViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackIntroductionViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackRepoListViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackSelectionViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackInProgressViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackCompleteViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackFailedViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<DownloadAllConfirmationViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<DownloadAllCancelViewModel>(Locator.CurrentMutable);
            // The toolbar set is always added together with this one. Calling
            // RegisterToolbarViewModels again elsewhere would register each of its types a second
            // time.
            return RegisterToolbarViewModels();
        }

        /// <summary>
        /// Registers the view models for the tray menu and the toolbar panel. Every entry from
        /// EmptyViewModel on has a matching IViewFor view in RegisterViews, except the three
        /// tooltip view models. SysTrayContextMenuViewModel and ToolbarViewModel have views
        /// registered by class in RegisterShell instead. Adding a toolbar view model that needs a
        /// view usually means adding an entry in both methods.
        /// </summary>
        public Container RegisterToolbarViewModels()
        {
            ContainerExtensions.Register<SysTrayContextMenuViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ToolbarViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<EmptyViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<HeaderViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ContentViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<WelcomeBannerViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<RecentViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<EmptyRecentViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<EmptyFileListViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<NonVDriveRecentViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ToolbarAddDeviceViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<NonVDriveUserViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ContactsOnlyUserViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<NonUpgradeUserViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<NonVDriveStorageViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<UserInGracePeriodViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncingImageViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<RestoreViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<RecentFileListViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncingNotificationViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ProgressBarViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<PauseNotificationViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncingAfterPauseViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<RestoreNotificationViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<DailyThresholdViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<CloudOutOfStorageViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<NoNetworkViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ErrorViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<MandatoryUpdateAvailableViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<UploadWarningViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<MonthlyUploadLimitBreachedViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<FeedbackRatingViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<FileConflictViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<InitialBackupViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<UpdateNotificationViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<HomeTooltipViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ContextMenuTooltipViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<FileIconTooltipViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackToolbarViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackNotificationViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<ShareableStorageViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<NonShareableStorageViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<StorageTabErrorNotificationViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<DownloadProgressViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<DownloadCompleteViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<DownloadFailedViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<DownloadCancelViewModel>(Locator.CurrentMutable);
            ContainerExtensions.Register<FiosUserChangedPlanViewModel>(Locator.CurrentMutable);
            return this;
        }

        /// <summary>
        /// Maps each toolbar view model type to a view factory keyed by ReactiveUI's
        /// IViewFor&lt;TViewModel&gt;. ReactiveUI's default view locator looks views up by that
        /// interface, so a view model without an entry here gets no view from it. Splat's Register
        /// runs the factory on every lookup, so each host gets its own new view object instead of
        /// sharing one.
        /// </summary>
        public Container RegisterViews()
        {

            // The factory returns object, so the service type is passed as the second argument.
            // Nothing at registration checks that the view class actually implements that IViewFor
            // type, so a mismatch shows only when the view is looked up.
            Locator.CurrentMutable.Register(() => new EmptyView(), typeof(IViewFor<EmptyViewModel>));            
            Locator.CurrentMutable.Register(() => new HeaderView(), typeof(IViewFor<HeaderViewModel>));
            Locator.CurrentMutable.Register(() => new ContentView(), typeof(IViewFor<ContentViewModel>));
            Locator.CurrentMutable.Register(() => new WelcomeBannerView(), typeof(IViewFor<WelcomeBannerViewModel>));
            Locator.CurrentMutable.Register(() => new RecentView(), typeof(IViewFor<RecentViewModel>));
            Locator.CurrentMutable.Register(() => new NonVDriveRecentView(), typeof(IViewFor<NonVDriveRecentViewModel>));
            Locator.CurrentMutable.Register(() => new ToolbarAddDeviceView(), typeof(IViewFor<ToolbarAddDeviceViewModel>));
            Locator.CurrentMutable.Register(() => new NonVDriveUserView(), typeof(IViewFor<NonVDriveUserViewModel>));
            Locator.CurrentMutable.Register(() => new ContactsOnlyUserView(), typeof(IViewFor<ContactsOnlyUserViewModel>));
            Locator.CurrentMutable.Register(() => new NonUpgradeUserView(), typeof(IViewFor<NonUpgradeUserViewModel>));
            Locator.CurrentMutable.Register(() => new NonVDriveStorageView(), typeof(IViewFor<NonVDriveStorageViewModel>));
            Locator.CurrentMutable.Register(() => new UserInGracePeriodView(), typeof(IViewFor<UserInGracePeriodViewModel>));
            Locator.CurrentMutable.Register(() => new SyncingImageView(), typeof(IViewFor<SyncingImageViewModel>));
            Locator.CurrentMutable.Register(() => new RestoreView(), typeof(IViewFor<RestoreViewModel>));
            Locator.CurrentMutable.Register(() => new EmptyRecentView(), typeof(IViewFor<EmptyRecentViewModel>));
            Locator.CurrentMutable.Register(() => new EmptyFileListView(), typeof(IViewFor<EmptyFileListViewModel>));
            Locator.CurrentMutable.Register(() => new RecentFileListView(), typeof(IViewFor<RecentFileListViewModel>));
            // ProgressbarView, with a lower-case b, is the class paired with ProgressBarViewModel.
            // The pairing comes from the IViewFor key, not from the two names matching.
            Locator.CurrentMutable.Register(() => new ProgressbarView(), typeof(IViewFor<ProgressBarViewModel>));
            Locator.CurrentMutable.Register(() => new SyncingNotificationView(), typeof(IViewFor<SyncingNotificationViewModel>));
            Locator.CurrentMutable.Register(() => new PauseNotificationView(), typeof(IViewFor<PauseNotificationViewModel>));
            Locator.CurrentMutable.Register(() => new SyncingAfterPauseView(), typeof(IViewFor<SyncingAfterPauseViewModel>));
            Locator.CurrentMutable.Register(() => new RestoreNotificationView(), typeof(IViewFor<RestoreNotificationViewModel>));
            Locator.CurrentMutable.Register(() => new DailyThresholdView(), typeof(IViewFor<DailyThresholdViewModel>));
            Locator.CurrentMutable.Register(() => new CloudOutOfStorageView(), typeof(IViewFor<CloudOutOfStorageViewModel>));
            Locator.CurrentMutable.Register(() => new NoNetworkView(), typeof(IViewFor<NoNetworkViewModel>));
            Locator.CurrentMutable.Register(() => new ErrorView(), typeof(IViewFor<ErrorViewModel>));
            Locator.CurrentMutable.Register(() => new MandatoryUpdateAvailableView(), typeof(IViewFor<MandatoryUpdateAvailableViewModel>));
            Locator.CurrentMutable.Register(() => new UploadWarningView(), typeof(IViewFor<UploadWarningViewModel>));
            Locator.CurrentMutable.Register(() => new MonthlyUploadLimitBreachedView(), typeof(IViewFor<MonthlyUploadLimitBreachedViewModel>));
            Locator.CurrentMutable.Register(() => new FeedbackRatingView(), typeof(IViewFor<FeedbackRatingViewModel>));
            Locator.CurrentMutable.Register(() => new FileConflictView(), typeof(IViewFor<FileConflictViewModel>));
            Locator.CurrentMutable.Register(() => new InitialBackupView(), typeof(IViewFor<InitialBackupViewModel>));            
            Locator.CurrentMutable.Register(() => new UpdateNotificationView(), typeof(IViewFor<UpdateNotificationViewModel>));
            Locator.CurrentMutable.Register(() => new BacktrackToolbarView(), typeof(IViewFor<BacktrackToolbarViewModel>));
            Locator.CurrentMutable.Register(() => new BacktrackNotificationView(), typeof(IViewFor<BacktrackNotificationViewModel>));
            Locator.CurrentMutable.Register(() => new ShareableStorageView(), typeof(IViewFor<ShareableStorageViewModel>));
            Locator.CurrentMutable.Register(() => new NonShareableStorageView(), typeof(IViewFor<NonShareableStorageViewModel>));
            Locator.CurrentMutable.Register(() => new StorageTabErrorNotificationView(), typeof(IViewFor<StorageTabErrorNotificationViewModel>));
            Locator.CurrentMutable.Register(() => new FiosUserChangedPlanView(), typeof(IViewFor<FiosUserChangedPlanViewModel>));
            Locator.CurrentMutable.Register(() => new DownloadProgressView(), typeof(IViewFor<DownloadProgressViewModel>));
            Locator.CurrentMutable.Register(() => new DownloadCompleteView(), typeof(IViewFor<DownloadCompleteViewModel>));
            Locator.CurrentMutable.Register(() => new DownloadFailedView(), typeof(IViewFor<DownloadFailedViewModel>));
            Locator.CurrentMutable.Register(() => new DownloadCancelView(), typeof(IViewFor<DownloadCancelViewModel>));

            return this;
        }

        /// <summary>
        /// States of both the app machine and the sync machine share one batch. Nothing here ties a
        /// state class to its machine; the type alone is the key, so which machine uses which state
        /// is settled where the states are resolved.
        /// </summary>
        public Container RegisterStates()
        {
            ContainerExtensions.Register<AppInitializationState>(Locator.CurrentMutable);
            ContainerExtensions.Register<AppShutdownState>(Locator.CurrentMutable);
            ContainerExtensions.Register<UpdateNetworkSettingsState>(Locator.CurrentMutable);
            ContainerExtensions.Register<AuthenticationState>(Locator.CurrentMutable);
            ContainerExtensions.Register<LoggedInState>(Locator.CurrentMutable);
            ContainerExtensions.Register<LoggedOutState>(Locator.CurrentMutable);
            ContainerExtensions.Register<IdleState>(Locator.CurrentMutable);
            ContainerExtensions.Register<MappingsSetupState>(Locator.CurrentMutable);
            ContainerExtensions.Register<ParkedState>(Locator.CurrentMutable);
            ContainerExtensions.Register<ServerTroubleshootState>(Locator.CurrentMutable);
            ContainerExtensions.Register<ConfigurationUpdateState>(Locator.CurrentMutable);
            ContainerExtensions.Register<PausedState>(Locator.CurrentMutable);
            ContainerExtensions.Register<RestoreSecureSyncState>(Locator.CurrentMutable);
            ContainerExtensions.Register<RestoreState>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncedState>(Locator.CurrentMutable);
            ContainerExtensions.Register<PreSyncState>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncingState>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncInitializationState>(Locator.CurrentMutable);
            ContainerExtensions.Register<SetupSyncState>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncMetadataState>(Locator.CurrentMutable);
            ContainerExtensions.Register<SyncShutdownState>(Locator.CurrentMutable);
            ContainerExtensions.Register<DoNotSyncState>(Locator.CurrentMutable);
            ContainerExtensions.Register<AppRunningState>(Locator.CurrentMutable);
            ContainerExtensions.Register<BacktrackState>(Locator.CurrentMutable);

            return this;
        }

        /// <summary>
        /// Runs last in RegisterAll, after every state has been registered.
        /// </summary>
        public Container RegisterTasks()
        {
            // UserInfoTask is the only type registered in this step.
            ContainerExtensions.Register<UserInfoTask>(Locator.CurrentMutable);

            return this;
        }
    }
}
