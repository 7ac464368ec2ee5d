using System.IO;
using Splat;
using Welletec.Cloud.Core;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Brings down the content of one server file (a downstream change) into the sync root's
    /// local folder and records it as finalized.
    /// </summary>
    public class DownloadFileCreateTask : IWorkflowTask, IEnableLogger
    {
        private readonly UI.Models.Change _change;
        private readonly SyncRoot _syncRoot;
        private readonly bool _overwrite;
        private readonly ISyncServiceFactory _factory;
        private readonly IPathMetadataProvider _pathMetadataProvider;
        private readonly IClientMetadataProvider _clientMetadata;

        public DownloadFileCreateTask(UI.Models.Change change, SyncRoot syncRoot, bool overwrite, ISyncServiceFactory factory,
            IPathMetadataProvider pathMetadataProvider, IClientMetadataProvider clientMetadata)
        {
            _change = change;
            _syncRoot = syncRoot;
            _overwrite = overwrite;
            _factory = factory;
            _pathMetadataProvider = pathMetadataProvider;
            _clientMetadata = clientMetadata;
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
            foreach (var (repository, command) in _change.ServerDownstreamChanges.RepositoryCommands)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var (clientPath, parentPath) = _pathMetadataProvider.GetDownloadClientPath(repository.Name, repository.DeviceType,
                    command.ServerPath, _syncRoot);
                if (File.Exists(clientPath) && !_overwrite)
                {
                    var existing = new FileInfo(clientPath);
                    if (existing.Length == command.Size)
                    {
                        continue;
                    }
                }
                Directory.CreateDirectory(parentPath);
                await _factory.DownloadContent(repository.Name, command, clientPath, cancellationToken).ConfigureAwait(false);
                await _clientMetadata.FinalizeDownload(clientPath, repository.Name, command.ServerPath, command.Checksum, command.Size)
                    .ConfigureAwait(false);
                this.Log().Debug($"DOWNLOAD: {repository.Name}{command.ServerPath} -> {clientPath}");
            }
        }
    }
}
