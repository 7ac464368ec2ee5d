/*
 * Runs the post-login sync state. Initialize sets up the digital vault client, user preferences,
 * sync-root migrations and the database upgrade. Setups fetches user info and runs the email and
 * add-device steps, and Execute then creates the shared V-Drive repository and starts the virtual
 * filesystem with hydration and dehydration. A ManualResetEventSlim lets the add-device step wait
 * for vault initialization. Failures become the next sync trigger: a cancelled login token gives
 * ConnectionChanged, unauthorized errors lead to a location-URI check or a forced logout, and
 * anything else gives AccountApiFailed. Onboarding is marked complete and the master view shown
 * whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.Data;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;

using Welletec.CrossCutting;

using Splat;
namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// SyncMetadataState extends <see cref="SyncStateAbstract" /> for synchronizing local and server metadata.
    /// </summary>
    /// <seealso cref="SyncStateAbstract" />
    /// <seealso cref="ISyncState" />
    /// <seealso cref="IEnableMetricsEventManager" />
    public class SyncMetadataState : SyncStateAbstract, IEnableMetricsEventManager
    {
        private readonly IPlatform _platform;
        private readonly IUserPreferencesServices _userPreferencesServices;
        private readonly IDigitalVaultClient _digitalVaultClient;
        private readonly IWorkflowTask _userInfoTask;
        private readonly EmailSetup _emailSetup;
        private readonly AddDeviceSetup _addDeviceSetup;
        private readonly UserManagementFeature _userManagementFeature;
        private readonly UpdateSettings _updateSettings;
        private readonly UpdateStatesManager _updateStatesManager;
        private readonly ToolbarManager _toolbarManager;
        /// <summary>
        /// Starts unset; Initialize sets it once InitializeDvClient returns, on either path, and
        /// Setups waits on it before the add-device step. It is disposed in Execute's finally
        /// block.
        /// </summary>
        private readonly ManualResetEventSlim _waitForDvInit = new(false);
        private readonly IDevicesHelper _devicesHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncMetadataState"/> class.
        /// </summary>
        /// <param name="digitalVaultClient">The digital vault client.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="accountApi">The account API.</param>
        /// <param name="userPreferencesServices">The user preferences services.</param>
        /// <param name="userInfoTask">The user information task.</param>
        /// <param name="emailSetup">The email setup.</param>
        /// <param name="addDeviceSetup">The add device setup.</param>
        /// <param name="userManagementFeature"></param>
        /// <param name="updateSettings"></param>
        /// <param name="updateStatesManager"></param>
        /// <param name="toolbarManager"></param>
        /// <param name="devicesHelper"></param>
        public SyncMetadataState(IDigitalVaultClient digitalVaultClient,
                                        IPlatform platform,
                                        IUserPreferencesServices userPreferencesServices,
                                        Cloud.Core.UserInfoTask userInfoTask,
                                        EmailSetup emailSetup,
                                        AddDeviceSetup addDeviceSetup,
                                        UserManagementFeature userManagementFeature,
                                        UpdateSettings updateSettings,
                                        ToolbarManager toolbarManager,
                                        UpdateStatesManager updateStatesManager,
                                        ILocationUriChangeService locationUriChangeService,
                                        IAccountApi accountApi,
                                        IDevicesHelper devicesHelper)
            : base(SyncStates.RecoveringState, locationUriChangeService, accountApi)
        {
            _platform = platform;
            _userPreferencesServices = userPreferencesServices;
            _digitalVaultClient = digitalVaultClient;
            _userInfoTask = userInfoTask;
            _emailSetup = emailSetup;
            _addDeviceSetup = addDeviceSetup;
            _userManagementFeature = userManagementFeature;
            _updateSettings = updateSettings;
            _toolbarManager = toolbarManager;
            _updateStatesManager = updateStatesManager;
            _devicesHelper = devicesHelper;
        }


        /// <summary>
        /// Executes this sync state implementation.
        /// </summary>
        /// <returns>Returns next sync trigger.</returns>
        public override async Task<SyncTriggers> Execute()
        {
            // Unknown serves as the "no change" value: helpers return it unchanged when they have
            // nothing to redirect to, and the checks below compare against it.
            SyncTriggers exitTrigger = SyncTriggers.Unknown;
            CancellationToken cancellationToken = Context.LogInCancellationToken;
            try
            {
                // Initialize runs before Setups and is awaited in full. Setups waits on
                // _waitForDvInit, which Initialize sets once vault client initialization has ended.
                SyncTriggers initTask = await Initialize(exitTrigger).ConfigureAwait(false);
                // Setups runs even when Initialize returned early with ShowMainPage, and the
                // filesystem startup below still runs too.
                SyncTriggers setupTask = await Setups(exitTrigger).ConfigureAwait(false);

                // Initialize returns something other than Unknown only after a vault client
                // failure; the Setups result replaces it unless an exception comes first.
                if (initTask != exitTrigger)
                {
                    exitTrigger = initTask;
                }

                // The startup PWA is skipped after a successful silent update and during the
                // initial sync.
                if (!_updateStatesManager.IsSuccessfulSilentUpdate && !Context.AppDataContext.UserSettings.IsInitialSync)
                {
                    _toolbarManager.DisplayPWA("app-startup");
                }

                // Awaited before the virtual filesystem is set up; a failure here, such as a
                // CreateRepository error, skips the filesystem and hydration startup and goes to
                // the catch blocks.
                await CreateVDriveSharedRepository().ConfigureAwait(false);

                // The devices folder becomes a connected sync root holding one placeholder folder
                // per device, then hydration and dehydration start for the session.
                Context.VirtualFilesystem.Initialize(Context.AppDataContext.UserSettings.DevicesFolderPath, false);
                await Context.VirtualFilesystem.Start().ConfigureAwait(false);
                await Context.VirtualFilesystem.UpdateBackingDataStore().ConfigureAwait(false);
                Context.ClientStatus.VfsInitialized = Context.VirtualFilesystem.IsInitialized;
                // Hydration is awaited and dehydration started synchronously; SyncShutdownState
                // stops both before stopping the filesystem.
                await Locator.Current.GetService<IHydrationService>().Start().ConfigureAwait(false);
                Locator.Current.GetService<IDehydrationService>().Start();

                exitTrigger = setupTask;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Reached only when the login token itself was cancelled, including the
                // cancellation thrown by the wait in Setups; other OperationCanceledExceptions
                // fall to the later handlers.
                exitTrigger = SyncTriggers.ConnectionChanged;
            }
            catch (Exception ex) when (ex.IsUnauthorizedServiceError())
            {
                // When IfAccountNotFoundError holds, CheckIfLocationUriChanged runs first; if it
                // yields a trigger other than exitTrigger, Execute returns that at once and skips
                // the forced logout, while the finally block still runs.
                if(IfAccountNotFoundError(ex))
                {
                    var changeLocationUriState = await CheckIfLocationUriChanged(exitTrigger).ConfigureAwait(false);
                    if (changeLocationUriState != exitTrigger)
                        return changeLocationUriState;
                }
                // Any other unauthorized error, or an unchanged location, ends the session through
                // ForceLogout, whose ShowLoginPage is merged into exitTrigger by UpdateState.
                SyncTriggers nextTrigger = await ForceLogout().ConfigureAwait(false);
                exitTrigger = exitTrigger.UpdateState(nextTrigger);
            }
            catch (Exception ex)
            {
                // Every remaining failure is logged and reported as AccountApiFailed, whatever
                // point of the try block it came from.
                exitTrigger = SyncTriggers.AccountApiFailed;
                LogHost.Log(this).Error(ex, "Exception occurred while performing post update tasks in SyncMetadataState.");
            }
            finally
            {
                // Runs on success, on failure and after the early return above alike, so
                // onboarding is always recorded as successful and the master view is shown.
                Context.AppDataContext.OnBoardingDetails.SetOnBoardingComplete(StepResult.Success);
                this.DisplayConductorViewFor<MasterViewModel, NoTransitionViewModel>();
                CloseAllConductorWindows();
                // After disposal the event can no longer be set or waited on.
                _waitForDvInit.Dispose();
            }
            return exitTrigger;
        }

        /// <summary>
        /// Ensures a V-Drive repository exists: it looks the record up by name and, only when none
        /// is found, creates it on the server and then caches it locally.
        /// </summary>
        private async Task CreateVDriveSharedRepository()
        {
            var repoName = Constants.DEVICE_TYPE_VDRIVE;
            var repository = await _devicesHelper.GetRepositoryRecordByName(repoName).ConfigureAwait(false);
            if (repository == null)
            {
                repository = new RepositoryRecord {
                    Name = repoName,
                    DeviceType = repoName,
                    DisplayName = "V-Drive",
                    Platform = null
                };
                try
                {
                    // if repository ETag is null, we need to call create repository before GetRepositoryRecordModel
                    RepositoryResponse response = await Context.Client.CreateRepository(repository.Name, repository.GetDvAttributes(), Context.LogInCancellationToken);
                    // A null response leaves nothing cached locally, so a later call finds no
                    // record and tries the server again.
                    if (response != null)
                    {
                        repository.ETag = response.RepositoryETag;
                        repository.BatchETag = response.RepositoryETag;
                        repository = await Context.RepoDbProvider.RepositoryCache.GetOrCreateRepositoryRecord(repository).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are rethrown, so Execute's catch blocks decide the resulting
                    // trigger.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Tears down the signed-in session: the forced login prompt is recorded on the user
        /// settings while they are still loaded, then status, watcher, context, windows, screens
        /// and stored authentication are cleared before the settings are unloaded and the login
        /// page is requested.
        /// </summary>
        private async Task<SyncTriggers> ForceLogout()
        {
            Context.AppDataContext.UserSettings.LoginPrompt = LoginPrompts.Force.ToString();
            Context.AppDataContext.AppStatus.LogOut();
            Context.Watcher.Stop();
            Context.Shutdown();
            CloseAllConductorWindows();
            CloseAllScreens();
            await Context.ClearAuthenticationDetails().ConfigureAwait(false);
            Context.AppDataContext.UnloadUserSettings();
            return SyncTriggers.ShowLoginPage;
        }

        /// <summary>
        /// Records this machine's client version in the user preferences read and written through
        /// the preferences service, adding a repository entry named after the machine with its OS
        /// family when none exists.
        /// </summary>
        private async Task PersistUserPreferences(CancellationToken cancellationToken)
        {
            try
            {
                var userPref = await _userPreferencesServices.GetUserPreferencesAsync(cancellationToken);
                // Entries are matched on Environment.MachineName only; the first match is updated
                // and any duplicates are left as they are.
                var clientRepository = userPref.Repositories.FirstOrDefault(x => x.RepositoryName == Environment.MachineName);

                if (clientRepository == null)
                {
                    clientRepository = new ClientRepository
                    {
                        OS = Context.AppDataContext.ClientInfo.OsFamily,
                        RepositoryName = Environment.MachineName,
                    };
                    userPref.Repositories.Add(clientRepository);
                }

                clientRepository.Version = Context.AppDataContext.ClientInfo.Version.ToString();

                await _userPreferencesServices.UpdateUserPreferencesAsync(userPref, cancellationToken);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Initialize still marks the preferences
                // update as done after a failed attempt.
                LogHost.Log(this).Error(ex, "Exception occurred while Persisting UserPreferences.");
            }
        }

        /// <summary>
        /// Initializes syncDataContext.
        /// </summary>
        /// <returns>Returns a task of <see cref="Task"/></returns>
        private async Task InitSyncDataContext()
        {

            // Initialize FileSystemManager
            await Context.VirtualFilesystem.ReInitializeLocal().ConfigureAwait(false);

            // Initialize Metadata Proxy
            await Context.VirtualFilesystem.InitializeMetadataProxy(Context,/* fileContentProxy:*/ null, /*apiFailure:*/ null).ConfigureAwait(false);

            // Establish notification/events for push and long polling
            Context.VirtualFilesystem.StartCloudNotificationListener();

            // Begin monitoring for local and server changes.
            Context.ClientMetadata.Start();

            // Launch status server on Mac for all shell extensions to request device status
            if (!PlatformHelper.IsRunningOnWindows())
            {
                // Only off Windows: the status server is started with ClientMetadata, which has
                // already been started just above.
                _statusServer = SyncStatusServer.StatusServer.Create();
                _statusServer.Start(Context.ClientMetadata);
            }
        }

        /// <summary>
        /// Initializes a sync metadata state.<see cref="SyncStateAbstract" />
        /// </summary>
        /// <param name="exitTrigger">it will hold the sync trigger.</param>
        /// <returns>Next SyncTrigger</returns>
        private async Task<SyncTriggers> Initialize(SyncTriggers exitTrigger)
        {
            string className = nameof(SyncMetadataState);
            var cancellationToken = Context.LogInCancellationToken;

            // Returns Unknown on success and ShowMainPage after a logged failure; unauthorized and
            // TLS mismatch errors are thrown out of Initialize and then out of Execute's try
            // before Setups starts.
            SyncTriggers nextTrigger = await InitializeDvClient(exitTrigger).ConfigureAwait(false);
            if (nextTrigger != exitTrigger)
            {
                // Set on both paths, so the wait in Setups is released; when InitializeDvClient
                // throws instead, Setups is never reached.
                _waitForDvInit.Set();
                return nextTrigger;
            }
            _waitForDvInit.Set();

            // The flag is cleared through SetUpdateUserPreferencesDone right after the attempt,
            // whether or not persisting succeeded.
            if (_updateSettings.NeedToUpdateUsePreferences)
            {
                await PersistUserPreferences(cancellationToken);
                _updateSettings.SetUpdateUserPreferencesDone();
            }

            // Both helpers are built up front from context state, but the database upgrade runs
            // only as the final step, after all sync-root migrations.
            DbUpgrade dbUpgrade = new DbUpgrade(Context.SyncDbProvider,
                                                    Context.RepoDbProvider,
                                                    Context.ServerMetadata,
                                                    _platform,
                                                    Context.AppDataContext.ClientInfo.BackupRepositoryName,
                                                    Context.AppDataContext.UserSettings.DevicesFolderPath,
                                                    _updateSettings);

            SyncRootMigrationService syncRootMigrationService = new SyncRootMigrationService(Context.Client,
                                                    Context.ClientMetadata,
                                                    Context.ServerMetadata,
                                                    Context.PathMetadataProvider,
                                                    Context.AppDataContext.ClientInfo.BackupRepositoryName,
                                                    Context.AppDataContext.ClientInfo.UserDirectoryPath,
                                                    Context.AppDataContext.UserSettings.DevicesFolderPath);
            LogHost.Log(this).Debug($"{className}: initializing sync data context");

            // On Windows, after a successful update to the file-provider version, the projection
            // upgrade runs before the sync data context is initialized.
            if (PlatformHelper.IsRunningOnWindows() && _updateSettings.IsUpdateSuccessful &&
                _updateSettings.IsUpdateToFileProviderVersion())
            {
                LogHost.Log(this).Info("entered projection migration");
                await Locator.Current.GetService<IProjectionUpgrade>().UpgradeAndSetUp().ConfigureAwait(false);
            }
            await InitSyncDataContext().ConfigureAwait(false);

            await syncRootMigrationService.MigrateLocalSyncRoots(cancellationToken).ConfigureAwait(false);

            // Off Windows the same update condition instead adds remote sync-root migration after
            // the local one.
            if (!PlatformHelper.IsRunningOnWindows() && _updateSettings.IsUpdateSuccessful &&
                _updateSettings.IsUpdateToFileProviderVersion())
            {
                LogHost.Log(this).Debug($"{className}: Invking MigrateRemoteSyncRoots for file provider compliant. ");
                await syncRootMigrationService.MigrateRemoteSyncRoots(cancellationToken).ConfigureAwait(false);
            }

            await dbUpgrade.Execute(cancellationToken).ConfigureAwait(false);

            LogHost.Log(this).Debug($"{className}: Execution completed with exitTrigger: {exitTrigger}");

            return exitTrigger;
        }
        /// <summary>
        /// Fetches user info, then runs the email setup and, once vault initialization has been
        /// signalled, the add-device setup; a user-info failure or an email-setup redirect returns
        /// early.
        /// </summary>
        private async Task<SyncTriggers> Setups(SyncTriggers exitTrigger)
        {
            SyncTriggers nextTrigger;
            try
            {
                Context.ClientStatus.UsersInfo = await _userManagementFeature.GetUsersInfoAsync();
            }
            catch (Exception ex)
            {
                LogHost.Log(this).Error($"Exception occurred while getting user information. {GetType().Name}. {ex}");
                // Any exception while fetching users, cancellation included, becomes LogOut and
                // skips both setups and the metric end below.
                return SyncTriggers.LogOut;
            }
            this.GetStartEventInfo(MetricsEvent.PostLoginSteps).End();

            nextTrigger = await _emailSetup.Execute(exitTrigger).ConfigureAwait(false);
            if (nextTrigger != exitTrigger)
                return nextTrigger;
            // The add-device step receives AddDeviceSetupPage rather than Unknown; a cancelled
            // login token in the wait below throws OperationCanceledException, which Execute maps
            // to ConnectionChanged.
            exitTrigger = SyncTriggers.AddDeviceSetupPage;
            // Blocks until Initialize has finished initializing the vault client, or throws if the login
            // token is cancelled.
            _waitForDvInit.Wait(Context.LogInCancellationToken);
            nextTrigger = await _addDeviceSetup.Execute(exitTrigger).ConfigureAwait(false);
            return nextTrigger;
        }

        /// <summary>
        /// Points the vault client at the configured service URL and endpoint prefix with the
        /// authenticated session and default headers, then runs the user info task under the login
        /// token.
        /// </summary>
        private async Task<SyncTriggers> InitializeDvClient(SyncTriggers exitTrigger)
        {
            try
            {
                LogHost.Log(this).Debug("Initializing DigitalVaultClient with service url => " + Context.AppDataContext.NetworkConfig.Carriers.ServiceUrl);
                _digitalVaultClient.Init(Context.AppDataContext.NetworkConfig.Carriers.ServiceUrl,
                Context.AppDataContext.NetworkConfig.Config.DvEndpointPrefix,
                Context.AppDataContext.AuthenticatedSession,
                Context.AppDataContext.ClientInfo.DefaultRequestHeaders);
               
                await _userInfoTask.Execute(Context.LogInCancellationToken);

            }
            // Leave a trail of exceptions. These should be logged up stream.
            catch (Exception ex) when (ex.IsUnauthorizedServiceError())
            {
                // Rethrown for Execute, where unauthorized errors lead to the location check or a
                // forced logout.
                throw ex;
            }
            catch (TLSMismatchException ex)
            {
                throw ex;
            }
            // Log it and move on to the next sync state.
            catch (Exception ex)
            {
                LogHost.Log(this).Error(ex, "Exception occurred while initializing DigitalVaultClient.");
                // Other failures do not stop the state: Initialize sets the wait event and returns
                // this trigger early.
                return SyncTriggers.ShowMainPage;
            }

            return exitTrigger;
        }
    }
}
