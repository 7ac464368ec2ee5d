using SQLite;

namespace Welletec.Cloud.Core
{
    /// <summary>
    /// A local folder that is backed up to (or restored from) a repository folder.
    /// </summary>
    public class SyncRoot
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("Path")]
        public string Path { get; set; }

        /// <summary>
        /// The local folder the sync root was first set up from.
        /// </summary>
        [Column("OriginPath")]
        public string OriginPath { get; set; }

        [Column("ServerPath")]
        public string ServerPath { get; set; }

        [Column("RepositoryName")]
        public string RepositoryName { get; set; }

        [Column("Active")]
        public bool Active { get; set; }

        [Column("Frozen")]
        public bool Frozen { get; set; }

        [Column("Frequency")]
        public UpdateFrequency Frequency { get; set; }

        [Column("TransferMode")]
        public TransferMode TransferMode { get; set; }

        [Column("IsPartiallySelected")]
        public bool IsPartiallySelected { get; set; }

        /// <summary>
        /// The path with a trailing separator, so a prefix test does not match a sibling folder.
        /// </summary>
        [Ignore]
        public string TerminatedPath => Path == null || Path.EndsWith(System.IO.Path.DirectorySeparatorChar)
            ? Path
            : Path + System.IO.Path.DirectorySeparatorChar;

        public bool IsStored()
        {
            return Id != 0;
        }
    }
}
