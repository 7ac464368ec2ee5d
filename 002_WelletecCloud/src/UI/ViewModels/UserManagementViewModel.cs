/*
 * Drives a user-management screen for a shared storage plan. It loads the plan's members and
 * pending invites from IInviteService, shows them as a bound list with storage and seat summaries,
 * and runs invite, resend, cancel and remove flows behind ReactiveUI commands. Most flows follow
 * one pattern: spinner on, service call, toast fields filled, member list refetched through
 * FetchUserList on success, metrics event ended or errored, then spinner off and toast shown in a
 * finally. Destructive actions first stage a selected user and set one of two mode flags, and
 * ConfirmDialog then picks the operation from those flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;

namespace Welletec.Cloud.UI.ViewModels;

/// <summary>
/// Implements INotifyDataErrorInfo itself, so the view reads per-field validation messages through
/// GetErrors and listens to ErrorsChanged, while HasErrors also feeds the send command's
/// can-execute rule.
/// </summary>
public class UserManagementViewModel : ReactiveViewModel, INotifyDataErrorInfo, IEnableLogger, IEnableMetricsEventManager
{
    private readonly SyncDataContext _syncContext;
    private readonly IInviteService _inviteService;
    private readonly IStoragePlanProvider _planProvider;
    private CancellationToken _cancellationToken;
    private readonly AppSettings _appSettings;
    private ToastNotificationType _toastMsgType;
    private string _toastMsgTitle;
    private string _remainingSeats;
    private bool _showStorageBar;
    private string _toastMsgDesc;
    private string _membersInPlan;
    private bool _showToastNotification;
    /// <summary>
    /// Mutable source of the member rows. Every refresh replaces its whole content, and
    /// _userMgmtList is the read-only view the constructor binds to it.
    /// </summary>
    private SourceList<User> _userMgmtSourceList;
    private ReadOnlyObservableCollection<User> _userMgmtList;
    private List<double> _storageAllocationList;
    private Dictionary<string, double> _storageAllocationMemberwiseList;
    private string _displayUserName;
    private string _userPhoneNumber;
    private string _userEmail;
    private bool _isInviteUserVisible;
    private bool _isInviteVisible;
    private bool _isPhoneNumberSelected;
    private double _totalStorage;
    private bool _showConfirmDialog;
    private bool _isSubControlVisible;
    private string _confirmMessageTitle;
    private string _confirmMessageSubTitle;
    private string _confirmMessageDescription;
    private string _confirmCommandText;
    private string _cancelCommandText;
    private User _selectedUser;
    /// <summary>
    /// Mode flags read by ConfirmDialog, CancelDialog and the confirm-dialog watcher. Every method
    /// that sets one also sets the other, so at most one is true at a time.
    /// </summary>
    private bool _isCancelInvite;
    private bool _isRemoveInvite;
    private bool _isUnlimitedStorage;
    private bool _isSendInviteEnable;
    private ObservableAsPropertyHelper<string> _storageBarLeftLabelText;
    private ObservableAsPropertyHelper<string> _storageBarRightLabelText;
    private readonly ObservableAsPropertyHelper<long> _usedStorage;
    private User _selectedWirelessMemberToAdd;
    private readonly CompositeDisposable _subscriptions = new();
    private bool _hasErrors;
    private bool _showAddMemberDialog;
    private ObservableCollection<User> _wirelessMembers;
    private bool _showAddMemberConfirmDialog;
    private bool _showRemoveMemberConfirmDialog;
    private bool _showEmailInviteMemberDialog;
    private bool _isLostFocusOrKeyUpOnNickName;
    private bool _isLostFocusOrKeyUpOnEmail;

    /// <summary>
    /// Maps a property name to its validation messages. A key exists only while that property has
    /// at least one message, which is exactly what HasErrors tests.
    /// </summary>
    private readonly Dictionary<string, List<string>> _errorsByPropertyName = new();
    public ReactiveCommand<Unit, Unit> SendInviteCommand { get; }
    public ReactiveCommand<Unit, Unit> ValidateDisplayNameCommand { get; }
    public ReactiveCommand<Unit, Unit> ValidatePhoneNumberCommand { get; }
    public ReactiveCommand<Unit, Unit> ValidateEmailCommand { get; }
    public ReactiveCommand<Unit, Unit> InviteUserCommand { get; }
    public ReactiveCommand<Unit, Unit> InviteUserCloseCommand { get; }
    public ReactiveCommand<User, Unit> CancelInviteCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<User, Unit> RemoveInviteCommand { get; }
    public ReactiveCommand<User, Unit> ResendInviteCommand { get; }
    public ReactiveCommand<Unit, Unit> AddMemberPlanCommand { get; }
    public ReactiveCommand<User, Unit> AddWirelessMemberCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmAddMemberCommand { get; }
    public ReactiveCommand<User, Unit> RemoveMemberInviteCommand { get; }
    public ReactiveCommand<User, Unit> CancelMemberInviteCommand { get; }
    public ReactiveCommand<Unit, Unit> EmailInviteMemberCommand { get; }
    public ReactiveCommand<Unit, Unit> AddWirelessMembersCloseCommand { get; }
    public ReactiveCommand<Unit, Unit> AddWirelessMemberCancelCommand { get; }

    public User SelectedUser
    {
        get => _selectedUser;
        set => this.RaiseAndSetIfChanged(ref _selectedUser, value);
    }

    public ReadOnlyObservableCollection<User> UserList => _userMgmtList;

    public double TotalStorage
    {
        get => _totalStorage;
        set => this.RaiseAndSetIfChanged(ref _totalStorage, value);
    }

    public List<double> StorageAllocationList
    {
        get => _storageAllocationList;
        set => this.RaiseAndSetIfChanged(ref _storageAllocationList, value);
    }

    public Dictionary<string, double> StorageAllocationMemberwiseList
    {
        get => _storageAllocationMemberwiseList;
        // Raises a second notification because AllocationSizeMemberwiseList is computed from this
        // dictionary and has no setter of its own.
        set
        {
            this.RaiseAndSetIfChanged(ref _storageAllocationMemberwiseList, value);
            this.RaisePropertyChanged(nameof(AllocationSizeMemberwiseList));
        }
    }

    /// <summary>
    /// Builds a fresh list on every read from the dictionary's values, in its enumeration order, so
    /// {You: 3.0, Members: 1.5} yields [3.0, 1.5]. Before any dictionary is assigned it returns an
    /// empty list instead of null.
    /// </summary>
    public List<double> AllocationSizeMemberwiseList
    {
        get
        {
            if (StorageAllocationMemberwiseList == null)
            {
                return new List<double>();
            }
            else
            {
                return new List<double>(StorageAllocationMemberwiseList.Values);
            }
        }
    }

    public string MembersInPlan
    {
        get => _membersInPlan;
        set => this.RaiseAndSetIfChanged(ref _membersInPlan, value);
    }

    public string RemainingSeats
    {
        get => _remainingSeats;
        set => this.RaiseAndSetIfChanged(ref _remainingSeats, value);
    }

    public bool ShowStorageBar
    {
        get => _showStorageBar;
        set => this.RaiseAndSetIfChanged(ref _showStorageBar, value);
    }

    public ToastNotificationType ToastMsgType
    {
        get => _toastMsgType;
        set => this.RaiseAndSetIfChanged(ref _toastMsgType, value);
    }

    public string ToastMsgTitle
    {
        get => _toastMsgTitle;
        set => this.RaiseAndSetIfChanged(ref _toastMsgTitle, value);
    }

    public string ToastMsgDesc
    {
        get => _toastMsgDesc;
        set => this.RaiseAndSetIfChanged(ref _toastMsgDesc, value);
    }

    public bool ShowToastNotification
    {
        get => _showToastNotification;
        set => this.RaiseAndSetIfChanged(ref _showToastNotification, value);
    }

    public string DisplayUserName
    {
        get => _displayUserName;
        set => this.RaiseAndSetIfChanged(ref _displayUserName, value);
    }


    public string UserEmail
    {
        get => _userEmail;
        set => this.RaiseAndSetIfChanged(ref _userEmail, value);
    }

    public bool IsInviteUserVisible
    {
        get => _isInviteUserVisible;
        set => this.RaiseAndSetIfChanged(ref _isInviteUserVisible, value);
    }

    public bool IsInviteVisible 
    {
        get => _isInviteVisible; 
        set => this.RaiseAndSetIfChanged(ref _isInviteVisible, value); 
    }

    public bool IsSendInviteEnable
    {
        get => _isSendInviteEnable;
        set => this.RaiseAndSetIfChanged(ref _isSendInviteEnable, value);
    }

    public bool IsPhoneNumberSelected
    {
        get => _isPhoneNumberSelected;
        // Every assignment clears all three input fields and their errors, even when the value
        // does not change, so switching between phone and email mode always starts from an empty
        // form. Callers that want prefilled fields must set them after this setter.
        set
        {
            ClearErrors(nameof(DisplayUserName));
            ClearErrors(nameof(UserEmail));
            ClearErrors(nameof(UserPhoneNumber));
            DisplayUserName = "";
            UserEmail = "";
            UserPhoneNumber = "";
            this.RaiseAndSetIfChanged(ref _isPhoneNumberSelected, value);
        }
    }

    public string UserPhoneNumber
    {
        get => _userPhoneNumber;
        set => this.RaiseAndSetIfChanged(ref _userPhoneNumber, value);
    }

    public bool IsUnlimitedStorage
    {
        get => _isUnlimitedStorage;
        set => this.RaiseAndSetIfChanged(ref _isUnlimitedStorage, value);
    }

    public bool ShowConfirmDialog
    {
        get => _showConfirmDialog;
        set => this.RaiseAndSetIfChanged(ref _showConfirmDialog, value);
    }

    public bool IsSubControlVisible
    {
        get => _isSubControlVisible;
        set => this.RaiseAndSetIfChanged(ref _isSubControlVisible, value);
    }

    public string ConfirmMessageTitle
    {
        get => _confirmMessageTitle;
        set => this.RaiseAndSetIfChanged(ref _confirmMessageTitle, value);
    }

    public string ConfirmMessageSubTitle
    {
        get => _confirmMessageSubTitle;
        set => this.RaiseAndSetIfChanged(ref _confirmMessageSubTitle, value);
    }

    public string ConfirmMessageDescription
    {
        get => _confirmMessageDescription;
        set => this.RaiseAndSetIfChanged(ref _confirmMessageDescription, value);
    }

    public string ConfirmCommandText
    {
        get => _confirmCommandText;
        set => this.RaiseAndSetIfChanged(ref _confirmCommandText, value);
    }

    public string CancelCommandText
    {
        get => _cancelCommandText;
        set => this.RaiseAndSetIfChanged(ref _cancelCommandText, value);
    }

    public string StorageBarRightLabelText => _storageBarRightLabelText.Value;

    public string StorageBarLeftLabelText => _storageBarLeftLabelText.Value;

    public long UsedStorage => _usedStorage.Value;

    public bool ShowAddMemberDialog
    {
        get => _showAddMemberDialog;
        set => this.RaiseAndSetIfChanged(ref _showAddMemberDialog, value);
    }

    public bool ShowRemoveMemberConfirmDialog
    {
        get => _showRemoveMemberConfirmDialog;
        set => this.RaiseAndSetIfChanged(ref _showRemoveMemberConfirmDialog, value);
    }

    public bool ShowAddMemberConfirmDialog
    {
        get => _showAddMemberConfirmDialog;
        set => this.RaiseAndSetIfChanged(ref _showAddMemberConfirmDialog, value);
    }

    public ObservableCollection<User> WirelessMembers
    {
        get => _wirelessMembers;
        set => this.RaiseAndSetIfChanged(ref _wirelessMembers, value);
    }

    public User SelectedWirelessMemberToAdd
    {
        get => _selectedWirelessMemberToAdd;
        set => this.RaiseAndSetIfChanged(ref _selectedWirelessMemberToAdd, value);
    }

    public bool ShowEmailInviteMemberDialog
    {
        get => _showEmailInviteMemberDialog;
        set => this.RaiseAndSetIfChanged(ref _showEmailInviteMemberDialog, value);
    }

    public bool IsLostFocusOrKeyUpOnNickName
    {
        get => _isLostFocusOrKeyUpOnNickName;
        set => this.RaiseAndSetIfChanged(ref _isLostFocusOrKeyUpOnNickName, value);
    }

    public bool IsLostFocusOrKeyUpOnEmail
    {
        get => _isLostFocusOrKeyUpOnEmail;
        set => this.RaiseAndSetIfChanged(ref _isLostFocusOrKeyUpOnEmail, value);
    }

    /// <summary>
    /// Reads plan size and the unlimited flag once from the current client status. It wires the
    /// reactive pipelines, then creates the commands, so the can-execute observable exists before
    /// SendInviteCommand uses it.
    /// </summary>
    public UserManagementViewModel(SyncDataContext syncDataContext, IInviteService inviteService, AppSettings appSettings
        ,IStoragePlanProvider planProvider)
    {
        _syncContext = syncDataContext;
        _cancellationToken = _syncContext.LogInCancellationToken;
        _appSettings = appSettings;
        _planProvider = planProvider;
        _inviteService = inviteService;
        var status = _syncContext.AppDataContext.ClientStatus;

        TotalStorage = status.UserInfo.AllowedSpace;
        IsUnlimitedStorage = status.CurrentPlanInfo.IsUnlimited;

        _userMgmtSourceList = new SourceList<User>();
        // Null entries are filtered out before binding. Bind comes before ObserveOn, so
        // _userMgmtList is updated on whichever thread calls Edit on the source list.
        _userMgmtSourceList.Connect().Where(x => x != null)
                            .Bind(out _userMgmtList).ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe()
                            .DisposeWith(_subscriptions);

        // Recomputes the left storage-bar label from the current plan name each time that name
        // changes along the watched path.
        _storageBarLeftLabelText = this
            .WhenAnyValue(x => x._syncContext.AppDataContext.ClientStatus.CurrentPlanInfo.Name, planName => StorageBarHelper.GetLeftLabelPlanName(planName))
            .ToProperty(this, x => x.StorageBarLeftLabelText)
            .DisposeWith(_subscriptions);

        // For unlimited plans the right label shows only the used space, humanized to one decimal
        // place. Otherwise StorageBarHelper builds the text from used space against TotalStorage.
        _storageBarRightLabelText = this.WhenAnyValue(
                x => x._syncContext.AppDataContext.ClientStatus.CurrentPlanInfo.IsUnlimited,
                x => x._syncContext.AppDataContext.ClientStatus.UserInfo.TotalUsedSpace,
                x => x.TotalStorage,
                (isUnlimited, usedSpace, totalStorage) =>
                {
                    return isUnlimited ? 
                            string.Format(Strings.StorageBarUnlimitedPlanRightText, StorageBarHelper.ToHumaizedString(DecimalPlaces.OneDecimal, usedSpace)) : StorageBarHelper.GetRightLabelText(usedSpace, totalStorage, true);
                })
            .ToProperty(this, x => x.StorageBarRightLabelText)
            .DisposeWith(_subscriptions);

        // WhenAnyValue emits the current value on subscribe, so the handler also runs once at
        // construction. At that point _isCancelInvite is false, so nothing is recorded.
        this.WhenAnyValue(x => x.ShowConfirmDialog).ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(showConfirmDialog =>
                            {
                                OnShowConfirmDialogPropertyChange();
                            });

        _usedStorage = this
            .WhenAnyValue(x => x._syncContext.AppDataContext.ClientStatus.UserInfo.TotalUsedSpace)
            .ToProperty(this, x => x.UsedStorage)
            .DisposeWith(_subscriptions);

        StorageAllocationList = new();

        // Sending requires no validation errors, a non-empty display name, a non-empty phone
        // number or email depending on the mode, and IsSendInviteEnable. IsPhoneNumberSelected is
        // read directly rather than observed, so the rule is re-evaluated only when one of the
        // five watched values changes; changing the mode clears the fields, which triggers it.
        var canSendInvite = this.WhenAnyValue(x => x.HasErrors,
            x => x.DisplayUserName,
            x => x.UserPhoneNumber,
            x => x.UserEmail,
            x => x.IsSendInviteEnable,
            (hasErrors, displayUserName, userPhoneNumber, userEmail, isSendInviteEnable) =>
                !hasErrors && !string.IsNullOrEmpty(displayUserName) &&
                (IsPhoneNumberSelected ? !string.IsNullOrEmpty(userPhoneNumber) : 
                                            !string.IsNullOrEmpty(userEmail)) 
                                            && isSendInviteEnable);
        SendInviteCommand = ReactiveCommand.Create(SendInvite, canSendInvite);
        ValidateDisplayNameCommand = ReactiveCommand.Create(ValidateDisplayName);
        ValidatePhoneNumberCommand = ReactiveCommand.Create(ValidatePhoneNumber);
        ValidateEmailCommand = ReactiveCommand.Create(ValidateEmail);
        InviteUserCommand = ReactiveCommand.Create(InviteUser);
        InviteUserCloseCommand = ReactiveCommand.Create(InviteUserClose);
        CancelInviteCommand = ReactiveCommand.Create<User>(CancelInvite);
        CancelCommand = ReactiveCommand.Create(CancelDialog);
        ConfirmCommand = ReactiveCommand.Create(ConfirmDialog);
        RemoveInviteCommand = ReactiveCommand.Create<User>(RemoveInvite);
        ResendInviteCommand = ReactiveCommand.Create<User>(ResendInvite);
        AddMemberPlanCommand = ReactiveCommand.Create(OpenAddWirelesMemberPlanDialog);
        AddWirelessMemberCommand = ReactiveCommand.Create<User>(AddWirelessMember);
        ConfirmAddMemberCommand = ReactiveCommand.Create(ConfirmAddMember);
        RemoveMemberInviteCommand = ReactiveCommand.Create<User>(RemoveMemberInvite);
        CancelMemberInviteCommand = ReactiveCommand.Create<User>(OpenCancelMemberConfirmDialog);
        EmailInviteMemberCommand = ReactiveCommand.Create(OpenEmailInviteMemberPlanDialog);
        AddWirelessMembersCloseCommand = ReactiveCommand.Create(AddWirelessMembersClose);
        AddWirelessMemberCancelCommand = ReactiveCommand.Create(AddWirelessMemberCancel);

        // Assigned to the field rather than the property, so no change notification is raised. The
        // bar is hidden when the status already lists a NoInternetConnection tray notification.
        _showStorageBar = !status.SysTrayNotifications.Any(x => x == SysTrayToastNotification.NoInternetConnection);
        _wirelessMembers = new ObservableCollection<User>();
    }

    /// <summary>
    /// Reuses the phone-number invite path for a wireless member. IsPhoneNumberSelected is set
    /// first because its setter wipes the fields; the member's DisplayName is then used as both the
    /// phone number and the nickname.
    /// </summary>
    private void ConfirmAddMember()
    {
        if(_selectedWirelessMemberToAdd != null)
        {
            ShowAddMemberConfirmDialog = false;
            IsPhoneNumberSelected = true;
            UserPhoneNumber = SelectedWirelessMemberToAdd.DisplayName;
            DisplayUserName = SelectedWirelessMemberToAdd.DisplayName;
            // SendInvite is async void and returns at its first await, so the selection is cleared
            // while the invite may still be running.
            SendInvite();
            SelectedWirelessMemberToAdd = null;
        }
    }

    /// <summary>
    /// Moves from the member picker to the confirmation dialog, keeping the chosen member for
    /// ConfirmAddMember.
    /// </summary>
    private void AddWirelessMember(User selectedUser)
    {
        SelectedWirelessMemberToAdd = selectedUser;
        ShowAddMemberConfirmDialog = true;
        ShowAddMemberDialog = false;
    }

    /// <summary>
    /// Counts visits to this screen in the UserSettings metrics event, then loads the member list
    /// behind the global spinner. Any failure hides the spinner and shows a generic error toast
    /// instead of leaving it visible.
    /// </summary>
    protected override async void OnActivate()
    {
        try
        {
            base.OnActivate();

            var metricsEvent = this.GetStartEventInfo(MetricsEvent.UserSettings);

            // The stored count is incremented, or started at 1 when absent; for example, a stored
            // value of 2 becomes 3.
            var UserMgmtClicks = metricsEvent.AdditionalProperties.TryGetValue(MetricsEventProperties.USER_MANAGEMENT_CLICKS, out var count) ? Convert.ToInt32(count) + 1 : 1;
            metricsEvent.AddProperty(MetricsEventProperties.USER_MANAGEMENT_CLICKS, UserMgmtClicks);

            ShowGlobalSpinner(true);

            await FetchUserList();            

            ShowGlobalSpinner(false);
        }
        catch(Exception ex)
        {
            ShowGlobalSpinner(false);
            ToastMsgType = ToastNotificationType.Error;
            ToastMsgTitle = Strings.GenericErrorTitle;
            ToastMsgDesc = Strings.GenericErrorDescription;
            ShowToastNotification = true;

            this.Log().Error(ex, $"Exception occurred while fetching user list.");

        }
    }

    /// <summary>
    /// Thin wrappers that forward to the invite service and discard its boolean result, so callers
    /// get no success signal or toast.
    /// </summary>
    public async void SendInvite(AccountType accountType,
        string userId, string displayName, CancellationToken cancellationToken)
    {
        await _inviteService.SendInviteAsync(accountType, userId, displayName, cancellationToken);
    }

    public async void ResendInvite(AccountType accountType,
        string userId, string displayName, CancellationToken cancellationToken)
    {
        await _inviteService.ResendInviteAsync(accountType, userId, displayName, cancellationToken);
    }

    public async void CancelInvite(AccountType accountType,
        string userId, string displayName, CancellationToken cancellationToken)
    {
        await _inviteService.CancelInviteAsync(accountType, userId, displayName, cancellationToken);
    }

    /// <summary>
    /// Command entry point; the returned task is not awaited, and ResendInvite shows its own toast
    /// because fromInvite is false.
    /// </summary>
    private void ResendInvite(User selectedUser)
    {
        ResendInvite(selectedUser, false);
    }

    /// <summary>
    /// Resends an existing invite and fills the toast fields from the service result or from any
    /// exception. When fromInvite is true the toast is left hidden, because SendInvite shows it in
    /// its own finally after refreshing the list.
    /// </summary>
    private async Task ResendInvite(User selectedUser, bool fromInvite)
    {
        try
        {
            var resendResult = await _inviteService.ResendInviteAsync(selectedUser.AccountType, selectedUser.UserId,
                   selectedUser.Attributes.DisplayName,
                   _syncContext.LogInCancellationToken);
            if (resendResult)
            {
                ToastMsgType = ToastNotificationType.Success;
                ToastMsgTitle = Strings.SettingsUserMgmtInvitationReSend;
                ToastMsgDesc = string.Format(Strings.SettingsUserMgmtInviteSentDesc, selectedUser.UserId);
            }
            else
            {
                ToastMsgType = ToastNotificationType.Error;
                ToastMsgTitle = Strings.SettingsUserMgmtInvitationFailed;
                ToastMsgDesc = Strings.SsoWebViewErrorGeneric;
            }
        }
        catch (Exception ex)
        {
            ToastMsgType = ToastNotificationType.Error;
            ToastMsgTitle = Strings.SettingsUserMgmtInvitationFailed;
            ToastMsgDesc = Strings.SsoWebViewErrorGeneric;
            this.Log().Error(ex, Strings.SettingsUserMgmtInvitationFailed);
        }
        finally
        {
            if (!fromInvite)
            {
                ShowToastNotification = true;
            }
        }
    }

    /// <summary>
    /// Removes the user at once, without a confirmation step. The user is stored in the field
    /// directly, so SelectedUser raises no change notification.
    /// </summary>
    private async void RemoveInvite(User selectedUser)
    {
        this.CreateStartEventInfo(MetricsEvent.RemoveUser);
        IsSubControlVisible = true;
        _selectedUser = selectedUser;
        await RemoveInviteMethod();
    }
    /// <summary>
    /// Prepares the remove-confirmation text and sets remove mode, so that ConfirmDialog later runs
    /// RemoveInviteMethod for this user. ShowConfirmDialog is forced off and only the remove dialog
    /// is opened.
    /// </summary>
    private void RemoveMemberInvite(User selectedUser)
    {
        _selectedUser = selectedUser;
        this.CreateStartEventInfo(MetricsEvent.RemoveUser);
        ConfirmMessageTitle = string.Format(Strings.SettingsUserMgmtRemoveHeader, _selectedUser.DisplayName);
        ConfirmMessageDescription = Strings.SettingsUserMgmtRemoveText;
        ConfirmCommandText = Strings.SettingsUserMgmtConfirmDialogConfirm;
        CancelCommandText = Strings.SettingsUserMgmtConfirmDialogCancel;
        _isRemoveInvite = true;
        _isCancelInvite = false;
        ShowConfirmDialog = false;
        ShowRemoveMemberConfirmDialog = true;
    }

    /// <summary>
    /// Reloads the invite summary, stores it on the shared client status, and rebuilds the storage
    /// breakdown, the member list and the seat texts from it. Exceptions are not caught here; each
    /// caller handles them.
    /// </summary>
    private async Task FetchUserList()
    {
            var usersInfo = await _inviteService.GetInviteSummaryAsync(_syncContext.LogInCancellationToken);
            
            _syncContext.AppDataContext.ClientStatus.UsersInfo = usersInfo;

            StorageAllocationMemberwiseList = new Dictionary<string, double>()
            {
                { Strings.SettingsMyAccountYouText, usersInfo.CurrentUser.Usage },
            };

            // The members slice is added only when other users consume storage, so a zero value
            // leaves a single "you" entry in the chart.
            if(usersInfo.UsageByOthers > 0)
            {
                StorageAllocationMemberwiseList = new Dictionary<string, double>()
                {
                    { Strings.SettingsMyAccountYouText, usersInfo.CurrentUser.Usage },
                    { Strings.SettingsMyAccountMembersText, usersInfo.UsageByOthers },
                };
            }

            StorageAllocationList = usersInfo.AcceptedMembers.Select(t => t.Usage).ToList();
            // Accepted members are ordered by MemberType descending, and pending invites are
            // appended after them in service order.
            var usersInfoList = usersInfo.AcceptedMembers
                                .OrderByDescending(u => u.MemberType)
                                .ToList();

            usersInfoList.AddRange(usersInfo.InvitedMembers);

            // Clear and AddRange run inside one Edit, so subscribers receive a single change set
            // instead of an empty intermediate list.
            _userMgmtSourceList.Edit(innerList =>
            {
                innerList.Clear();
                innerList.AddRange(usersInfoList);
            });

             

            DisplayStorageBarText(_userMgmtSourceList.Count);

            // Inviting stays available only while seats remain. When the plan is full only
            // IsInviteVisible is turned off, and IsInviteUserVisible keeps its previous value.
            if (_userMgmtSourceList.Count < _appSettings.MaxUsersInPlan)
            {
                IsInviteVisible = true;
                IsInviteUserVisible = true;
            }
            else
            {
                IsInviteVisible = false;
            }            
     

    }

    /// <summary>
    /// Formats the member and free-seat captions, choosing the singular resource for exactly one.
    /// For example, if MaxUsersInPlan were 6 and the list held 4 users, freeSeats would be 2 and
    /// the plural forms would be used with 4 and 2.
    /// </summary>
    private void DisplayStorageBarText(int userlistCount)
    {
        var freeSeats = _appSettings.MaxUsersInPlan - userlistCount;

        MembersInPlan = userlistCount == 1 ? string.Format(Strings.SettingsUserMgmtStorageBarDownTextSingular, 1) : 
            string.Format(Strings.SettingsUserMgmtStorageBarDownText, userlistCount);
        RemainingSeats = freeSeats == 1 ? string.Format(Strings.SettingsUserMgmtRemainingSeatsSingular, 1) : 
                        string.Format(Strings.SettingsUserMgmtRemainingSeats, freeSeats);
    }

    /// <summary>
    /// Sends a new invite or resends an existing one, refreshes the list on success, and always
    /// ends with the spinner off, a toast shown and the email dialog closed.
    /// </summary>
    public async void SendInvite()
    {
        // Turning this off makes canSendInvite false, so the command cannot be triggered again
        // while this call runs. It stays off until InviteUser re-enables it.
        IsSendInviteEnable = false;
        ShowGlobalSpinner(true);
        // Phone mode uses the phone number as the user id and Barnum as the account type, while
        // email mode uses the email address and Dalradex.
        var userid = IsPhoneNumberSelected ? UserPhoneNumber : UserEmail;
        try
        {
            var accountType = IsPhoneNumberSelected ? AccountType.Barnum : AccountType.Dalradex;
            // When the list already holds a user whose id equals UserEmail ignoring case, the
            // existing invite is resent rather than a new one created.
            if (_userMgmtSourceList != null && _userMgmtSourceList.Items.
                                        Where(x => x.UserId.ToLower() == UserEmail.ToLower()).Count() > 0)
            {
                var selectedUser = new User()
                {
                    UserId = userid,
                    AccountType = accountType,
                    Attributes = new UserAttributes()
                    {
                        DisplayName = DisplayUserName
                    },
                };
                // Passes fromInvite true so the toast is shown only once, by this method's
                // finally.
                await ResendInvite(selectedUser, true);
                await FetchUserList();
            }
            else
            {
                var inviteResult = await _inviteService.SendInviteAsync(accountType, userid,
                   DisplayUserName, _syncContext.LogInCancellationToken);
                if (inviteResult)
                {
                    ToastMsgType = ToastNotificationType.Success;
                    ToastMsgTitle = IsPhoneNumberSelected ? String.Format(Strings.SettingUserMgmtWirelessMemberAdded, DisplayUserName)
                                                        : string.Format(Strings.SettingsUserMgmtInvitationSent, DisplayUserName);
                    ToastMsgDesc = string.Empty;
                    await FetchUserList();

                    // Group size and open-invite count are taken after the refresh, so they
                    // include the new invite.
                    this.GetStartEventInfo(MetricsEvent.InviteUser)
                        .End(
                            (MetricsEventProperties.GROUP_SIZE, _userMgmtSourceList.Count),
                            (MetricsEventProperties.OPEN_INVITES, _userMgmtSourceList.Items.Where(x => x.InviteStatus == InvitationStatus.Invited).Count())
                            );
                }
                else
                {
                    ToastMsgType = ToastNotificationType.Error;
                    ToastMsgTitle = IsPhoneNumberSelected ? Strings.SettingsUserMgmtWirelessMemberFailed : 
                                                        Strings.SettingsUserMgmtInvitationFailed;
                    ToastMsgDesc = IsPhoneNumberSelected ? string.Format(Strings.SettingsUserMgmtWirelessMemberFailedDesc, userid) :
                                    string.Format(Strings.SettingsUserMgmtInvitationFailedDesc, UserEmail);
                    // Shows the invite area again so the user can retry after a failed send.
                    IsInviteUserVisible = true;

                    this.GetStartEventInfo(MetricsEvent.InviteUser)
                        .Error(MetricsEventOperationResult.InviteUserError,
                        (MetricsEventProperties.RESULT_MSG, $"Error while sending invite."),
                        (MetricsEventProperties.ERROR_MSG, $"Error while sending invite."),
                        (MetricsEventProperties.CULPRIT, MetricsEventOperationResult.InternalError.Name)
                        );
                }
            }
        }
        catch (Exception ex)
        {
            ToastMsgType = ToastNotificationType.Error;
            ToastMsgTitle = IsPhoneNumberSelected ? Strings.SettingsUserMgmtWirelessMemberFailed : 
                                                Strings.SettingsUserMgmtInvitationFailed;
            ToastMsgDesc = IsPhoneNumberSelected ? string.Format(Strings.SettingsUserMgmtWirelessMemberFailedDesc, userid) :
                                            string.Format(Strings.SettingsUserMgmtInvitationFailedDesc, UserEmail);
            IsInviteUserVisible = true;

            this.GetStartEventInfo(MetricsEvent.InviteUser)
                        .Error(MetricsEventOperationResult.InviteUserError,
                        (MetricsEventProperties.RESULT_MSG, $"Error while sending invite."),
                        (MetricsEventProperties.ERROR_MSG, ex.Message),
                        (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                        (MetricsEventProperties.STACK_TRACE, ex.StackTrace)
                        );

            // The log message is prefixed with ExclusionFromCloudErrorMetricsEvent and carries the
            // toast description built above.
            this.Log().Error(ex, Constants.ExclusionFromCloudErrorMetricsEvent + ToastMsgDesc);

        }
        finally
        {
            // Runs on every path, including the resend branch, so a toast always follows an
            // attempt.
            ShowGlobalSpinner(false);
            ShowToastNotification = true;
            ShowEmailInviteMemberDialog = false;
        }
    }

    /// <summary>
    /// Cancels a pending invite immediately, without a confirmation dialog. It sets cancel mode so
    /// later dialog handling treats this as a delete-invite flow.
    /// </summary>
    private async void CancelInvite(User selectedUser)
    {
        this.CreateStartEventInfo(MetricsEvent.DeleteInvite);
        IsSubControlVisible = false;
        _selectedUser = selectedUser;
        _isCancelInvite = true;
        _isRemoveInvite = false;
        await CancelInviteMethod();
    }

    /// <summary>
    /// Dismisses either confirmation dialog. In cancel-invite mode it ends the DeleteInvite metric
    /// as aborted, together with current group size and open-invite count.
    /// </summary>
    private void CancelDialog()
    {
        ShowRemoveMemberConfirmDialog = false;
        if (_isCancelInvite)
        {
            this.GetStartEventInfo(MetricsEvent.DeleteInvite)
                .EndWithFailure(
                    (MetricsEventProperties.REASON, "AbortedDeleteInvite"),
                    (MetricsEventProperties.GROUP_SIZE, _userMgmtSourceList.Count),
                    (MetricsEventProperties.OPEN_INVITES, _userMgmtSourceList.Items.Where(x => x.InviteStatus == InvitationStatus.Invited).Count())
                );
        }

        // The flags are reset before ShowConfirmDialog changes, so
        // OnShowConfirmDialogPropertyChange sees cancel mode off and does not record the abort a
        // second time.
        _isCancelInvite = false;
        _isRemoveInvite = false;
        ShowConfirmDialog = false;
    }

    /// <summary>
    /// Stages the cancel-invite confirmation. It uses the SelectedUser property, so bindings see
    /// the change, and opens both dialog flags.
    /// </summary>
    private void OpenCancelMemberConfirmDialog(User selectedUser)
    {
        SelectedUser = selectedUser;
        this.CreateStartEventInfo(MetricsEvent.DeleteInvite);
        ConfirmMessageTitle = string.Format(Strings.SettingsUserMgmtConfirmDialogCancelTitle, _selectedUser.DisplayName);
        ConfirmMessageDescription = string.Empty;
        ConfirmCommandText = Strings.SettingsUserMgmtConfirmDialogConfirm;
        CancelCommandText = Strings.SettingsUserMgmtConfirmDialogCancel;
        _isRemoveInvite = false;
        _isCancelInvite = true;
        ShowRemoveMemberConfirmDialog = true;
        ShowConfirmDialog = true;
    }

    /// <summary>
    /// Loads the wireless members that can be added and then opens the picker. If the fetch throws,
    /// the error is logged, the previous list is kept because Clear is never reached, and the
    /// dialog still opens.
    /// </summary>
    private async void OpenAddWirelesMemberPlanDialog()
    {
        try
        {
            ShowGlobalSpinner(true);

            var wirelessMembers = await _inviteService.GetWirelessMembersAsync(_syncContext.LogInCancellationToken);

            WirelessMembers.Clear();
            WirelessMembers.AddRange(wirelessMembers);
            ShowGlobalSpinner(false);

        }
        catch (Exception ex)
        {
            ShowGlobalSpinner(false);
            this.Log().Error(ex, ex.Message);
        }
        ShowAddMemberDialog = true;
    }

    /// <summary>
    /// Opens the email invite dialog with empty nickname and email fields and resets the touched
    /// flags, so no validation message shows until the user interacts.
    /// </summary>
    private void OpenEmailInviteMemberPlanDialog()
    {
        this.CreateStartEventInfo(MetricsEvent.InviteUser);
        ShowEmailInviteMemberDialog = true;
        IsLostFocusOrKeyUpOnNickName = false;
        DisplayUserName = string.Empty;
        IsLostFocusOrKeyUpOnEmail = false;
        UserEmail = string.Empty;

    }

    /// <summary>
    /// Watches the confirm dialog. Closing it while in cancel-invite mode is recorded as an aborted
    /// DeleteInvite event.
    /// </summary>
    private void OnShowConfirmDialogPropertyChange()
    {
        if(_isCancelInvite && !_showConfirmDialog)
        {
            this.GetStartEventInfo(MetricsEvent.DeleteInvite)
                .EndWithFailure(
                    (MetricsEventProperties.REASON, "AbortedDeleteInvite"),
                    (MetricsEventProperties.GROUP_SIZE, _userMgmtSourceList.Count),
                    (MetricsEventProperties.OPEN_INVITES, _userMgmtSourceList.Items.Where(x => x.InviteStatus == InvitationStatus.Invited).Count())
                );
        }
    }

    /// <summary>
    /// Runs the staged action for _selectedUser. If neither mode flag is set, it does nothing.
    /// </summary>
    private async void ConfirmDialog()
    {
        if(_isCancelInvite)
        {
            // Both dialogs are closed before the service call in cancel mode. In remove mode they
            // stay open until RemoveInviteMethod's finally closes them.
            ShowConfirmDialog = false;
            ShowRemoveMemberConfirmDialog = false;
            await CancelInviteMethod();
        }
        else if(_isRemoveInvite)
        {
            await RemoveInviteMethod();
        }
    }

    /// <summary>
    /// Cancels the pending invite of _selectedUser, which must be set beforehand. On success it
    /// refreshes the list before ending the metric, so the counts reflect the removal.
    /// </summary>
    private async Task CancelInviteMethod()
    {
        try
        {
            ShowGlobalSpinner(true);
            var cancelResult = await _inviteService.CancelInviteAsync(_selectedUser.AccountType, _selectedUser.UserId,
                    _selectedUser.Attributes.DisplayName, _syncContext.LogInCancellationToken);

            if (cancelResult)
            {
                ToastMsgType = ToastNotificationType.Success;
                ToastMsgTitle = string.Format(Strings.SettingsUserMgmtInvitationCanceled, _selectedUser.DisplayName);
                ToastMsgDesc = string.Empty;
                await FetchUserList();
                this.GetStartEventInfo(MetricsEvent.DeleteInvite)
                    .End(
                        (MetricsEventProperties.GROUP_SIZE, _userMgmtSourceList.Count),
                        (MetricsEventProperties.OPEN_INVITES, _userMgmtSourceList.Items.Where(x => x.InviteStatus == InvitationStatus.Invited).Count())
                    );
            }
            else
            {
                ToastMsgType = ToastNotificationType.Error;
                ToastMsgTitle = Strings.SettingsUserMgmtInvitationDeleteFailedTitle;
                // Failure texts use DisplayNameAlias, while the success title uses DisplayName.
                ToastMsgDesc = string.Format(Strings.SettingsUserMgmtInvitationDeleteFailedTitleDesc, _selectedUser.Attributes.DisplayNameAlias);
                this.GetStartEventInfo(MetricsEvent.DeleteInvite)
                   .Error(MetricsEventOperationResult.DeleteInviteError,
                   (MetricsEventProperties.RESULT_MSG, $"Error while deleting invite."),
                   (MetricsEventProperties.ERROR_MSG, $"Error while deleting invite."),
                   (MetricsEventProperties.CULPRIT, MetricsEventOperationResult.InternalError.Name)
                   );
            }
        }
        catch (Exception ex)
        {
            ToastMsgType = ToastNotificationType.Error;
            ToastMsgTitle = Strings.SettingsUserMgmtInvitationDeleteFailedTitle;
            ToastMsgDesc = string.Format(Strings.SettingsUserMgmtInvitationDeleteFailedTitleDesc, _selectedUser.Attributes.DisplayNameAlias);
            this.GetStartEventInfo(MetricsEvent.DeleteInvite)
                .Error(MetricsEventOperationResult.DeleteInviteError,
                (MetricsEventProperties.RESULT_MSG, $"Error while deleting invite."),
                (MetricsEventProperties.ERROR_MSG, ex.Message),
                (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                (MetricsEventProperties.STACK_TRACE, ex.StackTrace)
                );
            this.Log().Error(ex, Constants.ExclusionFromCloudErrorMetricsEvent + ToastMsgDesc);
        }
        finally
        {
            // Closes the confirm dialog on every path, and the toast always appears.
            ShowGlobalSpinner(false);
            ShowToastNotification = true;
            ShowConfirmDialog = false;
        }
    }

    /// <summary>
    /// Removes an accepted member identified by _selectedUser and reports the result through the
    /// toast and the RemoveUser metric.
    /// </summary>
    private async Task RemoveInviteMethod()
    {
        try
        {
            ShowGlobalSpinner(true);
            var cancelResult = await _inviteService.RemoveUserAsync(_selectedUser.AccountType, _selectedUser.UserId,
                    _selectedUser.Attributes.DisplayName, _syncContext.LogInCancellationToken);

            if (cancelResult)
            {
                ToastMsgType = ToastNotificationType.Success;
                ToastMsgTitle = string.Format(Strings.SettingsUserMgmtRemoveMemberInfoLevel, _selectedUser.DisplayName);
                ToastMsgDesc = "";

                // On success the refresh waits two seconds, so the spinner stays visible for at
                // least that long before the list reloads.
                await Task.Delay(TimeSpan.FromSeconds(2));

                await FetchUserList();

                this.GetStartEventInfo(MetricsEvent.RemoveUser)
                    .End(
                        (MetricsEventProperties.GROUP_SIZE, _userMgmtSourceList.Count),
                        (MetricsEventProperties.OPEN_INVITES, _userMgmtSourceList.Items.Where(x => x.InviteStatus == InvitationStatus.Invited).Count())
                    );

            }
            else
            {
                ToastMsgType = ToastNotificationType.Error;
                ToastMsgTitle = Strings.SettingsUserMgmtInvitationRemoveFailedTitle;
                ToastMsgDesc = string.Format(Strings.SettingsUserMgmtInvitationRemoveFailedTitleDesc, _selectedUser.Attributes.DisplayName);
                this.GetStartEventInfo(MetricsEvent.RemoveUser)
                   .Error(MetricsEventOperationResult.RemoveUserError,
                   (MetricsEventProperties.RESULT_MSG, $"Error while removing user."),
                   (MetricsEventProperties.ERROR_MSG, $"Error while removing user."),
                   (MetricsEventProperties.CULPRIT, MetricsEventOperationResult.InternalError.Name)
                   );
            }
        }
        catch (Exception ex)
        {
            ToastMsgType = ToastNotificationType.Error;
            ToastMsgTitle = Strings.SettingsUserMgmtInvitationRemoveFailedTitle;
            ToastMsgDesc = string.Format(Strings.SettingsUserMgmtInvitationRemoveFailedTitleDesc, _selectedUser.Attributes.DisplayName);
            this.GetStartEventInfo(MetricsEvent.RemoveUser)
                .Error(MetricsEventOperationResult.RemoveUserError,
                (MetricsEventProperties.RESULT_MSG, $"Error while removing user."),
                (MetricsEventProperties.ERROR_MSG, ex.Message),
                (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                (MetricsEventProperties.STACK_TRACE, ex.StackTrace)
                );

            this.Log().Error(ex, Constants.ExclusionFromCloudErrorMetricsEvent + ToastMsgDesc);
        }
        finally
        {
            // Both dialog flags are cleared here, covering calls from ConfirmDialog and from
            // RemoveInvite alike.
            ShowGlobalSpinner(false);
            ShowToastNotification = true;
            ShowConfirmDialog = false;
            ShowRemoveMemberConfirmDialog = false;
        }
    }

    /// <summary>
    /// Resets the invite form to email mode with empty fields and no errors, hides the invite entry
    /// area and re-enables sending.
    /// </summary>
    private void InviteUser()
    {
        this.CreateStartEventInfo(MetricsEvent.InviteUser);
        DisplayUserName = UserPhoneNumber = UserEmail = "";
        // This setter already clears the fields and errors; the explicit calls around it give the
        // same result when the mode was already false.
        IsPhoneNumberSelected = false;
        ClearErrors(nameof(DisplayUserName));
        ClearErrors(nameof(UserPhoneNumber));
        ClearErrors(nameof(UserEmail));
        IsInviteUserVisible = false;
        IsSendInviteEnable = true;
    }

    /// <summary>
    /// Closing the invite form without sending ends the InviteUser metric as aborted, with current
    /// group and open-invite counts.
    /// </summary>
    private void InviteUserClose()
    {
        IsInviteUserVisible = true;
        ShowEmailInviteMemberDialog = false;

        this.GetStartEventInfo(MetricsEvent.InviteUser)
               .EndWithFailure(
                    (MetricsEventProperties.REASON, "AbortedInvite"),
                    (MetricsEventProperties.GROUP_SIZE, _userMgmtSourceList.Count),
                    (MetricsEventProperties.OPEN_INVITES, _userMgmtSourceList.Items.Where(x => x.InviteStatus == InvitationStatus.Invited).Count())
                );
    }

    private void AddWirelessMembersClose()
    {
        ShowAddMemberDialog = false;
    }

    private void AddWirelessMemberCancel()
    {
        ShowAddMemberConfirmDialog = false;
    }

    /// <summary>
    /// Only marks the nickname field as touched. No error is added to the error store here.
    /// </summary>
    private void ValidateDisplayName()
    {
        IsLostFocusOrKeyUpOnNickName = true;
    }
    /// <summary>
    /// Phone numbers shorter than 12 characters are rejected. For example, an 11-character entry
    /// adds the message, while a 12-character one clears any existing error for the field.
    /// </summary>
    private void ValidatePhoneNumber()
    {
        if (string.IsNullOrEmpty(UserPhoneNumber) || UserPhoneNumber.Length < 12)
        {
            AddError(nameof(UserPhoneNumber), Strings.SettingsUserMgmtPhoneNumberValidationMsg);
        }
        else
        {
            ClearErrors(nameof(UserPhoneNumber));
        }
    }

    /// <summary>
    /// Only marks the email field as touched. No error is added to the error store here.
    /// </summary>
    private void ValidateEmail()
    {
        IsLostFocusOrKeyUpOnEmail = true;
    }  
        

    /// <summary>
    /// Computes the value from the error store on each read and stores it through
    /// RaiseAndSetIfChanged. A HasErrors change notification, which canSendInvite depends on, is
    /// therefore raised only when the getter is read and the value has flipped.
    /// </summary>
    public bool HasErrors
    {
        get
        {
            var ret = _errorsByPropertyName.Any();
            this.RaiseAndSetIfChanged(ref _hasErrors, ret);
            return ret;
        }
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    /// <summary>
    /// Returns the live message list for a property, or null when it has no errors.
    /// </summary>
    public IEnumerable GetErrors(string propertyName)
    {
        return _errorsByPropertyName.ContainsKey(propertyName) ?
            _errorsByPropertyName[propertyName] : null;
    }

    void OnErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));        
    }

    /// <summary>
    /// Creates the list on first use and ignores duplicate messages. ErrorsChanged is raised only
    /// when a message is actually added.
    /// </summary>
    void AddError(string propertyName, string error)
    {
        if (!_errorsByPropertyName.ContainsKey(propertyName))
            _errorsByPropertyName[propertyName] = new List<string>();

        if (!_errorsByPropertyName[propertyName].Contains(error))
        {
            _errorsByPropertyName[propertyName].Add(error);
            OnErrorsChanged(propertyName);
        }
    }

    /// <summary>
    /// Removes every message for the property at once. It raises ErrorsChanged only if there was
    /// something to remove.
    /// </summary>
    void ClearErrors(string propertyName)
    {
        if (_errorsByPropertyName.ContainsKey(propertyName))
        {
            _errorsByPropertyName.Remove(propertyName);
            OnErrorsChanged(propertyName);
        }
    }

    /// <summary>
    /// Prepares the confirmation texts for the given user: invited users get the cancel-invite
    /// title, others get the remove header.
    /// </summary>
    internal void SetSelectedUser(User user)
    {
        bool isInviteMember = user.InviteStatus == InvitationStatus.Invited;
        ConfirmMessageTitle = isInviteMember ? string.Format(Strings.SettingsUserMgmtConfirmDialogCancelTitle, user.DisplayName) : string.Format(Strings.SettingsUserMgmtRemoveHeader, user.DisplayName);
        ConfirmCommandText = Strings.SettingsUserMgmtConfirmDialogConfirm;
        CancelCommandText = Strings.SettingsUserMgmtConfirmDialogCancel;

        // The description is set only in the remove case. For invited users it keeps whatever
        // value it held before.
        if (!isInviteMember)
        {
            ConfirmMessageDescription = Strings.SettingsUserMgmtRemoveText;
        }

        SelectedUser = user;
    }
}
