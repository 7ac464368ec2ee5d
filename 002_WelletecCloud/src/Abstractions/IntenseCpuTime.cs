using System;
using System.Diagnostics;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Time span of one CPU-intensive operation: starts when created, ends on <see cref="End"/>.
    /// <see cref="EndTimeTime"/> stays <see cref="DateTime.MinValue"/> while the operation runs.
    /// </summary>
    public class IntenseCpuTime
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public DateTime StartTime { get; } = DateTime.UtcNow;

        public DateTime EndTimeTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Ends the operation; the returned stopwatch holds its duration.
        /// </summary>
        public Stopwatch End()
        {
            _stopwatch.Stop();
            EndTimeTime = DateTime.UtcNow;
            return _stopwatch;
        }
    }
}
