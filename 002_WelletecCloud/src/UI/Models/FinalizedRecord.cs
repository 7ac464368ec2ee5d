using SQLite;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// A file whose transfer completed; uploaded ones feed the recent-files list.
    /// </summary>
    [Table("FinalizedRecord")]
    public class FinalizedRecord
    {
        [PrimaryKey, Column("Path")]
        public string Path { get; set; }

        [Column("Checksum")]
        public string Checksum { get; set; }

        [Column("IsUpload")]
        public bool IsUpload { get; set; }

        [Column("RecordLastModified")]
        public DateTimeOffset RecordLastModified { get; set; }

        [Column("Size")]
        public long Size { get; set; }

        [Column("Repository")]
        public string Repository { get; set; }

        [Column("ServerPath")]
        public string ServerPath { get; set; }

        [Ignore]
        public string Name => System.IO.Path.GetFileName(Path);

        [Ignore]
        public string ParentPath => System.IO.Path.GetDirectoryName(Path);

        /// <summary>
        /// Folders are recorded without content, so without a checksum.
        /// </summary>
        public bool IsFolder()
        {
            return Checksum == null;
        }
    }
}
