using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Core
{
    /// <summary>
    /// Refreshes the used space shown for the user, and whether the user can backtrack, from the
    /// repositories the server lists.
    /// </summary>
    public class UserInfoTask : IWorkflowTask, IEnableLogger
    {
        private readonly SyncDataContext _syncDataContext;

        public UserInfoTask()
            : this(Locator.Current.GetService<SyncDataContext>())
        {
        }

        public UserInfoTask(SyncDataContext syncDataContext)
        {
            _syncDataContext = syncDataContext;
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
            var repositories = await _syncDataContext.ServerMetadata.GetRepositoriesFromServer(cancellationToken).ConfigureAwait(false);
            var used = repositories.Sum(r => r.TotalUsage);
            // The allowed space comes from the current plan's quota.
            _syncDataContext.ClientStatus.Update(new UserInfo
            {
                TotalUsedSpace = used,
                PersonalUsedSpace = used,
                IsBacktrackEnabled = repositories.Any(r => r.IsBacktrackEnabled)
            });
            this.Log().Debug($"User info: {repositories.Count} repositories, {used} bytes used");
        }
    }
}
