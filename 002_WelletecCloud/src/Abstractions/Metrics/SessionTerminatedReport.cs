using System;

namespace Welletec.Cloud.Abstractions.Metrics
{
    /// <summary>
    /// Start and end of an app session, replayed as a SessionTerminated event lasting from start to end.
    /// </summary>
    public class SessionTerminatedReport
    {
        public SessionTerminatedReport()
        {
        }

        public SessionTerminatedReport(Guid sessionId, DateTime sessionStartTime, DateTime sessionEndTime, string sessionEndReason, string appVersion)
        {
            SessionId = sessionId;
            SessionStartTime = sessionStartTime;
            SessionEndTime = sessionEndTime;
            SessionEndReason = sessionEndReason;
            AppVersion = appVersion;
        }

        public Guid SessionId { get; set; }
        public DateTime SessionStartTime { get; set; }
        public DateTime SessionEndTime { get; set; }
        public string SessionEndReason { get; set; }
        public string AppVersion { get; set; }
    }
}
