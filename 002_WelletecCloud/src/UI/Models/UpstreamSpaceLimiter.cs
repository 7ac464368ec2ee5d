/*
 * Rejects any single file above the maximum upload size and throws when an upload would use up the
 * user's remaining storage.
 */
using Welletec.Cloud.Core;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.Models;

public class UpstreamSpaceLimiter : IUpstreamSpaceLimiter, IEnableLogger
{
    private readonly SyncDataContext _syncDataContext;
    private IClientMetadataProvider ClientMetadataProvider => _syncDataContext.ClientMetadata;

    /// <summary>
    /// 10000 × 1024 × 1024 − 1 = 10,485,759,999 bytes, used when the network config gives no
    /// positive maximum.
    /// </summary>
    private const long MaxUploadSizeFallback = 10000L * 1024 * 1024 - 1;
    private readonly long _maxUploadSize;
    private readonly ClientStatus _clientStatus;

    public UpstreamSpaceLimiter(AppDataContext appDataContext, SyncDataContext syncDataContext, ClientStatus clientStatus)
    {
        _syncDataContext = syncDataContext;
        _clientStatus = clientStatus;
        // Read once at construction, so a later config change does not reach an existing instance.
        _maxUploadSize = appDataContext.NetworkConfig.Config.MaxUploadSize > 0 ? appDataContext.NetworkConfig.Config.MaxUploadSize : MaxUploadSizeFallback;
    }

    public bool CanUploadFile(Change change)
    {
        if (change.ClientUpload.FileSize > _maxUploadSize)
        {
            this.Log().Warn($"UPLOAD: Skip file because size too large {change.ClientUpload.ClientPath}, " +
                            $"size: {change.ClientUpload.FileSize} Bytes greater than allowed {_maxUploadSize} bytes");
            return false;
        }

        // The file must be strictly smaller than the free space: 100 bytes free and a 100-byte
        // file leaves 0, which throws instead of returning false.
        if (_clientStatus.UserInfo.FreeSpace - change.ClientUpload.FileSize <= 0)
        {
            throw ServiceException.FromServiceError(ServiceErrorType.AccountOutOfStorageSpace).Result;
        }
        return true;
    }
}
