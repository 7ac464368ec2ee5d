/*
 * Drives the app state that follows a successful sign-in. Execute runs a fixed sequence: settings
 * migration after an update, then ATP session creation, then terms-and-conditions and plan loading
 * in Initialize, then the plan check for non-cloud users and the token check. Only after all of
 * these does it publish the login metrics. Each step can end the state early with a trigger such
 * as TERMINATE, LOGIN, START or LOGGEDOUT. Several of those failure paths first reset the
 * authenticated session held in the shared AppDataContext.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    public sealed class LoggedInState : StateAbstract<AppStates, AppTriggers, AppDataContext>, IEnableMetricsEventManager
    {
        private readonly IStoragePlanProvider _plansProvider;
        private readonly IAccountApi _accountApi;
        private readonly IFeatureValueProvider _featureValueProvider;
        private readonly NetworkConfigUpdater _networkConfigUpdater;
        private readonly ITermsAndConditions _termsAndConditions;
        private readonly UpdateMetrics _updateMetrics;
        private readonly UpdateStatesManager _updateStatesManager;
        private readonly UpdateSettings _updateSettings;
        private readonly BetaService _betaService;
        private readonly IPlatform _platform;
        private readonly IMigrateSettingsToDBService _migrateSettingsToDBService;

        public LoggedInState(IStoragePlanProvider plansProvider, IAccountApi accountApi, IFeatureValueProvider featureValueProvider,
            NetworkConfigUpdater networkConfigUpdater, ITermsAndConditions termsAndConditions, UpdateMetrics updateMetrics,
            UpdateStatesManager updateStatesManager, ToolbarManager toolbarManager, UpdateSettings updateSettings, BetaService betaService, IPlatform platform, IMigrateSettingsToDBService migrateSettingsToDBService)
           : base(AppStates.LoggedIn)
        {
            _plansProvider = plansProvider;
            _accountApi = accountApi;
            _featureValueProvider = featureValueProvider;
            _networkConfigUpdater = networkConfigUpdater;
            _termsAndConditions = termsAndConditions;
            _updateMetrics = updateMetrics;
            _updateStatesManager = updateStatesManager;
            _updateSettings = updateSettings;
            _betaService = betaService;
            _platform = platform;
            _migrateSettingsToDBService = migrateSettingsToDBService;
        }

        public override async Task<AppTriggers> Execute()
        {
            this.Log().Info("Logged-in user type : " + Context.AuthenticationDetails.DalradexUserType);
            var cancellationToken = Context.AppCancellationToken;
            // Cancellation is checked before any migration or network work, so a shutdown during
            // login ends the state at once.
            if (cancellationToken.IsCancellationRequested)
                return AppTriggers.TERMINATE;

            // Settings are migrated only after a successful update. The isolated-storage path
            // takes both the Dalradex user id and the user id; the other path takes only the user
            // id.
            if (_updateStatesManager.IsUpdateSuccessful)
            {
                if (_updateStatesManager.CanMigrateFromIsolatedStorage)
                {
                    await _migrateSettingsToDBService.MigrateUserSettings(Context.AuthenticationDetails.DalradexUserId, Context.AuthenticationDetails.UserId).ConfigureAwait(false);
                }
                else
                {
                    await _migrateSettingsToDBService.MigrateUserDbSettings(Context.AuthenticationDetails.UserId).ConfigureAwait(false);
                }
            }

            var userSettings = await Context.LoadUserSettings().ConfigureAwait(false);
            // The first authentication result is kept in trigger and is not acted on here. If it
            // was not CONTINUE, it is retried near the end, after the plan and token checks.
            var trigger = await AtpAuthenticateAsync().ConfigureAwait(false);
            _betaService.Init();

            if (_updateStatesManager.IsUpdateAvailable)
                _updateStatesManager.UpdateAvailable();

            // The Login event from GetStartEventInfo is closed only for users who finished
            // onboarding. ParentId is reset to default before End, and AUTH_MODE is null when
            // NetworkConfig or Carriers is null.
            if (userSettings.OnBoardingStatus.IsCompleted())
            {
                var loginEvent = this.GetStartEventInfo(MetricsEvent.Login);
                loginEvent.ParentId = default;
                loginEvent.End((MetricsEventProperties.REASON, userSettings.LoginPrompt),
                        (MetricsEventProperties.AUTH_MODE, Context.NetworkConfig?.Carriers?.AuthMode));
            }

            LogModule.InitializeLoggingLevelFromLastConfiguration(userSettings);

            if (_featureValueProvider.IsAvailable)
            {
                this.CreateSingleEventInfo(MetricsEvent.OverrideSettings,
                    _featureValueProvider.ToPropertiesArray());
            }

            // Any result from Initialize other than CONTINUE clears the authenticated session
            // before it is returned. For example, LOGIN comes back when plans failed to load, and
            // TERMINATE on cancellation.
            var appTrigger = await Initialize(cancellationToken);

            if (appTrigger != AppTriggers.CONTINUE)
            {
                Context.ResetAuthenticatedSession();
                return appTrigger;
            }

            CrashTester.CrashWhenInMode(CrashTesterModes.AfterAtpAuthentication);

            // A contacts-only plan gives canContinue false together with CONTINUE. Execute then
            // returns CONTINUE here and skips the token check, the authentication retry and the
            // login metrics.
            var (canContinue, result) = await CheckUpgradesForNonCloudUsersAsync(userSettings).ConfigureAwait(false);

            if (!canContinue)
                return result;

            // A failed token check records logout, heartbeat and error metrics, then clears the
            // session and returns START so login begins again.
            if (!await CheckForMissingTokensAsync().ConfigureAwait(false))
            {
                this.CreateSingleEventInfo(MetricsEvent.Logout, MetricsEventOperationResult.Failure,
                    (MetricsEventProperties.LOGOUT_REASON, "Failed to get Tokens."));
                this.CreateSingleEventInfo(MetricsEvent.HeartBeat, (MetricsEventProperties.REASON, Constants.LOG_OUT));
                this.CreateSingleErrorEventInfo(MetricsEvent.CloudError, (MetricsEventProperties.ERROR_MSG, "Force Logout"), (MetricsEventProperties.CULPRIT, "Failed to get Tokens"));
                return ResetAuthenticatedSession();
            }

            // Authentication is retried once, and only when the first attempt did not return
            // CONTINUE. The retry's trigger is returned at the end whatever it is, after the
            // metrics below are sent.
            if (trigger != AppTriggers.CONTINUE)
            {
                trigger = await AtpAuthenticateAsync().ConfigureAwait(false);
                _betaService.Init();
            }

            _updateMetrics.PublishUpdateResult();
            this.CreateSingleEventInfo(MetricsEvent.HeartBeat, (MetricsEventProperties.REASON, Constants.LOG_IN));
            // The snapshot reports SHOW_DOCK as null on Windows and as the ShowInDock value
            // elsewhere.
            this.CreateSingleEventInfo(MetricsEvent.SettingsSnapshot,
                (MetricsEventProperties.ARCHIVE_FILES, Context.UserSettings.ArchiveFileOnLocalDelete),
                (MetricsEventProperties.DEBUG_LOGGING, Context.UserSettings.EnableDebugLogging),
                (MetricsEventProperties.STARTUP_LAUNCH, Context.ClientInfo.LaunchOnStartup),
                (MetricsEventProperties.SHOW_DOCK, PlatformHelper.IsRunningOnWindows() ? null : Context.ClientInfo.ShowInDock),
                (MetricsEventProperties.AUTO_UPDATE, _updateSettings.IsSilentAutoUpdateEnabled),
                (MetricsEventProperties.PROJECTED_FILE_SYSTEM, ClientInfo.Instance.ProjectedFileSystemEnabled),
                (MetricsEventProperties.REASON, "login")
            );
            return trigger;
        }

        /// <summary>
        /// Returns whether Execute may go on, paired with the trigger to return if not. LogOut maps
        /// to LOGIN and NoPlan to TERMINATE, both with false. Any other selection gives CONTINUE,
        /// with canContinue true unless the current plan is contacts-only.
        /// </summary>
        private async Task<(bool, AppTriggers)> CheckUpgradesForNonCloudUsersAsync(UserSettings userSettings)
        {
            this.Log().Info("Presenting plans to NonCloud Users after Login.  " + GetType().Name);

            var planResult = await _plansProvider.PresentPlansAtLoginForUpgradeAsync(userSettings.OnBoardingStatus).ConfigureAwait(false);

            var canContinue = false;
            if (planResult == PlanSelectionResult.LogOut)
            {
                return (canContinue, AppTriggers.LOGIN);
            }

            if (planResult == PlanSelectionResult.NoPlan)
            {
                this.Log().Info("New User hasnt selected any Plan. Unstalling App.");
                return (canContinue, AppTriggers.TERMINATE);
            }

            canContinue = !_plansProvider.CurrentUserPlan.IsContactsOnly;
            this.Log().Info($"Plan changed Result :{planResult}  canContinue : {canContinue}  {GetType().Name}");

            return (canContinue, AppTriggers.CONTINUE);
        }

        /// <summary>
        /// When tokens are missing, returnValue starts false and becomes true only if the fetched
        /// NabTokens report IsSuccessful; otherwise it starts true. A successful token set updates
        /// AuthenticationDetails and records NabToken, RefreshToken and AccessToken metrics. Any
        /// exception sets false and records the same three metrics as failures.
        /// </summary>
        private async Task<bool> CheckForMissingTokensAsync()
        {
            var tokens = new NabTokens();
            var returnValue = true;
            try
            {
                if (Context.AuthenticationDetails.AreTokensMissing)
                {
                    returnValue = false;
                    tokens = await _accountApi.GetTokensAsync(Context.LogInCancellationToken).ConfigureAwait(false);
                }

                if (tokens.IsSuccessful)
                {
                    returnValue = true;
                    Context.AuthenticationDetails.Update(tokens);
                    this.CreateSingleEventInfo(MetricsEvent.NabToken, (MetricsEventProperties.SOURCE, "nab"));
                    this.CreateSingleEventInfo(MetricsEvent.RefreshToken, (MetricsEventProperties.SOURCE, "nab"));
                    this.CreateSingleEventInfo(MetricsEvent.AccessToken, (MetricsEventProperties.SOURCE, "nab"));
                }
            }
            catch (Exception e)
            {
                returnValue = false;
                this.CreateSingleEventInfo(MetricsEvent.NabToken, MetricsEventOperationResult.Failure, (MetricsEventProperties.REASON, e.Message));
                this.CreateSingleEventInfo(MetricsEvent.RefreshToken, MetricsEventOperationResult.Failure, (MetricsEventProperties.REASON, e.Message));
                this.CreateSingleEventInfo(MetricsEvent.AccessToken, MetricsEventOperationResult.Failure, (MetricsEventProperties.REASON, e.Message));
                this.Log().Error(e, "Failed Get NAB tokens. Login again. " + GetType().Name);
            }
            return returnValue;
        }

        /// <summary>
        /// Creates the ATP OAuth session from the stored user id, refresh token, DV token and
        /// location, and stores it in Context. Returns TERMINATE on cancellation, LOGGEDOUT on any
        /// other failure or when AuthenticationDetails still requires login, and CONTINUE
        /// otherwise.
        /// </summary>
        private async Task<AppTriggers> AtpAuthenticateAsync()
        {
            try
            {
                // When TryApplyMultiDCSettings returns true for the current location, the network
                // config is refreshed before the session is built.
                if (NetworkConfig.TryApplyMultiDCSettings(Context.AuthenticationDetails.LocationUri, Context.ClientInfo.LocalSncConfigPrefix))
                    await _networkConfigUpdater.Execute().ConfigureAwait(false);

                if (Context.AppCancellationToken.IsCancellationRequested)
                    return AppTriggers.TERMINATE;

                IAuthenticatedSession session = null;
                session = AtpOAuthClient.CreateSession(
                                Context.NetworkConfig.Carriers.AtpUrl, Context.AuthenticationDetails.UserId,
                                Context.AuthenticationDetails.RefreshToken, Context.AuthenticationDetails.DvToken,
                                Context.AuthenticationDetails.LocationUri, Context.AuthenticationDetails,
                                Context.ClientInfo.DefaultRequestHeaders,
                                Context.AppCancellationToken
                            );

                // Token refreshed
                Context.SetAuthenticatedSession(session);

                // The same check runs again after the session is stored, using the location that
                // AuthenticationDetails then holds.
                if (NetworkConfig.TryApplyMultiDCSettings(Context.AuthenticationDetails.LocationUri, Context.ClientInfo.LocalSncConfigPrefix))
                    await _networkConfigUpdater.Execute().ConfigureAwait(false);

                if (Context.AppCancellationToken.IsCancellationRequested)
                    return AppTriggers.TERMINATE;
            }
            catch (OperationCanceledException)
            {
                return AppTriggers.TERMINATE;
            }
            catch (Exception) when (Context.AppCancellationToken.IsCancellationRequested)
            {
                // This filtered catch must stay ahead of the general one, so that any exception
                // raised once cancellation is requested counts as TERMINATE and not as a failed
                // session.
                return AppTriggers.TERMINATE;
            }
            catch (Exception e)
            {
                this.Log().Error(e, Constants.ERROR_FAILED_TO_CREATE_SESSION + GetType().Name);
                return AppTriggers.LOGGEDOUT;
            }

            // Even after a session is stored, RequiresLogin being true yields LOGGEDOUT.
            return Context.AuthenticationDetails.RequiresLogin ? AppTriggers.LOGGEDOUT : AppTriggers.CONTINUE;
        }

        /// <summary>
        /// Clears the session and yields START; Execute uses it after a failed token check.
        /// </summary>
        private AppTriggers ResetAuthenticatedSession()
        {
            Context.ResetAuthenticatedSession();
            return AppTriggers.START;
        }

        /// <summary>
        /// Fetches the newest terms version from TermsAndConditionUrl. On any error it falls back
        /// to TermsAndConditionsVersionFromServer in AuthenticationDetails. A host-not-found socket
        /// error is logged at Info level, and any other error at Error level.
        /// </summary>
        private async Task<string> GetLatestTermsAndConditionsVersion(CancellationToken cancellationToken)
        {
            var termsAndConditionVersionFromRenvivan = string.Empty;
            try
            {
                termsAndConditionVersionFromRenvivan =
                    await _termsAndConditions.GetLatestTermsAndConditionsVersion(Context.NetworkConfig.Carriers.TermsAndConditionUrl, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                if (exception is SocketException soc && soc.SocketErrorCode == SocketError.HostNotFound)
                {
                    this.Log().Info(exception, "Error while fetching latest terms and conditions version from server.");
                }
                else
                {
                    this.Log().Error(exception, "Error while fetching latest terms and conditions version from server.");
                }
                termsAndConditionVersionFromRenvivan = Context.AuthenticationDetails.TermsAndConditionsVersionFromServer;
            }

            return termsAndConditionVersionFromRenvivan;
        }

        /// <summary>
        /// Uses the same fallback as the latest-version fetch. So when both fetches fail, they
        /// return the same stored value and Initialize treats the terms as unchanged.
        /// </summary>
        private async Task<string> GetPreviousTermsAndConditionsVersion(CancellationToken cancellationToken)
        {
            var termsAndConditionVersionFromRenvivan = string.Empty;
            try
            {
                termsAndConditionVersionFromRenvivan =
                    await _termsAndConditions.GetPreviouslyAcceptedTermsAndConditionsVersion(Context.NetworkConfig.Carriers.TermsAndConditionUrl, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                if (exception is SocketException soc && soc.SocketErrorCode == SocketError.HostNotFound)
                {
                    this.Log().Info(exception, "Error while previous latest terms and conditions version from server.");
                }
                else
                {
                    this.Log().Error(exception, "Error while previous latest terms and conditions version from server.");
                }
                termsAndConditionVersionFromRenvivan = Context.AuthenticationDetails.TermsAndConditionsVersionFromServer;
            }

            return termsAndConditionVersionFromRenvivan;
        }

        /// <summary>
        /// Any exception from LoadPlansAsync is logged and turned into false, which Initialize maps
        /// to LOGIN.
        /// </summary>
        private async Task<bool> LoadPlansFromNab()
        {
            var returnValue = false;
            try
            {
                returnValue = await _plansProvider.LoadPlansAsync(Context.LogInCancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                this.Log().Error(exception, "Error while fetching latest terms and conditions version from server.");
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Starts the two terms fetches and the plan load together and waits for all three. Failed
        /// plans give LOGIN, and matching versions give CONTINUE without any screen. Otherwise the
        /// latest version is stored and the terms screen is shown.
        /// </summary>
        private async Task<AppTriggers> Initialize(CancellationToken cancellationToken)
        {
            StepResult result;
            try
            {
                var latestTermsAndConditionVersionTask = GetLatestTermsAndConditionsVersion(cancellationToken);
                var previousTermsAndConditionVersionTask = GetPreviousTermsAndConditionsVersion(cancellationToken);
                var loadPlansTask = LoadPlansFromNab();

                // Task.WaitAll with the token throws OperationCanceledException on cancellation,
                // which is caught below as TERMINATE. A faulted task surfaces as
                // AggregateException and reaches the general handler.
                Task.WaitAll(new Task[] { loadPlansTask, latestTermsAndConditionVersionTask, previousTermsAndConditionVersionTask }, cancellationToken);

                var termsAndConditionVersionFromRenvivan = latestTermsAndConditionVersionTask.Result;
                var previousTermsAndConditionVersion = previousTermsAndConditionVersionTask.Result;
                var plansLoaded = loadPlansTask.Result;

                if (!plansLoaded)
                {
                    this.Log().Error($"Failed to Load Plans. Reauthenticate {GetType().Name} and" +
                    $" current app state {Context.AppStatus.CurrentAppState}");
                    return AppTriggers.LOGIN;
                }

                // This is plain string equality. For example, latest "3" against previous "2"
                // stores "3" and leads to the terms screen, while "3" against "3" continues at
                // once.
                if (termsAndConditionVersionFromRenvivan == previousTermsAndConditionVersion)
                {
                    return AppTriggers.CONTINUE;
                }
                else
                {
                    Context.AuthenticationDetails.TermsAndConditionsVersionFromServer = termsAndConditionVersionFromRenvivan;
                }
            }
            catch (OperationCanceledException)
            {
                return AppTriggers.TERMINATE;
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                return AppTriggers.TERMINATE;
            }
            catch (Exception exception)
            {
                // Other failures are logged, the master view switches to the SSO web view and then
                // to the no-transition view, and the state restarts with START.
                this.Log().Error(exception, "Exception occurred while getting the Terms and Conditions");
                this.DisplayConductorViewFor<MasterViewModel, SsoWebViewModel>();
                this.DisplayConductorViewFor<MasterViewModel, NoTransitionViewModel>();
                return AppTriggers.START;
            }

            // If the version doesnt match, Show TNC and continue
            result = StepResult.Update;

            // The terms screen is shown again for as long as onboarding reports Update; any other
            // result leaves the loop, and Cancel then drops the session and starts again.
            do
            {
                this.DisplayConductorViewFor<MasterViewModel, ContinueToDalradexViewModel>();
                result = await Context.OnBoardingDetails.GetOnBoardingStepAwaiter(cancellationToken).ConfigureAwait(false);

                // Cancellation is checked after each awaited step, so a shutdown is reported as
                // TERMINATE even when the awaiter returned a result.
                if (cancellationToken.IsCancellationRequested)
                    return AppTriggers.TERMINATE;
            }
            while (result == StepResult.Update);

            if (result == StepResult.Cancel)
            {
                Context.ResetAuthenticatedSession();
                return AppTriggers.START;
            }

            // Any result other than Update or Cancel counts as acceptance.
            return AppTriggers.CONTINUE;
        }
    }
}
