namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Creates the state implementations of a state machine and hands out its data context.
    /// </summary>
    public interface IStateFactory<TState, TTrigger, TStateContext>
        where TState : struct
        where TTrigger : struct
    {
        void Initialize();

        IState<TState, TTrigger, TStateContext> GetStateInstance(TState state);

        TStateContext GetDataContextInstance();
    }
}
