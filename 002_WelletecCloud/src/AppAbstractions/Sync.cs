using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// One regular sync pass: upload the queued local changes to the backup repository, then list
    /// the other devices' repositories again so their placeholders under the devices folder
    /// follow the server. A backup repository changed on the server since it was last seen (a
    /// backtrack, another client) is listed again first, so uploads write with its current ETag.
    /// </summary>
    public class Sync
    {
        private readonly ISyncServiceFactory _factory;
        private readonly IServerMetadataProvider _serverMetadata;
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IVirtualFilesystem _virtualFilesystem;
        private readonly string _backupRepositoryName;
        private readonly IUpstreamLimiter _upstreamLimiter;
        private readonly IObserver<ITransferProgress> _transferProgress;
        private readonly bool _projectedFileSystemEnabled;

        public bool IsUploadSyncPerformed { get; private set; }

        public Sync(ISyncServiceFactory factory, IServerMetadataProvider serverMetadata, IClientMetadataProvider clientMetadata,
            IVirtualFilesystem virtualFilesystem, string backupRepositoryName, ICloudFileVerifier cloudFileVerifier,
            IUpstreamLimiter upstreamLimiter, IObserver<ITransferProgress> transferProgress, bool projectedFileSystemEnabled)
        {
            _factory = factory;
            _serverMetadata = serverMetadata;
            _clientMetadata = clientMetadata;
            _virtualFilesystem = virtualFilesystem;
            _backupRepositoryName = backupRepositoryName;
            _upstreamLimiter = upstreamLimiter;
            _transferProgress = transferProgress;
            _projectedFileSystemEnabled = projectedFileSystemEnabled;
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
            var repositories = await _serverMetadata.GetRepositoriesFromServer(cancellationToken).ConfigureAwait(false);
            var changedBackup = repositories
                .Where(r => r.Name == _backupRepositoryName && r.ETag != _serverMetadata.GetRepositoryByName(r.Name)?.ETag)
                .ToList();
            await _serverMetadata.SynchronizeRepositoriesMetadata(changedBackup, cancellationToken).ConfigureAwait(false);

            IsUploadSyncPerformed = await UploadPass.Run(_factory, _clientMetadata, _upstreamLimiter, _transferProgress, cancellationToken)
                .ConfigureAwait(false);

            var devices = repositories.Where(r => r.Name != _backupRepositoryName).ToList();
            await _serverMetadata.SynchronizeRepositoriesMetadata(devices, cancellationToken).ConfigureAwait(false);
            if (_projectedFileSystemEnabled)
            {
                await _virtualFilesystem.UpdateBackingDataStore().ConfigureAwait(false);
            }
        }
    }
}
