using System;

namespace Welletec.Cloud.Abstractions.Metrics
{
    /// <summary>
    /// Last sign of life of a session (quit or crash), replayed as a HeartBeat event.
    /// </summary>
    public class HeartBeatReport
    {
        public HeartBeatReport()
        {
        }

        public HeartBeatReport(Guid sessionId, DateTime heartBeatTime, string reason, string appVersion)
        {
            SessionId = sessionId;
            HeartBeatTime = heartBeatTime;
            Reason = reason;
            AppVersion = appVersion;
        }

        public Guid SessionId { get; set; }
        public DateTime HeartBeatTime { get; set; }
        public string Reason { get; set; }
        public string AppVersion { get; set; }
    }
}
