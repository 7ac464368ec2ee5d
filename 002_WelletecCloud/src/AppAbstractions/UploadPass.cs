using System.IO;
using System.Net;
using Splat;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Uploads (or moves) the queued local changes, oldest first, within the upload limits. A file that
    /// cannot be read is recorded as failed and stays queued; a server-given retry delay holds uploads back; other
    /// service errors end the pass. A file that does not fit the cloud's free space ends the pass as the vault ends an
    /// upload over the quota (413, code 2306), which the parked state reads as a full cloud.
    /// </summary>
    internal static class UploadPass
    {
        public static async Task<bool> Run(ISyncServiceFactory factory, IClientMetadataProvider clientMetadata,
            IUpstreamLimiter upstreamLimiter, IObserver<ITransferProgress> transferProgress, CancellationToken cancellationToken)
        {
            var uploaded = false;
            var log = LogHost.Default;
            var uploadDelayer = Locator.Current.GetService<IUploadDelayer>();
            foreach (var change in clientMetadata.GetAllChanges(ChangeType.ClientUpload, ChangeType.ClientMove).OrderBy(c => c.Queued))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!upstreamLimiter.IsUploadAllowed || uploadDelayer?.IsUploadAllowed == false)
                {
                    break;
                }
                bool canUpload;
                try
                {
                    // A move sends no content, so only uploads count against the limits.
                    canUpload = change.Type != ChangeType.ClientUpload || upstreamLimiter.CanUpload(change);
                }
                catch (ServiceException ex) when (ex.ServiceError.ErrorType == ServiceErrorType.AccountOutOfStorageSpace)
                {
                    throw new ServiceException(new ServiceException.ServiceErrorInfo
                    {
                        Service = ServiceExceptionType.Reinvent,
                        Code = (int)HttpStatusCode.RequestEntityTooLarge,
                        ErrorType = ServiceErrorType.AccountOutOfStorageSpace,
                        JsonError = new ServiceException.JsonErrorInfo { Code = 2306, Message = "Cloud quota exceeded" }
                    }, ex);
                }
                if (!canUpload)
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
