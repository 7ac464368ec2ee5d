/*
 * First screen of the backtrack flow. On activation it records the Backtrack start event, which
 * the complete screen ends later. It then enters the backtrack state through the service and
 * records a GettingStarted event. Get Started reports success and moves the conductor to the
 * repository list. Yes on the confirmation dialog leaves the backtrack state, reports failure with
 * the user's selection and closes the window. Learn More opens the restore page URL taken from the
 * network configuration.
 */
using System;
using System.Reactive;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Backtrack;
using Welletec.Cloud.UI.Models;
using ReactiveUI;
using Splat;

namespace Welletec.Cloud.UI.ViewModels;

public class BacktrackIntroductionViewModel : BacktrackChildViewBase
{
    #region privates
    private readonly AppDataContext _appDataContext;
    private readonly IPlatform _platform;
    private readonly IWindowViewManager _windowsManager;
    private readonly IBacktrackService _backtrackService;
    #endregion

    #region Commands

    public ReactiveCommand<Unit, Unit> GetStartedCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> DialogueNoCommand { get; }
    public ReactiveCommand<Unit, Unit> DialogueYesCommand { get; }
    public ReactiveCommand<Unit, Unit> LearnMoreCommand { get; }

    #endregion

    public BacktrackIntroductionViewModel(AppDataContext appDataContext,
        IBacktrackService backtrackService,
        IWindowViewManager windowsManager, IPlatform platform)
    {
        GetStartedCommand = ReactiveCommand.Create(GetStartedImpl);
        CancelCommand = ReactiveCommand.Create(CancelImpl);
        // Yes and No answer the confirmation dialog: Yes leaves and closes, No only hides the
        // dialog.
        DialogueYesCommand = ReactiveCommand.Create(DialogueYesImpl);
        DialogueNoCommand = ReactiveCommand.Create(DialogNoImpl);
        LearnMoreCommand = ReactiveCommand.Create(LearnMoreCommandImpl);
        _windowsManager = windowsManager;
        _backtrackService = backtrackService;
        _platform = platform;
        _appDataContext = appDataContext;
    }


    protected override async void OnActivate()
    {
        base.OnActivate();
        this.CreateStartEventInfo(MetricsEvent.Backtrack);
        try{
            // A failure to enter the backtrack state is logged at info level and swallowed, so the
            // GettingStarted event is still recorded and the screen stays usable.
            await _backtrackService.EnterBacktrackState();
        }catch(Exception ex){
            this.Log().Info("Exception occured on Backtrack Enter.", ex);
        }
        this.CreateStartEventInfo(MetricsEvent.GettingStarted);
    }

    private void DialogNoImpl() => ShowConfirmDialog = false;

    private void GetStartedImpl()
    {
        PublishMetricsEvent(MetricsEvent.GettingStarted, MetricsEventOperationResult.Success, true, new (string, object?)[]{(MetricsEventProperties.SELECTION, "get-started")});
        this.ShowConductorWindow<BacktrackViewModel, BacktrackRepoListViewModel>();
    }

    private void DialogueYesImpl()
    {
        LeaveBacktrack(_backtrackService);
        // An empty Selection is reported as "cancel"; BacktrackViewModel sets "close-window"
        // before cancelling when the window's close button is used.
        PublishMetricsEvent(MetricsEvent.GettingStarted, MetricsEventOperationResult.Failure, true, new (string, object?)[]{(MetricsEventProperties.SELECTION, string.IsNullOrEmpty(Selection) ? "cancel" : Selection)});
        _windowsManager.TryCloseConductor<BacktrackViewModel>();
    }

    private void LearnMoreCommandImpl() => _platform.OpenWebPage(_appDataContext.NetworkConfig.Carriers.BacktrackRestoreURL);
}
