/*
 * One sample: the snapshots that bound a window and the average usage between them.
 */
namespace Welletec.Cloud.UI.Devices.CpuUsage;

public class CpuUsagePercentage
{
    public CpuTimeStamp StartCpuTimeStamp { get; set; }
    public CpuTimeStamp EndCpuTimeStamp { get; set; }
    public double Usage { get; set; }
}
