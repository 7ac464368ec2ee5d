/*
 * Refreshes the network configuration through NetworkConfigUpdater and then hands off with
 * UPDATESYNC. If app cancellation was already requested, it returns TERMINATE without updating.
 */
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.Services;

namespace Welletec.Cloud.UI.Models
{
    public sealed class UpdateNetworkSettingsState : StateAbstract<AppStates, AppTriggers, AppDataContext>
    {
        private readonly NetworkConfigUpdater _networkConfigUpdater;

        public UpdateNetworkSettingsState(NetworkConfigUpdater networkConfigUpdater)
            : base(AppStates.NetworkConfigUpdate)
        {
            _networkConfigUpdater = networkConfigUpdater;
        }

        public override async Task<AppTriggers> Execute()
        {
            // Checked before the update so that an app already shutting down does not start
            // network work.
            if (Context.AppCancellationToken.IsCancellationRequested)
                return AppTriggers.TERMINATE;

            await _networkConfigUpdater.Execute().ConfigureAwait(false);

            return AppTriggers.UPDATESYNC;
        }
    }
}
