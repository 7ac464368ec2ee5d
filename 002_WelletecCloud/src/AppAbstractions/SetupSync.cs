using Welletec.Cloud.Core;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The first pass after sign-in: uploads what was queued while the client was away.
    /// </summary>
    public class SetupSync
    {
        private readonly IServerMetadataProvider _serverMetadata;
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IUpstreamLimiter _upstreamLimiter;
        private readonly ICloudFileVerifier _cloudFileVerifier;
        private readonly ISyncServiceFactory _factory;
        private readonly IObserver<ITransferProgress> _transferProgress;
        private readonly string _backupRepositoryName;

        public bool IsUploadSyncPerformed { get; private set; }

        public SetupSync(IServerMetadataProvider serverMetadata, IClientMetadataProvider clientMetadata, IUpstreamLimiter upstreamLimiter,
            ICloudFileVerifier cloudFileVerifier, ISyncServiceFactory factory, IObserver<ITransferProgress> transferProgress,
            string backupRepositoryName)
        {
            _serverMetadata = serverMetadata;
            _clientMetadata = clientMetadata;
            _upstreamLimiter = upstreamLimiter;
            _cloudFileVerifier = cloudFileVerifier;
            _factory = factory;
            _transferProgress = transferProgress;
            _backupRepositoryName = backupRepositoryName;
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
            IsUploadSyncPerformed = await UploadPass.Run(_factory, _clientMetadata, _upstreamLimiter, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
