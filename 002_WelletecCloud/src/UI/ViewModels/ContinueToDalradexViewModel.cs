/*
 * Runs the onboarding step where the user accepts the terms and conditions. Activation ends the
 * Login metrics event and starts this screen's event. Continue stamps the acceptance date, stores
 * it through ITermsAndConditions and reports Continue or Abort to OnBoardingDetails. Cancel ends
 * this screen's event and the overall onboarding event with failure, then reports Cancel. Three
 * link commands open carrier-configured web pages, and IsAuthentication tracks the client's app
 * state through a subscription held in _disposables until deactivation.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Models;
using Splat;
using ReactiveUI;
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Welletec.Cloud.UI.ViewModels;

public class ContinueToDalradexViewModel : ReactiveViewModel, IEnableMetricsEventManager, IEnableLogger, ICanSetup
{
    private readonly AppDataContext _context;
    private readonly ITermsAndConditions _termsAndConditions;
    private readonly ObservableAsPropertyHelper<bool> _isAuthentication;
    private readonly IWindowViewManager _windowManager;
    private readonly UserManagementFeature _userManagementFeature;
    private readonly IPlatform _platform;
    private readonly CompositeDisposable _disposables = new CompositeDisposable();
    public bool IsAuthentication => _isAuthentication.Value;

    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> TermsAndConditionCommand { get; }
    public ReactiveCommand<Unit, Unit> PrivacyPolicyCommand { get; }
    public ReactiveCommand<Unit, Unit> CaliforniaPrivacyCommand { get; }

    /// <summary>
    /// The three URLs are read from NetworkConfig.Carriers on every access, not cached.
    /// </summary>
    public string TermsAndConditionUrl => _context.NetworkConfig.Carriers.TermsAndConditionUrl;
    public string PrivacyPolicyUrl => _context.NetworkConfig.Carriers.PrivacyPolicyUrl;
    public string CaliforniaPrivacyURL => _context.NetworkConfig.Carriers.CaliforniaPrivacyURL;

    /// <summary>
    /// True only when the client is the owner, user management is enabled and the current plan
    /// allows backup; Continue uses it to pick which email screen timer to start.
    /// </summary>
    public bool IsOnboardNicknameScreen
    {
        get
        {
            return _context.ClientStatus.IsOwner && _userManagementFeature.IsEnabled &&
                _context.ClientStatus.CurrentPlanInfo.IsBackupAllowed;
        }
    }

    public ContinueToDalradexViewModel(IPlatform platform, AppDataContext context,
        ITermsAndConditions termsAndConditions, IWindowViewManager windowManager,
        UserManagementFeature userManagementFeature)
    {
        _context = context;
        _termsAndConditions = termsAndConditions;
        _platform = platform;
        _windowManager = windowManager;
        _userManagementFeature = userManagementFeature;
        // The initial value is computed directly, so IsAuthentication is right before the first
        // change notification; later changes to CurrentAppState arrive on the main thread
        // scheduler.
        this.WhenAnyValue(x => x._context.ClientStatus.CurrentAppState, appState => appState == AppStates.Authentication)
            .ToProperty(this, x => x.IsAuthentication, out _isAuthentication,
                _context.ClientStatus.CurrentAppState == AppStates.Authentication, scheduler: RxApp.MainThreadScheduler)
            .DisposeWith(_disposables);
        CanHide = true;
        ContinueCommand = ReactiveCommand.Create(Continue);
        CancelCommand = ReactiveCommand.Create(Cancel);
        TermsAndConditionCommand = ReactiveCommand.Create(TermsAndCondition);
        PrivacyPolicyCommand = ReactiveCommand.Create(PrivacyPolicy);
        CaliforniaPrivacyCommand = ReactiveCommand.Create(CaliforniaPrivacy);
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        IMetricsEventInfo eventInfo = this.GetStartEventInfo(MetricsEvent.OnBoarding);
        this.CreateStartEventInfo(MetricsEvent.OnBoardingTermsAndConditions);
        // Closes the Login event, recording where it came from, this screen as next, the login
        // prompt reason and the auth mode.
        this.GetStartEventInfo(MetricsEvent.Login)
            .End((MetricsEventProperties.PREVIOUS_SCREEN, eventInfo.PreviousScreen), (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingTermsAndConditions.Name),
                    (MetricsEventProperties.REASON, _context.UserSettings.LoginPrompt), (MetricsEventProperties.AUTH_MODE, _context.NetworkConfig.Carriers.AuthMode));
        // Makes this screen the current onboarding screen and stores it as the drop screen on the
        // overall event.
        eventInfo.SetOnBoardScreens(eventInfo.CurrentScreen, MetricsEvent.OnBoardingTermsAndConditions.Name);
        eventInfo.AddProperties((MetricsEventProperties.DROP_SCREEN, MetricsEvent.OnBoardingTermsAndConditions.Name));
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        this.GetStartEventInfo(MetricsEvent.TermsConditionsLoadtime).End();
    }

    private async void Continue()
    {
        // Next-screen load timers start before the save, so they also count the time spent storing
        // the terms.
        CreateNextScreenMetricLoadtimeEvents();
        bool isSuccessful = false;
        bool isExceptionFound = false;
        // On failure the spinner is later hidden by GenericErrorViewModel's Got it command.
        ShowGlobalSpinner(true);
        var eventInfo = this.GetStartEventInfo(MetricsEvent.OnBoardingTermsAndConditions);
        try
        {
            // Invariant culture with a fixed month/day/four-digit-year pattern keeps the stored
            // string the same in every locale; the date is set before the store call runs.
            _context.AuthenticationDetails.TermsAndConditionsDate = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            isSuccessful = await _termsAndConditions.StoreTermsConditionsInfo(_context.AppCancellationToken);
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, Constants.ExclusionFromCloudErrorMetricsEvent + "Exception occurred while Storing TermsConditions Info.");
            eventInfo.AddProperties((MetricsEventProperties.RESULT_MSG, "Exception occurred while Storing TermsConditions Info."),
                (MetricsEventProperties.ERROR_MSG, ex.Message), (MetricsEventProperties.CULPRIT, ex.GetType().Name), (MetricsEventProperties.STACK_TRACE, ex.StackTrace));
            isExceptionFound = true;
        }
        // isSuccessful stays false both when the store returns false and when it throws, so either
        // case reaches the error branch.
        if (isSuccessful)
        {
            _context.OnBoardingDetails.SetOnBoardingComplete(StepResult.Continue);
        }
        else
        {
            // The catch block already attached the message, culprit and stack trace, so only the
            // result is added; a plain false result gets generic messages and a culprit here
            // instead.
            if (isExceptionFound)
            {
                eventInfo.Error(MetricsEventOperationResult.InternalError);
            }
            else
            {
                eventInfo.Error(MetricsEventOperationResult.InternalError,
                                  (MetricsEventProperties.RESULT_MSG, "Exception occurred while Storing TermsConditions Info."),
                                  (MetricsEventProperties.ERROR_MSG, "Exception occurred while Storing TermsConditions Info."),
                                  (MetricsEventProperties.CULPRIT, MetricsEventOperationResult.InternalError.Name));
            }
            // Shows the generic error dialog modally, then reports Abort for this step.
            _windowManager.DisplayModalDialog<MasterViewModel, GenericErrorViewModel>(_context.AppCancellationToken);
            _context.OnBoardingDetails.SetOnBoardingComplete(StepResult.Abort);
        }
    }

    private void CreateNextScreenMetricLoadtimeEvents()
    {
        // The choose-plan timer is always restarted and exactly one email timer follows. Example:
        // an owner with user management enabled on a plan that allows backup gets
        // EnterEmailNicknameLoadtime, anyone else gets EnterEmailLoadtime.
        this.DeleteAndCreateStartEventInfo(MetricsEvent.OnboardingChoosePlanLoadtime);
        if (IsOnboardNicknameScreen)
            this.DeleteAndCreateStartEventInfo(MetricsEvent.EnterEmailNicknameLoadtime);
        else
            this.DeleteAndCreateStartEventInfo(MetricsEvent.EnterEmailLoadtime);
    }

    private void Cancel()
    {
        var overAllOnboardEventInfo = this.GetStartEventInfo(MetricsEvent.OnBoarding);
        // Both the screen event and the overall onboarding event end as failures before Cancel is
        // reported.
        this.GetStartEventInfo(MetricsEvent.OnBoardingTermsAndConditions)
            .EndWithFailure((MetricsEventProperties.PREVIOUS_SCREEN, overAllOnboardEventInfo.PreviousScreen));
        overAllOnboardEventInfo.EndWithFailure();
        _context.OnBoardingDetails.SetOnBoardingComplete(StepResult.Cancel);
    }

    private void TermsAndCondition()
    {
        _platform.OpenWebPage(TermsAndConditionUrl);
    }

    private void PrivacyPolicy()
    {
        _platform.OpenWebPage(PrivacyPolicyUrl);
    }

    private void CaliforniaPrivacy()
    {
        _platform.OpenWebPage(CaliforniaPrivacyURL);
    }

    protected override void OnDeactivate(bool close)
    {
        // Ends the IsAuthentication subscription before base deactivation.
        _disposables.Dispose();
        _disposables.Clear();
        base.OnDeactivate(close);
    }
}
