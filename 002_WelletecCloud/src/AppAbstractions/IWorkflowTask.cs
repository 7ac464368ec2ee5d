namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// One step of a sync pass.
    /// </summary>
    public interface IWorkflowTask
    {
        Task Execute(CancellationToken cancellationToken);
    }
}
