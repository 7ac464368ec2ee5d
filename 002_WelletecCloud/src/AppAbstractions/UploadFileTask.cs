using System.IO;
using System.Security.Cryptography;
using Splat;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Uploads one queued local file to its repository path, unless the server already holds the
    /// same content there, and records it as finalized. A queued move moves the file on the server
    /// from its old path instead. Parent folders the server does not hold yet are created first.
    /// </summary>
    public class UploadFileTask : IWorkflowTask, IEnableLogger
    {
        private readonly Change _change;
        private readonly IDigitalVaultClient _client;
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IServerMetadataProvider _serverMetadata;
        private readonly ICloudFileVerifier _cloudFileVerifier;

        public UploadFileTask(Change change, IDigitalVaultClient client, IClientMetadataProvider clientMetadata,
            IServerMetadataProvider serverMetadata, ICloudFileVerifier cloudFileVerifier)
        {
            _change = change;
            _client = client;
            _clientMetadata = clientMetadata;
            _serverMetadata = serverMetadata;
            _cloudFileVerifier = cloudFileVerifier;
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
            var upload = _change.ClientUpload;
            string checksum;
            using (var stream = new FileStream(upload.ClientPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                checksum = Convert.ToHexString(await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false));
                var moved = _change.Type == ChangeType.ClientMove && await Move(cancellationToken).ConfigureAwait(false);
                if (!moved && !await _cloudFileVerifier.IsInCloud(upload.ClientPath, checksum).ConfigureAwait(false))
                {
                    stream.Position = 0;
                    await CreateParentFolders(cancellationToken).ConfigureAwait(false);
                    var repository = _serverMetadata.GetOrCreateRepositoryByName(upload.RepositoryName);
                    var response = await _client.UploadFile(repository.Name, repository.BatchETag, upload.ServerPath, stream, cancellationToken)
                        .ConfigureAwait(false);
                    await _serverMetadata.UpdateBatchETag(repository.Name, response.RepositoryETag).ConfigureAwait(false);
                    this.Log().Info($"UPLOAD: {upload.ClientPath} -> {repository.Name}{upload.ServerPath} ({upload.FileSize} bytes)");
                }
            }
            await _clientMetadata.FinalizeUpload(_change, checksum).ConfigureAwait(false);
        }

        /// <summary>
        /// Moves the file on the server from the path it was backed up to; false when the server
        /// no longer holds it there (it is then uploaded).
        /// </summary>
        private async Task<bool> Move(CancellationToken cancellationToken)
        {
            var upload = _change.ClientUpload;
            await CreateParentFolders(cancellationToken).ConfigureAwait(false);
            var repository = _serverMetadata.GetOrCreateRepositoryByName(upload.RepositoryName);
            try
            {
                var response = await _client.MoveFile(repository.Name, repository.BatchETag, upload.OldServerPath, upload.ServerPath, cancellationToken)
                    .ConfigureAwait(false);
                await _serverMetadata.UpdateBatchETag(repository.Name, response.RepositoryETag).ConfigureAwait(false);
            }
            catch (ServiceException ex) when (ex.IsNotFoundServiceError())
            {
                return false;
            }
            this.Log().Info($"MOVE: {repository.Name}{upload.OldServerPath} -> {upload.ServerPath}");
            return true;
        }

        /// <summary>
        /// Creates, from the top down, the folders above the file that the server is not known to
        /// hold; the backup root's own folder is created as the root backup folder.
        /// </summary>
        private async Task CreateParentFolders(CancellationToken cancellationToken)
        {
            var upload = _change.ClientUpload;
            var missing = new List<string>();
            for (var folder = PathMetadataProvider.ParentOf(upload.ServerPath); folder != PathMetadataProvider.ServerSeparator;
                 folder = PathMetadataProvider.ParentOf(folder))
            {
                if ((await _serverMetadata.GetStoredItem(upload.RepositoryName, folder).ConfigureAwait(false)).Item1)
                {
                    break;
                }
                missing.Insert(0, folder);
            }
            var rootServerPath = _clientMetadata.GetSyncRoots(r => upload.ClientPath.StartsWith(r.TerminatedPath, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(r => r.Path.Length)
                .FirstOrDefault()?.ServerPath?.TrimEnd('/');
            foreach (var folder in missing)
            {
                var repository = _serverMetadata.GetOrCreateRepositoryByName(upload.RepositoryName);
                var (name, parent) = ServerPathHelper.GetFileNameAndParentPath(folder);
                var attributes = folder == rootServerPath ? new Dictionary<string, string> { ["Is-Root-Backup-Folder"] = "true" } : null;
                var response = await _client.CreateFolder(repository.Name, repository.BatchETag, name, parent, attributes, cancellationToken)
                    .ConfigureAwait(false);
                await _serverMetadata.UpdateBatchETag(repository.Name, response.RepositoryETag).ConfigureAwait(false);
                await _serverMetadata.AddFolder(repository.Name, folder).ConfigureAwait(false);
                this.Log().Info($"FOLDER: {repository.Name}{folder}");
            }
        }
    }
}
