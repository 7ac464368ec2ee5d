using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// What the client knows about the server side: the repositories and their items as last
    /// listed, and the local state of each item's content.
    /// </summary>
    public interface IServerMetadataProvider : IDisposable
    {
        List<Repository> GetRepositories();

        Repository GetRepositoryByName(string repositoryName);

        Repository GetRepositoryById(Guid uniqueId);

        Repository GetOrCreateRepositoryByName(string repositoryName);

        Task<List<Repository>> GetRepositoriesFromServer(CancellationToken cancellationToken = default);

        Task<string> GetRepositoryPlatform(Repository repository, CancellationToken cancellationToken);

        Task<List<Command>> GetRepositoryChangesFromServer(Repository repository, CancellationToken cancellationToken);

        Task SynchronizeRepositoriesMetadata(List<Repository> repositories, CancellationToken cancellationToken);

        Task CreateRepository(Repository repository, CancellationToken cancellationToken);

        Task UpdateBatchETag(string repositoryName, string batchETag);

        Task AddFolder(string repositoryName, string serverPath);

        Task<List<Command>> GetRepositoryRootFolders(RepositoryRecord repository);

        Task<List<Command>> GetRepositoryRootFolders(string repositoryName);

        Task<List<Command>> GetChildItems(RepositoryRecord repository, string serverPath);

        Task<List<Command>> GetChildItems(string repositoryName, string serverPath);

        Task<List<Command>> GetChildrenByUniqueId(Guid uniqueId);

        Task<List<Command>> GetDescendantCommandRecordsByRepositoryPath(RepositoryRecord repository, string serverPath);

        Task<List<Command>> GetDescendantCommandRecordsByRepositoryPath(string repositoryName, string serverPath);

        Task<(bool, Command metaOperationData)> GetStoredItem(string repositoryName, string serverPath);

        Task<(bool, Command)> GetStoredItemByUniqueId(Guid uniqueId);

        Task<List<Command>> GetStoredItemByFileState(FileState fileState);

        Task SetStoreFileState(Command command, FileState fileState);

        Task RemoveFolderReferences(SyncRoot syncRoot);

        Task AddPendingRestoreItems(SyncRootRecord syncRoot, IEnumerable<Command> folders);

        Task RemovePendingRestoreItems(SyncRoot syncRoot);
    }
}
