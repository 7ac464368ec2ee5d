using Splat;
using Welletec.Cloud.Core;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Ends a download pass: the repositories that were written to are listed again so the stored
    /// items match the server.
    /// </summary>
    public class FinalizeFacade : IEnableLogger
    {
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IServerMetadataProvider _serverMetadata;

        public FinalizeFacade(ISyncServiceFactory factory, IClientMetadataProvider clientMetadata, IServerMetadataProvider serverMetadata)
        {
            _clientMetadata = clientMetadata;
            _serverMetadata = serverMetadata;
        }

        public async Task FinalizeSynchronization(CancellationToken cancellationToken)
        {
            var repositoryNames = _clientMetadata.GetSyncRoots().Select(r => r.RepositoryName).Distinct().ToList();
            var repositories = _serverMetadata.GetRepositories().Where(r => repositoryNames.Contains(r.Name)).ToList();
            await _serverMetadata.SynchronizeRepositoriesMetadata(repositories, cancellationToken).ConfigureAwait(false);
            this.Log().Info($"Finalized synchronization of {repositories.Count} repositories");
        }
    }
}
