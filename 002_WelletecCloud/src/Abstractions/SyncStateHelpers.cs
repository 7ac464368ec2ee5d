namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Groupings of the sync states, and the trigger that resumes a state after a pause.
    /// </summary>
    public static class SyncStateHelpers
    {
        /// <summary>
        /// The trigger that brings sync back to where it was when it was paused in
        /// <paramref name="state"/>.
        /// </summary>
        public static SyncTriggers GetPauseExiTrigger(this SyncStates state, SyncTriggers defaultTrigger = SyncTriggers.Progress)
        {
            switch (state)
            {
                case SyncStates.Syncing:
                case SyncStates.Sync_State:
                case SyncStates.PreSync_State:
                    return SyncTriggers.Sync;
                case SyncStates.DownSync_State:
                    return SyncTriggers.DownSync;
                case SyncStates.Idle:
                case SyncStates.Synced:
                    return SyncTriggers.Idle;
                default:
                    return defaultTrigger;
            }
        }

        /// <summary>
        /// Sync can be paused in the states that <see cref="GetPauseExiTrigger"/> can resume.
        /// </summary>
        public static bool CanPause(this SyncStates state)
        {
            switch (state)
            {
                case SyncStates.Syncing:
                case SyncStates.Sync_State:
                case SyncStates.PreSync_State:
                case SyncStates.DownSync_State:
                case SyncStates.Idle:
                case SyncStates.Synced:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsBackTracking(this SyncStates state)
        {
            return state == SyncStates.Backtracking_State;
        }

        public static bool IsRestoring(this SyncStates state)
        {
            return state == SyncStates.Restore || state == SyncStates.Restoring || state == SyncStates.RestoreSecureSync;
        }

        public static bool IsPausedOrParked(this SyncStates state)
        {
            return state == SyncStates.Paused || state == SyncStates.Parked;
        }

        public static bool IsSyncing(this SyncStates state)
        {
            switch (state)
            {
                case SyncStates.Syncing:
                case SyncStates.Sync_State:
                case SyncStates.PreSync_State:
                case SyncStates.DownSync_State:
                case SyncStates.Uploading:
                case SyncStates.Downloading:
                case SyncStates.Up:
                    return true;
                default:
                    return false;
            }
        }
    }
}
