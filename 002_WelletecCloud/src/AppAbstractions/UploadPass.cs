using System.IO;
using Splat;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Uploads the queued local changes, oldest first, within the upload limits. A file that
    /// cannot be read is recorded as failed and stays queued; a server-given retry delay holds uploads back; other
    /// service errors end the pass.
    /// </summary>
    internal static class UploadPass
    {
        public static async Task<bool> Run(ISyncServiceFactory factory, IClientMetadataProvider clientMetadata,
            IUpstreamLimiter upstreamLimiter, IObserver<ITransferProgress> transferProgress, CancellationToken cancellationToken)
        {
            var uploaded = false;
            var log = LogHost.Default;
            var uploadDelayer = Locator.Current.GetService<IUploadDelayer>();
            foreach (var change in clientMetadata.GetAllChanges(ChangeType.ClientUpload).OrderBy(c => c.Queued))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!upstreamLimiter.IsUploadAllowed || uploadDelayer?.IsUploadAllowed == false)
                {
                    break;
                }
                if (!upstreamLimiter.CanUpload(change))
                {
                    continue;
                }
                var path = change.ClientUpload.ClientPath;
                try
                {
                    transferProgress.OnNext(new TransferProgress(path, true, change.ClientUpload.FileSize, 0));
                    await factory.CreateUploadFileTask(change).Execute(cancellationToken).ConfigureAwait(false);
                    transferProgress.OnNext(new TransferProgress(path, true, change.ClientUpload.FileSize, change.ClientUpload.FileSize));
                    uploaded = true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    log.Warn(ex, $"UPLOAD: cannot read {change.ClientUpload.ClientPath}");
                    await clientMetadata.RecordUploadFailure(change, ex.Message).ConfigureAwait(false);
                }
                catch (ServiceException ex) when (ex.ServiceError.RetryAfter.HasValue && uploadDelayer != null)
                {
                    uploadDelayer.UpdateDelay(ex.ServiceError.RetryAfter.Value);
                    break;
                }
            }
            return uploaded;
        }
    }
}
