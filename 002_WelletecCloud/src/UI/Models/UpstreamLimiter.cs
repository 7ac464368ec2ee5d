/*
 * Combines the byte-count enforcer, the sync limits and the per-file space check behind one set of
 * init, per-file and after-upload calls. Init initialises the sync limits before the enforcer,
 * whose Init then reads and updates them.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Splat;

namespace Welletec.Cloud.UI.Models;

public class UpstreamLimiter : IUpstreamLimiter, IEnableLogger
{
    private readonly IUpstreamSyncLimits _upstreamSyncLimits;
    private readonly IUpstreamSpaceLimiter _upstreamSpaceLimiter;
    private readonly IUpstreamLimitEnforcer _upstreamLimitEnforcer;
    private readonly SyncDataContext _syncDataContext;
    private IClientMetadataProvider ClientMetadataProvider => _syncDataContext.ClientMetadata;

    public UpstreamLimiter(IUpstreamSyncLimits upstreamSyncLimits,
        IUpstreamSpaceLimiter upstreamSpaceLimiter,
        IUpstreamLimitEnforcer upstreamLimitEnforcer, SyncDataContext syncDataContext)
    {
        _upstreamSyncLimits = upstreamSyncLimits;
        _upstreamSpaceLimiter = upstreamSpaceLimiter;
        _upstreamLimitEnforcer = upstreamLimitEnforcer;
        _syncDataContext = syncDataContext;
    }

    public void Init()
    {
        _upstreamSyncLimits.Init();
        _upstreamLimitEnforcer.Init();
    }

    public void Reset()
    {
        _upstreamLimitEnforcer.Reset();
    }

    public bool IsUploadAllowed => _upstreamLimitEnforcer.IsUploadAllowed;

    public bool CanUpload(Change change)
    {
        var isUploadWithinAllowedLimits = _upstreamLimitEnforcer.CanUploadAdditionalBytes(change.ClientUpload.FileSize);
        // A file passes the byte check when limits are not yet enforced or when it fits in today's
        // remaining allowance; a file that fails is reported to the enforcer as a daily breach.
        var canUpload = !_upstreamLimitEnforcer.EnforceUploadLimits() || isUploadWithinAllowedLimits;
        if (!canUpload)
        {
            _upstreamLimitEnforcer.SetDailyLimitBreach(change);
        }
        // The && short-circuits, so the space check, which throws when the account is out of
        // storage, runs only for files that passed the byte check.
        return canUpload && _upstreamSpaceLimiter.CanUploadFile(change);
    }

    public void UploadedBytes(long bytes)
    {
        _upstreamLimitEnforcer.UploadedBytes(bytes);
    }

    public bool IsAllowedAndHasAnyUpstreamChanges()
    {
        if (!IsUploadAllowed)
        {
            this.Log().Debug("IsAllowedAndHasAnyUpstreamChanges" +
                             $" UpstreamLimitEnforcer {_upstreamLimitEnforcer.IsUploadAllowed}");
            return false;
        }
        // Both pending uploads and pending moves count as upstream work.
        return ClientMetadataProvider
            .HasChanges(ChangeType.ClientUpload, ChangeType.ClientMove);
    }
}
