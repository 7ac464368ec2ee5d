/*
 * Runs one sync pass. It builds a Sync object from the shared Context's metadata, virtual
 * filesystem, verifier and progress observer, loads the already-uploaded files, runs the sync
 * under the login cancellation token, and maps the outcome to the SyncTriggers value for the next
 * state. Success and the precondition, internal, bad-request, timeout and SQLite errors all lead
 * to VersionIsUpToDate. Not-found leads to ConfigFetch, unauthorized logs the user out, and trust
 * and unknown errors lead to CommunicationFailure, or to Unauthorized when pins have expired. Each
 * handler records a Sync metrics event with the message, culprit type and stack trace. Once the
 * handlers finish, the syncing phase is set to Complete.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using Constants = Welletec.Cloud.Core.Constants;
using ExceptionExtensions = Welletec.Cloud.Net.ExceptionExtensions;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// The syncing state.
    /// </summary>
    public class SyncingState : SyncStateAbstract
    {
        private readonly IUpstreamLimiter _upstreamLimiter;
        /// <summary>
        /// Loads the uploaded files before each pass, and has its finalize listener switched off
        /// after a pass that uploaded.
        /// </summary>
        private readonly IFileLevelProgressService _transferListService;

        public SyncingState(IUpstreamLimiter upstreamLimiter, IFileLevelProgressService transferListService) :
            base(SyncStates.Syncing)
        {
            _upstreamLimiter = upstreamLimiter;
            _transferListService = transferListService;
        }

        /// <summary>
        /// Executes the state.
        /// </summary>
        /// <returns>A Task.</returns>
        public override async Task<SyncTriggers> Execute()
        {

            // The factory and the Sync object are built outside the try, so a failure here
            // propagates to the caller instead of being mapped to a trigger.
            var syncServiceFactory = Context.CreateSyncServiceFactory();

            var sync = new Sync(syncServiceFactory,
                                Context.ServerMetadata,
                                Context.ClientMetadata,
                                Context.VirtualFilesystem,
                                Context.AppDataContext.ClientInfo.BackupRepositoryName,
                                Context.CloudFileVerifier,
                                _upstreamLimiter,
                                Context.SyncProgressProxy.TransferProgressObserver,
                                ClientInfo.Instance.ProjectedFileSystemEnabled);

            // Starting trigger taken from the Context; each outcome passes it through UpdateState
            // with the trigger for its case.
            var exitTrigger = Context.DefaultExitTrigger;

            // Bindings are reset at the start of every pass, before any transfer reports progress.
            Context.SyncProgress.ResetBindings();

            // The same token is passed to sync.Execute and tested by the cancellation filter
            // below.
            var stateCancellationToken = Context.LogInCancellationToken;

            try
            {
                // Awaited inside the try, so a failure to load uploaded files goes through the
                // same error mapping as the sync itself.
                await _transferListService.LoadUploadedFiles();
                
                // The flag is cleared before the menu is shown, so each added folder opens the
                // tray menu at most once, and never during the initial sync.
                if (Context.ClientMetadata.GetIsFolderAdded()) {
                    Context.ClientMetadata.SetIsFolderAdded(false);
                    if (!Context.AppDataContext.UserSettings.IsInitialSync)
                    {
                        ShowSysTrayMenu();
                    }
                }
                
                await sync.Execute(stateCancellationToken).ConfigureAwait(false);

                // LastSynced and the finalize listener change only when this pass performed an
                // upload; a pass with nothing uploaded leaves LastSynced as it was.
                if (sync.IsUploadSyncPerformed) {
                    _transferListService.DeactivateFinalizeListener();
                    Context.AppDataContext.UserSettings.LastSynced = DateTime.Now;
                }
                
                // Reached only when the sync completes without throwing.
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.VersionIsUpToDate);
            }
            catch (OperationCanceledException ex)
            {
                // An OperationCanceledException counts as cancellation whether or not the login
                // token was cancelled.
                exitTrigger = OnCancellation(exitTrigger, ex);
                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.Cancelled,
                                    (MetricsEventProperties.RESULT_MSG,
                                     string.Format("Sync cancellation requested. In Execute() : {0} ",
                                                   GetType().Name)),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.KNOWN, true),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));
            }
            catch (Exception ex) when (stateCancellationToken.IsCancellationRequested)
            {
                // Any other exception thrown after the login token was cancelled is also treated
                // as cancellation; filters are tried in order, so this check wins over the
                // error-kind handlers below.
                exitTrigger = OnCancellation(exitTrigger, ex);

                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.Cancelled,
                                    (MetricsEventProperties.RESULT_MSG,
                                     string.Format("Sync cancellation requested. In Execute() : {0} ",
                                                   GetType().Name)),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.KNOWN, true),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));
            }
            catch (Exception ex) when (ex.IsTrustFailureError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => true);

                // Same rule as in initialization: with expired pins this becomes Unauthorized,
                // otherwise CommunicationFailure, and LastError is set only for the latter.
                exitTrigger = Context.AppDataContext.KeyPinningValidator.HasExpiredPins()
                                  ? exitTrigger.UpdateState(SyncTriggers.Unauthorized)
                                  : exitTrigger.UpdateState(SyncTriggers.CommunicationFailure);

                if (exitTrigger == SyncTriggers.CommunicationFailure)
                {
                    Context.ClientStatus.LastError = ex;
                }

                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.TrustFailureError,
                                    (MetricsEventProperties.RESULT_MSG, "Service error - trust failure web exception."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));

            }
            catch (Exception ex) when (ex.IsNotFoundServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => _.IsNotFoundServiceError());

                // A not-found service error sends the machine to ConfigFetch instead of ending the
                // pass.
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.ConfigFetch);
                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.ServiceNotFoundError,
                                    (MetricsEventProperties.RESULT_MSG, "Service error - service not found."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));

            }
            catch (Exception ex) when (ex.IsUnauthorizedServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => _.IsUnauthorizedServiceError());

                // Besides setting the expired-credentials prompt, this handler also logs the user
                // out before returning Unauthorized.
                Context.AppDataContext.UserSettings.LoginPrompt =
                    LoginPrompts.LogoutReason_ExpiredCredentials.ToString();

                // WELLETEC-4807 Logout if 403 from service
                Context.AppDataContext.AppStatus.LogOut();

                exitTrigger = exitTrigger.UpdateState(SyncTriggers.Unauthorized);

                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.UnauthorizedServiceError,
                                    (MetricsEventProperties.RESULT_MSG, "Service error - UnauthorizedService."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));

            }
            catch (Exception ex) when (ex.IsPreconditionFailedServiceError())
            {

                (ex as AggregateException)?.Flatten().Handle(_ => _.IsPreconditionFailedServiceError());
                // Precondition-failed, internal, bad-request and timeout errors all end the pass
                // as VersionIsUpToDate rather than with a failure trigger.
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.VersionIsUpToDate);

                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.ServicePreconditionFailedError,
                                    (MetricsEventProperties.RESULT_MSG,
                                     "Service error - PreconditionFailed."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));

            }
            catch (Exception ex) when (ex.IsInternalServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => _.IsInternalServiceError());
                
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.VersionIsUpToDate);

                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.InternalError,
                                    (MetricsEventProperties.RESULT_MSG,
                                     "Service error - InternalServiceError."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace),
                                    (MetricsEventProperties.KNOWN, true));

            }
            catch (Exception ex) when (ex.IsBadRequestError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => _.IsBadRequestError());
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.VersionIsUpToDate);
                // Both stay empty unless the exception is a ServiceException whose ServiceError
                // carries a JsonError.
                var errorCode = String.Empty;
                var errorMessage = String.Empty;

                if (ex.IsServiceException(out ServiceException sx))
                {
                    if (sx.ServiceError?.JsonError is not null)
                    {
                        errorCode = sx.ServiceError.JsonError.Code.ToString();
                        errorMessage = sx.ServiceError.JsonError.Message;
                    }
                }

                // Bad requests are reported under the InternalError result, with KNOWN set to
                // true.
                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.InternalError,
                                    (MetricsEventProperties.RESULT_MSG, "Service error - BadRequest."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace),
                                    (MetricsEventProperties.KNOWN, true));

            }

            catch (Exception ex) when (ex.IsTimeoutServiceError())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => _.IsTimeoutServiceError());
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.VersionIsUpToDate);

                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.ServiceTimeoutError,
                                    (MetricsEventProperties.RESULT_MSG, "Service error - TimeoutService."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));

            }
            catch (Exception ex) when (ex.IsWorkflowException())
            {
                // Since the workflow Invalid action error happens at the device resource, 
                // We should give the Chance to resolve them using a fetch cycle. 
                if (((ServiceException) ex).ServiceError.Code == (int) SyncErrorCodes.InvalidAction)
                {

                    // Perform the forget algorithm and carry on.
                    await ForgetLostRoots().ConfigureAwait(false);
                    // Only the InvalidAction workflow code is recovered: lost roots are forgotten,
                    // and the pass then ends as VersionIsUpToDate.
                    exitTrigger = exitTrigger.UpdateState(SyncTriggers.VersionIsUpToDate);
                }
                else
                {
                    // Any other workflow code is recorded as LastError and ends in
                    // CommunicationFailure.
                    Context.ClientStatus.LastError = ex;
                    exitTrigger = exitTrigger.UpdateState(SyncTriggers.CommunicationFailure);
                }

                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.WorkflowException,
                                    (MetricsEventProperties.RESULT_MSG, "Service error - Workflow."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));
            }
            catch (Exception ex) when (ex.IsSQLiteException())
            {
                (ex as AggregateException)?.Flatten().Handle(_ => _.IsSQLiteException());
                // SQLite database errors also end the pass as VersionIsUpToDate; the metrics
                // message includes the inner exception's message.
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.VersionIsUpToDate);

                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.SQLiteDatabaseError,
                                    (MetricsEventProperties.RESULT_MSG,
                                     "SQLite Database error - " + ex.InnerException.Message + "."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));
            }
            catch (Exception ex) // Catch All for non specific unhandled exception
            {
                // Unmatched exceptions are logged with the exclusion prefix, recorded as
                // LastError, mapped to CommunicationFailure and reported as UnknownException.
                this.Log().Error(ex, Welletec.Cloud.Abstractions.Constants.ExclusionFromCloudErrorMetricsEvent + "Errror on Syncing state Execute");
                Context.ClientStatus.LastError = ex;
                exitTrigger = exitTrigger.UpdateState(SyncTriggers.CommunicationFailure);

                this.GetStartEventInfo(MetricsEvent.Sync)
                             .Error(MetricsEventOperationResult.UnknownException,
                                    (MetricsEventProperties.RESULT_MSG, "Errror on Syncing state Execute."),
                                    (MetricsEventProperties.ERROR_MSG, ex.Message),
                                    (MetricsEventProperties.CULPRIT, ex.GetType().Name),
                                    (MetricsEventProperties.STACK_TRACE, ex.StackTrace));
            }

            // Set after the try and whichever handler ran, so the progress view sees the phase end
            // on both success and handled failure.
            Context.SyncProgress.SyncingPhase = SyncingPhases.Complete;

            return exitTrigger;
        }

        /// <summary>
        /// Builds the cancellation trigger. It defaults to FullSyncRequested and becomes
        /// StartedBacktrack while backtrack mode is Running. If transfers were in flight, it also
        /// stamps LastPartialSynced. Example: with CurrentTransfers 3 and backtrack not running,
        /// LastPartialSynced is set and FullSyncRequested is passed to UpdateState.
        /// </summary>
        private SyncTriggers OnCancellation(SyncTriggers exitTrigger, Exception ex)
        {

            SyncTriggers syncState = SyncTriggers.FullSyncRequested;

            (ex as AggregateException)?.Flatten().Handle(_ => true);

            this.Log()
                .Info(" Sync cancellation requested. In Execute() : {0} ",
                      GetType().Name);

            // LastPartialSynced is stamped only when at least one transfer was in progress at
            // cancellation.
            if (Context.SyncProgress.CurrentTransfers > 0)
            {
                Context.AppDataContext.UserSettings.LastPartialSynced = DateTime.Now;
            }

            if (Context.BacktrackMode == BacktrackMode.Running)
            {
                syncState = SyncTriggers.StartedBacktrack;
            }

            exitTrigger = exitTrigger.UpdateState(syncState);

            return exitTrigger;
        }
    }
}
