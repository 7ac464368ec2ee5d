using Welletec.Cloud.Core;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Prepares a restore: refreshes the user's info and lists every repository again.
    /// </summary>
    public class RestoreSync
    {
        private readonly IServerMetadataProvider _serverMetadata;
        private readonly IWorkflowTask _userInfoTask;

        public RestoreSync(IServerMetadataProvider serverMetadata, IClientMetadataProvider clientMetadata, IWorkflowTask userInfoTask)
        {
            _serverMetadata = serverMetadata;
            _userInfoTask = userInfoTask;
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
            await _userInfoTask.Execute(cancellationToken).ConfigureAwait(false);
            var repositories = await _serverMetadata.GetRepositoriesFromServer(cancellationToken).ConfigureAwait(false);
            await _serverMetadata.SynchronizeRepositoriesMetadata(repositories, cancellationToken).ConfigureAwait(false);
        }
    }
}
