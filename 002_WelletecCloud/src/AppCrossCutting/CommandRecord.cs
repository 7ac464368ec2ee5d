using SQLite;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// One server item (file or folder) of a repository as last listed by the server.
    /// </summary>
    [Table("CommandsTable")]
    public class CommandRecord
    {
        [PrimaryKey, Column("Key")]
        public string Key { get; set; }

        [Indexed, Column("RepositoryName")]
        public string RepositoryName { get; set; }

        [Indexed, Column("ServerPath")]
        public string ServerPath { get; set; }

        [Indexed, Column("ItemUniqueId")]
        public string ItemUniqueId { get; set; }

        [Indexed, Column("ParentUniqueId")]
        public string ParentUniqueId { get; set; }

        [Column("Checksum")]
        public string Checksum { get; set; }

        [Column("ContentToken")]
        public string ContentToken { get; set; }

        [Column("Size")]
        public long Size { get; set; }

        [Column("VersionCreated")]
        public DateTimeOffset VersionCreated { get; set; }

        [Column("FileState")]
        public FileState FileState { get; set; }

        [Column("IsRootFolder")]
        public bool IsRootFolder { get; set; }

        [Column("PendingRestore")]
        public bool PendingRestore { get; set; }

        public static string MakeKey(string repositoryName, string serverPath)
        {
            return repositoryName + ":" + serverPath;
        }

        public Welletec.Cloud.UI.Models.Command ToCommand()
        {
            return new Welletec.Cloud.UI.Models.Command
            {
                ServerPath = ServerPath,
                ActualServerPath = ServerPath,
                ItemUniqueId = ItemUniqueId,
                Checksum = Checksum,
                ContentToken = ContentToken,
                Size = Size,
                VersionCreated = VersionCreated,
                FileState = FileState
            };
        }
    }
}
