/*
 * Base for toolbar views about the sync phase. Once activated, it watches the sync progress
 * service's remaining-download count and turns each value into a "N file(s) remaining" string on
 * the main scheduler. It also keeps the latest tray notification it was handed, so derived views
 * can bind to both. The constructor is protected, so only derived view models build it.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using Welletec.CrossCutting;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class BaseSyncingPhaseViewModel : BaseNotificationViewModel
{
    private readonly ISyncProgressService _fileProgressService;
    private string _remainingDownloads;
    private SysTrayToastNotification _currentSyncingPhase;

    public string RemainingDownloads
    {
        get => _remainingDownloads;
        set => this.RaiseAndSetIfChanged(ref _remainingDownloads, value);
    }

    public SysTrayToastNotification CurrentSyncingPhase
    {
        get => _currentSyncingPhase;
        set => this.RaiseAndSetIfChanged(ref _currentSyncingPhase, value);
    }

    public ISyncProgressService FileProgressService => _fileProgressService;

    public override void OnNotification(SysTrayToastNotification notification)
    {
        CurrentSyncingPhase = notification;
    }

    protected BaseSyncingPhaseViewModel(ISyncProgressService fileProgressService)
    {
        _fileProgressService = fileProgressService;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        // The subscription is tied to the activation's disposables, so it stops when they are
        // disposed and is set up again on the next activation.
        this.WhenAnyValue(x => x._fileProgressService.RemainingDownloads)
            .ObserveOnMainScheduler()
            .Subscribe(count => {

                // Only a count of exactly 1 uses the singular wording. Any other count, including
                // 0, uses the plural wording, so 0 becomes "0 " followed by the plural text.
                if (count == 1)
                {
                    RemainingDownloads = $"{count} {CloudStrings.ToolbarFileRemaining}";
                    return;
                }

                RemainingDownloads = $"{count} {CloudStrings.ToolbarFilesRemaining}";
            })
            .DisposeWith(disposables);

    }
}
