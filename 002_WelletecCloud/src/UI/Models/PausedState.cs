/*
 * Handles the user-paused sync state. On entry it picks the exit trigger from the sync state
 * current at that moment. On execution it pauses syncing, disconnects the virtual filesystem and
 * waits with no timeout for a resume. Afterwards it reconnects the filesystem, restarts sync only
 * if uploads are allowed, and returns the trigger WaitResume produced.
 */
using Splat;
using Welletec.Cloud.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Models
{
    public class PausedState : SyncStateAbstract
    {
        private readonly Core.IUpstreamLimiter _upstreamLimiter;
        private readonly IFileLevelProgressService _fileLevelProgressService;
        /// <summary>
        /// Set in OnEntry and read by Execute, so OnEntry must run first.
        /// </summary>
        private SyncTriggers _exitTrigger;

        public PausedState(Core.IUpstreamLimiter upstreamLimiter, IFileLevelProgressService fileLevelProgressService)
            : base(SyncStates.Paused)
        {
            _upstreamLimiter = upstreamLimiter;
            _fileLevelProgressService = fileLevelProgressService;
        }

        public override Task OnEntry(SyncTriggers trigger, SyncDataContext context)
        {
            var currentSyncState = context.AppDataContext.ClientStatus.CurrentSyncState;

            // Derived from the state that was current when the pause began, with the context's
            // default exit trigger passed in.
            _exitTrigger = currentSyncState.GetPauseExiTrigger(context.DefaultExitTrigger);

            return base.OnEntry(trigger, context);
        }

        public override async Task<SyncTriggers> Execute()
        {
            this.Log().Info("Execute  {0}", GetType().Name);
            Context.ClientMetadata.PauseSync();
            _fileLevelProgressService.ActivateFinalizeListener();
            await Context.VirtualFilesystem.ConectDisconnect(false).ConfigureAwait(false);

            // InfiniteTimeSpan means only a resume signal ends this wait, unlike the parked
            // state's idle timeout.
            var trigger = await Context.AppStatus.WaitResume(Timeout.InfiniteTimeSpan, _exitTrigger).ConfigureAwait(false);

            await Context.VirtualFilesystem.ConectDisconnect(true).ConfigureAwait(false);

            if (_upstreamLimiter.IsUploadAllowed)
            {
                Context.ClientMetadata.ResumeSync();
            }

            return trigger;
        }
    }
}
