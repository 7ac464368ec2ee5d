/*
 * Defines the sync phases as fixed Notification instances, each with an id, a name, an optional
 * localized tray message and a priority handed to the Notification base. The ids are not
 * consecutive. CheckFileUpdates and SyncingAfterPause share one message text but stay distinct
 * instances.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;

namespace Welletec.Cloud.UI.Models
{
    public class SyncingPhases : Notification
    {
        /// <summary>
        /// None has priority int.MaxValue. In a comparison such as GetHigher, where the smaller
        /// value wins, it therefore loses to any phase with a lower value.
        /// </summary>
        public static readonly SyncingPhases None = new SyncingPhases(0, nameof(None), string.Empty, int.MaxValue);
        public static readonly SyncingPhases SyncPaused = new SyncingPhases(11, nameof(SyncPaused), string.Empty, 4);
        public static readonly SyncingPhases CheckFileUpdates = new SyncingPhases(2, nameof(CheckFileUpdates), Strings.SysTrayCompactMenuViewCheckingFilesForUpdatesText, 12);
        public static readonly SyncingPhases GetCloudFiles = new SyncingPhases(3, nameof(GetCloudFiles), Strings.SysTrayCompactMenuViewGettingFiles, 12);
        public static readonly SyncingPhases SyncingAfterPause = new SyncingPhases(5, nameof(SyncingAfterPause), Strings.SysTrayCompactMenuViewCheckingFilesForUpdatesText, 12);
        public static readonly SyncingPhases UploadStarted = new SyncingPhases(7, nameof(UploadStarted), string.Empty, 12);
        public static readonly SyncingPhases LargeFileTransfer = new SyncingPhases(9, nameof(LargeFileTransfer), string.Empty, 11);
        public static readonly SyncingPhases Complete = new SyncingPhases(8, nameof(Complete), string.Empty, 1000);

        public string Message { get; }
        public bool HasMessage { get; }

        private SyncingPhases(int id, string name, string message, int priority) : base(id, name, priority)
        {
            Message = message;
            // Computed once here, so an empty message, as for None or Complete, gives false.
            HasMessage = !string.IsNullOrEmpty(message);
        }
    }
}
