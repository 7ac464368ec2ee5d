using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models;

/// <summary>
/// Registers every sync state once; unlike the app states, this list is the same for all customers.
/// </summary>
public class SyncStatesFactory : StateFactoryAbstract<SyncStates, SyncTriggers, SyncDataContext>
{
    private bool _initialized;

    public SyncStatesFactory(SyncDataContext context) : base(context) { }

    public override void Initialize()
    {
        // Repeated calls return here so each sync state is registered only once.
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        RegisterTransientState<DoNotSyncState>(SyncStates.DoNotSync);
        RegisterTransientState<SyncInitializationState>(SyncStates.SyncInitialization);
        RegisterTransientState<SetupSyncState>(SyncStates.SetupSync);
        RegisterTransientState<SyncMetadataState>(SyncStates.SyncMetadata);
        RegisterTransientState<MappingsSetupState>(SyncStates.MappingsSetup);
        RegisterTransientState<RestoreState>(SyncStates.Restore);
        RegisterTransientState<PreSyncState>(SyncStates.PreSync);
        RegisterTransientState<SyncingState>(SyncStates.Syncing);
        RegisterTransientState<RestoreSecureSyncState>(SyncStates.RestoreSecureSync);
        RegisterTransientState<IdleState>(SyncStates.Idle);
        RegisterTransientState<BacktrackState>(SyncStates.Backtrack);
        RegisterTransientState<SyncedState>(SyncStates.Synced);
        RegisterTransientState<ParkedState>(SyncStates.Parked);
        RegisterTransientState<ServerTroubleshootState>(SyncStates.ServerTroubleshoot);
        RegisterTransientState<ConfigurationUpdateState>(SyncStates.ConfigurationUpdate);
        RegisterTransientState<PausedState>(SyncStates.PausedState);
        RegisterTransientState<SyncShutdownState>(SyncStates.SyncShutdown);
    }
}
