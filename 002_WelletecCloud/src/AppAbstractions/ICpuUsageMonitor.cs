using System;
using System.Threading.Tasks;
using Welletec.Cloud.UI.Devices.CpuUsage;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Measures the application's CPU use at intervals.
    /// </summary>
    public interface ICpuUsageMonitor
    {
        void StartMonitoring();

        Task<CpuUsagePercentage> MeasureCpuUsageAsync(TimeSpan cpuUsageMeasureDuration);
    }
}
