/*
 * Runs while syncing is switched off. It marks the device offline, then repeats a cycle: it asks
 * the storage plan provider whether the left-cloud state needs resetting, then waits on the app
 * status for a resume signal. Sync roots are removed only in a cycle where the provider reports a
 * reset. The loop ends on the first trigger other than PAUSED, and that trigger becomes the
 * state's result.
 */
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.SharedModel;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    public class DoNotSyncState : SyncStateAbstract, IEnableLogger
    {
        private readonly AppSettings _appSettings;
        private readonly IStoragePlanProvider _storagePlanProvider;

        public DoNotSyncState(
            AppSettings appSettings,
            IStoragePlanProvider storagePlanProvider
        )
            : base(SyncStates.DoNotSync, null, null)
        {
            _appSettings = appSettings;
            _storagePlanProvider = storagePlanProvider;
        }

        public override async Task<SyncTriggers> Execute()
        {
            this.Log().Info("ClearTempFiles  {0}", GetType().Name);
            var trigger = SyncTriggers.PAUSED;
            Context.ClientStatus.DeviceStatus = DeviceStatus.Offline;
            var cancellationToken = Context.LogInCancellationToken;

            // Each wait that returns PAUSED runs the reset check again, so the cleanup can happen
            // on any later cycle and not only on entry.
            do
            {
                await ResetLeftCloudAsync();
                trigger = await Context.AppStatus.WaitResume(_appSettings.SyncIdleTime, SyncTriggers.PAUSED).ConfigureAwait(false);
            } while (trigger == SyncTriggers.PAUSED);

            return trigger;
        }

        private async Task ResetLeftCloudAsync()
        {
            // A false result from ResetLeftCloud skips the cleanup and leaves the existing sync
            // roots in place.
            if (!_storagePlanProvider.ResetLeftCloud())
            {
                return;
            }

            this.Log().Info($"DaysRemainingToArchive: {_storagePlanProvider.DaysRemainingToArchive}. Cleanup SyncRoots", GetType().Name);
            await Context.ClientMetadata.RemoveAllSyncRoots().ConfigureAwait(false);
        }
    }
}
