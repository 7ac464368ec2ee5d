using Welletec.Cloud.Core;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Refreshes the stored server items that the virtual filesystem projects as placeholders.
    /// </summary>
    public class SynchronizeFacade
    {
        private readonly IServerMetadataProvider _serverMetadata;

        public SynchronizeFacade(ISyncServiceFactory factory, IClientMetadataProvider clientMetadata, IServerMetadataProvider serverMetadata)
        {
            _serverMetadata = serverMetadata;
        }

        public async Task SynchronizeVfsMetadata(CancellationToken cancellationToken)
        {
            var repositories = await _serverMetadata.GetRepositoriesFromServer(cancellationToken).ConfigureAwait(false);
            await _serverMetadata.SynchronizeRepositoriesMetadata(repositories, cancellationToken).ConfigureAwait(false);
        }
    }
}
