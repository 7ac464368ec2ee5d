namespace Welletec.Cloud.Abstractions
{
    public enum UpdateStates
    {
        None,
        Started,
        InProgress,
        Completed,
        Failed,
        Dismissed,
    }
}
