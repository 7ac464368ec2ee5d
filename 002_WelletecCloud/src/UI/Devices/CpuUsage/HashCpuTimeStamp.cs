/*
 * A snapshot whose Used value is the tracked intense-operation milliseconds, so averages reflect
 * hashing.
 */
namespace Welletec.Cloud.UI.Devices.CpuUsage;

public class HashCpuTimeStamp : CpuTimeStamp
{
    public HashCpuTimeStamp()
    {
        Time = DateTime.UtcNow;
        Used = ThreadsIntenseOperations.Instance.TotalProcessorTime;
    }
}
