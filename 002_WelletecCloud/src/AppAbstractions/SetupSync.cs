using Welletec.Cloud.Core;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The first pass after sign-in: uploads what was queued while the client was away.
    /// </summary>
    public class SetupSync
    {
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IUpstreamLimiter _upstreamLimiter;
        private readonly IObserver<ITransferProgress> _transferProgress;
        private readonly ISyncServiceFactory _factory;

        public bool IsUploadSyncPerformed { get; private set; }

        public SetupSync(IServerMetadataProvider serverMetadata, IClientMetadataProvider clientMetadata, IUpstreamLimiter upstreamLimiter,
            ICloudFileVerifier cloudFileVerifier, ISyncServiceFactory factory, IObserver<ITransferProgress> transferProgress,
            string backupRepositoryName)
        {
            _clientMetadata = clientMetadata;
            _upstreamLimiter = upstreamLimiter;
            _transferProgress = transferProgress;
            _factory = factory;
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
            IsUploadSyncPerformed = await UploadPass.Run(_factory, _clientMetadata, _upstreamLimiter, _transferProgress, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
