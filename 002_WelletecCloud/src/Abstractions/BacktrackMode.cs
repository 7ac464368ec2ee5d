namespace Welletec.Cloud.Abstractions
{
    public enum BacktrackMode
    {
        None,
        Running,
        Leaving,
    }
}
