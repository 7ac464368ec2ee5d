namespace Welletec.Cloud.Abstractions
{
    /// <summary>A repository that can be rolled back, with its last backtrack.</summary>
    public class BacktrackRepository
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Platform { get; set; }
        public string DeviceType { get; set; }
        public string DeviceTypeDescription { get; set; }
        public string DeviceTypeImage { get; set; }
        public long UsageInBytes { get; set; }
        public bool IsBacktrackEnabled { get; set; }
        public DateTime? EarliestUpdate { get; set; }
        public DateTime? BacktrackDate { get; set; }
        public DateTime? RestoreToDate { get; set; }
    }
}
