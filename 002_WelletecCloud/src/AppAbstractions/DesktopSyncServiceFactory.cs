using System.IO;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Makes the upload and download tasks of the desktop client over the current session's
    /// providers.
    /// </summary>
    public class DesktopSyncServiceFactory : ISyncServiceFactory
    {
        private readonly IDigitalVaultClient _client;
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IServerMetadataProvider _serverMetadata;
        private readonly IVirtualFilesystem _virtualFilesystem;
        private readonly IPathMetadataProvider _pathMetadataProvider;

        public DesktopSyncServiceFactory(SyncDbProvider syncDbProvider, RepoDbProvider repoDbProvider, IDigitalVaultClient client,
            IClientMetadataProvider clientMetadata, IServerMetadataProvider serverMetadata, IVirtualFilesystem virtualFilesystem,
            NetworkConfig networkConfig, IObserver<ITransferProgress> transferProgress, IPathMetadataProvider pathMetadataProvider,
            ISysTrayNotifications sysTrayNotifications, IFileConflictExtractor fileConflictExtractor, IHashingHelper hashingHelper)
        {
            _client = client;
            _clientMetadata = clientMetadata;
            _serverMetadata = serverMetadata;
            _virtualFilesystem = virtualFilesystem;
            _pathMetadataProvider = pathMetadataProvider;
        }

        public IWorkflowTask CreateUploadFileTask(Change change)
        {
            return new UploadFileTask(change, _client, _clientMetadata, _serverMetadata,
                new CloudFileVerifier(_client, _clientMetadata, _serverMetadata));
        }

        public IWorkflowTask CreateDownloadFileCreateTask(Change change, SyncRoot syncRoot, bool overwrite)
        {
            return new DownloadFileCreateTask(change, syncRoot, overwrite, this, _pathMetadataProvider, _clientMetadata);
        }

        /// <summary>
        /// Brings the content of a placeholder into the hydration cache (keyed by checksum) and
        /// tells the virtual filesystem it is ready.
        /// </summary>
        public async Task DownloadToCache(string repositoryName, Command command, CancellationToken cancellationToken)
        {
            var cachePath = Path.Combine(_clientMetadata.ClientInfo.CachePath, command.Checksum);
            var ready = false;
            try
            {
                if (!File.Exists(cachePath))
                {
                    Directory.CreateDirectory(_clientMetadata.ClientInfo.CachePath);
                    await DownloadContent(repositoryName, command, cachePath, cancellationToken).ConfigureAwait(false);
                }
                await _serverMetadata.SetStoreFileState(command, FileState.Hydrated).ConfigureAwait(false);
                ready = true;
            }
            finally
            {
                _virtualFilesystem.NotifyCacheContentReady(command.Checksum, ready);
            }
        }

        /// <summary>
        /// Writes the server content to a temporary file next to <paramref name="targetPath"/>,
        /// then moves it in place.
        /// </summary>
        public async Task DownloadContent(string repositoryName, Command command, string targetPath, CancellationToken cancellationToken)
        {
            var temp = targetPath + ".download";
            await using (var content = await _client.DownloadFile(repositoryName, command.ServerPath, cancellationToken).ConfigureAwait(false))
            await using (var file = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await content.CopyToAsync(file, cancellationToken).ConfigureAwait(false);
            }
            File.Move(temp, targetPath, true);
        }
    }
}
