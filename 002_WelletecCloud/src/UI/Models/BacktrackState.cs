/*
 * Holds the sync workflow in a backtracking state until the app asks to resume. OnEntry picks an
 * exit trigger from the state the client was in before, and Execute waits without a timeout on the
 * app status resume call. A subscription on AppStatus reacts to the backtrack mode reaching
 * Leaving. Leave then resets the app status and returns the stored trigger, or Exit if the app
 * token is cancelled.
 */
using Welletec.Cloud.Net;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;
using Splat;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Models
{
    public class BacktrackState : SyncStateAbstract, IEnableLogger
    {
        private readonly SyncWaitCompletionSource _waitCompletionSource;

        /// <summary>
        /// Starts as the trigger chosen in OnEntry and is replaced by the value WaitResume returns.
        /// It is also returned as-is when Execute fails.
        /// </summary>
        private SyncTriggers _exitTrigger;

        protected AppStatus AppStatus { get; }

        public BacktrackState(AppStatus appStatus)
            : base(SyncStates.Backtracking_State, null, null)
        {
            AppStatus = appStatus;
            _waitCompletionSource = new SyncWaitCompletionSource();
        }

        public override async Task<SyncTriggers> Execute()
        {
            try
            {
                var tcs = new TaskCompletionSource<SyncStates>(TaskCreationOptions.RunContinuationsAsynchronously);

                // The subscription is made before the wait below, so a switch to Leaving during
                // the wait is still seen. Take(1) makes the handler run once, for the first
                // Leaving value only.
                this
                    .WhenAnyValue(x => x.AppStatus.BacktrackMode)
                    .Where(x => x == BacktrackMode.Leaving)
                    .Take(1)
                    .Subscribe(x =>
                    {
                        tcs.SetResult(SyncStates.Backtracking_State);
                        AppStatus.SetCompletionSource();
                    });


                await Task.CompletedTask;

                // The wait has an infinite timeout and receives the current exit trigger. The
                // trigger it returns becomes the one Leave hands back.
                SyncTriggers observableTrigger = await Context.AppStatus.WaitResume(System.Threading.Timeout.InfiniteTimeSpan, _exitTrigger).ConfigureAwait(false);
                _exitTrigger = observableTrigger;
                return Leave();

            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "An error occured during BacktrackState.");
                return _exitTrigger;
            }
        }

        public override Task OnEntry(SyncTriggers trigger, SyncDataContext context)
        {
            SyncStates prevState = context.AppDataContext.ClientStatus.CurrentSyncState;

            // The exit trigger is derived from the previous sync state plus the context default,
            // so where the workflow goes after the backtrack depends on where it came from.
            _exitTrigger = SyncStateHelpers.GetPauseExiTrigger(prevState, context.DefaultExitTrigger);

            return base.OnEntry(trigger, context);
        }

        protected SyncTriggers Leave()
        {

            try
            {
                // A failed reset is only logged, so the state can still leave.
                Context.AppStatus.Reset();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to reset application status after backtrack.");
            }

            // Cancellation of the app token wins over the stored trigger.
            if (AppStatus.AppCancellationToken.IsCancellationRequested)
            {
                return SyncTriggers.Exit;
            }

            return _exitTrigger;
        }
    }
}
