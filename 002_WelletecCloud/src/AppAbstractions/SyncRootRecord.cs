using SQLite;
using Welletec.Cloud.Core;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A sync root as stored in the sync database (table SyncRootCache).
    /// </summary>
    [Table("SyncRootCache")]
    public class SyncRootRecord : SyncRoot
    {
        [Column("Synced")]
        public bool Synced { get; set; }

        [Column("IsMetadataSet")]
        public bool IsMetadataSet { get; set; }

        [Column("DeviceType")]
        public string DeviceType { get; set; }

        [Column("Selections")]
        public string Selections { get; set; }
    }
}
