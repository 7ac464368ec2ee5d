using Welletec.Cloud.Core;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The first pass after sign-in: creates this device's repository on the server when its record has none yet,
    /// then uploads what was queued while the client was away.
    /// </summary>
    public class SetupSync
    {
        private readonly IServerMetadataProvider _serverMetadata;
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IUpstreamLimiter _upstreamLimiter;
        private readonly IObserver<ITransferProgress> _transferProgress;
        private readonly ISyncServiceFactory _factory;
        private readonly string _backupRepositoryName;

        public bool IsUploadSyncPerformed { get; private set; }

        public SetupSync(IServerMetadataProvider serverMetadata, IClientMetadataProvider clientMetadata, IUpstreamLimiter upstreamLimiter,
            ICloudFileVerifier cloudFileVerifier, ISyncServiceFactory factory, IObserver<ITransferProgress> transferProgress,
            string backupRepositoryName)
        {
            _serverMetadata = serverMetadata;
            _clientMetadata = clientMetadata;
            _upstreamLimiter = upstreamLimiter;
            _transferProgress = transferProgress;
            _factory = factory;
            _backupRepositoryName = backupRepositoryName;
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
            // A record without an ETag was never created on the server (as ConfigurationUpdateState reads it).
            var repository = _serverMetadata.GetRepositoryByName(_backupRepositoryName);
            if (repository != null && string.IsNullOrEmpty(repository.ETag))
            {
                await _serverMetadata.CreateRepository(repository, cancellationToken).ConfigureAwait(false);
                await _clientMetadata.SetRootSynced(repository.Name).ConfigureAwait(false);
            }
            IsUploadSyncPerformed = await UploadPass.Run(_factory, _clientMetadata, _upstreamLimiter, _transferProgress, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
