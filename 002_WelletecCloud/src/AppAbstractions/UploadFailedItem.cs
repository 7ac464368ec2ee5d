using SQLite;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A local file whose upload failed, kept until it uploads or disappears.
    /// </summary>
    [Table("UploadFailedItem")]
    public class UploadFailedItem : FinalizedRecord
    {
        [Ignore]
        public string ClientPath
        {
            get => Path;
            set => Path = value;
        }

        [Ignore]
        public long FileSize
        {
            get => Size;
            set => Size = value;
        }

        [Column("RecordFailedTime")]
        public DateTimeOffset RecordFailedTime { get; set; }

        [Column("RecordFirstFailedTime")]
        public DateTimeOffset RecordFirstFailedTime { get; set; }

        [Column("Error")]
        public string Error { get; set; }
    }
}
