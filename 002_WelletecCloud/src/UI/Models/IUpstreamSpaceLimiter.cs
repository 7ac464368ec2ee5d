namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Whether the cloud has room for an upload.
    /// </summary>
    public interface IUpstreamSpaceLimiter
    {
        bool CanUploadFile(Change change);
    }
}
