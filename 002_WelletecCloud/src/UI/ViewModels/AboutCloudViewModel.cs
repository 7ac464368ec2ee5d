/*
 * Backs the Settings About screen by exposing the formatted client version, commands that open
 * carrier-configured legal and FAQ pages, and commands to install an update, show release notes or
 * uninstall. The constructor copies the page URLs out of the shared AppDataContext once, starts
 * update checking, and mirrors the update manager's status into CurrentUpdateStatus on the UI
 * thread. Activation records a check-for-updates metrics event and bumps an About click counter
 * kept on the pending UserSettings event. The update command first closes pending onboarding
 * metrics, then marks onboarding complete, then picks an install path, and then terminates the app
 * status and closes every screen.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Update;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace Welletec.Cloud.UI.ViewModels;

public class AboutCloudViewModel : ReactiveViewModel, IEnableLogger, IEnableMetricsEventManager
{
    private string _version;
    private string _termsAndCondURL;
    private string _privacyAgreementURL;
    private string _californiaPrivacyURL;
    private string _healthPrivacyURL;
    private string _faqUrl;

    private readonly IPlatform _platform;
    private AppDataContext _context;
    private readonly IWindowViewManager _windowViewManager;
    private readonly UpdateInstaller _updateInstaller;
    private readonly IMetricsEventPublisher _metricsEventPublisher;
    private readonly UpdateStatesManager _updateStatesManager;
    private readonly UpdateManager _updateManager;

    /// <summary>
    /// Backing field for CurrentUpdateStatus, written only by the status subscription set up in the
    /// constructor.
    /// </summary>
    private UpdateManager.UpdateStatus _currentUpdateStatus;

    public string Version
    {
        get => _version;
        set => this.RaiseAndSetIfChanged(ref _version, value);
    }

    public ReactiveCommand<Unit, Unit> NavigateDalradexURLCommand { get; }
    public ReactiveCommand<Unit, Unit> NavigateTermsAndCondCommand { get; }
    public ReactiveCommand<Unit, Unit> NavigatePrivacyAgreementCommand { get; }
    public ReactiveCommand<Unit, Unit> CaliforniaPrivacyCommand { get; }
    public ReactiveCommand<Unit, Unit> HealthPrivacyCommand { get; }
    public ReactiveCommand<Unit, Unit> NavigateFaqCommand { get; }
    public ReactiveCommand<Unit, Unit> UpdateCommand { get; }
    public ReactiveCommand<string, Unit> ReleaseNotesCommand { get; }
    public ReactiveCommand<Unit, Unit> UninstallCommand { get; }

    public bool IsReleaseNotesEnabled { get; private set; }

    /// <summary>
    /// The commands are created before the fields they use are assigned; their bodies run only when
    /// invoked, after construction has finished.
    /// </summary>
    public AboutCloudViewModel(
        AppDataContext context,
        IPlatform platform,
        IWindowViewManager windowViewManager,
        UpdateInstaller updateInstaller,
        IMetricsEventPublisher metricsEventPublisher,
        UpdateStatesManager updateStatesManager,
        UpdateManager updateManager)
    {
        NavigateDalradexURLCommand = ReactiveCommand.Create(NavigateDalradexURL);
        NavigateTermsAndCondCommand = ReactiveCommand.Create(NavigateTermsAndCond);
        NavigatePrivacyAgreementCommand =ReactiveCommand.Create(NavigatePrivacyAgreement);
        CaliforniaPrivacyCommand = ReactiveCommand.Create(CaliforniaPrivacy);
        HealthPrivacyCommand = ReactiveCommand.Create(HealthPrivacy);
        NavigateFaqCommand = ReactiveCommand.Create(NavigateFaq);
        UpdateCommand = ReactiveCommand.Create(UpdateCommandImpl);
        ReleaseNotesCommand = ReactiveCommand.Create<string>(ReleaseNotesCommandImpl);
        UninstallCommand = ReactiveCommand.Create(UninstallCommandImpl);
        _context = context;
        _windowViewManager = windowViewManager;
        _updateInstaller = updateInstaller;
        // The URLs are copied into fields here, so changes made later to NetworkConfig.Carriers do
        // not reach these commands.
        _privacyAgreementURL = context.NetworkConfig.Carriers.PrivacyPolicyUrl;
        _metricsEventPublisher = metricsEventPublisher;
        _californiaPrivacyURL = context.NetworkConfig.Carriers.CaliforniaPrivacyURL;
        _healthPrivacyURL = context.NetworkConfig.Carriers.HealthPrivacyURL;
        _termsAndCondURL = context.NetworkConfig.Carriers.TermsAndConditionUrl;
        _faqUrl = context.NetworkConfig.Carriers.FaqUrl;
        _updateStatesManager = updateStatesManager;
        _updateManager = updateManager;
        // Starts update checking as soon as the screen's view model is built, so a status can be
        // available before the user presses Update.
        _updateManager.StartCheckingUpdateAbout();
        // The localized template receives ClientInfo.Version as its single format argument.
        Version = string.Format(Strings.SettingsAboutDalradexVersion, context.ClientInfo.Version);
        _platform = platform;
        IsReleaseNotesEnabled = context.NetworkConfig.Carriers.ReleaseNotesEnabled;

        // Follows CurrentUpdaterStatus through the _updateManager member and moves each value onto
        // the main scheduler, because the bound CurrentUpdateStatus raises change notifications
        // for the view.
        this.WhenAnyValue(x => x._updateManager.CurrentUpdaterStatus)
           .ObserveOn(RxApp.MainThreadScheduler)
           .Subscribe(status => { CurrentUpdateStatus = status; });
    }

    public UpdateManager.UpdateStatus CurrentUpdateStatus
    {
        get => _currentUpdateStatus;
        set => this.RaiseAndSetIfChanged(ref _currentUpdateStatus, value);
    }

    /// <summary>
    /// The command parameter names the screen the user came from and is recorded as ENTRY_SOURCE,
    /// together with both WebView version values from the platform.
    /// </summary>
    private void ReleaseNotesCommandImpl(string releaseNotesScreen)
    {
        _windowViewManager.DisplayRootViewFor<ReleaseNotesViewModel>();
        this.CreateSingleEventInfo(MetricsEvent.OpenReleaseNotes,
            (MetricsEventProperties.ENTRY_SOURCE, releaseNotesScreen),
            (MetricsEventProperties.WEBVIEW_BROWSER_VERSION, _platform.GetWebViewBrowserVersion()),
            (MetricsEventProperties.WEBVIEW_ASSEMBLY_VERSION, _platform.GetWebViewAssemblyVersion()));
    }

    private void NavigateFaq()
    {
        _platform.OpenWebPage(_faqUrl);
    }

    private void NavigatePrivacyAgreement()
    {
        _platform.OpenWebPage(_privacyAgreementURL);
    }

    private void CaliforniaPrivacy()
    {
        _platform.OpenWebPage(_californiaPrivacyURL);
    }

    private void HealthPrivacy()
    {
        _platform.OpenWebPage(_healthPrivacyURL);
    }

    private void NavigateTermsAndCond()
    {
        _platform.OpenWebPage(_termsAndCondURL);
    }

    private void NavigateDalradexURL()
    {
        _platform.OpenWebPage(Strings.SettingsAboutDalradexURL);
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        ShowGlobalSpinner(false);
        // Each activation of this screen logs a separate CheckForUpdates event tagged with the
        // About source.
        this.CreateSingleEventInfo(MetricsEvent.CheckForUpdates,
        (MetricsEventProperties.SOURCE, Constants.ABOUT_CLOUD));
        var startEventInfo = this.GetStartEventInfo(MetricsEvent.UserSettings);
        // The counter lives on the pending UserSettings start event: with no ABOUT_CLOUD_CLICKS
        // property it becomes 1, and with a stored 2 Convert.ToInt32 gives 2 and 3 is written
        // back.
        var aboutCloudClicks = startEventInfo.AdditionalProperties.TryGetValue(MetricsEventProperties.ABOUT_CLOUD_CLICKS, out var clicks)
                                ? Convert.ToInt32(clicks) + 1
                                : 1;
        startEventInfo.AddProperty(MetricsEventProperties.ABOUT_CLOUD_CLICKS, aboutCloudClicks);
    }

    private void UpdateCommandImpl()
    {

        // Runs first so the onboarding metrics events are ended before the app status is
        // terminated below.
        PublishDropScreenMetricsEvents();

        //if false, this means that the on boarding wasn't completed.
        //in this case we need to set UpgradeCloud as Installation Initiated.
        if (!_context.UserSettings.OnBoardingStatus.IsCompleted())
        {
            _context.OnBoardingDetails.SetOnBoardingComplete(StepResult.UpgradeCloud);
        }

        // Installs only when an update is available or the last attempt failed. A failed attempt
        // takes precedence and goes through UpdateManually, otherwise UpdateWithProgressBar is
        // used.
        if (_updateStatesManager.IsUpdateAvailable || _updateStatesManager.IsUpdateFailed)
        {
            LogHost.Log(this).Info("NewUpdateAvailable. Invoke Install from Settings>About {0}", this.GetType().Name);
            LogHost.Log(this).Info("IsMandatoryUpdateAvailable was {0} at Upgrading {1}", _updateStatesManager.IsMandatoryUpdateAvailable, this.GetType().Name + "-ExitCommandImpl");

            if (_updateStatesManager.IsUpdateFailed)
                _updateInstaller.UpdateManually("settings", true);
            else
                _updateInstaller.UpdateWithProgressBar("settings", true);

        }

        // Runs whether or not an install was started, so pressing Update always ends the app
        // status and closes all screens.
        _context.AppStatus.Terminate();
        CloseAllScreens();
        this.TryCloseAsync();
    }

    private async void UninstallCommandImpl()
    {
        // The metrics publisher is passed to the platform's uninstall, and this screen closes only
        // after that task completes.
        await _platform.UninstallAsync(_metricsEventPublisher);
        this.TryCloseAsync();
    }

    /// <summary>
    /// Ends the onboarding flow as failed. If the onboarding start event carries a DROP_SCREEN
    /// name, that screen's own start event is ended as failed first, tagged with the onboarding
    /// event's previous screen.
    /// </summary>
    private void PublishDropScreenMetricsEvents()
    {
        var startEventOnboarding = this.GetStartEventInfo(MetricsEvent.OnBoarding);
        string dropScreen = this.GetPropertyValue<string>(startEventOnboarding.AdditionalProperties, MetricsEventProperties.DROP_SCREEN);
        if (!string.IsNullOrEmpty(dropScreen))
        {
            this.GetStartEventInfo(dropScreen).EndWithFailure((MetricsEventProperties.PREVIOUS_SCREEN, startEventOnboarding.PreviousScreen));
        }
        startEventOnboarding?.EndWithFailure();
    }
}
