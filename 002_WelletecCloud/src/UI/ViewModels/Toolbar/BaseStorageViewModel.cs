/*
 * Backs the toolbar's storage tab. At construction it reads the current plan and the client's user
 * info once, and fills bindable texts for the plan name, remaining and used space, per-member
 * usage and seat counts. A derived IsBackedUp flag is kept live from the sync state and the
 * pending transfer count. That flag gates Change plan: when it is false, the command shows a
 * storage-tab error notification instead. Both Change plan and Manage members close the toolbar
 * and any open backtrack window before opening their next screen.
 */
using Welletec.Cloud.UI.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.CrossCutting;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.SharedModel;
using Splat;
using System.Security.Principal;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class BaseStorageViewModel : BaseViewModel
    {
        protected readonly IStoragePlanProvider _storagePlanProvider;
        protected readonly IInviteService _inviteService;
        protected readonly SyncDataContext _syncDataContext;
        protected readonly SharedModel.ToolbarManager _toolbarManager;
        protected readonly AppSettings _appSettings;
        protected readonly IWindowViewManager _vmWindowManager;

        private readonly AppDataContext _context;
        /// <summary>
        /// Output of the sync-state pipeline built in the constructor, read through IsBackedUp.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isBackedUp;

        #region Private fields

        private bool _isUnlimitedStorage;
        private string _planName;
        private string _planDescription;
        private string _availableStorage;
        private Dictionary<string, double> _storageAllocationMemberwiseList;
        private string _membersInPlan;
        private string _remainingSeats;
        private double _totalStorage;
        private bool _canUserChangePlan;
        private string _usedStorage;

        #endregion

        public bool IsUnlimitedStorage
        {
            get { return _isUnlimitedStorage; }
            set { this.RaiseAndSetIfChanged(ref _isUnlimitedStorage, value); }
        }
        
        public string PlanName
        {
            get { return _planName; }
            set { this.RaiseAndSetIfChanged(ref _planName, value); }
        }

        public string PlanDescription
        {
            get { return _planDescription; }
            set { this.RaiseAndSetIfChanged(ref _planDescription, value); }
        }

        public string AvailableStorage
        {
            get { return _availableStorage; }
            set { this.RaiseAndSetIfChanged(ref _availableStorage, value); }
        }

        public Dictionary<string, double> StorageAllocationMemberwiseList
        {
            get { return _storageAllocationMemberwiseList; }
            set
            {
                // AllocationSizeMemberwiseList has no field of its own, so it is raised here too
                // to keep views bound to it in step.
                this.RaiseAndSetIfChanged(ref _storageAllocationMemberwiseList, value);
                this.RaisePropertyChanged(nameof(AllocationSizeMemberwiseList));
            }
        }

        public List<double> AllocationSizeMemberwiseList
        {
            get
            {
                // Returns a fresh copy of the dictionary's values in their enumeration order on
                // every read, or an empty list when the dictionary is null.
                return StorageAllocationMemberwiseList == null ? new List<double>() : new List<double>(StorageAllocationMemberwiseList.Values);
            }
        }

        public string MembersInPlan
        {
            get { return _membersInPlan; }
            set { this.RaiseAndSetIfChanged(ref _membersInPlan, value); }
        }

        public string RemainingSeats
        {
            get { return _remainingSeats; }
            set { this.RaiseAndSetIfChanged(ref _remainingSeats, value); }
        }

        public double TotalStorage
        {
            get
            {
                return _totalStorage;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _totalStorage, value);
            }
        }

        public bool CanUserChangePlan
        {
            get { return _canUserChangePlan; }
            set { this.RaiseAndSetIfChanged(ref _canUserChangePlan, value); }
        }

        public string UsedStorage
        {
            get { return _usedStorage; }
            set { this.RaiseAndSetIfChanged(ref _usedStorage, value); }
        }

        #region Commands

        public ReactiveCommand<Unit, Unit> ManageMembersCommand { get; }
        public ReactiveCommand<Unit, Unit> ChangePlanCommand { get; }

        
        #endregion

        public bool IsOwner
        {
            get
            {
                // Read live from client status on every access; it raises no change notification
                // of its own.
                return _syncDataContext.AppDataContext.ClientStatus.IsOwner;
            }
        }

        public bool IsBackedUp => _isBackedUp.Value;

        /// <summary>
        /// Holds the IsBackedUp pipeline subscription created in the constructor.
        /// </summary>
        readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public BaseStorageViewModel(
            SyncDataContext syncDataContext,
            AppSettings appSettings,
            IStoragePlanProvider storagePlanProvider,
            IInviteService inviteService,
            SharedModel.ToolbarManager toolbarManager,
            IWindowViewManager vmWindowManager)
        {
            _appSettings = appSettings;
            _syncDataContext = syncDataContext;
            _storagePlanProvider = storagePlanProvider;
            _inviteService = inviteService;
            _toolbarManager = toolbarManager;
            _vmWindowManager = vmWindowManager;
            _context = syncDataContext.AppDataContext;

            // Change notifications for IsBackedUp are delivered on the UI thread.
            var scheduler = RxApp.MainThreadScheduler;

            // Recomputes when either the sync state or the total transfer count changes, and
            // starts at false until the first value arrives. Consecutive equal results are
            // dropped.
            this.WhenAnyValue(
                x => x._context.ClientStatus.CurrentSyncState,
                x => x._syncDataContext.SyncProgress.TotalTransfers,
                (state, transfers) =>
                {
                    // NotEnoughStorage, NotConnected, Disabled and Paused count as backed up.
                    // LoggedOut counts only with no pending transfers: with 3 transfers it gives
                    // false, with 0 it gives true. Any state not listed gives false.
                    switch (state)
                    {
                        case SyncStates.NotEnoughStorage:
                        case SyncStates.NotConnected:
                        case SyncStates.Disabled:
                        case SyncStates.Paused:
                            return true;
                        case SyncStates.LoggedOut:
                            return transfers == 0;
                    }
                    return false;
                })
                .DistinctUntilChanged()
                .ToProperty(this, x => x.IsBackedUp, out _isBackedUp, false, scheduler).DisposeWith(_subscriptions);

            // This is a one-time snapshot: the storage texts are not refreshed when the plan or
            // user info changes later.
            InitializeStorageData();

            // Both commands are created without a can-execute condition; the backed-up check
            // happens inside OnChangePlan.
            ChangePlanCommand = ReactiveCommand.Create(OnChangePlan);

            ManageMembersCommand = ReactiveCommand.Create(ManageMembers);
        }

        private void InitializeStorageData()
        {
            var cs = _syncDataContext.AppDataContext.ClientStatus;

            IsUnlimitedStorage = _storagePlanProvider.CurrentUserPlan.IsUnlimited;
            PlanName = _storagePlanProvider.CurrentUserPlan.Name;
            PlanDescription = _storagePlanProvider.CurrentUserPlan.Notes;
            // Zero or negative free space shows the storage-full text instead of a size, so 0
            // bytes gives StorageFullText.
            if (cs.UserInfo.FreeSpace > 0)
            {
                AvailableStorage = $"{ByteSizeHelper.HumanizeByte(DecimalPlaces.TwoDecimal, cs.UserInfo.FreeSpace)} {Strings.RemainingText}";
            }
            else
            {
                AvailableStorage = Strings.StorageFullText;
            }
            // TotalStorage must be assigned before UsedStorage, which reads it for the
            // limited-plan label.
            TotalStorage = cs.UserInfo.AllowedSpace;
            
            // The unlimited check here reads the client's CurrentPlanInfo. Unlimited plans show
            // only the used amount with one decimal, and other plans get the helper's
            // used-of-total label.
            UsedStorage = cs.CurrentPlanInfo.IsUnlimited ? string.Format(Strings.StorageBarUnlimitedPlanRightText, StorageBarHelper.ToHumaizedString(DecimalPlaces.OneDecimal, cs.UserInfo.TotalUsedSpace)) : StorageBarHelper.GetRightLabelText(cs.UserInfo.TotalUsedSpace, TotalStorage, true);
            CanUserChangePlan = _storagePlanProvider.CanUserChangePlan;
            var userInfo = _syncDataContext.AppDataContext.ClientStatus.UserInfo;
            // Space used by others is total minus personal: a total of 10 GB with 4 GB personal
            // gives a 6 GB Members slice. At zero or below, only the You entry is kept.
            var otherUserUsedSpace = userInfo.TotalUsedSpace - userInfo.PersonalUsedSpace;
            if (otherUserUsedSpace > 0)
            {
                StorageAllocationMemberwiseList = new Dictionary<string, double>
                {
                    { Strings.SettingsMyAccountYouText, userInfo.PersonalUsedSpace },
                    { Strings.SettingsMyAccountMembersText, otherUserUsedSpace }
                };
            }
            else
            {
                StorageAllocationMemberwiseList = new Dictionary<string, double>
                {
                    { Strings.SettingsMyAccountYouText, userInfo.PersonalUsedSpace }
                };
            }
            // When member management is off, MembersInPlan and RemainingSeats stay null.
            if (_syncDataContext.AppDataContext.ClientStatus.IsMemberManagementEnabled)
            {
                var usersInfo = _syncDataContext.AppDataContext.ClientStatus.UsersInfo;
                // Invited members take seats as well as accepted ones. For example, 2 accepted
                // plus 1 invited with MaxUsersInPlan 5 gives 3 members and 2 remaining seats.
                var members = usersInfo.AcceptedMembers.Count + usersInfo.InvitedMembers.Count;
                var remainingSeats = _appSettings.MaxUsersInPlan - members;
                // The singular texts are used only for exactly one; zero or a negative remaining
                // count uses the plural text.
                MembersInPlan = members == 1 ? string.Format(Strings.SettingsUserMgmtStorageBarDownTextSingular, 1) : string.Format(Strings.SettingsUserMgmtStorageBarDownText, members);
                RemainingSeats = remainingSeats == 1 ? string.Format(Strings.SettingsUserMgmtRemainingSeatsSingular, 1) : string.Format(Strings.SettingsUserMgmtRemainingSeats, remainingSeats);
            }
        }

        /// <summary>
        /// Being async void, the command returns at the first await and does not wait for the plans
        /// screen to finish.
        /// </summary>
        private async void OnChangePlan()
        {
            // Any earlier error is removed first, so each attempt starts without a previous one
            // showing.
            _context.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.StorageTabErrorNotification);

            if (!IsBackedUp)
            {
                _context.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.StorageTabErrorNotification);
                return;
            }

            // The toolbar and backtrack window are closed only after the backed-up check passes.
            _toolbarManager.CloseToolbar();
            CloseBacktrackWindow();
            await _storagePlanProvider.PresentPlansForChangePlanAsync();
        }

        private void ManageMembers()
        {
            _toolbarManager.CloseToolbar();
            CloseBacktrackWindow();
            _vmWindowManager.DisplayConductorViewFor<SettingsViewModel, UI.ViewModels.UserManagementViewModel>();
        }

        /// <summary>
        /// If a backtrack window is open, it is closed and the app status is set to leaving
        /// backtrack mode; otherwise nothing changes.
        /// </summary>
        private void CloseBacktrackWindow()
        {
            if (_vmWindowManager.IsWindowActive<BacktrackViewModel>())
            {
                _vmWindowManager.TryCloseConductor<BacktrackViewModel>();
                _context.AppStatus.BacktrackMode = BacktrackMode.Leaving;
            }
        }
    }

    /// <summary>
    /// Adds no members and only forwards its dependencies to the base constructor, as do the two
    /// classes below it.
    /// </summary>
    public class NonVDriveStorageViewModel(SyncDataContext syncDataContext, AppSettings appSettings, IStoragePlanProvider plansProvider, IInviteService inviteService, ToolbarManager toolbarManager, IWindowViewManager vmWindowManager)
        : BaseStorageViewModel(syncDataContext, appSettings, plansProvider, inviteService, toolbarManager, vmWindowManager);

    public class NonShareableStorageViewModel(SyncDataContext syncDataContext, AppSettings appSettings, IStoragePlanProvider plansProvider, IInviteService inviteService, ToolbarManager toolbarManager, IWindowViewManager vmWindowManager)
        : BaseStorageViewModel(syncDataContext, appSettings, plansProvider, inviteService, toolbarManager, vmWindowManager);

    public class ShareableStorageViewModel(SyncDataContext syncDataContext, AppSettings appSettings, IStoragePlanProvider plansProvider, IInviteService inviteService, ToolbarManager toolbarManager, IWindowViewManager vmWindowManager)
        : BaseStorageViewModel(syncDataContext, appSettings, plansProvider, inviteService, toolbarManager, vmWindowManager);
}
