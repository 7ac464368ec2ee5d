using SQLite;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A server item whose content was brought down on demand during this session.
    /// </summary>
    [Table("HydratedCommandsTable")]
    public class HydratedCommandRecord
    {
        [PrimaryKey, Column("ServerPath")]
        public string ServerPath { get; set; }

        [Column("ItemUniqueId")]
        public string ItemUniqueId { get; set; }

        [Column("Checksum")]
        public string Checksum { get; set; }

        [Column("Size")]
        public long Size { get; set; }

        [Column("HydratedTime")]
        public DateTime HydratedTime { get; set; }

        public static HydratedCommandRecord FromCommand(Welletec.Cloud.UI.Models.Command command)
        {
            return new HydratedCommandRecord
            {
                ServerPath = command.ServerPath,
                ItemUniqueId = command.ItemUniqueId,
                Checksum = command.Checksum,
                Size = command.Size,
                HydratedTime = DateTime.UtcNow
            };
        }
    }
}
