using Welletec.Cloud.Core;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Refreshes the stored server items that the virtual filesystem projects as placeholders.
    /// </summary>
    public class SynchronizeFacade
    {
        private readonly ISyncServiceFactory _factory;
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IServerMetadataProvider _serverMetadata;

        public SynchronizeFacade(ISyncServiceFactory factory, IClientMetadataProvider clientMetadata, IServerMetadataProvider serverMetadata)
        {
            _factory = factory;
            _clientMetadata = clientMetadata;
            _serverMetadata = serverMetadata;
        }

        public async Task SynchronizeVfsMetadata(CancellationToken cancellationToken)
        {
            var repositories = await _serverMetadata.GetRepositoriesFromServer(cancellationToken).ConfigureAwait(false);
            await _serverMetadata.SynchronizeRepositoriesMetadata(repositories, cancellationToken).ConfigureAwait(false);
        }
    }
}
