namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Progress of a download-all of a device.
    /// </summary>
    public enum DownloadStatus
    {
        None,
        DownloadInprogress,
        DownloadCompleted,
        DownloadFailed,
        DownloadRetry,
        DownloadCancellationInProgress,
        DownloadCancelled
    }
}
