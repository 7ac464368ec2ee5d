namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Progress of a backtrack (restoring the cloud to an earlier date).
    /// </summary>
    public enum BacktrackStatusEnum
    {
        Init,
        Introduction,
        Started,
        Running,
        InProgress,
        Completed,
        Failed,
        BACKTRACK_COMPLETED,
        BACKTRACK_FAILED
    }
}
