/*
 * Runs the idle step of the sync state machine: it waits a delay that grows after each idle pass
 * entered straight from a pre-sync and restarts after any other entry, then asks for the next
 * sync. While waiting it hands queued file drops to the client metadata once a second. It leaves
 * early when the delay is reset or the upstream limiter reports allowed upstream changes. A login
 * cancellation ends the state with a stop trigger, or with a backtrack-cancel trigger while
 * backtrack mode is running.
 */
using System;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    public class IdleState : SyncStateAbstract, IEnableLogger
    {
        private readonly IUpstreamLimiter _upstreamLimiter;
        
        public IdleState(IUpstreamLimiter upstreamLimiter)
            :base(SyncStates.Idle)
        {
            _upstreamLimiter = upstreamLimiter;
        }

        public override Task OnEntry(SyncTriggers trigger, SyncDataContext context)
        {
            // Repeated idle passes straight from a pre-sync that found nothing to do lengthen the
            // delay; any other previous state restarts it.
            if (context.AppDataContext.ClientStatus.CurrentSyncState == SyncStates.PreSync_State)
            {
                context.StateDelays.IdleStateDelay.Increase();
            }
            else
            {
                context.StateDelays.IdleStateDelay.Reset();
            }
            return base.OnEntry(trigger, context);
        }
        
        /// <summary>
        /// Returns IdleTimeout when the loop ends normally, whether by timeout, reset or upstream
        /// changes; only cancellation chooses another trigger.
        /// </summary>
        public override async Task<SyncTriggers> Execute()
        {
            var ct = Context.LogInCancellationToken;

            SyncTriggers exitTrigger = SyncTriggers.IdleTimeout;
            try
            {

                var currentDelay = Context.StateDelays.IdleStateDelay.Current;
                this.Log().Debug($"Next sync in {currentDelay} seconds ");
                // The first wait lasts the initial delay, and later waits are one second each, so
                // changes are noticed within a second after that.
                uint waitTime = Context.StateDelays.IdleStateDelay.Initial;
                uint seconds = 0;
                do
                {
                    if (ct.IsCancellationRequested)
                    {
                        return SyncTriggers.StopSync;
                    } 
                    // When the token is cancelled during the wait, Task.Delay throws
                    // OperationCanceledException, which the filtered catch below handles.
                    await Task.Delay(TimeSpan.FromSeconds(waitTime), ct).ConfigureAwait(false);
                    Context.ClientMetadata.EnqueueQueuedFileDrops();
                    
                    seconds += waitTime;
                    waitTime = 1;  // check every second for updates
                }
                // Example: Initial 5 and Current 30 give one 5-second wait and then 25 one-second
                // waits before seconds reaches 30, unless a reset or an upstream change ends the
                // loop sooner.
                while (Context.StateDelays.IdleStateDelay.HasReset == false && 
                       (_upstreamLimiter.IsAllowedAndHasAnyUpstreamChanges() == false && seconds < currentDelay));  // check for upstream changes
            }
            catch(OperationCanceledException) when (ct.IsCancellationRequested)
            {
                if (Context.BacktrackMode == BacktrackMode.Running)
                {
                    exitTrigger = SyncTriggers.CancelBacktrackSync;
                }
                else
                {
                    exitTrigger = SyncTriggers.StopSync;
                }
            }

            return exitTrigger;
        }
        
    }
}
