/*
 * Runs the device-troubleshoot step of the sync state machine, creating on the server any locally
 * known repository the server lacks. Server repositories are fetched, and the local ones whose
 * name matches none of them are kept. Each kept repository with no ETag is created, has its
 * metadata synchronized and has its root marked synced, in that order. When done it returns
 * DeviceTroubleshootCompleted; an exception from any call stops the remaining repositories.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Registered under SyncStates.DeviceTroubleshoot, the state SyncedState checks on entry to
    /// decide whether to reset its delay.
    /// </summary>
    public class ServerTroubleshootState : StateAbstract<SyncStates, SyncTriggers, SyncDataContext>
    {
        public ServerTroubleshootState()
            : base(SyncStates.DeviceTroubleshoot)
        {

        }

        public override async Task<SyncTriggers> Execute()
        {
            var ct = Context.LogInCancellationToken;

            // repository names
            var repositories = Context.ServerMetadata.GetRepositories();

            // repository names and content IDs
            var serverRepositories = await Context.Client.GetRepositoriesFromServer(ct);

            var syncRoots = Context.ClientMetadata.GetSyncRoots();

            //  repositories that are in the repositories, but not on the server
            var newRepositories = repositories.Where(repo => serverRepositories.All(serverRepo => repo.Name != serverRepo.Name));

            foreach (var repository in newRepositories)
            {
                if (string.IsNullOrEmpty(repository.ETag))
                {
                    // The server create precedes metadata sync and SetRootSynced, so a failed
                    // create leaves the root unmarked.
                    await CreateNewRepository(repository, ct).ConfigureAwait(false);
                    await Context.ServerMetadata.SynchronizeRepositoriesMetadata(new System.Collections.Generic.List<Repository> {repository}, ct).ConfigureAwait(false);
                    await Context.ClientMetadata.SetRootSynced(repository.Name).ConfigureAwait(false);
                }
                else
                {
                    DisableOrphanRoots(repository, syncRoots);
                }
            }

            return SyncTriggers.DeviceTroubleshootCompleted;
        }

        private async Task CreateNewRepository(Repository repository, System.Threading.CancellationToken ct) =>
            await Context.Client.CreateRepository(repository.Name, repository.GetDvAttributes(), ct);

        private static void DisableOrphanRoots(Repository repository, System.Collections.Generic.List<SyncRoot> syncRoots)
            => _ = syncRoots.SingleOrDefault(x => x.RepositoryName == repository.Name);
    }
}
