using Welletec.Cloud.UI.Devices.CpuUsage;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Reports CPU use that stays high for too long.
    /// </summary>
    public interface IHighCpuUsageMonitor
    {
        void Analyze(CpuUsagePercentage cpuUsage);
    }
}
