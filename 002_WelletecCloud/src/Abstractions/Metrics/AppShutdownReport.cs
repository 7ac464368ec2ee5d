using System;

namespace Welletec.Cloud.Abstractions.Metrics
{
    /// <summary>
    /// One app shutdown; AppShutdownType is the name of the MetricsEvent it is replayed as.
    /// </summary>
    public class AppShutdownReport
    {
        public AppShutdownReport()
        {
        }

        public AppShutdownReport(string appShutdownType, DateTime appShutdownTime, Guid sessionId, string appVerison)
        {
            AppShutdownType = appShutdownType;
            AppShutdownTime = appShutdownTime;
            SessionId = sessionId;
            AppVerison = appVerison;
        }

        public string AppShutdownType { get; set; }
        public DateTime AppShutdownTime { get; set; }
        public Guid SessionId { get; set; }
        public string AppVerison { get; set; }
    }
}
