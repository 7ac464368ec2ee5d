namespace Welletec.Cloud.Abstractions
{
    public enum FinalizedAction
    {
        Added,
        Moved,
        Failed
    }
}
