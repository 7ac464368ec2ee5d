using System.IO;
using Splat;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Uploads the queued local changes, oldest first, within the upload limits. A file that
    /// cannot be read is recorded as failed and stays queued; service errors end the pass.
    /// </summary>
    internal static class UploadPass
    {
        public static async Task<bool> Run(ISyncServiceFactory factory, IClientMetadataProvider clientMetadata,
            IUpstreamLimiter upstreamLimiter, CancellationToken cancellationToken)
        {
            var uploaded = false;
            var log = LogHost.Default;
            foreach (var change in clientMetadata.GetAllChanges(ChangeType.ClientUpload).OrderBy(c => c.Queued))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!upstreamLimiter.IsUploadAllowed)
                {
                    break;
                }
                if (!upstreamLimiter.CanUpload(change))
                {
                    continue;
                }
                try
                {
                    await factory.CreateUploadFileTask(change).Execute(cancellationToken).ConfigureAwait(false);
                    uploaded = true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    log.Warn(ex, $"UPLOAD: cannot read {change.ClientUpload.ClientPath}");
                    await clientMetadata.RecordUploadFailure(change, ex.Message).ConfigureAwait(false);
                }
            }
            return uploaded;
        }
    }
}
