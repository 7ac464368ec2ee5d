/*
 * View model for the screen shown once a backtrack has finished. The constructor picks the
 * placeholder text, leaves the backtrack state through the service and records a BacktrackComplete
 * start event. Finish and Quit each publish a BacktrackComplete metrics event, end the Backtrack
 * start event and close the BacktrackViewModel conductor. Finish reports success and Quit reports
 * failure.
 */
using System;
using System.Reactive;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Backtrack;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using ReactiveUI;

namespace Welletec.Cloud.UI.ViewModels;

public class BacktrackCompleteViewModel : BacktrackChildViewBase
{
    private readonly AppDataContext _appDataContext;
    private readonly IWindowViewManager _windowsManager;
    private readonly IBacktrackService _backtrackService;
    public ReactiveCommand<Unit, Unit> FinishCommand { get; }
    public ReactiveCommand<Unit, Unit> QuitCommand { get; }
    private bool _isScreenLoaded;

    public bool IsScreenLoaded
    {
        get => _isScreenLoaded;
        set => this.RaiseAndSetIfChanged(ref _isScreenLoaded, value);
    }

    public BacktrackCompleteViewModel(AppDataContext appDataContext, IBacktrackService backtrackService, IWindowViewManager windowsManager)
    {
        _appDataContext = appDataContext;
        _backtrackService = backtrackService;
        _windowsManager = windowsManager;
        FinishCommand = ReactiveCommand.Create(FinishImpl);
        QuitCommand = ReactiveCommand.Create(QuitImpl);
        // Mobile and Tablet repositories use the platform name as the placeholder, and every other
        // repository uses its display name.
        if (_appDataContext.BacktrackDetails.RepositoryPlatform.Equals("Mobile") || _appDataContext.BacktrackDetails.RepositoryPlatform.Equals("Tablet"))
                placeholder = _appDataContext.BacktrackDetails.RepositoryPlatform;
    else
            placeholder = _appDataContext.BacktrackDetails.RepositoryDisplayName;
        // Leaving the backtrack state happens as soon as this screen is built, so it has already
        // happened whether the user later picks Finish or Quit.
        LeaveBacktrack(_backtrackService);
        this.CreateStartEventInfo(MetricsEvent.BacktrackComplete);
        // Assigning the field directly raises no change notification while the object is still
        // being constructed.
        _isScreenLoaded = true;
    }

    private void Close() => _windowsManager.TryCloseConductor<BacktrackViewModel>();

    private async void FinishImpl()
    {
        PublishMetricsEvent(MetricsEvent.BacktrackComplete, MetricsEventOperationResult.Success, true, new (string, object?)[]{(MetricsEventProperties.SELECTION, "finish")});
        EndBacktrackTransaction();
        Close();
    }

    public void QuitImpl()
    {
        // The "close-window" selection matches what BacktrackViewModel sets when the window's
        // close button routes here, and the flag is false here while Finish passes true.
        PublishMetricsEvent(MetricsEvent.BacktrackComplete, MetricsEventOperationResult.Failure, false, new (string, object?)[]{(MetricsEventProperties.SELECTION, "close-window")});
        EndBacktrackTransaction();
        _windowsManager.TryCloseConductor<BacktrackViewModel>();
    }

    private void EndBacktrackTransaction()
    {
        // This is the Backtrack event recorded when the introduction screen activated; if none is
        // found, the null check skips End.
        var evt = this.GetStartEventInfo(MetricsEvent.Backtrack);
        evt?.End();
    }

    string placeholder;
    public string Message2 => Strings.BacktrackCompleteHeaderText2;
}
