/*
 * Maps each state value to a factory delegate keyed by the enum's full type name plus member name,
 * filled by a subclass's Initialize through RegisterTransientState; GetStateInstance invokes the
 * delegate on every call, and GetDataContextInstance returns the single context given at
 * construction.
 */
namespace Welletec.Cloud.UI.Models;

public abstract class StateFactoryAbstract<TState, TTrigger, TStateContext>
    : IStateFactory<TState, TTrigger, TStateContext>
    where TState : struct
    where TTrigger : struct
    where TStateContext : class
{
    protected StateFactoryAbstract(TStateContext dataContext)
    {
        _dataContext = dataContext;
    }

    private readonly TStateContext _dataContext;

    private readonly Dictionary<string, Func<IState<TState, TTrigger, TStateContext>>> _states =
        new Dictionary<string, Func<IState<TState, TTrigger, TStateContext>>>();

    public IState<TState, TTrigger, TStateContext> GetStateInstance(TState state)
    {
        var name = GetFullQualifiedTypeName(state);
        // A state that was never registered throws KeyNotFoundException here.
        return _states[name]();
    }

    public TStateContext GetDataContextInstance()
    {
        return _dataContext;
    }

    public abstract void Initialize();

    private static string GetFullQualifiedTypeName(TState state)
    {
        var type = typeof(TState);
        // For example, member Start of enum My.States gives the key "My.States.Start".
        return type.FullName + "." + Enum.GetName(type, state);
    }

    protected void RegisterTransientState<TStateImpl>(TState state)
        where TStateImpl : IState<TState, TTrigger, TStateContext>
    {
        var name = GetFullQualifiedTypeName(state);

        // Add throws ArgumentException if the same state is registered twice; the service is
        // resolved from the locator at each lookup, not at registration.
        _states.Add(name, () => Locator.Current.GetService<TStateImpl>()!);
    }

    protected void RegisterTransientState<TStateImpl>(TState state,
        Func<IState<TState, TTrigger, TStateContext>> func)
        where TStateImpl : IState<TState, TTrigger, TStateContext>
    {
        var name = GetFullQualifiedTypeName(state);

        _states.Add(name, func);
    }
}
