/*
 * Measures the time since the last Reset and reports readiness to switch to idle once it exceeds
 * the configured synced-state span.
 */
using System.Diagnostics;

namespace Welletec.Cloud.UI.Models
{
    public class SyncedStateDelay
    {
        private readonly AppSettings _appSettings;
        private readonly Stopwatch _timeSinceSynced = new Stopwatch();

        public SyncedStateDelay(AppSettings settings)
        {
            _appSettings = settings;
        }

        public void Reset()
        {
            // Before the first Reset the stopwatch never runs, so IsReadySwitchToIdleState stays
            // false.
            _timeSinceSynced.Restart();
        }

        public bool IsReadySwitchToIdleState =>
            _timeSinceSynced.Elapsed.TotalSeconds > _appSettings.SyncedStateSpanTime.TotalSeconds;
    }
}
