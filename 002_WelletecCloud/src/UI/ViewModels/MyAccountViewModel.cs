/*
 * Backs the account page of the settings window: it shows who the user is, how plan storage is
 * split, whether sync has finished, and whether an update is waiting, and it runs upgrade,
 * sign-out, cancel or leave plan, nickname and update actions. The constructor copies the initial
 * values from the shared client status and plan provider. It then wires reactive pipelines, all
 * held in one disposable group, so derived labels follow later changes. OnActivate fills the
 * storage bar and nickname each time the page opens. The cancel dialog's confirm command is routed
 * to LeaveCloud, whose path depends on whether the user is an owner or a one-time-token member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Serilog.Events;
using System.Threading.Tasks;
using System.Windows;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Update;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>
    /// View model for the account page. Most state is either a plain property set by the code below
    /// or a read-only value pushed from an observable pipeline and delivered on the UI scheduler.
    /// </summary>
    public class MyAccountViewModel : ReactiveViewModel, IEnableLogger, IEnableMetricsEventManager
    {
        #region Fields
        /// <summary>
        /// Plain public field, so no change notification is raised; it is set once in the
        /// constructor from the plan code.
        /// </summary>
        public bool IsNickNameEditable;
        private readonly AppDataContext _context;
        private readonly IStoragePlanProvider _planProvider;
        private readonly IWindowViewManager _windowsManager;
        /// <summary>
        /// Shortcut to the shared sync state; most pipelines below watch paths that start from it
        /// or from _context, which points at its AppDataContext.
        /// </summary>
        internal readonly SyncDataContext _syncDataContext;
        private readonly IInviteService _inviteService;
        private readonly IAccountApi _accountApi;
        /// <summary>
        /// A second window manager of the same interface: this one shows the sign-out confirmation
        /// and release notes, while _windowsManager shows the error dialogs.
        /// </summary>
        private readonly IWindowViewManager _vmwindowManager;
        private readonly UserManagementFeature _userManagementFeature;
        protected readonly AppSettings _appSettings;
        private readonly ObservableAsPropertyHelper<Boolean> _isbackedUp;
        private readonly ObservableAsPropertyHelper<long> _usedStorage;
        private ObservableAsPropertyHelper<string> _userName;
        private ObservableAsPropertyHelper<string> _nickName;

        private ObservableAsPropertyHelper<String> _accountDisplayName;
        private ObservableAsPropertyHelper<String> _myAccountDisplayText;

        private readonly ObservableAsPropertyHelper<Boolean> _isLoggedOutEnable;
        private readonly ObservableAsPropertyHelper<String> _storageBarRightLabelText;
        private ObservableAsPropertyHelper<bool> _isOutOfStorage;
        private ObservableAsPropertyHelper<bool> _isUpdateAvailable;
        
        /// <summary>
        /// Holds every ToProperty helper and subscription created in the constructor, so they can
        /// be released together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private CancelPlanDialogViewModel _cancelPlanDialog;
        private UpdateStatesManager _updateStatesManager;
        private readonly UpdateMetrics _updateMetrics;
        private readonly UpdateInstaller _updateInstaller;
        private bool _isUnlimitedStorage;

        private string _membersInPlan;
        private string _remainingSeats;
        private bool _isOwner;
        private string _storageBarLeftLabelText;
        private ToastNotificationType _toastMsgType;
        private string _toastMsgTitle;
        private bool _showToastNotification;
        private bool _showToastButton;
        private bool _showToastCloseButton;
        private string _toastMsgDesc;
        private List<UsageListModel> _usageList;
        private long _planStorage;
        private List<StorageBarModel> _storageBarValues;
        private bool _isLoadingDevices;
        private bool _isBusy;
        private bool _isMember;
        private List<double> _deviceStorageList;
        private bool _silentAutoUpdateEnabled;
        #endregion

        #region Properties

        public CancelPlanDialogViewModel CancelPlanDialog
        {
            get => _cancelPlanDialog;
            set { this.RaiseAndSetIfChanged(ref _cancelPlanDialog, value); }
        }

        public ToastNotificationType ToastMsgType
        {
            get => _toastMsgType;
            set { this.RaiseAndSetIfChanged(ref _toastMsgType, value); }
        }

        public string ToastMsgTitle
        {
            get => _toastMsgTitle;
            set { this.RaiseAndSetIfChanged(ref _toastMsgTitle, value); }
        }

        public string ToastMsgDesc
        {
            get => _toastMsgDesc;
            set { this.RaiseAndSetIfChanged(ref _toastMsgDesc, value); }
        }

        public bool ShowToastNotification
        {
            get => _showToastNotification;
            set
            {
                this.RaiseAndSetIfChanged(ref _showToastNotification, value);
            }
        }

        public bool ShowToastButton
        {
            get => _showToastButton;
            set { this.RaiseAndSetIfChanged(ref _showToastButton, value); }
        }

        public bool ShowToastCloseButton
        {
            get => _showToastCloseButton;
            set { this.RaiseAndSetIfChanged(ref _showToastCloseButton, value); }
        }

        public ReactiveCommand<Unit, Unit> SignOutCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> UpgradeCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> CancelPlanCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> EditNickNameCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> UpdateCommand { get; private set; }
        public ReactiveCommand<string, Unit> ShowReleaseNotesCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> LeavePlanCommand { get; }
        public bool IsMember
        {
            get => _isMember;
            set { this.RaiseAndSetIfChanged(ref _isMember, value); }
        }
        public bool IsBusy
        {
            get => _isBusy;
            set { this.RaiseAndSetIfChanged(ref _isBusy, value); }
        }
        public bool IsUnlimitedStorage
        {
            get => _isUnlimitedStorage;
            set
            {
                this.RaiseAndSetIfChanged(ref _isUnlimitedStorage, value);
            }
        }

        /// <summary>
        /// True only for a non-owner signed in with a one-time token; it decides the
        /// account-deletion path in LeaveCloud and hides the cancel description in OnCancelPlan.
        /// </summary>
        public bool IsOTTMemberUser => !IsOwner && _context.AuthenticationDetails.IsOttUser;

        public string MembersInPlan
        {
            get => _membersInPlan;
            set
            {
                this.RaiseAndSetIfChanged(ref _membersInPlan, value);
            }
        }
        public string RemainingSeats
        {
            get => _remainingSeats;
            set
            {
                this.RaiseAndSetIfChanged(ref _remainingSeats, value);
            }
        }
        public List<UsageListModel> UsageList
        {
            get => _usageList;
            set
            {
                this.RaiseAndSetIfChanged(ref _usageList, value);
            }
        }


        public bool IsOwner
        {
            get => _isOwner;
            set
            {
                this.RaiseAndSetIfChanged(ref _isOwner, value);
            }
        }

        public string StorageBarLeftLabelText
        {
            get => _storageBarLeftLabelText;
            set
            {
                this.RaiseAndSetIfChanged(ref _storageBarLeftLabelText, value);
            }
        }

        public string StorageBarRightLabelText => _storageBarRightLabelText.Value;

        public bool IsOutOfStorage => _isOutOfStorage.Value;

        public bool IsUpdateAvailable => _isUpdateAvailable.Value;

        /// <summary>
        /// Computed on every read; OutOfStorage wins over UpdateAvailable.
        /// </summary>
        public Cards CardToShow => GetCard();

        private Cards GetCard()
        {
            // When out of storage is true, that card is returned whether or not an update is
            // available. Otherwise an available update gives its card, and None is the fallback.
            if (IsOutOfStorage && IsUpdateAvailable || IsOutOfStorage) return Cards.OutOfStorage;
            if (IsUpdateAvailable) return Cards.UpdateAvailable;
            return Cards.None;
        }

        /// <summary>
        /// The nickname row shows only for an owner and only while the user management feature is
        /// enabled.
        /// </summary>
        public bool NickNameVisibility => _syncDataContext.AppDataContext.ClientStatus.IsOwner && _userManagementFeature.IsEnabled;

        

        /// <summary>
        /// Reflects the sync-state pipeline built in the constructor and gates the upgrade action.
        /// </summary>
        public Boolean IsbackedUp => _isbackedUp.Value;

        public long UsedStorage => _usedStorage.Value;

        public List<StorageBarModel> StorageBarValues
        {
            get
            {
                return _storageBarValues;
            }
            set { this.RaiseAndSetIfChanged(ref _storageBarValues, value); }
        }

        public long PlanStorage
        {
            get
            {
                return _planStorage;
            }
            set { this.RaiseAndSetIfChanged(ref _planStorage, value); }
        }

        public bool IsLoadingDevices
        {
            get => _isLoadingDevices;
            set { this.RaiseAndSetIfChanged(ref _isLoadingDevices, value); }
        }

        /// <summary>
        /// Both flags are read live from the plan provider on each access and are not cached here.
        /// </summary>
        public bool HasPlanSelectionFeature => _planProvider.CanUserChangePlan;
        public bool CanCancelPlan => _planProvider.CanUserCancelPlan;

        public String UserName
        {
            get => _userName.Value;
        }

        public String AccountDisplayName => _accountDisplayName.Value;

        public String MyAccountDisplayText => _myAccountDisplayText.Value;

        public String NickName
        {
            get => _nickName.Value;
        }

        public Boolean IsLoggedOutEnable => _isLoggedOutEnable.Value;

        private double _totalStorage;

        public double TotalStorage
        {
            get => _totalStorage;
            set
            {
                this.RaiseAndSetIfChanged(ref _totalStorage, value);
             
            }
        }

        
        private Dictionary<string, double> _storageAllocationMemberwiseList;

        public Dictionary<string, double> StorageAllocationMemberwiseList
        {
            get => _storageAllocationMemberwiseList;
            set
            {
                this.RaiseAndSetIfChanged(ref _storageAllocationMemberwiseList, value);

                // AllocationSizeMemberwiseList is computed from this dictionary, so its change has
                // to be raised by hand or bindings keep the old values.
                this.RaisePropertyChanged(nameof(AllocationSizeMemberwiseList));
            }
        }

        /// <summary>
        /// Returns a fresh list of the dictionary values on each read, or an empty list when no
        /// dictionary is set.
        /// </summary>
        public List<double> AllocationSizeMemberwiseList => StorageAllocationMemberwiseList == null ? new List<double>() : new List<double>(StorageAllocationMemberwiseList.Values);

        public List<double> DeviceStorageList
        {
            get => _deviceStorageList;
            set { this.RaiseAndSetIfChanged(ref _deviceStorageList, value); }
        }

        private string _planName;
        public string PlanName
        {
            get => _planName;
            set
            {
                this.RaiseAndSetIfChanged(ref _planName, value);
            }
        }

        public bool SilentAutoUpdateEnabled
        {
            get => _silentAutoUpdateEnabled;
            set => this.RaiseAndSetIfChanged(ref _silentAutoUpdateEnabled, value);
        }
        #endregion

        /// <summary>
        /// Copies every dependency first, then seeds values from the current client status and
        /// plan. Only after that does it build the pipelines, because some of them read the backing
        /// fields when they subscribe.
        /// </summary>
        public MyAccountViewModel(
            SyncDataContext syncDataContext,
            IStoragePlanProvider planProvider,
            DeviceStorageCalculator deviceStorageCalculator,
            CancelPlanDialogViewModel cancelPlanDialogViewModel,
            IWindowViewManager windowsManager,
            IInviteService inviteService,
            UserManagementFeature userManagementFeature,
            IAccountApi accountApi,
            IWindowViewManager vmwindowManager,
            AppSettings appSettings,
            UpdateStatesManager updateStatesManager,
            UpdateMetrics updateMetrics,
            UpdateInstaller updateInstaller
        )
        {
            // Main-thread scheduler kept in a local for the pipelines below.
            var mainThread = RxApp.MainThreadScheduler;

            _syncDataContext = syncDataContext;
            // Starts in the loading state with an empty device list; the device continuation below
            // clears the flag.
            IsLoadingDevices = true;
            DeviceStorageList = new List<double>();
            _planProvider = planProvider;
            _context = syncDataContext.AppDataContext;
            _cancelPlanDialog = cancelPlanDialogViewModel;
            _windowsManager = windowsManager;
            _inviteService = inviteService;
            _userManagementFeature = userManagementFeature;
            _accountApi = accountApi;
            _vmwindowManager = vmwindowManager;
            _appSettings = appSettings;
            _updateStatesManager = updateStatesManager;
            _updateMetrics = updateMetrics;
            _updateInstaller = updateInstaller;
            

            // Resetting to null before the subscription below means the first value it sees
            // produces no toast. A leftover true or false from an earlier edit would otherwise be
            // shown again.
            _syncDataContext.AppDataContext.IsEditNickNameSuccess = null;

            // The continuation runs on a thread-pool thread. A new list is set, so bindings see
            // the total; a failed fetch is logged and still ends the loading.
            deviceStorageCalculator.GetDevices().ContinueWith(
                (t) => {
                    // A single entry, the sum of all device storage; with no devices the sum
                    // is 0 and one zero entry is still set.
                    if (t.IsFaulted)
                        this.Log().Error(t.Exception, "Exception occurred while fetching devices");
                    else
                        DeviceStorageList = new List<double> { t.Result.Sum(r => r.Storage) };
                    // Cleared in both branches, so the loading indicator ends even when the fetch
                    // fails.
                    IsLoadingDevices = false;
                });
          
            // Snapshot of the client status and plan code used for the one-time setup below.
            var client = _syncDataContext.AppDataContext.ClientStatus;
            var code = _planProvider.CurrentUserPlan.PlanCode;

            // Nickname editing is off for the two listed plan codes and on for any other code.
            IsNickNameEditable = !(code == "VLD" || code == "VL9");

            // TotalStorage and, further down, _planStorage both start from the same allowed space.
            TotalStorage = client.UserInfo.AllowedSpace;

            PlanName = _planProvider.CurrentUserPlan.Name;

            var userinfo = _syncDataContext.AppDataContext.ClientStatus.UserInfo;
            // Space used by other users is the total minus the personal part. For example, 10 GB
            // total and 4 GB personal gives a 6 GB members entry.
            long otherUsersStroage = userinfo.TotalUsedSpace - userinfo.PersonalUsedSpace;

            // With zero or negative other usage, only the personal entry is added, so the chart
            // shows one slice.
            if(otherUsersStroage > 0)
            {
               StorageAllocationMemberwiseList = new Dictionary<string, double>
                {
                    { Strings.SettingsMyAccountYouText, userinfo.PersonalUsedSpace },
                    { Strings.SettingsMyAccountMembersText, otherUsersStroage }
                };
            }
            else
            {
                StorageAllocationMemberwiseList = new Dictionary<string, double>
                {
                    { Strings.SettingsMyAccountYouText, userinfo.PersonalUsedSpace }
                };
            }


            // A member needs a plan that allows backup and a client that is not the owner;
            // everyone else is treated as owner. The backing fields are set directly, with no
            // notification, before the pipelines that read IsMember subscribe.
            _isMember = _planProvider.CurrentUserPlan.IsBackupAllowed && !client.IsOwner;
            _isOwner = !_isMember;
            _planStorage = client.UserInfo.AllowedSpace;
            // Unlimited plans change the bar colours in InitializeStorageBar and the right-hand
            // label below.
            _isUnlimitedStorage = client.CurrentPlanInfo.IsUnlimited;

            // Left label comes from the current plan name and is not updated afterwards.
            _storageBarLeftLabelText = StorageBarHelper.GetLeftLabelText(_planProvider.CurrentPlanName);
            SilentAutoUpdateEnabled = _updateStatesManager.IsSilentUpdateEnabled();

            // Recomputed whenever the unlimited flag, used space or allowed space changes.
            // Unlimited plans show used space with one decimal in the unlimited text; otherwise
            // the helper builds the label from used and allowed space.
            _storageBarRightLabelText = this
                .WhenAnyValue(
                    x => x._context.ClientStatus.CurrentPlanInfo.IsUnlimited,
                    x => x._context.ClientStatus.UserInfo.TotalUsedSpace,
                    x => x._context.ClientStatus.UserInfo.AllowedSpace,
                    (isUnlimited, usedSpace, totalStorage)
                    => isUnlimited ?
                       string.Format(Strings.StorageBarUnlimitedPlanRightText, StorageBarHelper.ToHumaizedString(DecimalPlaces.OneDecimal, usedSpace))
                       : StorageBarHelper.GetRightLabelText(usedSpace, totalStorage)
                )
                .ToProperty(this, x => x.StorageBarRightLabelText, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_subscriptions);

            // Mirrors the client's storage-full flag; it also picks the owner bar colour and lets
            // an out-of-storage user skip the backup check when upgrading.
            _isOutOfStorage = this.WhenAnyValue(x => x._context.ClientStatus.IsStorageFull)
                .ToProperty(this, x => x.IsOutOfStorage, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_subscriptions);

            // Mirrors the update manager's flag; together with IsOutOfStorage it decides
            // CardToShow.
            _isUpdateAvailable = this.WhenAnyValue(x => x._updateStatesManager.IsUpdateAvailable)
                .ToProperty(this, x => x.IsUpdateAvailable, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_subscriptions);
            
            UpgradeCommand = ReactiveCommand.Create(UpgradeCommandImpl);
            EditNickNameCommand = ReactiveCommand.Create(EditNickNameCommandImpl);
            UpdateCommand = ReactiveCommand.Create(UpdateCommandImpl);
            ShowReleaseNotesCommand = ReactiveCommand.Create<string>(ShowReleaseNotes);
            CancelPlanCommand = ReactiveCommand.Create(OnCancelPlan);
            // The dialog's confirm button runs LeaveCloud; OnCancelPlan only opens and fills the
            // dialog.
            CancelPlanDialog.ConfirmCommand = ReactiveCommand.Create(LeaveCloud);
            // Must run after _isMember is set, because the display-text pipeline reads IsMember
            // once when it subscribes.
            WhenFirstNameLastNamePhoneThenUpdateUserName();
            // Counts as not backed up while sync is actively working (syncing, scanning or
            // indexing); only idle with no transfers pending counts as backed up. Not backed up
            // blocks plan upgrade.
            _isbackedUp = this
                .WhenAnyValue(x => x._context.ClientStatus.CurrentSyncState,
                    x => x._syncDataContext.SyncProgress.TotalTransfers,
                    (state, transfers) =>
                    {
                        switch (state)
                        {
                            case SyncStates.Syncing:
                            case SyncStates.Scanning:
                            case SyncStates.Indexing:
                                return false;
                            // Idle with transfers still pending falls through to the final false.
                            case SyncStates.Idle when transfers == 0:
                                return true;
                        }
                        // Any state not listed, such as Bandwidth or Monitoring, also counts as
                        // not backed up.
                        return false;
                    })
                .DistinctUntilChanged()
                .ToProperty(this, x => x.IsbackedUp, scheduler: mainThread)
                .DisposeWith(_subscriptions);

            // Each change to a non-null result shows a success or failure toast. Because of
            // DistinctUntilChanged, two equal results in a row show only one toast unless the
            // value goes back through null.
            this.WhenAnyValue(x => x._syncDataContext.AppDataContext.IsEditNickNameSuccess)
                  .DistinctUntilChanged()
                  .Subscribe(ShowEditNickNamePopup)
                  .DisposeWith(_subscriptions);

            // Forwards the nickname edit's busy flag to the global spinner.
            this.WhenAnyValue(x => x._syncDataContext.AppDataContext.IsEditNickNameBusy)  
                  .DistinctUntilChanged()
                  .Subscribe(ShowBusyIndicator)
                  .DisposeWith(_subscriptions);

            // NickName follows the client's user info, including the value that PopulateNickName
            // writes from a background thread; the scheduler delivers it on the UI thread.
            _nickName = this
               .WhenAnyValue(
               x => x._context.ClientStatus.UserInfo.NickName)
                   .ToProperty(this, x => x.NickName, scheduler: RxApp.MainThreadScheduler)
                   .DisposeWith(_subscriptions);

            // Sign-out is off in the Bandwidth and Monitoring states and on in every other state.
            _isLoggedOutEnable = this.WhenAnyValue(x => x._context.ClientStatus.CurrentSyncState)
                .Select(CheckSignoutEnabled)
                .DistinctUntilChanged()
                .ToProperty(this, x => x.IsLoggedOutEnable, scheduler: mainThread)
                .DisposeWith(_subscriptions);

            var isLogoutEnable = this.WhenAnyValue(x => x.IsLoggedOutEnable);
            // The command's can-execute follows IsLoggedOutEnable, so the sign-out button greys
            // out in those two states.
            SignOutCommand = ReactiveCommand.Create(LogoutCommandImpl, isLogoutEnable);
        }

        #region OnActivate
        /// <summary>
        /// Runs on every activation of the page. It shows the spinner, counts the visit in the
        /// settings metrics event, rebuilds the storage bar, and loads the nickname for owners
        /// whose plan allows backup.
        /// </summary>
        protected override async void OnActivate()
        {
            ShowGlobalSpinner(true);
            base.OnActivate();

            var eventInfo = this.GetStartEventInfo(MetricsEvent.UserSettings);
            var isKeyexist = eventInfo.AdditionalProperties.TryGetValue(MetricsEventProperties.MY_ACCOUNT_CLICKS, out var value);
            // The click count starts at 1 when the key is missing and otherwise adds one to the
            // stored value; for example, a stored 3 becomes 4.
            int myaccontclicks = isKeyexist ? Convert.ToInt32(value) + 1 : 1;
            eventInfo.AddProperty(MetricsEventProperties.MY_ACCOUNT_CLICKS, myaccontclicks);

            await InitializeStorageBar();
            // Only owners whose current plan allows backup fetch a nickname from the server.
            if (IsOwner && _context.ClientStatus.CurrentPlanInfo.IsBackupAllowed)
            {
                await PopulateNickName();
            }

            ShowGlobalSpinner(false);
        }
        #endregion
        /// <summary>
        /// Confirm handler of the cancel dialog. It hides the dialog, then either deletes the
        /// account, for a one-time-token member, or leaves the cloud plan. It ends or fails the
        /// CancelPlan metrics event begun in OnCancelPlan.
        /// </summary>
        private async void LeaveCloud()
        {
            CancelPlanDialog.ShowConfirmDialog = false;
            ShowGlobalSpinner(true);

            // Same test as IsOTTMemberUser.
            if (!IsOwner && _context.AuthenticationDetails.IsOttUser)
            {
                

                // The call returns a bool. True ends the metric, closes settings, logs out and
                // closes every screen; false records an error and shows the generic error dialog.
                if (await _accountApi.DeleteAccountAsync(System.Threading.CancellationToken.None))
                {
                    this.GetStartEventInfo(MetricsEvent.CancelPlan).End();
                    this.CloseConductorWindow<SettingsViewModel>();

                    _syncDataContext.AppStatus.LogOut();
                    CloseAllScreens();
                }
                else
                {
                    this.GetStartEventInfo(MetricsEvent.CancelPlan).Error(
                        MetricsEventOperationResult.CancelPlanError,
                        (MetricsEventProperties.RESULT_MSG, "Error on cancel plan."),
                        (MetricsEventProperties.ERROR_MSG, "Error on cancel plan."),
                        (MetricsEventProperties.CULPRIT, MetricsEventOperationResult.InternalError.Name)
                        );
                    // The error dialog is shown over the settings window and takes the login
                    // cancellation token.
                    _windowsManager.DisplayModalDialog<SettingsViewModel, GenericErrorViewModel>(_context.LogInCancellationToken);
                }                
            }
            else
            {
                // Owners and non-token members leave through the plan provider; its result object
                // reports failure through IsFailed.
                var result = await _planProvider.LeaveCloudAsync(System.Threading.CancellationToken.None);
                if (result.IsFailed)
                {
                    this.GetStartEventInfo(MetricsEvent.CancelPlan).Error(
                        MetricsEventOperationResult.CancelPlanError,
                        (MetricsEventProperties.RESULT_MSG, "Error on cancel plan."),
                        (MetricsEventProperties.ERROR_MSG, "Error on cancel plan."),
                        (MetricsEventProperties.CULPRIT, MetricsEventOperationResult.InternalError.Name)
                        );
                    _windowsManager.DisplayModalDialog<SettingsViewModel, GenericErrorViewModel>(_context.LogInCancellationToken);
                }
                else
                {
                    this.GetStartEventInfo(MetricsEvent.CancelPlan).End();
                    // On success only the settings window closes; this path does not log the user
                    // out.
                    this.CloseConductorWindow<SettingsViewModel>();
                }
            }

            // Reached after every branch, so the spinner is hidden on both success and failure.
            ShowGlobalSpinner(false);
        }

        /// <summary>
        /// Builds the stacked storage bar segments and the usage list, then the member and seat
        /// texts. Members get two segments, others and themselves; owners get one segment per usage
        /// entry from the client's users info.
        /// </summary>
        private async Task InitializeStorageBar()
        {
            var client = _syncDataContext.AppDataContext.ClientStatus;

            var storageValues = new List<StorageBarModel>();
            var usages = new List<UsageListModel>();

            // Negative results are clamped to zero so the "others" segment never has negative
            // size.
            long otherUsersStroage = client.UserInfo.TotalUsedSpace - client.UserInfo.PersonalUsedSpace;
            if (otherUsersStroage < 0)
            {
                otherUsersStroage = 0;
            }
            // Decides which segment gets which shade in the member branch.
            bool isTotalMoreThanpersonal = otherUsersStroage > client.UserInfo.PersonalUsedSpace;
            var storageBarColor = string.Empty;

            if (IsMember)
            {
                // The two colour choices for members mirror each other, so the larger segment, or
                // the personal one on a tie, gets "CustomBlue" (or "Green" when unlimited).
                // Example: 2 GB personal and 5 GB others on a limited plan gives "CustomBlue" to
                // others and "StorageBarBlue" to personal.
                storageBarColor = IsUnlimitedStorage ? isTotalMoreThanpersonal ? "Green" : "StorageBarGreen" :isTotalMoreThanpersonal ? "CustomBlue" : "StorageBarBlue";
                var storageModel = new StorageBarModel() { Storage = otherUsersStroage, StorageColor = storageBarColor };
                storageValues.Add(storageModel);
                usages.Add(new UsageListModel
                {
                    AccountName = Strings.SettingsMyAccountOthers,
                    UsageText = ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal, storageModel.Storage),
                    Usage = storageModel.Storage,
                    IsOwner = true,
                    StorageColor = storageModel.StorageColor
                });
                // Reverse of the choice above, applied to the personal segment.
                storageBarColor = IsUnlimitedStorage ? isTotalMoreThanpersonal ? "StorageBarGreen" : "Green" : isTotalMoreThanpersonal ? "StorageBarBlue" : "CustomBlue";
                storageModel = new StorageBarModel() { Storage = client.UserInfo.PersonalUsedSpace, StorageColor = storageBarColor };
                storageValues.Add(storageModel);
                usages.Add(new UsageListModel
                {
                    AccountName = Strings.SettingsMyAccountYouText,
                    UsageText = ByteSizeHelper.HumanizeByte(DecimalPlaces.OneDecimal, storageModel.Storage),
                    Usage = storageModel.Storage,
                    IsOwner = false,
                    StorageColor = storageModel.StorageColor
                });
                
            }
            else
            {
                // Owners get one colour for all segments: green when unlimited, orange when out of
                // storage, blue otherwise. This branch adds no usage list entries, so the owner's
                // UsageList is empty.
                storageBarColor = IsUnlimitedStorage ? "Green" : IsOutOfStorage ? "OrangeColor" : "CustomBlue";
                client.UsersInfo.Usages.ForEach(u =>
                {
                    storageValues.Add(new StorageBarModel { Storage = u, StorageColor = storageBarColor });
                });
            }
            //Sort By size in descending order
            StorageBarValues = new List<StorageBarModel>(storageValues.OrderByDescending(s => s.Storage));
            // New list instances are assigned so the property-changed event fires even when the
            // contents match.
            UsageList = new List<UsageListModel>(usages.OrderByDescending(s => s.Usage));

            var totalMembers = client.UsersInfo.MemberCount;
            // The singular text is used for exactly one member and the plural text for any other
            // count, including zero.
            MembersInPlan = totalMembers == 1 ? string.Format(Strings.SettingsUserMgmtStorageBarDownTextSingular, totalMembers) : string.Format(Strings.SettingsUserMgmtStorageBarDownText, totalMembers);
            // When member management is on, the member count is replaced by accepted plus invited
            // members and the remaining seats are computed from the configured maximum. Example: a
            // maximum of 6 with 2 accepted and 1 invited gives 3 members and 3 seats.
            if (_syncDataContext.AppDataContext.ClientStatus.IsMemberManagementEnabled)
            {
                var usersinfo = _syncDataContext.AppDataContext.ClientStatus.UsersInfo;
                var members = usersinfo.AcceptedMembers.Count + usersinfo.InvitedMembers.Count;
                // No bound is applied, so the text gets whatever the subtraction yields;
                // RemainingSeats is set only in this branch.
                var remaingSeats = _appSettings.MaxUsersInPlan - members;
                MembersInPlan = members == 1 ? string.Format(Strings.SettingsUserMgmtStorageBarDownTextSingular, 1) : string.Format(Strings.SettingsUserMgmtStorageBarDownText, members);
                RemainingSeats = remaingSeats == 1 ? string.Format(Strings.SettingsUserMgmtRemainingSeatsSingular, 1) : string.Format(Strings.SettingsUserMgmtRemainingSeats, remaingSeats);
            }            
            // The only awaited step; everything above runs synchronously on the caller's thread.
            await Task.Delay(TimeSpan.FromMilliseconds(30));
        }

        /// <summary>
        /// Builds the three name pipelines. UserName feeds AccountDisplayName, so all three must
        /// exist before the combined one subscribes; each starts as "..." until its first value
        /// arrives.
        /// </summary>
        private void WhenFirstNameLastNamePhoneThenUpdateUserName()
        {
            this.WhenAnyValue(
                x => x._syncDataContext.AppDataContext.ClientStatus.UserInfo.FirstName,
                x => x._syncDataContext.AppDataContext.ClientStatus.UserInfo.LastName,
                x => x._syncDataContext.AppDataContext.ClientStatus.UserInfo.Phone,
                x => x._syncDataContext.AppDataContext.ClientStatus.UserInfo.ContactEmail,
                x => x._syncDataContext.AppDataContext.AuthenticationDetails.DalradexUserId,
                (first, last, phone, email, userId) => (first, last, phone, email, userId))
                .Select(x => x.first.NullIfEmpty() ?? x.last.NullIfEmpty() ?? x.phone.NullIfEmpty() ?? x.email.NullIfEmpty() ?? x.userId)
                .ToProperty(this, x => x.UserName, out _userName, "...", scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_subscriptions);

            // Fills the same format string with the owner or member word, based on IsMember.
            this.WhenAnyValue(x => x.IsMember, isMember => !isMember ?
                    string.Format(Strings.SettingsMyAccountOwner, Strings.GeneralUserTypeOwnerText) :
                    string.Format(Strings.SettingsMyAccountOwner, Strings.GeneralUserTypeMemberText))
                .ToProperty(this, x => x.MyAccountDisplayText, out _myAccountDisplayText, "...", scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_subscriptions);

            // Joins the two values with " - ", so display text X and user name Y give "X - Y".
            this.WhenAnyValue(x => x.MyAccountDisplayText, x => x.UserName, (displayText, userName) => displayText + " - " + userName)
                .ToProperty(this, x => x.AccountDisplayName, out _accountDisplayName, "...", scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(_subscriptions);
        }

        /// <summary>
        /// Blocks the upgrade with an info toast while sync is not backed up, unless storage is
        /// full, in which case the upgrade goes ahead. Otherwise it closes settings and hands off
        /// to the plan provider's plan picker.
        /// </summary>
        private async void UpgradeCommandImpl()
        {
            if (!IsbackedUp && !IsOutOfStorage)
            {
                ToastMsgType = ToastNotificationType.Info;
                ToastMsgTitle = Strings.StillBackingUpWarningMessage;
                ToastMsgDesc = string.Empty;
                ShowToastNotification = true;
                return;
            }
            this.CloseConductorWindow<SettingsViewModel>();

            this.Log().Info("Presenting plans to users. " + this.GetType().Name);
            await _planProvider.PresentPlansForChangePlanAsync();
        }

        /// <summary>
        /// Raises IsBusy around showing the sign-out confirmation, which is resolved from the
        /// service locator each time.
        /// </summary>
        private void LogoutCommandImpl()
        {
            IsBusy = true;
            var signoutViewModel = Locator.Current.GetService<SignoutViewModel>();
            _vmwindowManager.ShowConfirmation(signoutViewModel);
            IsBusy = false;
        }
        
        /// <summary>
        /// Null means no edit result yet and is ignored; true shows a success toast and false an
        /// error toast, both without a description.
        /// </summary>
        private void ShowEditNickNamePopup(bool? isEditSuccess)
        {
            if (isEditSuccess != null)
            {
                if (isEditSuccess == true)
                {
                    ToastMsgType = ToastNotificationType.Success;
                    ToastMsgTitle = Strings.SettingsMyAccountEditNickNameSuccessNotification;
                    ToastMsgDesc = string.Empty;
                    ShowToastNotification = true;
                }
                else
                {
                    ToastMsgType = ToastNotificationType.Error;
                    ToastMsgTitle = Strings.SettingsMyAccountEditNickNameFailedNotification;
                    ToastMsgDesc = string.Empty;
                    ShowToastNotification = true;
                }
            }
        }

        /// <summary>
        /// Only switches the settings template to the nickname editor; the edit itself and its busy
        /// and success flags are handled elsewhere.
        /// </summary>
        void EditNickNameCommandImpl()
        {
            _context.SettingsSelectedTemplate = SettingsTemplateEnum.EditNickName;
        }

        /// <summary>
        /// Fetches the nickname and stores it in the shared user info, which the NickName pipeline
        /// picks up. Any exception is logged and swallowed so OnActivate still hides the spinner.
        /// </summary>
        async Task PopulateNickName()
        {
            try
            {
                var userInfo = _context.ClientStatus.UserInfo;
                // ConfigureAwait(false) means the assignment below may run off the UI thread.
                var nickName = await _inviteService.GetNicknameAsync(_context.LogInCancellationToken).ConfigureAwait(false);
                userInfo.NickName = nickName;
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Exception while PopulatingNickName");                
            }
        }

        /// <summary>
        /// The spinner is toggled only once the view model has a parent.
        /// </summary>
        private void ShowBusyIndicator(bool isbusy)
        {
            if (this.Parent != null) ShowGlobalSpinner(isbusy);
        }

        private bool CheckSignoutEnabled(Welletec.Cloud.Abstractions.SyncStates syncStates)
        {
            if (syncStates == SyncStates.Bandwidth || syncStates == SyncStates.Monitoring) return false;
            return true;
        }

        /// <summary>
        /// Starts the update from the "available" card. It records the choice in metrics, then runs
        /// the installer with a progress bar and a restart afterwards.
        /// </summary>
        private void UpdateCommandImpl()
        {
            // Silent update is only ever enabled from here, never disabled. The metrics call and
            // installer then receive true whatever the setting is.
            if (SilentAutoUpdateEnabled) _updateStatesManager.EnableSilentUpdate(SilentAutoUpdateEnabled);
            _updateMetrics.PublishUpdateViewUpdate(originatesFrom: "available", updateOrDismiss: true);
            _updateInstaller.UpdateWithProgressBar(updateOrigin: "available", restartAfterUpdate: true);
        }
        /// <summary>
        /// Opens the release notes window and records which screen asked for it.
        /// </summary>
        private void ShowReleaseNotes(string releaseNotesScreen)
        {
            _vmwindowManager.DisplayRootViewFor<ReleaseNotesViewModel>();
            _updateMetrics.PublishReleaseNotes(releaseNotesScreen: releaseNotesScreen);
        }
        /// <summary>
        /// Starts the CancelPlan metrics event that LeaveCloud later ends or fails. It then opens
        /// the confirm dialog with owner or member wording.
        /// </summary>
        private void OnCancelPlan()
        {
            _ = this.CreateStartEventInfo(MetricsEvent.CancelPlan);
            this.CancelPlanDialog.ShowConfirmDialog = true;
            string confirmMessageTitle, confirmMessageTitle2;
            if (IsOwner)
            {
                // Cancel Plan for sharedplan owner
                confirmMessageTitle = Strings.OwnerCancelPlanHeading;
                confirmMessageTitle2 = Strings.OwnerCancelPlanSubtext1;
                this.CancelPlanDialog.ConfirmCommandText = Strings.CancelPlanText;
                this.CancelPlanDialog.CancelCommandText = Strings.KeepPlanDisplayText;
            }
            else
            {
                // Leave Plan for sharedplan Member
                confirmMessageTitle = Strings.MemberLeaveSharedPlanHeading;
                confirmMessageTitle2 = Strings.MemberLeaveSharedPlanSubtext1;
                this.CancelPlanDialog.ConfirmCommandText = Strings.LeaveText;
                this.CancelPlanDialog.CancelCommandText = Strings.StayText;
            }
            this.CancelPlanDialog.ConfirmMessageTitle = confirmMessageTitle;
            this.CancelPlanDialog.ConfirmMessageTitle2 = confirmMessageTitle2;
            // One-time-token members get no description line; everyone else gets the shared
            // subheading.
            this.CancelPlanDialog.ConfirmMessageDescription = IsOTTMemberUser? null : Strings.CancelPlanSubHeading;
            this.CancelPlanDialog.ConfirmMessageDescription2 = Strings.CancelPlanInfoText;
        }

    }
}
