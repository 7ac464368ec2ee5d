/*
 * On the first Initialize call only, fills the sync state machine's factory with its seventeen
 * state types, each keyed by a SyncStates value.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models;

/// <summary>
/// Registers every sync state once, under the state it publishes; unlike the app states, this list
/// is the same for all customers.
/// </summary>
public class SyncStatesFactory : StateFactoryAbstract<SyncStates, SyncTriggers, SyncDataContext>
{
    private bool _initialized;

    public SyncStatesFactory(SyncDataContext context) : base(context) { }

    public override void Initialize()
    {
        if (_initialized)
        {
            return;
        }
        // The flag is set before registering, so if one registration throws, later calls still
        // return early and the remaining states stay unregistered.
        _initialized = true;
        RegisterTransientState<DoNotSyncState>(SyncStates.DoNotSync);
        RegisterTransientState<SyncInitializationState>(SyncStates.Initialization);
        // Several class names differ from their keys, such as SetupSyncState under Sync_State and
        // SyncMetadataState under RecoveringState; lookups go by the enum key, not by the class
        // name.
        RegisterTransientState<SetupSyncState>(SyncStates.Sync_State);
        RegisterTransientState<SyncMetadataState>(SyncStates.RecoveringState);
        RegisterTransientState<MappingsSetupState>(SyncStates.MappingsSetup);
        RegisterTransientState<RestoreState>(SyncStates.Restore);
        RegisterTransientState<PreSyncState>(SyncStates.PreSync_State);
        RegisterTransientState<SyncingState>(SyncStates.Syncing);
        RegisterTransientState<RestoreSecureSyncState>(SyncStates.RestoreSecureSync);
        RegisterTransientState<IdleState>(SyncStates.Idle);
        RegisterTransientState<BacktrackState>(SyncStates.Backtracking_State);
        RegisterTransientState<SyncedState>(SyncStates.Synced);
        RegisterTransientState<ParkedState>(SyncStates.Parked);
        RegisterTransientState<ServerTroubleshootState>(SyncStates.DeviceTroubleshoot);
        RegisterTransientState<ConfigurationUpdateState>(SyncStates.ConfigurationUpdate);
        RegisterTransientState<PausedState>(SyncStates.Paused);
        RegisterTransientState<SyncShutdownState>(SyncStates.ShuttingDownState);
    }
}
