/*
 * Drives the screen shown while a backtrack runs. On activation it starts a backtrack for the
 * repository and date held in the shared AppDataContext. If the start returned an id, it waits for
 * completion, and the result switches the conductor to the complete or failed screen. ProceedNext
 * is the single exit. It stores the outcome in AppDataContext, clears both tray toasts, publishes
 * a metrics event with the day and file counts, shows the matching screen and toast, and raises a
 * system notification whose click reopens the screen for the stored status.
 */
using System;
using System.Reactive.Disposables;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Backtrack;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using System.Threading.Tasks;
using ReactiveUI;

namespace Welletec.Cloud.UI.ViewModels;

public class BacktrackInProgressViewModel : BacktrackChildViewBase
{
    #region Properties

    private readonly AppDataContext _appDataContext;
    private readonly IPlatform _platform;
    private readonly IWindowViewManager _windowManager;
    private readonly IBacktrackService _backtrackService;
    private readonly ISysTrayNotifications _sysTrayNotifications;
    private bool _isScreenLoaded;
    private BacktrackStatusEnum _backtrackStatusEnum;
    /// <summary>
    /// Holds the id returned by the service; it stays null when starting the backtrack throws.
    /// </summary>
    private string? _guid;

    public bool IsScreenLoaded
    {
        get => _isScreenLoaded;
        set => this.RaiseAndSetIfChanged(ref _isScreenLoaded, value);
    }

    public BacktrackStatusEnum BacktrackStatus
    {
        get => _backtrackStatusEnum;
        set => this.RaiseAndSetIfChanged(ref _backtrackStatusEnum, value);
    }

    #endregion

    #region Methods

    /// <summary>
    /// The two awaits run in order: the status check needs the id that TriggerBacktrack stores in
    /// _guid. A start that failed has no id and has already shown the failed screen.
    /// </summary>
    protected override async void OnActivate()
    {
        base.OnActivate();
        this.CreateStartEventInfo(MetricsEvent.BacktrackInProgress);
        await TriggerBacktrack();
        if (_guid != null)
            await CheckBacktrackStatus();
    }

    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

    public BacktrackInProgressViewModel(AppDataContext appDataContext, 
        IBacktrackService backtrackService, 
        IPlatform platform, 
        IWindowViewManager windowManager)
    {
        // The screen counts as loaded from construction, and assigning the field raises no change
        // notification.
        _isScreenLoaded = true;
        _appDataContext = appDataContext;
        _backtrackService = backtrackService;
        _platform = platform;
        _windowManager = windowManager;
        _sysTrayNotifications = appDataContext.ClientStatus.SysTrayNotifications;
    }

    private async Task TriggerBacktrack()
    {
        try
        {
            // The returned id is what CheckBacktrackStatus later passes to WaitForCompletion for
            // the same repository.
            _guid = await _backtrackService.TriggerBacktrack(
                _appDataContext.BacktrackDetails.RepositoryName, _appDataContext.BacktrackDetails.SelectedDate);
        }
        catch (Exception)
        {
            ProceedNext(BacktrackStatusEnum.Failed);
        }
    }

    private async Task CheckBacktrackStatus()
    {
        // A true result leads to the complete screen and false to the failed screen; there is no
        // third branch here.
        var result = await _backtrackService.WaitForCompletion(_appDataContext.BacktrackDetails.RepositoryName, _guid);
        if (result)
            ProceedNext(BacktrackStatusEnum.Completed);
        else
            ProceedNext(BacktrackStatusEnum.Failed);
    }

    private void ProceedNext(BacktrackStatusEnum backtrackStatus)
    {
        // The status is stored first because NotificationClickAction reads it from AppDataContext
        // when the notification is clicked, not when it is raised.
        _appDataContext.BacktrackStatus = backtrackStatus;
        var systemNotificationHeaderText = string.Empty;
        var systemNotificationContentText = string.Empty;
        // Both toasts are removed before one is shown, so the tray holds only the toast for the
        // latest outcome.
        RemoveBacktrackNotifications();
        if (backtrackStatus == BacktrackStatusEnum.Completed)
        {
            PublishMetricsEvent(MetricsEvent.BacktrackInProgress, MetricsEventOperationResult.Success, true, new (string, object?)[]{
                (MetricsEventProperties.BACKTRACK_DAYS,  _appDataContext.BacktrackDetails.BackTrackDays),
                (MetricsEventProperties.BACKTRACK_FILES, _appDataContext.BacktrackDetails.FilesModifiedCount)});
            this.ShowConductorWindow<BacktrackViewModel, BacktrackCompleteViewModel>();
            ShowBacktrackCompleteToolbarNotification();
            systemNotificationHeaderText = Strings.BacktrackCompleteHeaderText1;
            systemNotificationContentText = string.Format(Strings.BacktrackToolbarBarCompleteHeaderText1, _appDataContext.BacktrackDetails.RepositoryDescription);
        }
        else if (backtrackStatus == BacktrackStatusEnum.Failed)
        {
            PublishMetricsEvent(MetricsEvent.BacktrackInProgress, MetricsEventOperationResult.Failure, true, new (string, object?)[]{
                (MetricsEventProperties.BACKTRACK_DAYS,  _appDataContext.BacktrackDetails.BackTrackDays),
                (MetricsEventProperties.BACKTRACK_FILES, _appDataContext.BacktrackDetails.FilesModifiedCount)});
            this.ShowConductorWindow<BacktrackViewModel, BacktrackFailedViewModel>();
            ShowBacktrackFailedToolbarNotification();
            systemNotificationHeaderText = Strings.BacktrackToolbarBarFailedHeaderText1;
            systemNotificationContentText = Strings.BacktrackSystemNotificationFailedHeaderText;
        }

        // Only Completed and Failed set the header text, so any other status updates
        // AppDataContext and clears toasts but raises no system notification.
        if (!string.IsNullOrEmpty(systemNotificationHeaderText))
        {
            _platform.ShowSystemNotificationForBacktrack(systemNotificationHeaderText, systemNotificationContentText, NotificationClickAction);
        }
    }

    /// <summary>
    /// A click reopens the screen matching the status stored at the time of the click; any status
    /// other than Failed or Completed does nothing.
    /// </summary>
    private void NotificationClickAction()
    {
        if (_appDataContext.BacktrackStatus == BacktrackStatusEnum.Failed)
            _windowManager.DisplayConductorViewFor<BacktrackViewModel, BacktrackFailedViewModel>();
        else if (_appDataContext.BacktrackStatus == BacktrackStatusEnum.Completed)
            _windowManager.DisplayConductorViewFor<BacktrackViewModel, BacktrackCompleteViewModel>();
    }

    private void ShowBacktrackCompleteToolbarNotification()
    {
        _appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.BacktrackComplete);
    }

    private void ShowBacktrackFailedToolbarNotification()
    {
        _appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.BacktrackFailed);
    }

    private void RemoveBacktrackNotifications()
    {
        _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.BacktrackComplete);
        _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.BacktrackFailed);
    }

    #endregion
}
