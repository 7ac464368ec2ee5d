/*
 * Handles the parked sync state, which deals with the last recorded error. It classifies that
 * error, logs it, shows a platform notification and pauses syncing. A cloud-full error leaves at
 * once with a ServerError trigger after the app status is reset. Any other error waits for a
 * resume signal or the configured park idle time. It then clears the sync error and its tray
 * toast, and resumes syncing only if the upstream limiter allows uploads. NotifyKnownErrors uses
 * GetErrorInfo to map exception kinds and service error codes to a localized message and a
 * SyncError value.
 */
using Caliburn.Micro;
using Serilog;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.CrossCutting;
using System;
using System.IO;
using System.Threading.Tasks;
using Constants = Welletec.Cloud.Abstractions.Constants;
using Strings = Welletec.Cloud.UI.Localization.Strings;

namespace Welletec.Cloud.UI.Models
{
    public class ParkedState : SyncStateAbstract, IEnableLogger
    {
        readonly IPlatform _platform;
        private readonly Core.IUpstreamLimiter _upstreamLimiter;
        private readonly IFileLevelProgressService _fileLevelProgressService;
        private readonly AppSettings _appSettings;

        public ParkedState(IPlatform platform, Core.IUpstreamLimiter upstreamLimiter, AppSettings appSettings, IFileLevelProgressService fileLevelProgressService)
            : base(SyncStates.Parked)
        {
            _platform = platform;
            _upstreamLimiter = upstreamLimiter;
            _appSettings = appSettings;
            _fileLevelProgressService = fileLevelProgressService;
        }

        public override async Task<SyncTriggers> Execute()
        {
            // The classified error is kept so the cloud-full case can be chosen after pausing.
            var syncError = NotifyKnownErrors();
            Context.ClientMetadata.PauseSync();
            _fileLevelProgressService.ActivateFinalizeListener();
            await Context.AppStatus.Pause();

            // Cloud full skips waiting: the app status is reset and ServerError returned, and the
            // clearing below never runs, so SyncStateError stays CloudFull.
            if (syncError == SyncError.CloudFull)
            {
                Context.AppStatus.Reset();
                return SyncTriggers.ServerError;
            }

            var defaultExitTrigger = Context.DefaultExitTrigger;
            // Waits until resumed or until ParkIdleTime elapses, passing the context's default
            // exit trigger; the trigger returned here becomes the state's result.
            var trigger = await Context.AppStatus.WaitResume(_appSettings.ParkIdleTime, defaultExitTrigger).ConfigureAwait(false);
            // Once the wait ends, the error counts as handled: the error state and its tray toast
            // are cleared whatever trigger came back.
            Context.ClientStatus.SyncStateError = SyncError.None;
            Context.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.SyncError);
            // Sync was paused on entry; if uploads are not allowed, ClientMetadata stays paused
            // after this state returns.
            if (_upstreamLimiter.IsUploadAllowed)
            {
                Context.ClientMetadata.ResumeSync();
            }
            return trigger;
        }

        /// <summary>
        /// Logs LastError, stores the classified SyncError in ClientStatus, and shows the error
        /// message under the product name through the platform.
        /// </summary>
        private SyncError NotifyKnownErrors()
        {
            var lastError = Context.ClientStatus.LastError;
            var productName = Context.AppDataContext.ClientInfo.ProductName;

            var (errorMessage, syncError) = GetErrorInfo(lastError);

            if (syncError == SyncError.CloudFull)
            {
                // Cloud-full errors get the ExclusionFromCloudErrorMetricsEvent prefix on their
                // log message, setting them apart from the generic error log below.
                this.Log().Error(lastError, $"{Constants.ExclusionFromCloudErrorMetricsEvent}Cloud full error");
            }
            else
            {
                this.Log().Error(lastError, "Something went wrong");
            }

            Context.ClientStatus.SyncStateError = syncError;

            _platform.NotifyError(productName, errorMessage);
            return syncError;
        }

        /// <summary>
        /// Starts from the unrecoverable HTTP message and UnrecoverableError; a null exception, or
        /// any case not matched below, returns these defaults.
        /// </summary>
        private (string errorMessage, SyncError syncError) GetErrorInfo(Exception ex)
        {
            var errorMessage = Strings.NotifyErrorUnrecoverableHttpError;
            var syncError = SyncError.UnrecoverableError;
            if (ex is {})
            {
                // Checks run in order, trust failure, then IOException, then service exception, so
                // an exception meeting more than one test is classified by the first.
                if (ex.IsTrustFailureError())
                {
                    errorMessage = Strings.NotifyErrorTrustFailure;
                    syncError = SyncError.TrustFailure;
                }
                else if (ex.IsExceptionType<IOException>(out _))
                {
                    // Only these two HResult values map to DiskFull; any other IOException keeps
                    // the defaults.
                    if ((ex.HResult == -2147024857) || (ex.HResult == -2147024784))
                    {
                        errorMessage = Strings.NotifyErrorDiskFull;
                        syncError = SyncError.DiskFull;
                    }
                }
                else if (ex.IsServiceException(out var serviceException))
                {
                    // A 413 from the Reinvent service is split by its JSON error code; any JSON
                    // code other than the two cases below keeps the defaults.
                    if ((serviceException.ServiceError.Service == ServiceExceptionType.Reinvent) && (serviceException.ServiceError.Code == 413))
                    {
                        switch (serviceException.ServiceError?.JsonError?.Code)
                        {
                            case 2306: // Cloud quota exceeded
                                errorMessage = Strings.NotifyErrorCloudFull;
                                syncError = SyncError.CloudFull;
                                break;
                            case 2307: // nodes in node exceeded
                                errorMessage = Strings.NotifyErrorMaximumNodesInNode;
                                syncError = SyncError.MaximumNodesInNode;
                                break;
                        }
                    }
                    else if (serviceException.ServiceError.Service == ServiceExceptionType.Reinvent)
                    {
                        errorMessage = Strings.NotifyErrorUnrecoverableHttpError;
                        // Builds a code suffix: service code 500 with JSON code 1234 gives "
                        // (500/1234)", with no positive JSON code " (500)", and a service code of
                        // 0 or less gives none, leaving the message plus a period.
                        var statusCodeText = "";
                        if (serviceException.ServiceError.Code > 0)
                        {
                            statusCodeText += $" ({serviceException.ServiceError.Code}";
                            if (serviceException.ServiceError?.JsonError?.Code > 0)
                            {
                                statusCodeText += $"/{serviceException.ServiceError.JsonError.Code}";
                            }

                            statusCodeText += ")";
                        }

                        errorMessage += statusCodeText + ".";
                        syncError = SyncError.UnrecoverableError;
                    }
                    else if (serviceException.ServiceError.Service == ServiceExceptionType.Tmux)
                    {
                        // The numeric service code is cast straight to ServiceErrorType; any value
                        // without a case falls to the default branch.
                        var errorType = (ServiceErrorType)serviceException.ServiceError.Code;
                        switch (errorType)
                        {
                            case ServiceErrorType.SyncFolderNotFoundInCloud:
                                errorMessage = Strings.SyncBackupSyncFolderNotFoundError;
                                syncError = SyncError.SyncFolderNotFound;
                                break;
                            // A soft used-space limit also maps to CloudFull, so Execute takes the
                            // immediate ServerError exit for it as well.
                            case ServiceErrorType.CloudUsedSpaceReachedSoft:
                                errorMessage = Strings.SyncCloudSpaceFullError;
                                syncError = SyncError.CloudFull;
                                break;
                            default:
                                errorMessage = Strings.NotifyErrorUnrecoverableHttpError;
                                syncError = SyncError.UnrecoverableError;
                                break;
                        }
                    }
                }
            }
            return (errorMessage, syncError);
        }
    }
}
