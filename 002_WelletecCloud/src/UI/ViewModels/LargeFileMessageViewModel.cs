/*
 * Watches the sync state, the transfer count, the estimated remaining seconds and the active
 * message notification, and keeps the large-file toast in step with them. While uploading with at
 * least one transfer, or while downloading, each change is handled on the main thread by
 * ShowMessageWhenEstimationOverXMin. That method shows or dismisses the toast against
 * AppSettings.LargeFileBackUpDuration. HideMessageCommand dismisses it by hand, and Deactivate
 * ends the watching.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows.Interop;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Unit = System.Reactive.Unit;

namespace Welletec.Cloud.UI.ViewModels;

public class LargeFileMessageViewModel : ReactiveViewModel
{
    private readonly AppDataContext _context;
    private readonly ISyncProgressService _syncProgress;
    private readonly AppSettings _appSettings;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly ISysTrayNotifications _sysTrayNotifications;

    public ReactiveCommand<Unit, Unit> HideMessageCommand { get; }


    public LargeFileMessageViewModel(AppDataContext context, AppSettings appSettings, ISyncProgressService syncProgress)
    {
        _context = context;
        _appSettings = appSettings;
        _syncProgress = syncProgress;

        _sysTrayNotifications = context.ClientStatus.SysTrayNotifications;
        // ActiveMessageNotification is only a trigger for a new check; its value goes into the
        // tuple but is never read.
        this.WhenAnyValue(
                x => x._context.ClientStatus.CurrentSyncState,
                x => x._syncProgress.TotalTransfers,
                x => x._syncProgress.RemainingTransferSeconds,
                x => x._sysTrayNotifications.ActiveMessageNotification,
                (syncState, transfers, time, msgNotification) => (syncState, transfers, time, msgNotification))
            .Where(x => (x.syncState == SyncStates.Up && x.transfers > 0) || (x.syncState == SyncStates.Downloading) )
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(x => ShowMessageWhenEstimationOverXMin(x.time))
            .DisposeWith(_subscriptions);

        HideMessageCommand = ReactiveCommand.Create(() =>
        {
            _context.ClientStatus.SysTrayNotifications.Dismiss(SysTrayToastNotification.LargeFileTransfer, true);
        });
    }

    public void Deactivate()
    {
        _subscriptions.Clear();
        _subscriptions.Dispose();
    }

    private void ShowMessageWhenEstimationOverXMin(double time)
    {
        // With a threshold of 600 and an estimate of 900 while Up, the toast is shown. While
        // Downloading it can only be dismissed, because showing requires Up.
        if (time >= _appSettings.LargeFileBackUpDuration && _context.ClientStatus.CurrentSyncState == SyncStates.Up)
        {
            _sysTrayNotifications.Show(SysTrayToastNotification.LargeFileTransfer);
        } else if (_sysTrayNotifications.HasActiveMessage(SysTrayToastNotification.LargeFileTransfer) && time < _appSettings.LargeFileBackUpDuration)
        {
            // Dismisses only when the large-file toast is the active one and the estimate has
            // fallen below the threshold, for example 300 against 600.
            _sysTrayNotifications.DismissMessage();
        }
    }
}
