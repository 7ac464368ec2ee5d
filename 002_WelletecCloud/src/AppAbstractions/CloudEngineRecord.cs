using SQLite;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A folder connected to the Cloud Files engine and the key of its callback connection.
    /// </summary>
    [Table("CloudEngineTable")]
    public class CloudEngineRecord
    {
        [PrimaryKey, Column("Path")]
        public string Path { get; set; }

        [Column("ConnectionKey")]
        public string ConnectionKey { get; set; }

        [Column("IsLocal")]
        public bool IsLocal { get; set; }

        public CloudEngineRecord()
        {
        }

        public CloudEngineRecord(string path, string connectionKey, bool isLocal)
        {
            Path = path;
            ConnectionKey = connectionKey;
            IsLocal = isLocal;
        }
    }
}
