using Welletec.Cloud.UI.Devices.CpuUsage;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Collects CPU use while a sync runs.
    /// </summary>
    public interface ISyncingCpuUsageMonitor
    {
        void UpdateCurrentCpuUsage(CpuUsagePercentage cpuUsage);
    }
}
