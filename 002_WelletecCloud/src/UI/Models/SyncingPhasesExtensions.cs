/*
 * Maps a sync phase to the matching tray toast, and picks between two notifications by priority.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models
{
    public static class SyncingPhasesExtensions
    {
        public static SysTrayToastNotification ToNotification(this SyncingPhases phase)
        {
            // Starts at SysTrayToastNotification.None, which is returned for None, Complete and
            // any phase not tested below. CheckFileUpdates and GetCloudFiles both map to the
            // CheckFileUpdates toast.
            SysTrayToastNotification notification = SysTrayToastNotification.None;
            if (phase == SyncingPhases.CheckFileUpdates || phase == SyncingPhases.GetCloudFiles)
            {
                notification = SysTrayToastNotification.CheckFileUpdates;
            }
            else if (phase == SyncingPhases.SyncingAfterPause)
            {
                notification = SysTrayToastNotification.SyncingAfterPause;
            }
            else if (phase == SyncingPhases.UploadStarted)
            {
                notification = SysTrayToastNotification.UploadStarted;
            }
            else if (phase == SyncingPhases.LargeFileTransfer)
            {
                notification = SysTrayToastNotification.LargeFileTransfer;
            }
            else if (phase == SyncingPhases.SyncPaused) 
            {
                notification = SysTrayToastNotification.SyncPaused;
            }

            return notification;
        }

        public static SysTrayToastNotification GetHigher(this Notification notification, Notification other)
        {
            // The smaller Priority value wins and a tie returns other, so priorities 4 and 12
            // return the 4 in either order. The winner is cast with as, so the result is null if
            // it is not a SysTrayToastNotification.
            if (notification.Priority >= other.Priority)
                return other as SysTrayToastNotification;

            return notification as SysTrayToastNotification;
        }
    }
}
