using System;

namespace Welletec.Cloud.Abstractions
{
    public static class MetricTimeUtils
    {
        /// <summary>
        /// APM timestamp: microseconds since the Unix epoch, UTC. Times without a kind are taken as UTC.
        /// </summary>
        public static long ToTimestamp(DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return (utc - DateTime.UnixEpoch).Ticks / (TimeSpan.TicksPerMillisecond / 1000);
        }
    }
}
