/*
 * Routes toolbar and system-tray context-menu commands to the app's services. Each public handler
 * logs, usually closes the toolbar and records a metrics selection event, then opens a view, web
 * page or folder, or changes app state such as sign-in, pause, quit or update. Toolbar and tray
 * versions of help, quit and update share private helpers that differ only in the metrics event
 * passed in, so the recorded source follows the entry point. Views are shown through the window
 * manager as conductor and child pairs, and confirmation view models are resolved from the Splat
 * locator at call time rather than injected. Whether a command goes to a web page or an in-app
 * view depends on login state, plan info and the PWA flag, all read when the command runs.
 */
using System.Threading.Tasks;

using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels;

using Splat;

namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>A command item actions. </summary>
    public class CommandItemActions : IEnableLogger, IEnableMetricsEventManager
    {
        private readonly AppDataContext _appDataContext;           // Dependent Service holds app state
        private readonly AppStatus _appStatus;
        private readonly ClientStatus _clientStatus;
        private readonly IPlatform _platform;
        private readonly PwaFeature _pwaFeature;
        private readonly IStoragePlanProvider _plansProvider;
        private readonly ISyncProgressService _syncProgressService;
        private readonly UpdateInstaller _updateInstaller;

        /// <summary>
        /// Opens conductor views, shows confirmation dialogs and reports or closes the windows that
        /// are already active.
        /// </summary>
        private readonly IWindowViewManager _vmWindowManager;
        private readonly ToolbarManager _toolbarManager;
        private readonly IMetricsEventPublisher _metricsEventPublisher;
        private readonly UpdateManager _updateManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandItemActions"/> class.
        /// </summary>
        /// <param name="appDataContext"></param>
        /// <param name="appStatus"></param>
        /// <param name="clientStatus"></param>
        /// <param name="updateInstaller"></param>
        /// <param name="vmWindowManager"></param>
        /// <param name="toolbarManager"></param>
        public CommandItemActions(AppDataContext appDataContext, AppStatus appStatus, ClientStatus clientStatus,
            UpdateInstaller updateInstaller, IWindowViewManager vmWindowManager, ToolbarManager toolbarManager,
            IPlatform platform, IMetricsEventPublisher metricsEventPublisher, PwaFeature pwaFeature,
            IStoragePlanProvider plansProvider, UpdateManager updateManager, ISyncProgressService syncProgressService)
        {
            _appDataContext = appDataContext;
            _appStatus = appStatus;
            _clientStatus = clientStatus;
            _vmWindowManager = vmWindowManager;
            _toolbarManager = toolbarManager;
            _updateInstaller = updateInstaller;
            _platform = platform;
            _metricsEventPublisher = metricsEventPublisher;
            _pwaFeature = pwaFeature;
            _plansProvider = plansProvider;
            _updateManager = updateManager;
            _syncProgressService = syncProgressService;
        }

        public void OnQuit()
        {
            this.Log().Debug("Quit Command Invoked. " + GetType().Name);
            // Shares the quit path with CloudRightClickMenuQuit, which differs only in passing
            // SysTrayContextMenu as the event source.
            OnQuit(MetricsEvent.CloudToolbar);
        }

        public void OnUpdate()
        {
            this.Log().Debug("UpdateAndQuit Command Invoked. " + GetType().Name);

            this.CreateSingleEventInfo(MetricsEvent.CloudToolbar,
                (MetricsEventProperties.SELECTION, Constants.UPDATE));
            // Same update path as CloudRightClickOnUpdate; only the recorded metrics event
            // differs.
            this.Update();
        }

        public void OnSignIn()
        {
            this.Log().Debug("SignIn Command Invoked. " + GetType().Name);
            _toolbarManager.CloseToolbar();

            this.CreateSingleEventInfo(
                MetricsEvent.CloudToolbar,
                (MetricsEventProperties.SELECTION, Constants.SIGN_IN));

            _appStatus.SignIn();
        }

        public void OnSignOut()
        {
            this.Log().Debug("SignOut Command Invoked. " + GetType().Name);
            this.CreateSingleEventInfo(
                MetricsEvent.CloudToolbar,
                (MetricsEventProperties.SELECTION, Constants.SIGN_OUT));

            // A view model is resolved on each call, and the toolbar is closed only after the
            // confirmation has been shown.
            SignoutViewModel viewModel = Locator.Current.GetService<SignoutViewModel>();
            _vmWindowManager.ShowConfirmation(viewModel);
            _toolbarManager.CloseToolbar();
        }

        public void OnSettings()
        {
            // An open backtrack window is closed and BacktrackMode set to Leaving before settings
            // open, so the two windows are not left open together.
            if (_vmWindowManager.IsWindowActive<BacktrackViewModel>())
            {
                _vmWindowManager.TryCloseConductor<BacktrackViewModel>();
                _appStatus.BacktrackMode = BacktrackMode.Leaving;
            }

            this.Log().Debug("Settings Command Invoked. " + GetType().Name);
            this.CreateSingleEventInfo(
                MetricsEvent.CloudToolbar,
                (MetricsEventProperties.SELECTION, Constants.SETTINGS));

            OpenSettingsMyAccountView();
        }

        public async void OnPause()
        {
            this.Log().Debug("Pause Command Invoked. " + GetType().Name);
            // The sync type is derived from the phase as it stands before Pause runs: a
            // LargeFileTransfer notification gives LARGE_SYNC, and any other gives REGULAR_SYNC.
            var notificationType = _syncProgressService.SyncingPhase.ToNotification();
            var syncType = notificationType == SysTrayToastNotification.LargeFileTransfer
                ? Constants.LARGE_SYNC : Constants.REGULAR_SYNC;
            // Because of ConfigureAwait(false), the metrics event below may run off the calling
            // thread, and only after Pause completes.
            await _appStatus.Pause(false).ConfigureAwait(false);
            this.CreateSingleEventInfo(MetricsEvent.SyncProgress,
                (MetricsEventProperties.ACTION, Constants.PAUSE_SYNCING),
                    (MetricsEventProperties.SYNC_TYPE, syncType));
        }

        public async void OnResume()
        {
            this.Log().Debug("Resume Command Invoked. " + GetType().Name);
            // The resume event is recorded only after Resume completes, and under CloudToolbar,
            // whereas pause is recorded under SyncProgress.
            await _appStatus.Resume(false).ConfigureAwait(false);
            this.CreateSingleEventInfo(
                MetricsEvent.CloudToolbar,
                (MetricsEventProperties.SELECTION, Constants.RESUME_SYNCING));
        }

        public void OnHelp()
        {
            OnHelp(MetricsEvent.CloudToolbar.DisplayName, MetricsEvent.CloudToolbar);
        }

        public void OnExplorer()
        {
            this.Log().Debug("Explorer Command Invoked. " + GetType().Name);
            _toolbarManager.CloseToolbar();
            this.CreateSingleEventInfo(
                MetricsEvent.CloudToolbar,
                (MetricsEventProperties.SELECTION, Constants.OPEN_FILE_BROWSER));

            // With null UserSettings or an empty path, nothing opens, though the toolbar is
            // already closed and the event already recorded.
            string? devicesFolderPath = _appDataContext.UserSettings?.DevicesFolderPath;

            if (!string.IsNullOrEmpty(devicesFolderPath))
            {
                _platform.OpenFolder(devicesFolderPath);
            }
        }

        /// <summary>
        /// Open JaltaDex on web from menu option
        /// </summary>
        public void OpenInWeb()
        {
            this.Log().Debug("OpenInWeb Command Invoked. " + GetType().Name);
            // No toolbar close or metrics event here; the URL is null when the network config or
            // carriers are missing, and it is passed on as is.
            _platform.OpenWebPage(_appDataContext.NetworkConfig?.Carriers?.VZCloudWebPageUrl);
        }

        public async void OnUninstall()
        {
            this.Log().Debug("Uninstall Command Invoked. " + GetType().Name);
            _toolbarManager.CloseToolbar();

            // Among the events recorded in this class, this is the only one sent with
            // socketChannel set to true, and it is recorded before the uninstall starts.
            this.CreateSingleEventInfo(
                MetricsEvent.CloudToolbar,
                socketChannel: true,
                (MetricsEventProperties.SELECTION, Constants.UNINSTALL));

            await _platform.UninstallAsync(_metricsEventPublisher)
                .ConfigureAwait(false);
        }

        public void OnBell()
        {
            this.Log().Debug("Bell Command Invoked. " + GetType().Name);
            _toolbarManager.CloseToolbar();
            // The string names where the PWA was opened from; OnHome passes "home icon" instead.
            _toolbarManager.DisplayPWA("toolbar");
        }

        public void OnThreeDots()
        {
            this.Log().Debug("Three Dots Command Invoked. " + GetType().Name);
        }

        public void OnSelectFiles()
        {
            this.Log().Debug("SelectFiles Command Invoked. " + GetType().Name);
            _toolbarManager.CloseToolbar();

            this.CreateSingleEventInfo(
                MetricsEvent.CloudToolbar,
                (MetricsEventProperties.SELECTION, Constants.FOLDER_SELECTION_ICON));

            // An open settings window is closed first, so the what-to-backup view opens on its
            // own.
            if (_vmWindowManager.IsWindowActive<SettingsViewModel>())
            {
                _vmWindowManager.TryCloseConductor<SettingsViewModel>();
            }

            // A second event is recorded so onboarding metrics see the folder-selection icon as
            // the source.
            this.CreateSingleEventInfo(
                MetricsEvent.OnBoardingCustomizeBackupFolders,
                (MetricsEventProperties.SOURCE, Constants.FOLDER_SELECTION_ICON));

            _vmWindowManager.DisplayConductorViewFor<MasterViewModel, WhatToBackupViewModel>();
        }

        public void OnHome()
        {
            this.Log().Debug("Home Command Invoked. " + GetType().Name);
            _toolbarManager.CloseToolbar();

            this.CreateSingleEventInfo(
                MetricsEvent.CloudToolbar,
                (MetricsEventProperties.SELECTION, Constants.HOME_ICON));

            // With PWA enabled the home icon opens the PWA; otherwise it opens the web page
            // through OpenWeb, which records an OPEN_IN_WEB event with action "Home".
            if (_pwaFeature.IsPwaEnabled)
            {
                _toolbarManager.DisplayPWA("home icon");
            }
            else
            {
                OpenWeb(_appDataContext.NetworkConfig?.Carriers?.VZCloudWebPageUrl, MetricsEvent.CloudToolbar, MetricsEvent.CloudToolbar.ToString(), "Home");
            }
        }

        public void LearnMore()
        {
            this.Log().Debug("LearnMore Command Invoked. " + GetType().Name);
            _toolbarManager.CloseToolbar();

            _platform.OpenWebPage(_appDataContext.NetworkConfig?.Carriers?.LearnMoreUrl);
        }

        /// <summary>
        /// Virtual and Task-returning, so the call can be awaited. Settings are closed only if the
        /// user selected a plan and the settings window is still active.
        /// </summary>
        public virtual async Task OnSeePlans()
        {
            this.Log().Info("Presenting plans to users [See Plans]. " + GetType().Name);
            _toolbarManager.CloseToolbar();
            var result = await _plansProvider.PresentPlansForSetupAsync()
                .ConfigureAwait(false);

            if (result.IsSelected && _vmWindowManager.IsWindowActive<SettingsViewModel>())
            {
                _vmWindowManager.TryCloseConductor<SettingsViewModel>();
            }
        }

        /// <summary>
        /// The event is recorded before branching, so every path records it.
        /// </summary>
        public void OpenJaltaDex()
        {
            this.CreateSingleEventInfo(
                MetricsEvent.SysTrayContextMenu,
                (MetricsEventProperties.SELECTION, Strings.ToolbarMenuOpenJaltaDexText));

            // A logged-out user is sent into sign-in with the SSO view instead of home.
            if (_appStatus.LoginStatus.IsLoggedOut)
            {
                _toolbarManager.CloseToolbar();
                _appStatus.SignIn();
                _vmWindowManager.DisplayConductorViewFor<MasterViewModel, SsoWebViewModel>();
                return;
            }

            // Contacts-only plans get the toolbar shown rather than the home or web view.
            if (_clientStatus.CurrentPlanInfo.IsContactsOnly)
            {
                _toolbarManager.ShowToolbar();
                return;
            }

            // OnHome records a second, CloudToolbar selection event in addition to the tray event
            // above.
            OnHome();
        }

        public void OpenPreferences()
        {
            this.Log().Debug("Settings Command Invoked. " + GetType().Name);
            _toolbarManager.CloseToolbar();

            this.CreateSingleEventInfo(
                MetricsEvent.SysTrayContextMenu,
                (MetricsEventProperties.SELECTION, Strings.ToolbarMenuOpenPreferencesText));

            OpenSettingsMyAccountView();
        }

        public void CheckUpdate()
        {
            this.Log().Debug("check update. " + GetType().Name);
            // Unlike most handlers here, this shows the toolbar and closes the tray context menu
            // before starting a manual update check.
            _toolbarManager.ShowToolbar();
            _toolbarManager.CloseCloudContextMenu();
            this.CreateSingleEventInfo(MetricsEvent.SysTrayContextMenu,
                (MetricsEventProperties.SELECTION, Strings.ToolbarMenuCheckForUpdateText));
            _updateManager.StartCheckingUpdateManually();
        }

        public void CloudRightClickMenuHelp()
        {
            OnHelp(MetricsEvent.SysTrayContextMenu.DisplayName, MetricsEvent.SysTrayContextMenu);
        }

        public void CloudRightClickMenuQuit()
        {
            OnQuit(MetricsEvent.SysTrayContextMenu);
        }

        public void CloudRightClickOnUpdate()
        {
            this.CreateSingleEventInfo(MetricsEvent.SysTrayContextMenu,
                (MetricsEventProperties.SELECTION, Constants.UPDATE));
            // Same as OnUpdate except that the event is recorded under SysTrayContextMenu.
            this.Update();
        }

        private void Update()
        {
            _toolbarManager.CloseToolbar();
            // Closes the toolbar before the installer shows its progress bar.
            _updateInstaller.UpdateWithProgressBar("available", true);
        }

        private void OpenSettingsMyAccountView()
        {
            _toolbarManager.CloseToolbar();
            // OTT users land on the My Devices page of settings, and all other users on My
            // Account.
            if (_plansProvider.IsOttUser)
            {
                _vmWindowManager.DisplayConductorViewFor<SettingsViewModel, MyDevicesViewModel>();
            }
            else
            {
                _vmWindowManager.DisplayConductorViewFor<SettingsViewModel, MyAccountViewModel>();
            }
        }

        /// <summary>
        /// Used by both the toolbar and the tray menu; source is the display name of the event, and
        /// it is recorded in the metrics.
        /// </summary>
        public void OnHelp(string source, MetricsEvent metricsEvent)
        {
            this.Log().Debug($"Help Command Invoked from Source {source}. " + GetType().Name);
            _toolbarManager.CloseToolbar();

            // Falls back to the web FAQ if any of these holds: the plan is contacts-only, the user
            // cannot change plan, or the user is not logged in. For example, a logged-in user who
            // can change plan and is not on contacts-only reaches the in-app Help view under
            // settings.
            if (_clientStatus.CurrentPlanInfo.IsContactsOnly ||
                !_plansProvider.CanUserChangePlan || _appStatus.LoginStatus.IsLoggedIn == false)
            {
                OpenWeb(_appDataContext.NetworkConfig?.Carriers?.FaqUrl, metricsEvent, source, MetricsEventProperties.CONTACT_SUPPORT);
                return;
            }
            // Records HELP_SUPPORT with action CONTACT_SUPPORT, the same action the FAQ path
            // records but with a different selection.
            CreateSingleEvent(metricsEvent, Constants.HELP_SUPPORT, source, MetricsEventProperties.CONTACT_SUPPORT);
            _vmWindowManager.DisplayConductorViewFor<SettingsViewModel, HelpViewModel>();
        }

        /// <summary>
        /// Shared by help and home; it closes the toolbar itself, so it works when called from
        /// either.
        /// </summary>
        private void OpenWeb(string url, MetricsEvent eventSource, string source, string action)
        {
            this.Log().Debug($"OpenWeb Command Invoked from Source {source}. " + GetType().Name);
            _toolbarManager.CloseToolbar();
            CreateSingleEvent(eventSource, Constants.OPEN_IN_WEB, source, action);
            _platform.OpenWebPage(url);
        }

        /// <summary>
        /// Packs a selection, an action and a source into one metrics event under the given event.
        /// </summary>
        private void CreateSingleEvent(MetricsEvent eventSource, string selection, string source, string action)
        {
            this.CreateSingleEventInfo(eventSource,
                (MetricsEventProperties.SELECTION, selection),
                (MetricsEventProperties.ACTION, action),
                (MetricsEventProperties.SOURCE, source)
            );
        }

        private void OnQuit(MetricsEvent eventSource)
        {
            this.Log().Debug($"Quit Command Invoked from {eventSource.Name}. " + GetType().Name);
            this.CreateSingleEventInfo(
                eventSource,
                (MetricsEventProperties.SELECTION, Constants.QUIT));

            _toolbarManager.CloseToolbar();

            // A logged-out user quits at once with no confirmation: all screens close and the app
            // terminates.
            if (_appStatus.LoginStatus.IsLoggedOut)
            {
                _toolbarManager.CloseToolbar();
                _vmWindowManager.CloseAllScreens();
                _appStatus.Terminate();
            }
            else
            {
                // A logged-in user gets a quit confirmation, and the event source is passed to its
                // view model together with it.
                var viewModel = Locator.Current.GetService<QuitViewModel>();
                viewModel.SetMetricsEventSource(eventSource);
                _vmWindowManager.ShowConfirmation(viewModel);

            }
        }

        public void OnBacktrack()
        {
            this.Log().Debug("Backtrack Command Invoked. " + GetType().Name);
            // The backtrack status is set to Introduction before all screens close and the
            // introduction view opens; the toolbar closes last.
            _appDataContext.BacktrackStatus = BacktrackStatusEnum.Introduction;
            _vmWindowManager.CloseAllScreens();
            _vmWindowManager.DisplayConductorViewFor<BacktrackViewModel, BacktrackIntroductionViewModel>();
            _toolbarManager.CloseToolbar();
        }
    }
}
