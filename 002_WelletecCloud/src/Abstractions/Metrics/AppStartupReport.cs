using System;

namespace Welletec.Cloud.Abstractions.Metrics
{
    /// <summary>
    /// One app start, written to disk at startup and replayed as an AppStartup event.
    /// </summary>
    public class AppStartupReport
    {
        public AppStartupReport()
        {
        }

        public AppStartupReport(string startupMode, DateTime startupDateTime, bool isParallel, Guid sessionId, string appVersion)
        {
            StartupMode = startupMode;
            StartupDateTime = startupDateTime;
            IsParallel = isParallel;
            SessionId = sessionId;
            AppVersion = appVersion;
        }

        public string StartupMode { get; set; }
        public DateTime StartupDateTime { get; set; }
        public bool IsParallel { get; set; }
        public Guid SessionId { get; set; }
        public string AppVersion { get; set; }
    }
}
