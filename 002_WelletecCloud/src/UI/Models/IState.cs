namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// One state of a state machine: entered with a trigger and the shared context, executed to get
    /// the next trigger, and left for the next state.
    /// </summary>
    public interface IState<TState, TTrigger, TStateContext> : IExecuteAsync<TTrigger>
        where TState : struct
        where TTrigger : struct
    {
        TState ThisState { get; }

        Task OnEntry(TTrigger trigger, TStateContext context);

        Task OnExit(TState nextState);
    }
}
