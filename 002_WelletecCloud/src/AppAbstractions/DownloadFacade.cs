using Splat;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Brings server content down: on-demand hydration of placeholders, and the restore of the
    /// roots queued for restore.
    /// </summary>
    public class DownloadFacade : IEnableLogger
    {
        private readonly ISyncServiceFactory _factory;
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IServerMetadataProvider _serverMetadata;

        public DownloadFacade(ISyncServiceFactory factory, IClientMetadataProvider clientMetadata, IServerMetadataProvider serverMetadata)
        {
            _factory = factory;
            _clientMetadata = clientMetadata;
            _serverMetadata = serverMetadata;
        }

        public async Task DownloadHydrateRequest(Command request, CancellationToken cancellationToken)
        {
            foreach (var repository in _serverMetadata.GetRepositories())
            {
                var (found, command) = await _serverMetadata.GetStoredItem(repository.Name, request.ServerPath).ConfigureAwait(false);
                if (found && command.ItemUniqueId == request.ItemUniqueId)
                {
                    await _factory.DownloadToCache(repository.Name, command, cancellationToken).ConfigureAwait(false);
                    return;
                }
            }
            this.Log().Warn($"Hydration request for unknown item {request.ServerPath}");
        }

        /// <summary>
        /// Downloads every file below each root queued for restore into the root's local folder.
        /// </summary>
        public async Task ReconcileDownstreamChanges(CancellationToken cancellationToken, bool includeRestore, bool overwrite)
        {
            var roots = _clientMetadata.GetSyncRoots(r => includeRestore && r.TransferMode.HasFlag(TransferMode.Restore));
            foreach (var root in roots)
            {
                var repository = _serverMetadata.GetRepositoryByName(root.RepositoryName);
                if (repository == null)
                {
                    continue;
                }
                var files = (await _serverMetadata.GetDescendantCommandRecordsByRepositoryPath(repository, root.ServerPath).ConfigureAwait(false))
                    .Where(c => c.Checksum != null);
                foreach (var file in files)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var change = new Change
                    {
                        Type = ChangeType.ServerDownload,
                        ServerDownstreamChanges = new DownstreamChanges
                        {
                            Checksum = file.Checksum,
                            RepositoryCommands = { (repository, file) }
                        }
                    };
                    await _factory.CreateDownloadFileCreateTask(change, root, overwrite).Execute(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Marks the restored roots done: they stop being restore roots and keep their files.
        /// </summary>
        public async Task SynchronizeClientMetadata(CancellationToken cancellationToken, bool includeRestore)
        {
            foreach (var root in _clientMetadata.GetSyncRoots(r => includeRestore && r.TransferMode.HasFlag(TransferMode.Restore)))
            {
                cancellationToken.ThrowIfCancellationRequested();
                await _serverMetadata.RemovePendingRestoreItems(root).ConfigureAwait(false);
            }
        }
    }
}
