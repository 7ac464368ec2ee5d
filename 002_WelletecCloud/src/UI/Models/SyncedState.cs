/*
 * Handles the synced state. It first opens the tray menu if an initial-backup notification is
 * pending. It returns LocalChange at once when the synced delay is ready to switch to idle;
 * otherwise it waits SyncIdleTime and then enqueues queued file drops. If the login token is
 * cancelled during the wait, it returns ServerUpdate while a backtrack is running and ServerError
 * otherwise. A wait that completes returns ScheduleIdleTimer.
 */
using Welletec.Cloud.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Models
{
    public class SyncedState : SyncStateAbstract
    {
        readonly AppSettings _appSettings;
        private readonly Core.IUpstreamLimiter _upstreamLimiter;

        public SyncedState(AppSettings appSettings, Core.IUpstreamLimiter upstreamLimiter)
            : base(SyncStates.Synced)
        {
            _appSettings = appSettings;
            _upstreamLimiter = upstreamLimiter;
        }

        public override Task OnEntry(SyncTriggers trigger, SyncDataContext context)
        {
            // Arriving from device troubleshoot resets the synced delay, so the readiness checked
            // through IsReadySwitchToIdleState in Execute starts afresh.
            if (context.AppDataContext.ClientStatus.CurrentSyncState == SyncStates.DeviceTroubleshoot)
            {
                context.StateDelays.SyncedStateDelay.Reset();
            }

            return base.OnEntry(trigger, context);
        }

        public override async Task<SyncTriggers> Execute()
        {
            var ct = Context.LogInCancellationToken;

            // Only an undismissed ShowInitialBackup toast counts; it turns on the user setting and
            // opens the tray menu.
            bool showInitialBackupNotification = Context.AppDataContext.ClientStatus.SysTrayNotifications.Any(x => !x.IsDismissed && x == SysTrayToastNotification.ShowInitialBackup);
            if (showInitialBackupNotification)
            {
                Context.AppDataContext.UserSettings.ShowInitialBackupNotification = true;
                ShowSysTrayMenu();
            }

            if (Context.StateDelays.SyncedStateDelay.IsReadySwitchToIdleState)
            {
                return SyncTriggers.LocalChange;
            }

            var exitTrigger = SyncTriggers.ScheduleIdleTimer;

            try
            {
                await Task.Delay(_appSettings.SyncIdleTime, ct).ConfigureAwait(false);
                // File drops are enqueued only after a full idle wait; a cancelled wait skips
                // them.
                Context.ClientMetadata.EnqueueQueuedFileDrops();
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // The when filter catches only cancellation of this token; any other exception
                // propagates out of Execute.
                if (Context.BacktrackMode == BacktrackMode.Running)
                {
                    exitTrigger = SyncTriggers.ServerUpdate;
                }
                else
                {
                    exitTrigger = SyncTriggers.ServerError;
                }
            }

            return exitTrigger;
        }
    }
}
