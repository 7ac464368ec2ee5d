using System.IO;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Client of the digital vault: repositories (devices), folders, files and backtrack.</summary>
    public interface IDigitalVaultClient
    {
        void Init(string serviceUrl, string dvEndpointPrefix, IAuthenticatedSession session, IReadOnlyDictionary<string, string> defaultRequestHeaders);

        Task<List<Servers.Repository>> GetRepositoriesFromServer(CancellationToken cancellationToken);

        /// <summary>Every folder and file the repository holds; folders carry no checksum.</summary>
        Task<List<Command>> GetRepositoryItems(string repositoryName, CancellationToken cancellationToken);

        Task<RepositoryResponse> CreateRepository(string repositoryName, Dictionary<string, string> attributes, CancellationToken cancellationToken);

        Task UpdateRepositoryName(string repositoryName, Dictionary<string, string> attributes, CancellationToken cancellationToken);

        Task<SCFolderCreateResponse> CreateFolder(string repositoryName, string batchETag, string folderName, string parentServerPath,
            Dictionary<string, string> clientAttributes = null, CancellationToken cancellationToken = default);

        Task<RepositoryResponse> UploadFile(string repositoryName, string batchETag, string serverPath, Stream content, CancellationToken cancellationToken);

        /// <summary>Moves a stored file to another path of the repository, keeping its content.</summary>
        Task<RepositoryResponse> MoveFile(string repositoryName, string batchETag, string serverPath, string newServerPath, CancellationToken cancellationToken);

        Task<Stream> DownloadFile(string repositoryName, string serverPath, CancellationToken cancellationToken);

        Task<List<BacktrackHistoryItem>> GetBacktrackHistory(string ianaTimezoneId, CancellationToken cancellationToken);

        Task<List<BacktrackChangeCount>> GetBacktrackChangeCounts(string repositoryName, string ianaTimezoneId, CancellationToken cancellationToken);

        Task<string> TriggerBacktrack(string repositoryName, DateTime target, string ianaTimezoneId, CancellationToken cancellationToken);

        Task<bool> WaitForBacktrackCompletion(string repositoryName, string backtrackJobId, CancellationToken cancellationToken);
    }
}
