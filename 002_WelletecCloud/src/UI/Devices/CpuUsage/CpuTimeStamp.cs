/*
 * Snapshots this process's cumulative CPU time with a UTC timestamp, and computes the average CPU
 * percentage between an earlier snapshot and this one, spread across all logical processors.
 */
using System;
using System.Diagnostics;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.Devices.CpuUsage
{
    public class CpuTimeStamp
    {
        public CpuTimeStamp()
        {
            Time = DateTime.UtcNow;
            Used = Process.GetCurrentProcess().TotalProcessorTime.TotalMilliseconds;
        }

        public DateTime Time { get; protected set; }
        public double Used { get; protected set; }

        public double GetAvgUsage(CpuTimeStamp startTimeStamp)
        {
            if (startTimeStamp == null)
            {
                throw new NullReferenceException("startTimeStamp");
            }

            var usedTimeDelta = this.Used - startTimeStamp.Used;
            var totalTimeDelta = (this.Time - startTimeStamp.Time).TotalMilliseconds;
            
            // Example: 2000 ms of CPU over 1000 ms of wall time on 4 cores gives 100 * (2000 / (4
            // * 1000)) = 50.
            var usedTotal = 100 * (usedTimeDelta / (Environment.ProcessorCount * totalTimeDelta));
            return usedTotal;
        }
    }
}
