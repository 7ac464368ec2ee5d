/*
 * Builds the view models behind the settings window: the tab menu and its routing, plain data
 * holders for device and download-all rows, and the Other Settings panel. SettingsViewModel keeps
 * a fixed list of six menu items whose order, the SettingsTab values and the SelectedMenuIndex
 * switch must all agree, so an index or a displayed screen's name picks both the highlighted item
 * and the tab view model. OtherSettingsViewModel loads its toggles from the shared AppDataContext,
 * UpdateSettings and ClientInfo.Instance, and writes each change straight back to them. Both
 * classes feed the same UserSettings metrics event, which is started on activation, counted by the
 * Other Settings tab and ended on deactivation.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using ReactiveUI;
using System.Reactive.Linq;
using System.Diagnostics;
using Caliburn.Micro;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Models;
using DynamicData;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using System.Threading;
using Splat;
using Microsoft.Toolkit.Uwp.Notifications;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.SharedModel.ViewModels;
using Welletec.Cloud.Net;

namespace Welletec.Cloud.UI.ViewModels
{    
    /// <summary>
    /// Values must match positions in SettingsViewModel's menu list and the SelectedMenuIndex
    /// switch. The names are the tab view models' type names without the "ViewModel" suffix.
    /// </summary>
    public enum SettingsTab
    {
        MyAccount = 0,
        /// <summary>
        /// Index 1 is also the only tab for which ResetDownloadAll keeps the download-all state.
        /// </summary>
        MyDevices = 1,
        UserManagement = 2,
        OtherSettings = 3,
        AboutCloud = 4,
        Help = 5
    }

    /// <summary>
    /// Plain state for a download-all control; its auto properties raise no change notifications.
    /// </summary>
    public class DownloadAll
    {    
        public string DownloadText { get; set; }  

        public string DownloadCommandText { get; set; }  

        public bool IsEnabled { get; set; }

        public bool IsExpanded { get; set; }
    }

    /// <summary>
    /// Although it derives from ReactiveObject, every property here is a plain auto property, so
    /// changes made after the view has bound to it are not announced.
    /// </summary>
    public class DeviceViewModel : ReactiveObject
    {      
        public string Name { get; set; }

        public string DeviceName { get; set; }

        public string DeviceType { get; set; }

        public string DeviceTypeDescription { get; set; }

        public string TotalStorageUsed { get; set; }

        public string DeviceTypeImage {  get; set; }

        public bool IsCurrentDevice { get; set; }

        public bool IsOtherDevices { get; set; }

        public string StorageColor { get; set; }

        public long Storage { get; set; }

        public bool IsBacktrackEnabled { get; set; }   
        
        public DateTime? EarliestUpdate { get; set; }

        public string Platform { get; set; }

        public int ChildItemsCount { get; set; }

        public DownloadAll DownloadAll { get; set; }
    }

    public class SettingsMenuItemViewModel : ReactiveObject
    {
        /// <summary>
        /// Backing field for IsSelected, which raises a change notification only when the value
        /// differs.
        /// </summary>
        private bool _isSelected;

        public SettingsMenuItemViewModel(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }
    }

    /// <summary>
    /// ViewModel for the Other Settings settings panel.
    /// </summary>
    public class OtherSettingsViewModel : ReactiveViewModel, IEnableMetricsEventManager, IEnableLogger
    {
        /// <summary>
        /// Service that ClearTempFilesAsync awaits to remove temporary files.
        /// </summary>
        private readonly IDehydrationService _dehydrationService;

        /// <summary>
        /// Shared settings store; the property setters below write into its UserSettings and
        /// ClientInfo on every assignment.
        /// </summary>
        private readonly AppDataContext _appDataContext;

        private readonly IPlatform _platform;

        private readonly UpdateSettings _updateSettings;

        private readonly UpdateStatesManager _updateStatesManager;

        private readonly ReactiveCommand<Unit, Unit> _clearTempFilesCommand;

        private readonly ReactiveCommand<Unit, Unit> _enableProjectedFileSystemCommand;

        private bool _isClearingTempFiles;

        /// <summary>
        /// Mirrors the toggle in the view; ClientInfo.Instance keeps the persisted value until
        /// StopVFSCommandImpl changes it.
        /// </summary>
        private bool _projectedFileSystemEnabled;

        private bool _archiveFileOnLocalDelete;

        private bool _silentAutoUpdateEnabled;

        private bool _debugLoggingEnabled;

        private bool _startOnStartUpEnabled;

        private bool _showInDock;

        private ToastNotificationType _toastMsgType;

        private string _toastMsgTitle;

        private string _toastMsgDesc;

        private bool _showToastNotification;

        private bool _showFileSystemAlert;

        /// <summary>
        /// Clear temp files command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ClearTempFilesCommand => _clearTempFilesCommand;

        /// <summary>
        /// Command for disabling or enabling the projected file system for the client
        /// </summary>
        public ReactiveCommand<Unit, Unit> EnableProjectedFileSystemCommand => _enableProjectedFileSystemCommand;

        /// <summary>
        /// Command to close alert and restarrt platform on VFS toggle change
        /// </summary>
        public ReactiveCommand<Unit, Unit> StopVFSCommand { get; }

        /// <summary>
        /// Command to close alert and do not restart platform on VFS toggle change
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelVFSAlertCommand { get; }

        /// <summary>
        /// View is clearing temp files, Used in the View as a property.
        /// </summary>
        public bool IsClearingTempFiles
        {
            get => _isClearingTempFiles;
            set => this.RaiseAndSetIfChanged(ref _isClearingTempFiles, value);
        }

        /// <summary>
        /// If the Projected File System is enabled for the client, Used in the View as a property.
        /// </summary>
        public bool ProjectedFileSystemEnabled
        {
            get => _projectedFileSystemEnabled;
            set => this.RaiseAndSetIfChanged(ref _projectedFileSystemEnabled, value);
        }

        /// <summary>
        /// Chosen once per instance by platform and inserted into every remote-repo title and
        /// description string below.
        /// </summary>
        private string FileBrowser = PlatformHelper.IsRunningOnWindows() ? Strings.WindowsFileBrowser : Strings.MacFileBrowser;

        /// <summary>
        /// Constructor to the Other Settings View model.
        /// </summary>
        public OtherSettingsViewModel(
            IDehydrationService dehydrationService,
            SyncDataContext syncDataContext,
            IPlatform platform,
            UpdateSettings updateSettings,
            UpdateStatesManager updateStatesManager)
        {
            // The dependencies must be stored before the property assignments that follow, because
            // those setters write to _appDataContext, call _platform and log.
            _dehydrationService = dehydrationService;

            _appDataContext = syncDataContext.AppDataContext;

            _platform = platform;

            _updateSettings = updateSettings;

            _updateStatesManager = updateStatesManager;

            // Assigning through the setters also runs their side effects, so building this view
            // model writes these values back and re-applies the saved log level and
            // launch-at-logon choice.
            ArchiveFileOnLocalDelete = _appDataContext.UserSettings.ArchiveFileOnLocalDelete;

            DebugLoggingEnabled = _appDataContext.UserSettings.EnableDebugLogging;

            StartOnStartUpEnabled = _appDataContext.ClientInfo.LaunchOnStartup;

            // Set on the field directly, which skips the metrics event that the
            // SilentAutoUpdateEnabled setter sends on a change.
            _silentAutoUpdateEnabled = _updateSettings.IsSilentAutoUpdateEnabled;

            ShowInDock = _appDataContext.ClientInfo.ShowInDock;

            // Read from the ClientInfo singleton rather than from _appDataContext.ClientInfo, the
            // same object that StopVFSCommandImpl changes.
            ProjectedFileSystemEnabled = ClientInfo.Instance.ProjectedFileSystemEnabled;

            // ReactiveCommand.Create wraps the async void method as an Action, so the command
            // finishes at the first await; IsClearingTempFiles is therefore the only busy signal
            // for the view.
            _clearTempFilesCommand = ReactiveCommand.Create(ClearTempFilesAsync);

            _enableProjectedFileSystemCommand = ReactiveCommand.Create(EnableProjectedFileSystem);

            StopVFSCommand = ReactiveCommand.Create(StopVFSCommandImpl);

            CancelVFSAlertCommand = ReactiveCommand.Create(CancelVFSAlertCommandImpl);
        }

        private void StopVFSCommandImpl()
        {
            // set value after action command on vfs toggle is executed to accurate value on the restarted instance
            ClientInfo.Instance.ProjectedFileSystemEnabled = !ClientInfo.Instance.ProjectedFileSystemEnabled;

            this.Log().Debug("StopVFSCommandImpl method executing, now calling platformRestart");

            // The inversion above relies on ClientInfo still holding the value from before the
            // toggle, so that the flipped value is the one the restarted instance reads.
            _platform.RestartApp();
        }

        private void CancelVFSAlertCommandImpl()
        {
            // Setting the alert to false also inverts ProjectedFileSystemEnabled, which returns
            // the toggle to its state before the user changed it.
            ShowFileSystemAlert = false;
        }

        /// <summary>
        /// Async method that calls the Dehydration services method 
        /// that removes temporary files at the client computer.
        /// </summary>
        protected async void ClearTempFilesAsync()
        {
            IsClearingTempFiles = true;

            // ConfigureAwait(false) means the property sets below may run off the UI thread and
            // raise change notifications there. Because the method is async void, an exception or
            // cancellation from ClearTempFiles is handled here and clears IsClearingTempFiles.
            try
            {
                await _dehydrationService.ClearTempFiles(cancellationToken: _appDataContext.LogInCancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Clearing temp files did not complete");

                IsClearingTempFiles = false;

                return;
            }

            IsClearingTempFiles = false;

            // ShowToastNotification is set last, so the title, description and type are already in
            // place when the view reacts to it.
            ToastMsgTitle = Strings.SettingsOtherSettingsDehydrationComplete;

            ToastMsgDesc = string.Empty;

            ToastMsgType = ToastNotificationType.Info;

            ShowToastNotification = true;
        }

        /// <summary>
        /// Method that handles when the VFS is enabled or disabled.
        /// </summary>
        protected void EnableProjectedFileSystem()
        {
            // Showing the alert is all this command does; the change only takes effect through
            // StopVFSCommand, or is undone through CancelVFSAlertCommand.
            ShowFileSystemAlert = true;
        }

        /// <summary>
        /// If local files will be archived
        /// </summary>
        public bool ArchiveFileOnLocalDelete
        {
            get => _archiveFileOnLocalDelete;
            set
            {
                this.RaiseAndSetIfChanged(ref _archiveFileOnLocalDelete, value);

                // Written through on every set, including the load in the constructor.
                _appDataContext.UserSettings.ArchiveFileOnLocalDelete = value;
            }
        }

        public bool SilentAutoUpdateEnabled
        {
            get => _silentAutoUpdateEnabled;
            set
            {
                // The metrics event is sent only on a real change, for example false to true, and
                // it is sent before the field and UpdateSettings are updated.
                if (_silentAutoUpdateEnabled != value)
                {
                    this.CreateSingleEventInfo(MetricsEvent.SilentUpdateFeature,
                        (MetricsEventProperties.ENABLED, value));

                    this.RaiseAndSetIfChanged(ref _silentAutoUpdateEnabled, value);

                    _updateSettings.IsSilentAutoUpdateEnabled = value;
                }
            }
        }

        /// <summary>
        /// If debud logging is enabled
        /// </summary>
        public bool DebugLoggingEnabled
        {
            get => _debugLoggingEnabled;
            set
            {
                // Everything below runs on every assignment, even when the value did not change.
                this.RaiseAndSetIfChanged(ref _debugLoggingEnabled, value);

                _appDataContext.UserSettings.EnableDebugLogging = value;

                if (value)
                {
                    // True lowers the application's minimum log level to Debug; false raises it to
                    // Error.
                    LogModule.AppLoggingLevel.MinimumLevel = Serilog.Events.LogEventLevel.Debug;

                    this.Log().Info($"Log set to Debug");
                }
                else
                {
                    LogModule.AppLoggingLevel.MinimumLevel = Serilog.Events.LogEventLevel.Error;

                    this.Log().Info($"Log set to Error");
                }
            }
        }

        /// <summary>
        /// If startup is enabled
        /// </summary>
        public bool StartOnStartUpEnabled
        {
            get => _startOnStartUpEnabled;
            set
            {
                this.RaiseAndSetIfChanged(ref _startOnStartUpEnabled, value);

                // LaunchOnStartup receives what the platform call reports through its out value
                // rather than the requested value, so the stored setting follows the outcome of
                // the call.
                _platform.TryEnableLaunchAtLogon(value, out var res);

                _appDataContext.ClientInfo.LaunchOnStartup = res;

                this.Log().Info($"Start On StartUp is {value}");
            }
        }

        /// <summary>
        /// Property of if Cloud appears on the dock, Used in the View.
        /// </summary>
        public bool ShowInDock
        {
            get => _showInDock;
            set
            {
                this.RaiseAndSetIfChanged(ref _showInDock, value);

                // Persisted on every set; the settings snapshot reports this value as null on
                // Windows.
                _appDataContext.ClientInfo.ShowInDock = value;

                this.Log().Info($"Show in Dock is {value}");
            }
        }

        /// <summary>
        /// Toast Msg Type
        /// </summary>
        public ToastNotificationType ToastMsgType
        {
            get => _toastMsgType;
            set => this.RaiseAndSetIfChanged(ref _toastMsgType, value);
        }

        /// <summary>
        /// Toast Msg Title
        /// </summary>
        public string ToastMsgTitle
        {
            get => _toastMsgTitle;
            set => this.RaiseAndSetIfChanged(ref _toastMsgTitle, value);
        }

        /// <summary>
        /// Toast Msg Desc
        /// </summary>
        public string ToastMsgDesc
        {
            get => _toastMsgDesc;
            set => this.RaiseAndSetIfChanged(ref _toastMsgDesc, value);
        }

        /// <summary>
        /// Show Toast Notification
        /// </summary>
        public bool ShowToastNotification
        {
            get => _showToastNotification;
            set => this.RaiseAndSetIfChanged(ref _showToastNotification, value);
        }

        /// <summary>
        /// Show File System Alert
        /// </summary>
        public bool ShowFileSystemAlert
        {
            get => _showFileSystemAlert;
            set
            {
                // The inversion below runs on every false assignment, even when the alert was
                // already hidden, so each false write flips the toggle once.
                this.RaiseAndSetIfChanged(ref _showFileSystemAlert, value);

                if (!value)
                {
                    ProjectedFileSystemEnabled = !ProjectedFileSystemEnabled;
                }
            }
        }

        /// <summary>
        /// Title for Restart Popup Message.
        /// </summary>
        public string ShowRemoteRepoDialogTitle
        {
            get
            {
                // When the toggle currently reads disabled, the dialog uses the "Add" texts;
                // otherwise it uses the "Remove" texts. Both are formatted with FileBrowser.
                if (!ProjectedFileSystemEnabled)
                {
                    return string.Format(Strings.ShowRemoteRepoDialogAddTitle, FileBrowser);
                }

                return string.Format(Strings.ShowRemoteRepoDialogRemoveTitle, FileBrowser);
            }
        }

        /// <summary>
        /// Description for Restart Popup Message
        /// </summary>
        public string ShowRemoteRepoDialogDescription
        {
            get
            {
                if (!ProjectedFileSystemEnabled)
                {
                    return string.Format(Strings.ShowRemoteRepoDialogAddDescription, FileBrowser);
                }

                return string.Format(Strings.ShowRemoteRepoDialogRemoveDescription, FileBrowser);
            }
        }

        /// <summary>
        /// Title for VFS Toggle element.
        /// </summary>
        public string SettingsOtherSettingsShowRemoteRepoTitle
        {
            get => string.Format(Strings.SettingsOtherSettingsShowRemoteRepoTitle, FileBrowser);
        }

        /// <summary>
        /// Description for VFS Toggle element.
        /// </summary>
        public string SettingsOtherSettingsShowRemoteRepoDescription
        {
            get => string.Format(Strings.SettingsOtherSettingsShowRemoteRepoDescription, FileBrowser);
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Hides any global spinner left over from navigating to this tab.
            ShowGlobalSpinner(false);

            // Reads the UserSettings event that SettingsViewModel.OnActivateAsync starts, and
            // counts how often this tab is opened while the window stays open.
            var startEvent = this.GetStartEventInfo(MetricsEvent.UserSettings);

            var userSettingsClicks = 1;

            if (startEvent.AdditionalProperties
                    .TryGetValue(MetricsEventProperties.OTHER_SETTINGS_CLICKS, out var clickAttempts))
            {
                // The stored count is converted to int and incremented, so no property gives 1 and
                // a stored 2 gives 3.
                userSettingsClicks = Convert.ToInt32(clickAttempts) + 1;
            }

            startEvent
                .AddProperty(MetricsEventProperties.OTHER_SETTINGS_CLICKS, userSettingsClicks);
        }
    }

    /// <summary>
    /// ViewModel for the settings panel and navigational menu..
    /// </summary>
    public class SettingsViewModel : ReactiveConductor<ReactiveScreen>, ICanBusy, IEnableMetricsEventManager, ICanSetup
    {
        /// <summary>
        /// Used both to close the settings conductor and to show the tab view model that belongs to
        /// a menu index.
        /// </summary>
        private readonly IWindowViewManager _windowsManager;

        private readonly SyncDataContext _syncDataContext;

        private readonly UserManagementFeature _userManagementFeature;

        /// <summary>
        /// Index of the selected tab, 0 to 5 in SettingsTab order.
        /// </summary>
        private int _selectedMenuIndex;

        /// <summary>
        /// The source of truth for the menu; DisplayScreen indexes straight into its Items, so the
        /// order of AddRange must match SettingsTab.
        /// </summary>
        private readonly ISourceList<SettingsMenuItemViewModel> _menuItemsSource;

        private ReadOnlyObservableCollection<SettingsMenuItemViewModel> _readonlyMenuItems;

        private SettingsTemplateEnum _settingsSelectedTemplate;

        private readonly EditNickNameViewModel _editNickNameViewModel;

        private readonly FeedbackViewModel _feedbackViewModel;

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        private readonly UpdateSettings _updateSettings;

        private readonly EditEmailViewModel _editEmailViewModel;

        /// <summary>
        /// Read once from the plan provider at construction; IsOttUser does not follow later plan
        /// changes.
        /// </summary>
        private bool _isOttUser;

        public EditNickNameViewModel EditNickNamViewModel => _editNickNameViewModel;

        public EditEmailViewModel EditEmailViewModel => _editEmailViewModel;

        public FeedbackViewModel FeedbackViewModel => _feedbackViewModel;

        public bool IsOttUser => _isOttUser;

        public SettingsTemplateEnum SettingsSelectedTemplate
        {
            get => _settingsSelectedTemplate;
            set
            {
                NotifyPropertyChange(ref _settingsSelectedTemplate, value);
            }
        }

        public SettingsViewModel(
            IWindowViewManager windowsManager,
            SyncDataContext syncDataContext,
            UserManagementFeature userManagementFeature,
            EditNickNameViewModel editNickNameViewModel,
            EditEmailViewModel editEmailViewModel,
            FeedbackViewModel feedbackViewModel,
            UpdateSettings updateSettings,
            IStoragePlanProvider plansProvider)
        {
            _windowsManager = windowsManager;

            _editNickNameViewModel = editNickNameViewModel;

            _editEmailViewModel = editEmailViewModel;

            _feedbackViewModel = feedbackViewModel;

            _updateSettings = updateSettings;

            _isOttUser = plansProvider.IsOttUser;

            _menuItemsSource = new SourceList<SettingsMenuItemViewModel>();

            // Binds the source list into _readonlyMenuItems, which MenuItems exposes; null entries
            // are filtered out of the bound view but not out of the source.
            _menuItemsSource.Connect()
                .Where(x => x is not null)
                .Bind(out _readonlyMenuItems)
                .Subscribe()
                .DisposeWith(_subscriptions);

            // Order matters: positions 0 to 5 are the SettingsTab values and the SelectedMenuIndex
            // cases.
            _menuItemsSource.AddRange(new List<SettingsMenuItemViewModel>
            {
                new SettingsMenuItemViewModel(Strings.SettingsMyAccountTabName),
                new SettingsMenuItemViewModel(Strings.SettingsMyDevicesTabName),
                new SettingsMenuItemViewModel(Strings.SettingsUserMgmtTabName),
                new SettingsMenuItemViewModel(Strings.SettingsOtherSettingsTabName),
                new SettingsMenuItemViewModel(Strings.SettingsAboutCloudTabName),
                new SettingsMenuItemViewModel(Strings.SettingsHelpTabName)
            });

            // Must be assigned before the WhenAnyValue subscription below, whose expression reads
            // _syncDataContext.AppDataContext.
            _syncDataContext = syncDataContext;

            CloseWindowCommand = ReactiveCommand.Create(CloseWindowCommandMethod);

            _userManagementFeature = userManagementFeature;

            // Mirrors the shared template into this view model's own property so that the view
            // binds here; DistinctUntilChanged drops repeated values.
            this.WhenAnyValue(x => x._syncDataContext.AppDataContext.SettingsSelectedTemplate)                
                .DistinctUntilChanged()
                .Subscribe(x =>
                {
                    SettingsSelectedTemplate= x;
                })
                .DisposeWith(_subscriptions);
        }

        protected override Task OnActivateAsync(CancellationToken token)
        {
            // Base activation starts first, and its task is returned only after the UserSettings
            // metrics event exists for the tabs to update.
            var task = base.OnActivateAsync(token);

            this.CreateStartEventInfo(MetricsEvent.UserSettings);

            return task;
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken token)
        {
            var task = base.OnDeactivateAsync(close, token);

            // Ends the event that OnActivateAsync started, including any click count the Other
            // Settings tab added to it.
            this.GetStartEventInfo(MetricsEvent.UserSettings)
                .End();

            // The snapshot reads the stored settings rather than the tab view models, so it
            // reports whatever the setters wrote back. SHOW_DOCK is null on Windows.
            this.CreateSingleEventInfo(MetricsEvent.SettingsSnapshot,
                (MetricsEventProperties.ARCHIVE_FILES,
                    _syncDataContext.AppDataContext.UserSettings.ArchiveFileOnLocalDelete),
                (MetricsEventProperties.DEBUG_LOGGING,
                    _syncDataContext.AppDataContext.UserSettings.EnableDebugLogging),
                (MetricsEventProperties.STARTUP_LAUNCH,
                    _syncDataContext.AppDataContext.ClientInfo.LaunchOnStartup),
                (MetricsEventProperties.SHOW_DOCK,
                    PlatformHelper.IsRunningOnWindows() ? null : _syncDataContext.AppDataContext.ClientInfo.ShowInDock),
                (MetricsEventProperties.AUTO_UPDATE,
                    _updateSettings.IsSilentAutoUpdateEnabled),
                (MetricsEventProperties.PROJECTED_FILE_SYSTEM,
                    ClientInfo.Instance.ProjectedFileSystemEnabled),
                (MetricsEventProperties.REASON, "settings-window"));

            return task;
        }
        


        /// <summary>
        /// Returns true only when closing of the window was requested; the edit-nickname and
        /// edit-email templates are stepped back inside the window instead, and false is returned.
        /// </summary>
        public bool CloseWindowCommandMethod()
        {
            bool isClosed = false;

            switch (SettingsSelectedTemplate)
            {
                case SettingsTemplateEnum.EditNickName:
                    _editNickNameViewModel.BackToSettingsCommandMethod();
                    break;

                case SettingsTemplateEnum.EditEmail:
                    _editEmailViewModel.BackToFeedbackCommandMethod();
                    break;

                case SettingsTemplateEnum.Feedback:
                    isClosed = true;
                    _feedbackViewModel.CloseGoBackToSettings();
                    _windowsManager.TryCloseConductor<SettingsViewModel>();
                    break;

                default:
                    isClosed = true;
                    // Resets the shared template to Menu before closing, so the next opening
                    // starts at the menu. The Feedback case leaves the template to
                    // CloseGoBackToSettings.
                    _syncDataContext.AppDataContext.SettingsSelectedTemplate = SettingsTemplateEnum.Menu;
                    _windowsManager.TryCloseConductor<SettingsViewModel>();
                    break;
            }

            return isClosed;
        }

        internal void UnselectAllMenu()
        {
            // Iterates the bound collection, so only non-null items are cleared.
            foreach (var menuItem in MenuItems)
            {                
                menuItem.IsSelected = false;
            }
        }

        /// <inheritdoc/>
        public override void DisplayScreen(ReactiveScreen item)
        {
            // DisplayName is expected to be a view model type name from this namespace, and it
            // must equal a SettingsTab name after the prefix and the "ViewModel" suffix are
            // stripped. An unmatched name returns before any selection changes.
            var name = item.DisplayName?.Replace("Welletec.Cloud.UI.ViewModels.", string.Empty).Replace("ViewModel", string.Empty).Trim();

            // Enum.IsDefined with a string matches member names exactly and is case-sensitive;
            // numeric strings are not accepted. For example,
            // "Welletec.Cloud.UI.ViewModels.OtherSettingsViewModel" becomes "OtherSettings", which
            // gives index 3.
            if (!Enum.IsDefined(typeof(SettingsTab), name))
            {
                return;
            }

            UnselectAllMenu();

            var index = (int)Enum.Parse(typeof(SettingsTab), name);

            // Positional lookup in the source list, which is valid because its order matches
            // SettingsTab.
            _menuItemsSource.Items.ElementAt(index).IsSelected = true;

            ResetDownloadAll(index);

            ResetDownloadAll(index);

            // Assigning a different index makes the setter show that tab's view model, so the
            // assignment is skipped when that index is already selected.
            if (SelectedMenuIndex != index)
            {
                SelectedMenuIndex = index;
            }
        }

        /// <summary>
        /// Close the settings view command.
        /// </summary>
        public ReactiveCommand<Unit, bool> CloseWindowCommand { get; }

        /// <summary>
        /// List of tabs in the left hand side menu.
        /// </summary>
        public ReadOnlyObservableCollection<SettingsMenuItemViewModel> MenuItems => _readonlyMenuItems;

        /// <summary>
        /// Should the option be visible for user management panel.
        /// </summary>
        public bool UserManagementOptionVisibility => _syncDataContext.AppDataContext.ClientStatus.IsOwner &&
                                                      _userManagementFeature.IsEnabled;

        /// <summary>
        /// Gets or sets SelectedMenuIndex.
        /// </summary>
        public int SelectedMenuIndex
        {
            get => _selectedMenuIndex;
            set
            {
                // Returns early for the same index, so a tab is not shown again.
                if (_selectedMenuIndex == value)
                {
                    return;
                }

                NotifyPropertyChange(ref _selectedMenuIndex, value);

                // Each case shows the tab view model at that position in the menu list. Any value
                // outside 0 to 5 is stored and announced before the exception is thrown.
                switch (value)
                {
                    case 0:
                        {
                            _windowsManager.DisplayConductorViewFor<SettingsViewModel, MyAccountViewModel>();
                            break;
                        }
                    case 1:
                        {
                            _windowsManager.DisplayConductorViewFor<SettingsViewModel, MyDevicesViewModel>();
                            break;
                        }                    
                    case 2:
                        {
                            _windowsManager.DisplayConductorViewFor<SettingsViewModel, UserManagementViewModel>();
                            break;
                        }
                    case 3:
                        {
                            _windowsManager.DisplayConductorViewFor<SettingsViewModel, OtherSettingsViewModel>();
                            break;
                        }                    
                    case 4:
                        {
                            _windowsManager.DisplayConductorViewFor<SettingsViewModel, AboutCloudViewModel>();
                            break;
                        }
                    case 5:
                        {
                            _windowsManager.DisplayConductorViewFor<SettingsViewModel, HelpViewModel>();
                            break;
                        }
                    default: 
                        throw new NotImplementedException("No View Model found");
                }
            }
        }

        /// <summary>
        /// Method to close the window.
        /// </summary>
        public void CloseWindow() => TryCloseAsync();      
      

        /// <summary>
        /// Reset download all properties SHARE-8846
        /// </summary>
        private void ResetDownloadAll(int selIndex)
        {
            var appContext = _syncDataContext.AppDataContext;

            // Resets only when no download is running, being cancelled or finished, and the target
            // tab is not MyDevices at index 1. For example, index 3 with an idle download resets,
            // while index 1 never does.
            if (appContext.DownloadStatus != DownloadStatus.DownloadInprogress &&
                appContext.DownloadStatus != DownloadStatus.DownloadCancellationInProgress &&
                appContext.DownloadStatus != DownloadStatus.DownloadCompleted && selIndex != 1)
            {
                appContext.ResetDownloadAll();

                // Also drops tray notifications that report a completed download; a null
                // ClientStatus or notification list skips the removal.
                appContext.ClientStatus?.SysTrayNotifications?.Remove(x => x.IsDownloadCompleted);
            }
        }
    }
}
