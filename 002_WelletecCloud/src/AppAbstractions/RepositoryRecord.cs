using SQLite;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A repository (one per device, plus shared ones) as kept in the repository database.
    /// </summary>
    [Table("RepositoryCache")]
    public class RepositoryRecord
    {
        [PrimaryKey, Column("Name")]
        public string Name { get; set; }

        [Column("DisplayName")]
        public string DisplayName { get; set; }

        [Column("DeviceType")]
        public string DeviceType { get; set; }

        [Column("Platform")]
        public string Platform { get; set; }

        [Column("ETag")]
        public string ETag { get; set; }

        [Column("BatchETag")]
        public string BatchETag { get; set; }

        [Column("IsBacktrackEnabled")]
        public bool IsBacktrackEnabled { get; set; }

        [Column("TotalUsage")]
        public long TotalUsage { get; set; }

        public RepositoryRecord()
        {
        }

        public RepositoryRecord(RepositoryRecord other)
        {
            Name = other.Name;
            DisplayName = other.DisplayName;
            DeviceType = other.DeviceType;
            Platform = other.Platform;
            ETag = other.ETag;
            BatchETag = other.BatchETag;
            IsBacktrackEnabled = other.IsBacktrackEnabled;
            TotalUsage = other.TotalUsage;
        }

        /// <summary>
        /// The client attributes the digital vault keeps for the repository.
        /// </summary>
        public Dictionary<string, string> GetDvAttributes()
        {
            return new Dictionary<string, string>
            {
                { "deviceType", DeviceType ?? string.Empty },
                { "deviceDisplayName", DisplayName ?? string.Empty },
                { "platform", Platform ?? string.Empty }
            };
        }
    }
}
