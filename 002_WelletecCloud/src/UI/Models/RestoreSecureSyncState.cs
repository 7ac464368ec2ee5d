/*
 * Refreshes the network key pins whenever a pin expires or a throttle trigger fires, then leaves
 * through an exit trigger chosen on entry. OnEntry must run before Execute, because it stores the
 * entry trigger and computes the exit trigger from the sync state current at that moment.
 */
using System;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel.Services;
using Splat;



namespace Welletec.Cloud.UI.Models
{
    public sealed class RestoreSecureSyncState : SyncStateAbstract
    {
        private SyncTriggers _entryTrigger;
        private SyncTriggers _exitTrigger;

        private readonly NetworkConfigUpdater _networkConfigUpdater;


        public RestoreSecureSyncState(
            NetworkConfigUpdater networkConfigUpdater) : base(SyncStates.RestoreSecureSync)
        {
            _networkConfigUpdater = networkConfigUpdater;
        }


        public override Task OnEntry(SyncTriggers trigger, SyncDataContext context)
        {
            _entryTrigger = trigger;
            SyncStates currentState = context.AppDataContext.ClientStatus.CurrentSyncState;
            // The exit trigger is derived from the state held in the client status at entry time,
            // with the context's default exit trigger passed in.
            _exitTrigger = currentState.GetPauseExiTrigger(context.DefaultExitTrigger);

            return base.OnEntry(trigger, context);
        }

        public override async Task<SyncTriggers> Execute()
        {
            var ct = Context.LogInCancellationToken;
            // The pins are refreshed before the entry trigger is checked, so an invalid trigger
            // still causes a pin update before the Error trigger is returned.
            await _networkConfigUpdater.UpdateKeyPinsAsync(ct).ConfigureAwait(false);

            // Only expired pins and the two throttle triggers are valid entries; any other trigger
            // ends in SyncTriggers.Error.
            return _entryTrigger switch
            {
                SyncTriggers.PinExpired or SyncTriggers.ThrottleRate or SyncTriggers.ThrottleMaxEventsPerSec => _exitTrigger,
                _ => InvalidTriggerError(_entryTrigger)
            };

            SyncTriggers InvalidTriggerError(SyncTriggers trigger)
            {
                this.Log().Error($"Invalid entry trigger {trigger} in RestoreSecureSyncState. Loggingout...");
                return SyncTriggers.Error;
            }
        }
    }
}
