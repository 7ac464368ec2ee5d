/*
 * Progress bar for file transfers. On activation it turns the sync progress service's
 * CurrentProgress and RemainingTransferSeconds into read-only properties that update on the main
 * scheduler, with the remaining time shown as localized text. Formatting the remaining time also
 * moves the service's SyncingPhase between UploadStarted and LargeFileTransfer around the
 * LargeFileBackUpDuration setting.
 */
using ReactiveUI;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.Models;
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class ProgressBarViewModel : BaseSyncingPhaseViewModel
    {
        readonly AppSettings _appSettings;
        ObservableAsPropertyHelper<double> _currentProgress;
        ObservableAsPropertyHelper<string> _remainingTransferSeconds;
        /// <summary>
        /// Both helpers are created in OnActivated, so these properties can be read only after
        /// activation.
        /// </summary>
        public double CurrentProgress => _currentProgress.Value;
        public string RemainingTransferSeconds => _remainingTransferSeconds.Value;

        public ProgressBarViewModel(ISyncProgressService fileProgressService, AppSettings appSettings) : base(fileProgressService)
        {
            _appSettings = appSettings;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated ProgressBarViewModel");
            base.OnActivated(disposables);

            this.WhenAnyValue(x => x.FileProgressService.CurrentProgress)
                .ObserveOnMainScheduler()
                .ToProperty(this, x => x.CurrentProgress, out _currentProgress)
                .DisposeWith(disposables);

            // Starts as an empty string until the service reports a value. The Select runs after
            // ObserveOnMainScheduler, so the phase change below also happens on the main
            // scheduler.
            this.WhenAnyValue(x => x.FileProgressService.RemainingTransferSeconds)
                .ObserveOnMainScheduler()
                .Select(GetBackupRemainingTimeString)
                .ToProperty(this, x => x.RemainingTransferSeconds, out _remainingTransferSeconds, "")
                .DisposeWith(disposables);
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            this.Log().Debug("Deactivated ProgressBarViewModel");
        }

        string GetBackupRemainingTimeString(double remainingSeconds)
        {
            var timeText = GetReadableTimeByMs(remainingSeconds);

            // Example: 125 s gives the localized prefix followed by "2 min 5 secs". A value of 0
            // or below gives an empty string, even though it was already formatted above.
            var remainingBackupTimeText = remainingSeconds > 0 ? $"{Strings.ToolbarFileTransferTimeRemaining} {timeText}" : string.Empty;

            // Both directions use the same threshold. With a setting of 600, a value of 900 s
            // during UploadStarted switches the phase to LargeFileTransfer, and a later 599 s
            // switches it back. Other phases are left alone, and the early return only skips the
            // reverse check.
            if (FileProgressService.SyncingPhase == SyncingPhases.UploadStarted &&
                remainingSeconds >= _appSettings.LargeFileBackUpDuration)
            {
                FileProgressService.SyncingPhase = SyncingPhases.LargeFileTransfer;

                return remainingBackupTimeText;
            }

            if (FileProgressService.SyncingPhase == SyncingPhases.LargeFileTransfer &&
                remainingSeconds < _appSettings.LargeFileBackUpDuration)
            {
                FileProgressService.SyncingPhase = SyncingPhases.UploadStarted;
            }

            return remainingBackupTimeText;
        }

        /// <summary>
        /// The ms in the name does not match the unit: the input is converted as seconds. Whole days
        /// count as hours, so 90000 s shows as "25 hr 0 mins".
        /// </summary>
        string GetReadableTimeByMs(double ms)
        {
            // TimeSpan.FromSeconds throws on NaN or on values beyond TimeSpan's range.
            var timeSpan = TimeSpan.FromSeconds(ms);
            // Examples: 3700 s gives "1 hr 1 mins", 125 s gives "2 min 5 secs", and 45 s gives
            // "Less than 1 minute.".
            var timeText = timeSpan.TotalHours >= 1 ? $"{(int)timeSpan.TotalHours} hr {timeSpan.Minutes} mins" : timeSpan.Minutes > 0 ? $"{timeSpan.Minutes} min {timeSpan.Seconds} secs" : "Less than 1 minute.";
            return timeText;
        }
    }
}
