using System;
using Welletec.Cloud.Core;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// A file or folder of a repository as the server lists it. A folder is listed without a
    /// checksum, or with a server path that ends with the server directory separator.
    /// </summary>
    public class Command
    {
        public string ServerPath { get; set; }

        /// <summary>
        /// The item's path on the server with its real name, which can differ from the projected
        /// <see cref="ServerPath"/>; its extension tells the content type.
        /// </summary>
        public string ActualServerPath { get; set; }

        public string ItemUniqueId { get; set; }

        public string Checksum { get; set; }

        public string ContentToken { get; set; }

        public long Size { get; set; }

        public DateTimeOffset VersionCreated { get; set; }

        public FileState FileState { get; set; }

        /// <summary>
        /// True for a folder the server marks as a root backup folder (client attribute Is-Root-Backup-Folder).
        /// </summary>
        public bool IsRootFolder { get; set; }

        public bool IsFolder()
        {
            return !string.IsNullOrEmpty(ServerPath) && (Checksum == null || ServerPath.EndsWith("/", StringComparison.Ordinal));
        }

        /// <summary>
        /// True when <paramref name="other"/> lies directly in this folder.
        /// </summary>
        public bool IsParentOf(Command other)
        {
            return !string.IsNullOrEmpty(ServerPath) && !string.IsNullOrEmpty(other?.ServerPath)
                && other.ServerPath != ServerPath
                && Welletec.Cloud.Abstractions.PathMetadataProvider.ParentOf(other.ServerPath) == ServerPath.TrimEnd('/');
        }
    }
}
