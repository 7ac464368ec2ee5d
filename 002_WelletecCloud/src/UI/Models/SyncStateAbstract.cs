/*
 * Base class for sync states, holding helpers that several states share. It can close conductor
 * windows, clear the devices folder, and remove sync roots from the watcher, the server metadata
 * and the client metadata. It also detects account-not-found errors and moves the session to a new
 * location URI. The location-change helpers need the optional ILocationUriChangeService and
 * IAccountApi passed to the constructor, and every helper reads the shared Context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.SyncStatusServer;
using Welletec.Cloud.Data;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    public abstract class SyncStateAbstract : StateAbstract<SyncStates, SyncTriggers, SyncDataContext>, IEnableMetricsEventManager
    {
        protected static IStatusServer _statusServer;
        /// <summary>
        /// Both dependencies are optional and stay null unless a derived state passes them in;
        /// CheckIfLocationUriChanged uses _accountApi and HandleLocationUriChange uses
        /// _locationUriChangeService.
        /// </summary>
        private readonly ILocationUriChangeService _locationUriChangeService;
        private readonly IAccountApi _accountApi;


        protected SyncStateAbstract(SyncStates state, ILocationUriChangeService locationUriChangeService = null, IAccountApi account = null)
            : base(state)
        {
            _locationUriChangeService = locationUriChangeService;
            _accountApi = account;
        }

        protected void CloseAllConductorWindows()
        {
            this.TryCloseConductor<MasterViewModel>();
            this.TryCloseConductor<SettingsViewModel>();
        }

        protected void ClearDevicesFolder()
        {
            try
            {
                foreach (string path in PathHelper.GetFewNextFolderPaths(
                             Context.AppDataContext.UserSettings.DevicesFolderPath,
                             10))
                {
                    DirectoryHelpers.ForceDeleteAll(Context.AppDataContext.UserSettings.DevicesFolderPath, false, []);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while cleaning up projection folder.");
            }
        }

        /// <summary>
        /// Drops every sync root whose folder no longer exists on disk, using the same removal
        /// steps as RemoveSyncRoots.
        /// </summary>
        public async Task ForgetLostRoots()
        {
            var syncRoots = Context.ClientMetadata.GetSyncRoots();
            syncRoots = syncRoots.Where(x => !System.IO.Directory.Exists(x.Path)).ToList();
            await RemoveSyncRoots(syncRoots).ConfigureAwait(false);
        }

        public async Task RemoveSyncRoots(List<SyncRoot> syncRoots)
        {
            foreach (var syncRoot in syncRoots)
            {
                await RemoveSyncRoots(syncRoot).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// The path is unwatched first. Pending restore items are cleared only for restore roots.
        /// Folder references are removed only while the server still knows the repository. The
        /// client record is removed last.
        /// </summary>
        private async Task RemoveSyncRoots(SyncRoot syncRoot)
        {
            Context.Watcher.Unwatch(syncRoot.Path);
            if (syncRoot.TransferMode == TransferMode.Restore)
            {
                await Context.ServerMetadata.RemovePendingRestoreItems(syncRoot).ConfigureAwait(false);
            }
            if (Context.ServerMetadata.GetRepositoryByName(syncRoot.RepositoryName) != null)
            {
                await Context.ServerMetadata.RemoveFolderReferences(syncRoot).ConfigureAwait(false);
            }
            await Context.ClientMetadata.RemoveSyncRoot(syncRoot).ConfigureAwait(false);
        }
        
        
        /// <summary>
        /// Returns true for a ServiceException with JSON error code 1008, or an AggregateException
        /// whose first such inner exception has that code. Any other exception type leaves
        /// innerException null and gives false.
        /// </summary>
        protected bool IfAccountNotFoundError(Exception ex)
        {
            ServiceException innerException = null;

            innerException = ex switch
            {
                ServiceException serviceException => serviceException,
                AggregateException aggregateException => aggregateException.InnerExceptions.FirstOrDefault(ie => ie is ServiceException serviceException && serviceException.ServiceError?.JsonError.Code == 1008) as ServiceException,
                _ => innerException
            };

            if (innerException is { ServiceError.JsonError.Code: 1008 })
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns defaultTrigger unless the token request succeeds, the session already has a
        /// location URI, and the returned location differs from the stored one, ignoring case.
        /// </summary>
        protected async Task<SyncTriggers> CheckIfLocationUriChanged(SyncTriggers defaultTrigger)
        {
            var returnTrigger = defaultTrigger;
            var t = await _accountApi.GetTokensAsync(Context.LogInCancellationToken).ConfigureAwait(false);
            if (t != null && t.IsSuccessful)
            {
                if (!string.IsNullOrEmpty(Context.AppDataContext.AuthenticatedSession?.LocationUri) && 
                    !string.Equals(t.LocationUri, Context.AppDataContext.AuthenticationDetails.LocationUri, StringComparison.OrdinalIgnoreCase))
                {
                    // Stored authentication details are updated before HandleLocationUriChange
                    // runs, because it reads the new location from them.
                    Context.AppDataContext.AuthenticationDetails.Update(t);
                    returnTrigger = await HandleLocationUriChange().ConfigureAwait(false);
                }
            }
            return returnTrigger;
        }

        /// <summary>
        /// For metrics, only the host part of the old service URL and the new location URI is
        /// reported. A raw value is kept when it is empty, since Uri is not constructed then.
        /// </summary>
        protected async Task<SyncTriggers> HandleLocationUriChange()
        {
                string newLocationUri = Context.AppDataContext.AuthenticationDetails.LocationUri;
                string oldLocationUri = Context.AppDataContext.NetworkConfig.Carriers.ServiceUrl;

                if (!string.IsNullOrEmpty(Context.AppDataContext.AuthenticationDetails?.LocationUri))
                {
                    newLocationUri = new Uri(Context.AppDataContext.AuthenticationDetails.LocationUri).Host;
                }

                if (!string.IsNullOrEmpty(Context.AppDataContext.NetworkConfig?.Carriers?.ServiceUrl))
                {
                    oldLocationUri = new Uri(Context.AppDataContext.NetworkConfig.Carriers.ServiceUrl).Host;
                }
                
                // update end point and restart sync
                bool isSuccessful = await _locationUriChangeService.UpdateLocationUriChange(
                    Context.AppDataContext.AuthenticationDetails.LocationUri).ConfigureAwait(false);

                this.CreateSingleEventInfo(MetricsEvent.LocationUriChanged,
                    isSuccessful ? MetricsEventOperationResult.Success : MetricsEventOperationResult.Failure,
                        (MetricsEventProperties.OLD_LOCATIONURI, oldLocationUri),
                        (MetricsEventProperties.NEW_LOCATIONURI, newLocationUri));

                // On success a new authenticated session is built from the updated network config
                // and credentials, and Next restarts sync. On failure the next login prompt is
                // set, the user is logged out, and Error is returned.
                if (isSuccessful)
                {
                    Context.AppDataContext.SetAuthenticatedSession(
                    AtpOAuthClient.CreateSession(
                        Context.AppDataContext.NetworkConfig.Carriers.AtpUrl,
                        Context.AppDataContext.AuthenticationDetails.UserId,
                        Context.AppDataContext.AuthenticationDetails.RefreshToken,
                        Context.AppDataContext.AuthenticationDetails.DvToken,
                        Context.AppDataContext.AuthenticationDetails.LocationUri,
                        Context.AppDataContext.AuthenticationDetails,
                        Context.AppDataContext.ClientInfo.DefaultRequestHeaders,
                        Context.AppCancellationToken));

                    return SyncTriggers.Next;
                }

                // unable to complete the sync to the other region, so logout and require login.
                Context.AppDataContext.UserSettings.LoginPrompt = LoginPrompts.RelogIn.ToString();
                Context.AppDataContext.AppStatus.LogOut();
                return SyncTriggers.Error;
        }

    }
}
