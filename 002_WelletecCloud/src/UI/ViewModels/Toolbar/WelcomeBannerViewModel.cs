/*
 * Supplies the toolbar welcome text and a state banner that follows login status. The constructor
 * sets the welcome text and the sign-in banner. Each activation subscribes to login status changes
 * on the main scheduler and also applies the current status straight away.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class WelcomeBannerViewModel : BaseViewModel, IEnableLogger
{
    private readonly UserSettings _userSettings;
    private readonly AppStatus _appStatus;

    private string _welcomeMessage;
    private string _stateMessage;

    public string WelcomeMessage
    {
        get => _welcomeMessage;
        private set => this.RaiseAndSetIfChanged(ref _welcomeMessage, value);
    }

    public string StateMessage
    {
        get => _stateMessage;
        private set => this.RaiseAndSetIfChanged(ref _stateMessage, value);
    }

    public WelcomeBannerViewModel(AppStatus appStatus, UserSettings userSettings)
    {
        WelcomeMessage = Strings.ToolbarWelcomeText;
        StateMessage = Strings.ToolbarSignInBanner;
        _appStatus = appStatus;
        _userSettings = userSettings;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        this.WhenAnyValue(x => x._appStatus.LoginStatus)
            .DistinctUntilChanged()
            .ObserveOnMainScheduler()
            .Subscribe(OnLoginStatusChange)
            .DisposeWith(disposables);

        // Applied directly so the banner is right at once, because subscription values arrive
        // through the main scheduler.
        OnLoginStatusChange(_appStatus.LoginStatus);
    }

    protected override void OnDeactivated()
    {
        base.OnDeactivated();
        
        this.Log().Debug("Deactivated WelcomeBannerViewModel");
    }

    private void OnLoginStatusChange(LoginStatus status)
    {
        // Logged out shows the sign-in banner. Logged in shows no banner once a device is added,
        // and otherwise shows the finish-setting-up banner.
        if (status.IsLoggedOut)
        {
            StateMessage = Strings.ToolbarSignInBanner;
        }
        else
        {
            // Onboarding status is read only here, so a device added later updates the banner only
            // on the next login change or activation.
            StateMessage = _userSettings.OnBoardingStatus.IsDeviceAdded() ? string.Empty : Localization.Strings.ToolbarFinishSettingUpBanner;
        }
    }
}
