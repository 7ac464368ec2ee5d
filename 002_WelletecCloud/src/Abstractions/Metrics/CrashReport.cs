using System;

namespace Welletec.Cloud.Abstractions.Metrics
{
    /// <summary>
    /// An unhandled exception, written when the app crashes and replayed as a CloudError event.
    /// </summary>
    public class CrashReport
    {
        public CrashReport()
        {
        }

        public CrashReport(Exception ex, string crashType, Guid sessionId, string renderMode, int renderingTier, string appVersion)
        {
            CrashDateTime = DateTime.UtcNow;
            CrashType = crashType;
            SessionId = sessionId;
            AppVersion = appVersion;
            ExceptionMessage = ex?.Message;
            ExceptionType = ex?.GetType().FullName;
            ExceptionStackTrace = ex?.ToString();
            RenderMode = renderMode;
            RenderingTier = renderingTier;
        }

        public DateTime CrashDateTime { get; set; }
        public string CrashType { get; set; }
        public Guid SessionId { get; set; }
        public string AppVersion { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionStackTrace { get; set; }
        public string RenderMode { get; set; }
        public int RenderingTier { get; set; }
    }
}
