using SQLite;

namespace Welletec.Cloud.Core.Data
{
    /// <summary>
    /// A transfer that finished on the wire and waits to be recorded as finalized.
    /// </summary>
    [Table("FinalizableRecord")]
    public class FinalizableRecord
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("ClientPath")]
        public string ClientPath { get; set; }

        [Column("Checksum")]
        public string Checksum { get; set; }

        [Column("IsUpload")]
        public bool IsUpload { get; set; }
    }
}
