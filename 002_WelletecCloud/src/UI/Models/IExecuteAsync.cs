namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Runs one step and returns the trigger it ended with.
    /// </summary>
    public interface IExecuteAsync<TTrigger>
        where TTrigger : struct
    {
        Task<TTrigger> Execute();
    }
}
