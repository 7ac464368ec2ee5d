namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// A data context that records the state its state machine is in.
    /// </summary>
    public interface ISetState<TState>
        where TState : struct
    {
        void SetState(TState state);
    }
}
