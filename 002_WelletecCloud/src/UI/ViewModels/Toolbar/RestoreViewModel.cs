/*
 * While active, shows an estimated remaining time for downloads, derived from the progress
 * service's remaining seconds. The text starts as an empty string and is rebuilt on each
 * activation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Humanizer;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class RestoreViewModel : BaseViewModel
{
    private readonly ISyncProgressService _fileProgressService;
    private ObservableAsPropertyHelper<string> _remainingDownloadSeconds;

    public string RemainingDownloadSeconds => _remainingDownloadSeconds.Value;
    
    public RestoreViewModel(ISyncProgressService fileProgressService)
    {
        _fileProgressService = fileProgressService;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        this.WhenAnyValue(x => x._fileProgressService.RemainingDownloadSeconds)
            .ObserveOnMainScheduler()
            .Select(GetBackupRemainingTimeString)
            .ToProperty(this, x => x.RemainingDownloadSeconds, out _remainingDownloadSeconds, string.Empty, scheduler: RxApp.MainThreadScheduler)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Above 60 seconds the span is humanized to two units with commas removed, e.g. 3725 s gives
    /// "1 hour 2 minutes". Exactly 60 seconds or less gives the fixed less-than-a-minute text.
    /// </summary>
    private string GetBackupRemainingTimeString(double remainingSeconds)
    {
        if (remainingSeconds > 60)
        {
            var timeSpan = TimeSpan.FromSeconds(remainingSeconds);
            return (Strings.SystemTrayCompactMenuEstimatedTimeText + " " + timeSpan.Humanize(2)).Replace(",", "");
        }
        else
        {
            return Strings.SystemTrayCompactMenuEstimatedTimeText + " Less than 1 minute.";
        }
    }
}
