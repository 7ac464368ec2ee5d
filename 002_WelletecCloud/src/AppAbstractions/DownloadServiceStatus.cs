namespace Welletec.Cloud.Abstractions
{
    public enum DownloadServiceStatus
    {
        Success,
        Completed,
        Failed,
        Cancelled
    }
}
