using System;

namespace Welletec.Cloud.Abstractions.Metrics
{
    /// <summary>
    /// Hardware and display snapshot of the machine, replayed as a SystemInfo event.
    /// </summary>
    public class SystemInfoReport
    {
        public DateTime SysInfoDateTime { get; set; }
        public Guid SessionId { get; set; }
        public string AppVersion { get; set; }
        public string Reason { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string BiosVersion { get; set; }
        public string Processor { get; set; }
        public ulong TotalVisibleMemory { get; set; }
        public ulong AvailablePhysicalMemory { get; set; }
        public ulong TotalVirtualMemory { get; set; }
        public ulong AvailableVirtualMemory { get; set; }
        public string DisplayName { get; set; }
        public string DisplayDriverVersion { get; set; }
        public string DisplayResolution { get; set; }
        public bool IsBatteryAvailable { get; set; }
        public string BatteryName { get; set; }
        public string BatteryDescription { get; set; }
        public string ChassisType { get; set; }
    }
}
