using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Core
{
    /// <summary>
    /// A repository known to the client, stored or about to be stored.
    /// </summary>
    [SQLite.Table("RepositoryCache")]
    public class Repository : RepositoryRecord
    {
        public Repository()
        {
        }

        public Repository(RepositoryRecord record) : base(record)
        {
        }

        /// <summary>
        /// The id of the repository's root node, the one <see cref="PathMetadataProvider.RepositoryId"/> gives.
        /// </summary>
        public string ItemUniqueId => PathMetadataProvider.RepositoryId(Name).ToString();

        [SQLite.Column("LastModified")]
        public DateTimeOffset LastModified { get; set; }

        /// <summary>
        /// The repository as the server lists it.
        /// </summary>
        public static implicit operator Servers.Repository(Repository repository)
        {
            return repository == null ? null : new Servers.Repository { Name = repository.Name, DisplayName = repository.DisplayName, ETag = repository.ETag };
        }

        public bool IsStored()
        {
            return !string.IsNullOrEmpty(ETag);
        }

        /// <summary>
        /// True for a repository the cloud drive shows on the machine named <paramref name="machineName"/>: every
        /// device's repository (phones, web, desktops) but that machine's own backup.
        /// </summary>
        public bool IsVDrive(string machineName)
        {
            return !string.Equals(Name, machineName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
