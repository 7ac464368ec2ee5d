/*
 * Groups the synced-state and idle-state delay trackers built from the same settings, so one Reset
 * restarts the synced timer and clears the idle cycle count.
 */
namespace Welletec.Cloud.UI.Models
{
    public class StateDelays
    {
        public StateDelays(AppSettings settings)
        {

            SyncedStateDelay = new SyncedStateDelay(settings);
            IdleStateDelay = new IdleStateDelay(settings);
        }

        public void Reset()
        {
            SyncedStateDelay.Reset();
            IdleStateDelay.Reset();
        }

        public IdleStateDelay IdleStateDelay { get; }

        public SyncedStateDelay SyncedStateDelay { get; }

        
    }
}
