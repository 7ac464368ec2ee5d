/*
 * Holds the client's observable state (app and sync state, device status, users, plan, sync error
 * and the tray notification collection) and derives UI flags and tray toasts from it. The
 * constructor wires ReactiveUI pipelines. Changes in device status, allowed space, users info, the
 * unlimited-plan flag and the sync error feed CheckIfStorageFull, whose result adds or removes the
 * cloud-full toast. Sync state changes add or remove the paused toast, and CanPause and
 * CanOpenSettings are recomputed from sync state, notifications and onboarding status. Update
 * merges user info using the current plan's quota, and Reset restores defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.Models
{
    public class ClientStatus : ReactiveObject, Splat.IEnableLogger
    {
        private readonly UserSettings _userSettings;
        private DeviceStatus _deviceStatus;
        /// <summary>
        /// Starts as an empty instance so IsOwner, OwnerName and the storage-full pipeline have an
        /// object to read before UsersInfo is first assigned.
        /// </summary>
        private UsersInfo _usersInfo = new UsersInfo();
        private SyncError _syncStateError;
        /// <summary>
        /// Mutated in place by Update rather than replaced, and the storage-full pipeline watches
        /// its AllowedSpace directly.
        /// </summary>
        private UserInfo _userInfo = new UserInfo();
        private AppStates _currentAppState;
        private SyncStates _currentSyncState;
        private IStoragePlan _currentPlanInfo;
        private bool _isMemberManagementEnabled;
        private SysTrayNotifications _sysTrayNotifications;
        private RestoreResult _restoreResult;
        private bool _canPause;
        private bool _canOpenSettings;
        private bool _vfsInitialized;
        private int _vfsInitializationAttempts;
        private bool _isSettingsEnabled;
        private bool _isStorageFull;

        public ClientStatus(UserSettings userSettings, ClientInfo clientInfo)
        {
            _userSettings = userSettings;
            _currentPlanInfo = StoragePlan.Empty;
            _syncStateError = SyncError.None;
            SysTrayNotifications = new SysTrayNotifications(userSettings);
            // The five values are repacked into a value tuple so DistinctUntilChanged compares
            // them by value and skips re-evaluation when nothing changed. CheckIfStorageFull runs
            // inside Select, so it sets IsStorageFull before the switch to the main scheduler.
            this.WhenAnyValue(
                x => x.DeviceStatus,
                x => x._userInfo.AllowedSpace,
                x => x.UsersInfo,
                x => x.CurrentPlanInfo.IsUnlimited,
                x => x.SyncStateError).Select(
                    x => (x.Item1, x.Item2, x.Item3, x.Item4, x.Item5))
                .DistinctUntilChanged()
                .Select(CheckIfStorageFull)
                .ObserveOnMainScheduler()
                .Subscribe(x => SetSysTrayToastNotification(x));

            this.WhenAnyValue(x => x.CurrentSyncState)
                .ObserveOnMainScheduler()
                .Subscribe(currState =>
                {
                    if (currState == SyncStates.Paused)
                    {
                        var notification = SysTrayToastNotification.Create(SysTrayToastNotification.SyncPaused);
                        // DeviceStatus is read once when the pause happens. A later device status
                        // change does not update this flag.
                        notification.AddProperty("ShowWarningIcon", DeviceStatus != DeviceStatus.Normal);
                        SysTrayNotifications.Show(notification);
                    }
                    else if (SysTrayNotifications.Any(x => x == SysTrayToastNotification.SyncPaused))
                    {
                        SysTrayNotifications.Remove(SysTrayToastNotification.SyncPaused);
                    }
                });

            // HighPriorityNotification only acts as a trigger here. The upload-limit check scans
            // the whole notification collection, so a daily-limit toast anywhere in it blocks
            // pausing.
            this.WhenAnyValue(x => x.CurrentSyncState,
                    x => x.SysTrayNotifications.HighPriorityNotification,
                    x => x._userSettings.OnBoardingStatus)
                .ObserveOnMainScheduler()
                .Subscribe(x =>
                {
                    var state = x.Item1;
                    var onBoardingStatus = x.Item3;
                    var hasUploadLimitBreached = _sysTrayNotifications.Any(n => n == SysTrayToastNotification.DailyUploadLimitBreached);

                    this.Log().Debug($"currState {state} toasts.HasUploadLimitBreached {hasUploadLimitBreached}");
                    // Example: a pausable state, no daily-limit toast and completed onboarding
                    // give true. Any one of the three failing gives false.
                    CanPause = state.CanPause() && hasUploadLimitBreached == false && onBoardingStatus.IsCompleted();
                });

            this.WhenAnyValue(
                    x => x._userSettings.OnBoardingStatus,
                    x => x.IsSettingsEnabled,
                    x => x.SysTrayNotifications.HighPriorityNotification,
                    x => x.CurrentSyncState)
                .DistinctUntilChanged()
                .ObserveOnMainScheduler()
                .Subscribe(x =>
                {
                    var onBoardingStatus = x.Item1;
                    var isSetSettingsEnabled = x.Item2;
                    // Only the current high-priority notification is compared, so a no-internet
                    // toast that is not the top priority does not block settings.
                    var isNoInternetConnection = x.Item3 == SysTrayToastNotification.NoInternetConnection;
                    var isBackTracking = x.Item4.IsBackTracking();
                    CanOpenSettings = onBoardingStatus.IsCompleted() && isSetSettingsEnabled && !isNoInternetConnection && !isBackTracking;
                });
            // Cloud-full errors are filtered out because the storage-full pipeline already shows
            // or removes the CloudIsFull toast. WhenAnyValue also emits the current value on
            // subscription, so the initial SyncError.None passes through here as well.
            this.WhenAnyValue(x => x.SyncStateError)
                .Where(x => !x.IsCloudFull)
                .ObserveOnMainScheduler()
                .Subscribe(x => SysTrayNotifications.Show(x.ToastNotification));

            // Written to the field after the subscriptions, so no change notification is raised
            // for Init. The pipelines saw the enum's default value on subscription.
            _currentSyncState = SyncStates.Init;

            // The beta features value is turned into a string and parsed back into the enum by
            // SetBetaFeatures.
            SetBetaFeatures(clientInfo.BetaFeaturesValue.ToString());
        }

        public Exception LastError { get; set; }
        public bool IsOwner => _usersInfo.IsOwner;
        /// <summary>
        /// Falls back to an empty string when there is no owner or the owner has no attributes.
        /// </summary>
        public string OwnerName => _usersInfo.Owner?.Attributes?.DisplayName ?? string.Empty;

        public AppStates CurrentAppState
        {
            get { return _currentAppState; }
            set { this.RaiseAndSetIfChanged(ref _currentAppState, value); }
        }

        public SyncStates CurrentSyncState
        {
            get { return _currentSyncState; }
            set { this.RaiseAndSetIfChanged(ref _currentSyncState, value); }
        }
        public DeviceStatus DeviceStatus
        {
            get { return _deviceStatus; }
            // Unlike the other setters, this raises a notification on every assignment, even with
            // an equal value. The storage-full pipeline's DistinctUntilChanged still drops an
            // unchanged tuple.
            set { _deviceStatus = value; this.RaisePropertyChanged(nameof(DeviceStatus)); }
        }
        public SyncError SyncStateError
        {
            get { return _syncStateError; }
            set { this.RaiseAndSetIfChanged(ref _syncStateError, value); }
        }
        public IStoragePlan CurrentPlanInfo
        {
            get { return _currentPlanInfo; }
            set { this.RaiseAndSetIfChanged(ref _currentPlanInfo, value); }
        }
        public bool IsMemberManagementEnabled
        {
            get { return _isMemberManagementEnabled; }
            set { this.RaiseAndSetIfChanged(ref _isMemberManagementEnabled, value); }
        }
        public UsersInfo UsersInfo
        {
            get { return _usersInfo; }
            set { this.RaiseAndSetIfChanged(ref _usersInfo, value); }
        }
        public UserInfo UserInfo
        {
            get { return _userInfo; }
            // Only Reset replaces this object. Update changes its contents instead.
            private set { this.RaiseAndSetIfChanged(ref _userInfo, value); }
        }
        public SysTrayNotifications SysTrayNotifications
        {
            get { return _sysTrayNotifications; }
            set { this.RaiseAndSetIfChanged(ref _sysTrayNotifications, value); }
        }
        public RestoreResult RestoreResult
        {
            get { return _restoreResult; }
            set { this.RaiseAndSetIfChanged(ref _restoreResult, value); }
        }
        public bool CanPause
        {
            get { return _canPause; }
            set { this.RaiseAndSetIfChanged(ref _canPause, value); }
        }
        public bool CanOpenSettings
        {
            get { return _canOpenSettings; }
            set { this.RaiseAndSetIfChanged(ref _canOpenSettings, value); }
        }

        /// <summary> Is the VFS initialized? </summary>
        public bool VfsInitialized
        {
            get { return _vfsInitialized; }
            set { this.RaiseAndSetIfChanged(ref _vfsInitialized, value); }
        }
        /// <summary> Keeps track of the number of set up attempts </summary>
        internal int VfsInitializationAttempts
        {
            get { return _vfsInitializationAttempts; }
            set { this.RaiseAndSetIfChanged(ref _vfsInitializationAttempts, value); }
        }
        /// <summary> Allows users to open settings. </summary>
        internal bool IsSettingsEnabled
        {
            get { return _isSettingsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _isSettingsEnabled, value); }
        }
        public bool IsStorageFull
        {
            get { return _isStorageFull; }
            private set { this.RaiseAndSetIfChanged(ref _isStorageFull, value); }
        }
        internal string ApmKey { get; set; }
        public BetaFeatures BetaFeatures { get; private set; }
        public void SetBetaFeatures(string features)
        {
            // Null or empty input gives None. Other input goes to Enum.Parse, which throws
            // ArgumentException for a name the enum does not define.
            if (String.IsNullOrEmpty(features))
            {
                BetaFeatures = BetaFeatures.None;
                return;
            }
            BetaFeatures = (BetaFeatures)Enum.Parse(typeof(BetaFeatures), features);
            return;
        }
        public void Update(IUserInfo info)
        {
            // The quota comes from CurrentPlanInfo at call time, so the plan must be set first.
            // Before that, the quota of StoragePlan.Empty is used.
            _userInfo.Update(info, CurrentPlanInfo.Quota);
        }
        public void Reset()
        {
            // The plan, restore result and device status are written to their fields, so they
            // raise no change notifications. The other values go through their setters and
            // re-trigger the pipelines that watch them.
            _currentPlanInfo = StoragePlan.Empty;
            UsersInfo = new UsersInfo();
            UserInfo = new UserInfo();
            _restoreResult = null;
            SyncStateError = SyncError.None;
            SysTrayNotifications.Reset();
            _deviceStatus = DeviceStatus.Normal;
            VfsInitialized = false;
            IsSettingsEnabled = false;
        }

        public void Load()
        {
            SysTrayNotifications.Load();
        }

        /// <summary> Checks if the storage is full and updates IsStorageFull </summary>
        private bool CheckIfStorageFull((DeviceStatus Item1, long Item2, UsersInfo Item3, bool Item4, SyncError Item5) info)
        {
            // An unlimited plan is never treated as full, whatever the usage or sync error.
            if (info.Item4) { IsStorageFull = false; return false; }

            var usages = info.Item3.Usages;

            // The storage counts as full when the device is ready, allowed space and total usage
            // are both nonzero and StorageBarHelper.CheckIfEqual matches them, or whenever the
            // sync error reports the cloud as full. Example: with allowed space 0, only the
            // cloud-full error can make it full.
            if (((info.Item1.IsReady()
                && info.Item2 != 0
                && usages.Sum(d => d) != 0
                && StorageBarHelper.CheckIfEqual(info.Item2, usages.Sum(d => d)))) || info.Item5.IsCloudFull)
            {
                this.Log().Info($"Usage exceeded AllowedSpace. Setting IsStorageFull ", GetType().Name);
                IsStorageFull = true;
                return true;
            }

            IsStorageFull = false;
            return false;
        }

        /// <summary> 
        /// Shows the cloud full notification, or removes it when the storage is no longer full.
        /// </summary>
        private bool SetSysTrayToastNotification(bool isCloudFull)
        {
            if (isCloudFull)
            {
                var notification = SysTrayToastNotification.Create(SysTrayToastNotification.CloudIsFull);
                // Carries the owner flag as read when the toast is shown.
                notification.AddProperty("IsOwner", _usersInfo.IsOwner);
                SysTrayNotifications.Show(notification);
            }
            else if (SysTrayNotifications.Any(x => x == SysTrayToastNotification.CloudIsFull))
            {
                // Removal happens only when a cloud-full toast is present, so a not-full result
                // with no such toast changes nothing.
                SysTrayNotifications.Remove(SysTrayToastNotification.CloudIsFull);
            }
            return false;
        }
    }
}
