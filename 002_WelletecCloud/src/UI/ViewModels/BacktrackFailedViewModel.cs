/*
 * Drives the screen shown after a backtrack fails. On each activation it starts a metrics event
 * and marks the shared app status as Failed. Try-again publishes a success selection, shows the
 * in-progress child in the backtrack conductor, and then sets the status back to InProgress. Quit
 * only raises a confirmation flag. Confirming leaves the backtrack through the service, publishes
 * a failure metric with a "quit" selection and closes the conductor, while declining just clears
 * the flag.
 */
using System.Reactive;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Backtrack;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using Welletec.Cloud.SharedModel;
using Const = Welletec.Cloud.Abstractions.Constants;

namespace Welletec.Cloud.UI.ViewModels;

public class BacktrackFailedViewModel : BacktrackChildViewBase
{
    /// <summary>
    ///     Variables to store input Values
    /// </summary>
    private readonly AppDataContext _appDataContext;

    private readonly IBacktrackService _backtrackService;

    private readonly IWindowViewManager _windowsManager;
    private readonly CommandItemActions _commandItemActions;
    /// <summary>
    /// Starts true from the constructor, and nothing in this class sets it to false.
    /// </summary>
    private bool _isScreenLoaded;

    public ReactiveCommand<Unit, Unit> QuitCommand { get; }
    public ReactiveCommand<Unit, Unit> TryAgainCommand { get; }
    public ReactiveCommand<Unit, Unit> ContactSupportCommand { get; }
    public ReactiveCommand<Unit, Unit> DialogueNoCommand { get; }
    public ReactiveCommand<Unit, Unit> DialogueYesCommand { get; }


    /// <summary>
    ///     Variables to expose Properties to View
    /// </summary>
    public bool IsScreenLoaded
    {
        get => _isScreenLoaded;
        set => this.RaiseAndSetIfChanged(ref _isScreenLoaded, value);
    }

    public BacktrackFailedViewModel(IBacktrackService backtrackService, IWindowViewManager windowsManager,
        CommandItemActions commandItemActions, AppDataContext appDataContext)
    {
        QuitCommand = ReactiveCommand.Create(QuitImpl);
        TryAgainCommand = ReactiveCommand.Create(TryAgainImpl);
        ContactSupportCommand = ReactiveCommand.Create(ContactSupportCommandImpl);
        DialogueYesCommand = ReactiveCommand.Create(DialogueYesImpl);
        DialogueNoCommand = ReactiveCommand.Create(DialogNoImpl);
        _windowsManager = windowsManager;
        _commandItemActions = commandItemActions;
        _appDataContext = appDataContext;
        _backtrackService = backtrackService;
        _isScreenLoaded = true;
    }

    /// <summary>
    /// Runs on every activation, so each visit starts a fresh metrics event and sets the status to
    /// Failed, replacing whatever value the previous screen left.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();
        
        // Metrics
        this.CreateStartEventInfo(MetricsEvent.BacktrackFailed);

        _appDataContext.BacktrackStatus = BacktrackStatusEnum.Failed;
    }

    private void
        TryAgainImpl() //direct to backtrack progress screen
    {
        // The metric is published before navigating, with result Success and the selection
        // "try-again" attached as a single property pair.
        PublishMetricsEvent(MetricsEvent.BacktrackFailed, MetricsEventOperationResult.Success, true,
            (MetricsEventProperties.SELECTION, "try-again"));
        // The in-progress screen is shown before the status goes back to InProgress.
        this.ShowConductorWindow<BacktrackViewModel, BacktrackInProgressViewModel>();
        _appDataContext.BacktrackStatus = BacktrackStatusEnum.InProgress;
    }

    /// <summary>
    /// Quitting does not leave right away; it only asks for confirmation, and the exit itself
    /// happens in DialogueYesImpl.
    /// </summary>
    private void QuitImpl()
    {
        ShowConfirmDialog = true;
    }

    private void ContactSupportCommandImpl()
    {
        // Passes the failed-screen constant so the help action knows which screen the request came
        // from, and tags it with the ContactSupport metric.
        _commandItemActions.OnHelp(Const.BACKTRACK_SCREEN_FAILED, MetricsEvent.ContactSupport);
    }

    private void DialogNoImpl()
    {
        ShowConfirmDialog = false;
    }

    private async void DialogueYesImpl()
    {
        // The backtrack is left first, then the failure metric is published, and the conductor
        // window is closed last.
        LeaveBacktrack(_backtrackService);
        PublishMetricsEvent(MetricsEvent.BacktrackFailed, MetricsEventOperationResult.Failure, true, (MetricsEventProperties.SELECTION, "quit"));
        _windowsManager.TryCloseConductor<BacktrackViewModel>();
    }
}
