/*
 * Restores one server repository onto the client. It enqueues the repository's sync roots,
 * downloads and finalizes them, and then removes those temporary roots again. Cancellation, I/O
 * errors and other failures become tray notifications and a one-time-task exit trigger. A location
 * URI change instead switches the endpoint and returns that trigger. Cleanup of roots and progress
 * transfers runs before an outer failure is rethrown, so it is not skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Data;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using IPathResolver = Welletec.Cloud.Abstractions.IPathResolver;
using Splat;



namespace Welletec.Cloud.UI.Models
{
    public class RestoreState : SyncStateAbstract
    {
        private readonly IPathResolver _pathResolver;

        private readonly IWorkflowTask _userInfoTask;

        /// <summary>
        /// Both disk-full codes are compared with the low 16 bits of an IOException HResult in the
        /// catch below.
        /// </summary>
        private const long ERROR_DISK_FULL = 112L;

        private const long ERROR_HANDLE_DISK_FULL = 39L;
        public RestoreState(
            IPathResolver pathResolver,
            UserInfoTask userInfoTask,
            ILocationUriChangeService locationUriChangeService) : base(SyncStates.Restore, locationUriChangeService)
        {
            _pathResolver = pathResolver;
            _userInfoTask = userInfoTask;
        }


        public override async Task<SyncTriggers> Execute()
        {
            string repositoryName = Context.AppDataContext.OnBoardingDetails.RestoreRepositoryName;
            string displayName = string.Empty;
            try
            {
                ShowSysTrayMenu();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error during showing start restore popup #{0}.", this.GetHashCode());
            }

            // externalException holds failures from outside the inner handlers, such as from
            // HandleLocationUriChange, so they can be rethrown after cleanup.
            Exception externalException = null;
            int subCode = 0;
            SyncTriggers returnTrigger = default;

            RestoreService restoreService = null;
            // These stay null until EnqueueRestore returns; the post-cleanup step runs only when
            // both are set.
            List<SyncRoot> repoSyncRoots = null;
            bool errorShown = false;
            try
            {
                try
                {
                    this.Log().Info("RestoreState #{0} started", this.GetHashCode());

                    CancellationToken ct = Context.LogInCancellationToken;

                    ISyncServiceFactory factory = Context.CreateSyncServiceFactory();
                    DownloadFacade downloadFacade = new(factory, Context.ClientMetadata, Context.ServerMetadata);
                    FinalizeFacade finalizeFacade = new(factory, Context.ClientMetadata, Context.ServerMetadata);

                    Servers.Repository repo = Context.ServerMetadata.GetRepositoryByName(repositoryName);
                    displayName = repo?.DisplayName;

                    // The server repository's display name is preferred; the onboarding display
                    // name is used when the repository is missing or has none.
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = Context.AppDataContext.OnBoardingDetails.RestoreRepositoryDisplayName;
                    }
                    RestoreSync restoreSync = new(Context.ServerMetadata, Context.ClientMetadata, _userInfoTask);

                    // FriendlyName falls back to the repository name when the display name is
                    // empty or whitespace; for example, a display name of "  " gives the
                    // repository name.
                    Context.ClientStatus.RestoreResult = new RestoreResult
                    {
                        RepositoryName = repositoryName,
                        FriendlyName = string.IsNullOrEmpty(displayName?.Trim()) ? repositoryName : displayName.Trim()
                    };

                    Context.SyncProgress.ResetBindings();
                    // The check comes after RestoreResult is set, so a missing name still leaves a
                    // result record, and the general catch shows RestoreError.
                    if (string.IsNullOrEmpty(repositoryName))
                        throw new System.ApplicationException("Restore repository name is not defined. Make sure a valid restore repository is selected.");

                    this.Log().Debug("RestoreState: calling presync execute.");
                    // The pre-sync must finish before the restore roots are enqueued, and
                    // enqueueing must finish before downstream changes are reconciled.
                    await restoreSync.Execute(Context.LogInCancellationToken).ConfigureAwait(false);
                    restoreService = new RestoreService(Context, _pathResolver);
                    repoSyncRoots = await restoreService.EnqueueRestore(repositoryName).ConfigureAwait(false);

                    this.Log().Info($"RestoreState #{GetHashCode()}: enqueued repo {repositoryName}");
                    // Steps run in order: reconcile downstream changes, finalize, then synchronize
                    // client metadata. All of them use the same login token.
                    await downloadFacade.ReconcileDownstreamChanges(ct, true, true).ConfigureAwait(false);
                    await finalizeFacade.FinalizeSynchronization(ct).ConfigureAwait(false);
                    await downloadFacade.SynchronizeClientMetadata(ct, true).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    this.Log().Info("Restore was cancelled.");
                    errorShown = true;  // suppress success toast in caller
                }
                catch (IOException ioException)
                {
                    // Example: an HResult of 0x80070070 masked with 0xFFFF gives 0x70, which is
                    // 112 and counts as disk full.
                    int code = ioException.HResult & 0xFFFF;
                    if (code == ERROR_DISK_FULL || code == ERROR_HANDLE_DISK_FULL)
                    {
                        Context.AppDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.RestoreErrorNoDiskSpace);
                    }
                    else
                    {
                        Context.AppDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.RestoreError);
                    }
                    this.Log().Error(ioException, "Error during restore state #{0}.", this.GetHashCode());
                    errorShown = true;  // suppress success toast in caller
                }
                catch (LocationUriChangeException)
                {
                    // A location change gets no toast; subCode routes it to
                    // HandleLocationUriChange after the inner try.
                    subCode = 1;
                }
                catch (Exception ex)
                {
                    Context.AppDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.RestoreError);

                    this.Log().Error(ex, "Error during restore state #{0}.", this.GetHashCode());
                    errorShown = true;  // suppress success toast in caller
                }

                if (subCode == 1)
                {
                    returnTrigger = await HandleLocationUriChange().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                externalException = ex;
            }

            // The enqueued restore roots are removed after success and after a handled failure
            // alike, provided enqueueing got far enough to return them. Errors from the removal
            // are only logged.
            if (repoSyncRoots != null && restoreService != null)
            {
                this.Log().Info("RestoreState #{0}: running post-cleanup", GetHashCode());
                try
                {
                    await restoreService.RemoveSyncRoots(repositoryName, repoSyncRoots).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Error during exception cleanup in RestoreState #{0}", GetHashCode());
                }
            }

            try
            {
                Context.SyncProgressProxy.ClearTransfers();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error during clearing restore progress observables.");
            }

            // Capture and Throw rethrow the outer exception with its original stack trace, after
            // the cleanup above has run.
            if (externalException != null)
                ExceptionDispatchInfo.Capture(externalException).Throw();

            // After a location change the trigger from HandleLocationUriChange is returned, and
            // the completion popup and toast are skipped.
            if (subCode == 1)
            {
                return returnTrigger;
            }

            externalException = null;
            try
            {
                // A cancelled restore still reaches this point, but cancellation sets errorShown,
                // so no success toast is shown.
                ShowSysTrayMenu();
                Context.SyncProgress.SyncingPhase = SyncingPhases.Complete;
                if (!errorShown)
                {
                    Context.AppDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.RestoreSuccess);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error during showing restore completion popup #{0}.", this.GetHashCode());
            }

            // Every path that reaches this point returns CancelOneTimeTask, including a cancelled
            // or failed restore.
            return SyncTriggers.CancelOneTimeTask;
        }
    }
}
