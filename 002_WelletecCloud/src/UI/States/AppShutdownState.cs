/*
 * Final application state: does no work and immediately returns the Finalize trigger.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.States;

public sealed class AppShutdownState : StateAbstract<AppStates, AppTriggers, AppDataContext>
{
    public AppShutdownState() : base(AppStates.Shutdown)
    {
    }

    public override Task<AppTriggers> Execute()
    {
        return Task.FromResult(AppTriggers.Finalize);
    }
}
