/*
 * Drives an onboarding screen where the user confirms a contact email and, when IsNickNameVisible
 * is set, also a nickname. Text-change commands rerun validation. Validation writes messages into
 * a per-property error dictionary that is exposed through INotifyDataErrorInfo. It also sets
 * IsValid and IsValidName, and those two flags gate the continue command. When the view loads, the
 * fields are prefilled from the invite service and client status and then validated. Continuing
 * saves the nickname if it is shown, asks the capture-email service to verify the address, updates
 * the shared AppDataContext on success, and ends the matching metrics events.
 */
using System.Collections;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using Welletec.CrossCutting;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.Tools;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.ViewModels;

public class CaptureEmailViewModel : ReactiveViewModel, INotifyDataErrorInfo, IEnableLogger, IEnableMetricsEventManager, ICanSetup
{
    private readonly UserManagementFeature _userManagementFeature;
    private readonly IInviteService _inviteService;
    private readonly ICaptureEmailService _iCaptureEmailService;
    private readonly IWindowViewManager _windowsManager;
    private readonly AppDataContext _context;
    /// <summary>
    /// Taken from the SyncDataContext at construction and used for the nickname save and the error
    /// dialog. Other calls read LogInCancellationToken from the AppDataContext instead.
    /// </summary>
    private readonly CancellationToken _cancellationToken;
    private readonly CompositeDisposable _subscriptions = new();

    private bool _isValid;
    private bool _isValidName;
    private string? _displayMemberEmail;
    private string? _displayMemberNickname;
    private bool _isNickNameVisible;

    public ReactiveCommand<Unit, Unit> TextChangedCommand { get; }
    public ReactiveCommand<Unit, Unit> NicknameTextChangedCommand { get; }
    public ReactiveCommand<Unit, Unit> ContinueWithCapturedEmailCommand { get; }

    public bool IsValid
    {
        get => _isValid;
        set => this.RaiseAndSetIfChanged(ref _isValid, value);
    }

    public bool IsValidName
    {
        get => _isValidName;
        set => this.RaiseAndSetIfChanged(ref _isValidName, value);
    }

    public string? DisplayMemberEmail
    {
        get => _displayMemberEmail;
        set => this.RaiseAndSetIfChanged(ref _displayMemberEmail, value);
    }

    public string? DisplayMemberNickname
    {
        get => _displayMemberNickname;
        set => this.RaiseAndSetIfChanged(ref _displayMemberNickname, value);
    }

    public bool IsNickNameVisible
    {
        get => _isNickNameVisible;
        set => this.RaiseAndSetIfChanged(ref _isNickNameVisible, value);
    }

    public CaptureEmailViewModel(IWindowViewManager windowsManager,
               SyncDataContext context,
               ICaptureEmailService iCaptureEmailService,
               IInviteService inviteService,
               UserManagementFeature userManagementFeature)
    {
        _iCaptureEmailService = iCaptureEmailService;
        _context = context.AppDataContext;
        _cancellationToken = context.LogInCancellationToken;
        _inviteService = inviteService;
        _userManagementFeature = userManagementFeature;
        _windowsManager = windowsManager;

        // Continue depends on email validity alone unless the nickname field is shown, in which
        // case both must be valid. For example, IsValid=true with IsValidName=false enables it
        // only while IsNickNameVisible is false. Changes are observed on the main thread scheduler
        // before they reach the command's CanExecute.
        var isNextButtonCanExecute = this.WhenAnyValue(x => x.IsValid, x => x.IsValidName, x => x.IsNickNameVisible,
            (isValid, isValidName, isNickNameVisible) =>
            {
                return isNickNameVisible ? isValid && isValidName : isValid;
            }).ObserveOn(RxApp.MainThreadScheduler);

        TextChangedCommand = ReactiveCommand.Create(TextChanged);
        NicknameTextChangedCommand = ReactiveCommand.Create(NicknameTextChanged);
        ContinueWithCapturedEmailCommand = ReactiveCommand.Create(ContinueWithCapturedEmailAsync, isNextButtonCanExecute);

        CanHide = true;
        IsOwner = _context.ClientStatus.IsOwner;
        // The nickname is shown only for owners who have the user-management feature enabled and a
        // plan that allows backup. This flag later selects the metrics event variant, the prefill,
        // and whether the nickname is saved.
        IsNickNameVisible = IsOwner && _userManagementFeature.IsEnabled && _context.ClientStatus.CurrentPlanInfo.IsBackupAllowed;
        // The dictionary is readonly, so this constructor is the only place it can be assigned.
        _errorsByPropertyName = new Dictionary<string, List<string>>();
    }

    /// <summary>
    /// Starts this screen's metrics event, choosing the nickname or plain email variant. It then
    /// ends the earlier screens' events with that variant's name as their next screen.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();
        string eventName;
        if (IsNickNameVisible)
        {
            this.CreateStartEventInfo(MetricsEvent.OnBoardingEmailNickname);
            eventName = MetricsEvent.OnBoardingEmailNickname.Name;
        }
        else
        {
            this.CreateStartEventInfo(MetricsEvent.OnBoardingEmail);
            eventName = MetricsEvent.OnBoardingEmail.Name;
        }
        EndPreviousScreenEvents(eventName);
    }

    /// <summary>
    /// Ends the login and terms events, both using the OnBoarding event's previous screen. The
    /// plan-choice event is ended, with the new plan code added, only when the last recorded screen
    /// was plan selection and onboarding is not yet complete. Afterwards the old current screen and
    /// this screen are passed to SetOnBoardScreens, and this screen is recorded as the drop screen.
    /// </summary>
    private void EndPreviousScreenEvents(string currentScreenName)
    {
        var startEventInfo = this.GetStartEventInfo(MetricsEvent.OnBoarding);

        var nextScreenProp =
            (MetricsEventProperties.NEXT_SCREEN, currentScreenName);

        this.GetStartEventInfo(MetricsEvent.Login).End(
            (MetricsEventProperties.PREVIOUS_SCREEN, startEventInfo.PreviousScreen),
            nextScreenProp,
            (MetricsEventProperties.REASON, _context.UserSettings.LoginPrompt) ,
            (MetricsEventProperties.AUTH_MODE, _context.NetworkConfig.Carriers.AuthMode));

        this.GetStartEventInfo(MetricsEvent.OnBoardingTermsAndConditions).End(
            (MetricsEventProperties.PREVIOUS_SCREEN, startEventInfo.PreviousScreen),
            nextScreenProp);

        if (startEventInfo.CurrentScreen == MetricsEvent.OnBoardingChoosePlan.Name && 
           !_context.UserSettings.OnBoardingStatus.IsCompleted())
        {
            this.GetStartEventInfo(MetricsEvent.OnBoardingChoosePlan)
                .AddProperty(MetricsEventProperties.NEW_PLAN_CODE, _context.AuthenticationDetails.PlanCode)
                .End(
                    (MetricsEventProperties.PREVIOUS_SCREEN, startEventInfo.PreviousScreen),
                    nextScreenProp);
        }

        // Setting the current screen for the next Event
        startEventInfo.SetOnBoardScreens(startEventInfo.CurrentScreen, currentScreenName);
        startEventInfo.AddProperties((MetricsEventProperties.DROP_SCREEN, currentScreenName));
    }

    private void OnNext() { }

    private void TextChanged()
    {
        ValidateEmail();
    }

    private void NicknameTextChanged()
    {
        ValidateNickname();
    }

    /// <summary>
    /// Ends the load-time event that matches the screen variant, then prefills the fields. Being
    /// async void, it returns no task that a caller could observe, so PopulateDefaultValues catches
    /// its own exceptions.
    /// </summary>
    protected override async void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        this.Log().Info("CaptureEmailViewModel Loaded");
        if (IsNickNameVisible)
        {
            this.GetStartEventInfo(MetricsEvent.EnterEmailNicknameLoadtime).End();
        }
        else
        {
            this.GetStartEventInfo(MetricsEvent.EnterEmailLoadtime).End();
        }
        await PopulateDefaultValues();
    }

    /// <summary>
    /// Each Validate call clears the whole error dictionary before adding its own message. As a
    /// result, after the nickname and then the email are validated, only the email's error (if any)
    /// stays stored, while IsValidName keeps the nickname result.
    /// </summary>
    private async Task PopulateDefaultValues()
    {
        try
        {
            ShowGlobalSpinner(true);

            if (IsNickNameVisible)
            {
                DisplayMemberNickname = await _inviteService.GetNicknameAsync(_context.LogInCancellationToken);
                ValidateNickname();
            }

            DisplayMemberEmail = _context.ClientStatus.UserInfo.ContactEmail;
            ValidateEmail();
            ShowGlobalSpinner(false);
        }
        catch (Exception ex)
        {
            // On any failure the spinner is hidden, the error is logged, and a generic error
            // dialog is shown over plan selection without being awaited. The onboarding step is
            // then marked Outdated.
            ShowGlobalSpinner(false);
            this.Log().Error(GetType().Name ?? "", ex.ToString());
            _ = _windowsManager.DisplayModalDialog<PlanSelectionViewModel, GenericErrorViewModel>(_cancellationToken);
            _context.OnBoardingDetails.SetOnBoardingComplete(StepResult.Outdated);
        }
    }

    /// <summary>
    /// Async void command handler that shows the spinner, saves the nickname when it is shown, then
    /// verifies the email whatever the save returned.
    /// </summary>
    private async void ContinueWithCapturedEmailAsync()
    {
        this.DeleteAndCreateStartEventInfo(MetricsEvent.OnBoardingAddDeviceLoadTime);
        var ct = _context.LogInCancellationToken;
        // Starts as true so the error branch below is skipped when no nickname save is attempted.
        var isSaved = true;
        ShowGlobalSpinner(true);
        try
        {
            if (IsNickNameVisible)
            {
                isSaved = await _inviteService.UpdateOwnerNickNameAsync(
                    _context.ClientStatus.UsersInfo.Owner.AccountType,
                    _context.ClientStatus.UsersInfo.Owner.UserId,
                    DisplayMemberNickname,
                    _cancellationToken);
            }
            // A failed nickname save records an error and clears IsValid, but the email check
            // below still runs.
            if (!isSaved)
            {
                AddErrors(Strings.GenericErrorMessage, nameof(DisplayMemberNickname));
            }
            // ConfigureAwait(true) means the code after this await, including property setters
            // and ErrorsChanged, resumes on the captured UI context.
            var validEmailResult = await VerifyEmailAsync(DisplayMemberEmail,ct).ConfigureAwait(true);

            // Success stores the email in client status and completes the onboarding step.
            // Action_Not_Allowed reports the address as already in use, and any other result gets
            // the generic message. Only the two error branches hide the spinner here.
            switch (validEmailResult)
            {
                case APIConstants.ApiResult.Success:
                    _context.ClientStatus.UserInfo.ContactEmail = DisplayMemberEmail;
                    _context.OnBoardingDetails.SetOnBoardingComplete(StepResult.Completed);
                    HasErrors = false;
                    OnErrorsChanged(nameof(DisplayMemberEmail));
                    break;
                case APIConstants.ApiResult.Action_Not_Allowed:
                    AddErrors(Strings.CaptureEmailAlreadyInUse, nameof(DisplayMemberEmail));
                    ShowGlobalSpinner(false);
                    break;
                default:
                    AddErrors(Strings.GenericErrorMessage, nameof(DisplayMemberEmail));
                    ShowGlobalSpinner(false);
                    break;
            }

            // The screen's metrics event ends with the add-device screen as next, whatever the
            // verification result.
            if (IsNickNameVisible)
            {
                this.GetStartEventInfo(MetricsEvent.OnBoardingEmailNickname).End(
                    (MetricsEventProperties.PREVIOUS_SCREEN, this.GetStartEventInfo(MetricsEvent.OnBoarding).PreviousScreen),
                    (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingAddDevice.Name));
            }
            else
            {
                this.GetStartEventInfo(MetricsEvent.OnBoardingEmail).End(
                    (MetricsEventProperties.PREVIOUS_SCREEN, this.GetStartEventInfo(MetricsEvent.OnBoarding).PreviousScreen),
                    (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingAddDevice.Name));
            }
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation of the token, flags errors on the email field
            // without adding a message, then hides the spinner.
            this.Log().Error(GetType().Name ?? "", ex.ToString());
            HasErrors = true;
            OnErrorsChanged(nameof(DisplayMemberEmail));
            ShowGlobalSpinner(false);
        }
    }

    /// <summary>
    /// Stores the message for the field, raises ErrorsChanged for it, and clears IsValid. This
    /// disables Continue whichever field failed, including the nickname.
    /// </summary>
    private void AddErrors(string errMessage, string fieldName)
    {
        HasErrors = true;
        AddError(fieldName, errMessage);
        OnErrorsChanged(fieldName);
        IsValid = false;
    }

    /// <summary>
    /// Null or empty input fails before the regex check. The dictionary is cleared first, which
    /// also drops any stored nickname error, and the result becomes IsValid.
    /// </summary>
    private bool ValidateEmail()
    {
        _errorsByPropertyName.Clear();
        if (!string.IsNullOrEmpty(DisplayMemberEmail) && IsValidEmail(DisplayMemberEmail))
        {
            HasErrors = false;
            OnErrorsChanged(nameof(DisplayMemberEmail));
            IsValid = true;
        }
        else
        {
            AddError(nameof(DisplayMemberEmail), Strings.CaptureEmailMemberEmailValidationText);
            HasErrors = true;
            OnErrorsChanged(nameof(DisplayMemberEmail));
            IsValid = false;
        }
        return IsValid;
    }

    /// <summary>
    /// Same pattern as ValidateEmail, but the result drives IsValidName and the nickname's error
    /// message.
    /// </summary>
    private bool ValidateNickname()
    {
        _errorsByPropertyName.Clear();
        if (!string.IsNullOrEmpty(DisplayMemberNickname) && IsValidNickname(DisplayMemberNickname))
        {
            HasErrors = false;
            OnErrorsChanged(nameof(DisplayMemberNickname));
            IsValidName = true;
        }
        else
        {
            AddError(nameof(DisplayMemberNickname), Strings.CaptureNicknameValidationText);
            HasErrors = true;
            OnErrorsChanged(nameof(DisplayMemberNickname));
            IsValidName = false;
        }
        return IsValidName;
    }

    /// <summary>
    /// Returns the service's ApiResult unchanged, and the switch above branches on it.
    /// </summary>
    private async Task<APIConstants.ApiResult> VerifyEmailAsync(string? displayMemberEmail, CancellationToken cancellation) =>
               await _iCaptureEmailService.ValidateEmailAsync(displayMemberEmail, cancellation);

    #region Error Handling

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;


    /// <summary>
    /// Raised after each error change so a bound view queries GetErrors again for that property.
    /// </summary>
    void OnErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    private bool IsValidEmail(string? displayMemberEmail) => RegexHelper.ValidateEmail(displayMemberEmail);

    private bool IsValidNickname(string? displayMemberNickname)
    {
        return !string.IsNullOrEmpty(DisplayMemberNickname);
    }

    private bool _hasErrors;
    /// <summary>
    /// Set directly by the validation and continue paths rather than derived from the dictionary,
    /// so it reflects the most recent operation.
    /// </summary>
    public bool HasErrors
    {
        get => _hasErrors;
        set => this.RaiseAndSetIfChanged(ref _hasErrors, value);
    }

    private readonly Dictionary<string, List<string>> _errorsByPropertyName;

    private bool _isOwner;
    public bool IsOwner
    {
        get => _isOwner;
        set => this.RaiseAndSetIfChanged(ref _isOwner, value);
    }
    void ClearErrors(string propertyName)
    {
        if (this._errorsByPropertyName.ContainsKey(propertyName))
        {
            this._errorsByPropertyName.Remove(propertyName);
            this.OnErrorsChanged(propertyName);
        }
    }

    /// <summary>
    /// Creates the property's list on first use and skips a message already present, so repeated
    /// validation does not stack the same text.
    /// </summary>
    void AddError(string propertyName, string error)
    {
        if (!this._errorsByPropertyName.ContainsKey(propertyName))
            this._errorsByPropertyName[propertyName] = new List<string>();

        if (!this._errorsByPropertyName[propertyName].Contains(error))
        {
            this._errorsByPropertyName[propertyName].Add(error);
        }
    }

    /// <summary>
    /// Returns the stored list for the property, or null when nothing is recorded for it.
    /// </summary>
    public IEnumerable GetErrors(string? propertyName)
    {
        if (!this._errorsByPropertyName.ContainsKey(propertyName!))
            return null!;

        return _errorsByPropertyName[propertyName!];
    }
    #endregion
}
