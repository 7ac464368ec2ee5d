using System;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The notifications of the tray toolbar: where each shows, how it behaves when the toolbar
    /// closes, and which tray icon it asks for. Shown instances are copies made by
    /// <see cref="Create"/>; they equal their kind, carry their own values and can be dismissed.
    /// </summary>
    public class SysTrayToastNotification : Notification
    {
        public static readonly SysTrayToastNotification None = new SysTrayToastNotification(0, nameof(None), int.MaxValue, ViewPosition.Top, Flags.None);
        public static readonly SysTrayToastNotification ShowInitialBackup = new SysTrayToastNotification(1, nameof(ShowInitialBackup), 1, ViewPosition.Full, Flags.Message | Flags.InitialBackup);
        public static readonly SysTrayToastNotification NoInternetConnection = new SysTrayToastNotification(2, nameof(NoInternetConnection), 2, ViewPosition.Top, Flags.ErrorIcon);
        public static readonly SysTrayToastNotification SyncPaused = new SysTrayToastNotification(3, nameof(SyncPaused), 4, ViewPosition.Top, Flags.WarningIcon | Flags.DismissOnClose);
        public static readonly SysTrayToastNotification SyncError = new SysTrayToastNotification(4, nameof(SyncError), 3, ViewPosition.Top, Flags.ErrorIcon);
        public static readonly SysTrayToastNotification CloudIsFull = new SysTrayToastNotification(5, nameof(CloudIsFull), 5, ViewPosition.Top, Flags.ErrorIcon);
        public static readonly SysTrayToastNotification DailyUploadLimitBreached = new SysTrayToastNotification(6, nameof(DailyUploadLimitBreached), 6, ViewPosition.Top, Flags.WarningIcon);
        public static readonly SysTrayToastNotification MonthlyUploadLimitBreached = new SysTrayToastNotification(7, nameof(MonthlyUploadLimitBreached), 6, ViewPosition.Bottom, Flags.WarningIcon);
        public static readonly SysTrayToastNotification DailyUploadLimitWarning = new SysTrayToastNotification(8, nameof(DailyUploadLimitWarning), 7, ViewPosition.Bottom, Flags.WarningIcon | Flags.DismissOnClose);
        public static readonly SysTrayToastNotification MonthlyUploadLimitWarning = new SysTrayToastNotification(9, nameof(MonthlyUploadLimitWarning), 7, ViewPosition.Bottom, Flags.WarningIcon | Flags.DismissOnClose);
        public static readonly SysTrayToastNotification FileConflict = new SysTrayToastNotification(10, nameof(FileConflict), 8, ViewPosition.Bottom, Flags.WarningIcon | Flags.DismissOnClose);
        public static readonly SysTrayToastNotification UnArchiveError = new SysTrayToastNotification(11, nameof(UnArchiveError), 5, ViewPosition.Top, Flags.ErrorIcon);
        public static readonly SysTrayToastNotification StorageTabErrorNotification = new SysTrayToastNotification(12, nameof(StorageTabErrorNotification), 9, ViewPosition.Bottom, Flags.ErrorIcon | Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification FiosUserChangePlanNotification = new SysTrayToastNotification(13, nameof(FiosUserChangePlanNotification), 9, ViewPosition.Bottom, Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification MandatoryUpdate = new SysTrayToastNotification(14, nameof(MandatoryUpdate), 2, ViewPosition.Top, Flags.Update);
        public static readonly SysTrayToastNotification UpdateAvailable = new SysTrayToastNotification(15, nameof(UpdateAvailable), 10, ViewPosition.Bottom, Flags.Update | Flags.DismissOnClose);
        public static readonly SysTrayToastNotification UpdateCompleteOrUptoDate = new SysTrayToastNotification(16, nameof(UpdateCompleteOrUptoDate), 10, ViewPosition.Bottom, Flags.Update | Flags.Message | Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification UpdateFailed = new SysTrayToastNotification(17, nameof(UpdateFailed), 10, ViewPosition.Bottom, Flags.Update | Flags.Message | Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification RateYouExperience = new SysTrayToastNotification(18, nameof(RateYouExperience), 13, ViewPosition.Bottom, Flags.Feedback | Flags.Message | Flags.DismissOnClose);
        public static readonly SysTrayToastNotification FeedbackAcknowledgement = new SysTrayToastNotification(19, nameof(FeedbackAcknowledgement), 13, ViewPosition.Bottom, Flags.Feedback | Flags.Message | Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification CheckFileUpdates = new SysTrayToastNotification(20, nameof(CheckFileUpdates), 12, ViewPosition.Bottom, Flags.UploadInProgress);
        public static readonly SysTrayToastNotification SyncingAfterPause = new SysTrayToastNotification(21, nameof(SyncingAfterPause), 12, ViewPosition.Bottom, Flags.UploadInProgress);
        public static readonly SysTrayToastNotification UploadStarted = new SysTrayToastNotification(22, nameof(UploadStarted), 12, ViewPosition.Bottom, Flags.UploadInProgress);
        public static readonly SysTrayToastNotification LargeFileTransfer = new SysTrayToastNotification(23, nameof(LargeFileTransfer), 11, ViewPosition.Bottom, Flags.UploadInProgress | Flags.Message);
        public static readonly SysTrayToastNotification RestoreSuccess = new SysTrayToastNotification(24, nameof(RestoreSuccess), 8, ViewPosition.Top, Flags.Message | Flags.RestoreComplete | Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification RestoreError = new SysTrayToastNotification(25, nameof(RestoreError), 8, ViewPosition.Top, Flags.ErrorIcon | Flags.Message | Flags.RestoreComplete);
        public static readonly SysTrayToastNotification RestoreErrorNoDiskSpace = new SysTrayToastNotification(26, nameof(RestoreErrorNoDiskSpace), 8, ViewPosition.Top, Flags.ErrorIcon | Flags.Message | Flags.RestoreComplete);
        public static readonly SysTrayToastNotification BacktrackComplete = new SysTrayToastNotification(27, nameof(BacktrackComplete), 8, ViewPosition.Bottom, Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification BacktrackFailed = new SysTrayToastNotification(28, nameof(BacktrackFailed), 8, ViewPosition.Bottom, Flags.ErrorIcon | Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification DownAllInProgress = new SysTrayToastNotification(29, nameof(DownAllInProgress), 9, ViewPosition.Bottom, Flags.None);
        public static readonly SysTrayToastNotification DownloadComplete = new SysTrayToastNotification(30, nameof(DownloadComplete), 9, ViewPosition.Bottom, Flags.DownloadCompleted | Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification DownloadFailed = new SysTrayToastNotification(31, nameof(DownloadFailed), 9, ViewPosition.Bottom, Flags.ErrorIcon | Flags.RemoveOnClose);
        public static readonly SysTrayToastNotification DownAllCancelled = new SysTrayToastNotification(32, nameof(DownAllCancelled), 9, ViewPosition.Bottom, Flags.RemoveOnClose);

        private readonly Flags _flags;

        private SysTrayToastNotification(int id, string name, int priority, ViewPosition position, Flags flags)
            : base(id, name, priority)
        {
            Position = position;
            _flags = flags;
        }

        private SysTrayToastNotification(SysTrayToastNotification other, bool isDismissed)
            : base(other)
        {
            Position = other.Position;
            _flags = other._flags;
            IsQueued = other.IsQueued;
            IsDismissed = isDismissed;
        }

        [Flags]
        private enum Flags
        {
            None = 0,
            Message = 1,
            InitialBackup = 2,
            ErrorIcon = 4,
            WarningIcon = 8,
            DismissOnClose = 16,
            RemoveOnClose = 32,
            Update = 64,
            Feedback = 128,
            UploadInProgress = 256,
            RestoreComplete = 512,
            DownloadCompleted = 1024,
        }

        public ViewPosition Position { get; }

        public bool IsDismissed { get; }

        /// <summary>
        /// Waits until the notification shown in its place is gone.
        /// </summary>
        public bool IsQueued { get; set; }

        public bool IsNone => Id == None.Id;

        public bool IsMessageNotification => _flags.HasFlag(Flags.Message);

        public bool IsInitialBackUp => _flags.HasFlag(Flags.InitialBackup);

        public bool IsErrorIcon => _flags.HasFlag(Flags.ErrorIcon);

        public bool IsWarningIcon => _flags.HasFlag(Flags.WarningIcon);

        /// <summary>
        /// Closing the toolbar dismisses it (it is not shown again).
        /// </summary>
        public bool CanDismissOnClose => _flags.HasFlag(Flags.DismissOnClose);

        /// <summary>
        /// Closing the toolbar removes it (it shows again if raised again).
        /// </summary>
        public bool CanRemoveOnClose => _flags.HasFlag(Flags.RemoveOnClose);

        public bool IsUpdateNotifications => _flags.HasFlag(Flags.Update);

        public bool IsFeedback => _flags.HasFlag(Flags.Feedback);

        public bool IsUploadInProgress => _flags.HasFlag(Flags.UploadInProgress);

        public bool IsRestoreComplete => _flags.HasFlag(Flags.RestoreComplete);

        public bool IsDownloadCompleted => _flags.HasFlag(Flags.DownloadCompleted);

        /// <summary>
        /// A top notification that may take the bottom slot when the main content is hidden.
        /// </summary>
        public bool CanShowAtBottomPosition => Position == ViewPosition.Top && !IsNone && !IsRestoreComplete;

        /// <summary>
        /// A new instance of the notification kind, to be shown with its own values.
        /// </summary>
        public static SysTrayToastNotification Create(SysTrayToastNotification notification)
        {
            return new SysTrayToastNotification(notification, isDismissed: false);
        }

        /// <summary>
        /// A dismissed copy of the notification.
        /// </summary>
        public static SysTrayToastNotification Dismiss(SysTrayToastNotification notification)
        {
            return new SysTrayToastNotification(notification, isDismissed: true);
        }
    }
}
