/*
 * Runs one step of the sync state machine that pushes repositories known locally but missing on
 * the server up to it. It reads the sync roots and the local repository metadata, fetches the
 * server's repository list, and keeps the local repositories whose name matches none on the
 * server. Each kept repository without an ETag is created on the server, has its metadata
 * synchronized and has its root marked synced, one repository at a time and in that order. When
 * the loop finishes it returns the ReportSyncState trigger.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Models
{
    public class ConfigurationUpdateState : StateAbstract<SyncStates, SyncTriggers, SyncDataContext>
    {
        public ConfigurationUpdateState()
            : base(SyncStates.ConfigurationUpdate)
        {

        }

        public override async Task<SyncTriggers> Execute()
        {
            // The login cancellation token is passed to each server call below, so those calls can
            // be cancelled through it.
            var ct = Context.LogInCancellationToken;

            // folders in Roaming/Dalradex Cloud/SyncRoots directory
            var syncRoots = Context.ClientMetadata.GetSyncRoots();

            // repository names
            var repositories = Context.ServerMetadata.GetRepositories();

            // repository names and content IDs
            var serverRepositories = await Context.Client.GetRepositoriesFromServer(ct);

            //  repositories that are in the repositories, but not on the server
            var newRepositories = repositories.Where(repo => serverRepositories.All(serverRepo => repo.Name != serverRepo.Name));

            foreach (var repository in newRepositories)
            {
                // A null or empty ETag is taken to mean the server has never held this repository,
                // so only then is it created.
                if (string.IsNullOrEmpty(repository.ETag))
                {
                    // Creation comes first, so metadata sync and SetRootSynced run only after the
                    // server call returns; an exception here stops the loop and skips the
                    // remaining repositories.
                    await CreateNewRepository(repository, ct).ConfigureAwait(false);
                    await Context.ServerMetadata.SynchronizeRepositoriesMetadata(new System.Collections.Generic.List<Repository> {repository}, ct).ConfigureAwait(false);
                    await Context.ClientMetadata.SetRootSynced(repository.Name).ConfigureAwait(false);
                }
                else
                {
                    DisableOrphanRoots(repository, syncRoots);
                }
            }

            return SyncTriggers.ReportSyncState;
        }

        /// <summary>
        /// Sends the repository name and its GetDvAttributes result to the server client with the
        /// caller's token.
        /// </summary>
        private async Task CreateNewRepository(Repository repository, System.Threading.CancellationToken ct) =>
            await Context.Client.CreateRepository(repository.Name, repository.GetDvAttributes(), ct);

        private static void DisableOrphanRoots(Repository repository, System.Collections.Generic.List<SyncRoot> syncRoots)
            => _ = syncRoots.SingleOrDefault(x => x.RepositoryName == repository.Name);
    }
}
