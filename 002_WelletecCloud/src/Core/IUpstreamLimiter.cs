using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Core
{
    /// <summary>
    /// Decides whether local changes may be uploaded now (daily/monthly limits, free space).
    /// </summary>
    public interface IUpstreamLimiter
    {
        bool IsUploadAllowed { get; }

        void Init();

        void Reset();

        bool CanUpload(Change change);

        void UploadedBytes(long bytes);

        bool IsAllowedAndHasAnyUpstreamChanges();
    }
}
