namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Progress of a backtrack (restoring the cloud to an earlier date).
    /// </summary>
    public enum BacktrackStatusEnum
    {
        Introduction,
        InProgress,
        Completed,
        Failed
    }
}
