using System.Linq;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Helpers for the triggers a sync state ends with.
    /// </summary>
    public static class TriggersHelpers
    {
        /// <summary>
        /// Triggers that end the sync run; once one is chosen, a later trigger does not replace it.
        /// </summary>
        private static readonly SyncTriggers[] StopTriggers =
        {
            SyncTriggers.Exit,
            SyncTriggers.ExitApplication,
            SyncTriggers.QuitApplication,
            SyncTriggers.Terminate,
            SyncTriggers.LogOut,
            SyncTriggers.Sleep,
            SyncTriggers.AppPause,
        };

        /// <summary>
        /// The trigger the state exits with: <paramref name="newTrigger"/>, unless the current one
        /// already stops the sync run.
        /// </summary>
        public static SyncTriggers UpdateState(this SyncTriggers currentTrigger, SyncTriggers newTrigger)
        {
            return StopTriggers.Contains(currentTrigger) ? currentTrigger : newTrigger;
        }
    }
}
