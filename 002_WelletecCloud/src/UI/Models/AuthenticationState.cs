/*
 * Runs the authentication step of the app state machine and returns the trigger that picks the
 * next state. Execute reads the current user from the JSON login settings and, after a successful
 * update, migrates that user's login settings. It then loads the authentication details, either
 * through the crypto provider with its tokens moved into the vault, or from secure storage. Right
 * after an update it tries an ATP session to refresh the tokens and location, then records token
 * metrics. If a login is needed it shows the SSO web view and awaits the result, and any exception
 * is logged and rethrown.
 */
using System;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Serilog;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Tools;
using Welletec.Cloud.UI.ViewModels;
using System.Windows;

namespace Welletec.Cloud.UI.Models
{
    public sealed class AuthenticationState : StateAbstract<AppStates, AppTriggers, AppDataContext>, IEnableMetricsEventManager
    {
        private readonly IStoragePlanProvider _plansProvider;
        private readonly UpdateStatesManager _updateStatesManager;
        private readonly ILocationUriChangeService _locationUriChangeService;
        private readonly NetworkConfigUpdater _networkConfigUpdater;
        private readonly IMigrateSettingsToDBService _migrateSettingsToDBService;
        private readonly ICryptoProvider _cryptoProvider;
        private readonly ISecureStorageService _secureStorageService;

        public AuthenticationState(IStoragePlanProvider plansProvider, UpdateStatesManager updateStatesManager,
            IMigrateSettingsToDBService migrateSettingsToDBService, ILocationUriChangeService locationUriChangeService,
            NetworkConfigUpdater networkConfigUpdater, ICryptoProvider cryptoProvider, ISecureStorageService  SecureStorageService) : base(AppStates.Authentication)
        {
            _plansProvider = plansProvider;
            _updateStatesManager = updateStatesManager;
            _networkConfigUpdater = networkConfigUpdater;
            _migrateSettingsToDBService = migrateSettingsToDBService;
            _locationUriChangeService = locationUriChangeService;
            _cryptoProvider = cryptoProvider;
            _secureStorageService = SecureStorageService;
        }

        /// <summary>
        /// Expected outcomes become triggers rather than exceptions. Cancellation gives
        /// UnexpectedErrorOccurred, a missing network config gives NetworkConfigUnavailable, an
        /// unrecoverable login failure gives LogoutRequest, a successful interactive login gives
        /// NetworkConfigMigration, and anything else gives AuthenticationCompleted.
        /// </summary>
        public override async Task<AppTriggers> Execute()
        {
            try
            {
                var cancellationToken = Context.AppCancellationToken;
                if (cancellationToken.IsCancellationRequested) return AppTriggers.UnexpectedErrorOccurred;

                Context.AppStatus.Reset();
                Context.ClientStatus.Reset();
                // The JSON settings come first because their UserId gates the later steps: an
                // empty id skips both migrations and the ATP session.
                Context.AuthenticationDetails.JsonLiSettings = JsonSettingsManager.LoadSettings(typeof(JsonLISettings)) as JsonLISettings;

                var currentUser = Context.AuthenticationDetails.JsonLiSettings.UserId;
                // Migration only follows a successful update, reading from isolated storage when
                // CanMigrateFromIsolatedStorage is true and from the sync database otherwise.
                if(_updateStatesManager.IsUpdateSuccessful && !string.IsNullOrEmpty(currentUser))
                {
                    if (_updateStatesManager.CanMigrateFromIsolatedStorage)
                    {
                        await _migrateSettingsToDBService.MigrateLoginSettings(currentUser).ConfigureAwait(false);
                    }
                    else
                    {
                        await _migrateSettingsToDBService.MigrateLoginSettingsFromSyncDB(currentUser).ConfigureAwait(false);
                    }

                }

                // True only when the app has just returned from an update and the manager asks for
                // a refresh; it is passed to both load paths and reused below.
                var isUpdateRefreshNabTokensNeeded = _updateStatesManager.IsReturnedFromUpdate && _updateStatesManager.IsUpdateRefreshNabTokensNeeded;
                if (_updateStatesManager.IsUpdateSuccessful && _updateStatesManager.CanMigrateToSecureStorage && !string.IsNullOrEmpty(currentUser))
                {
                    // On this path the details are read through the crypto provider, their
                    // refresh, DV and NAB tokens are copied into the vault, and only then does
                    // ResetTokenForSettings run on them.
                    Context.AuthenticationDetails = await AuthenticationDetails.Load(currentUser, _cryptoProvider, isUpdateRefreshNabTokensNeeded).ConfigureAwait(false);
                    var details = Context.AuthenticationDetails;
                    _secureStorageService.MigrateSettingsToVault(details.RefreshToken, details.DvToken, details.NabToken);
                    Context.AuthenticationDetails?.ResetTokenForSettings();
                }
                else
                {
                    Context.AuthenticationDetails = await AuthenticationDetails.Load(currentUser, _secureStorageService, isUpdateRefreshNabTokensNeeded).ConfigureAwait(false);
                }
                
                if (isUpdateRefreshNabTokensNeeded)
                {
                    Context.AuthenticationDetails.UpdateRefreshNabTokensToSettings();
                }

                var tokenSource = "local"; //local || atp
                // An ATP session is attempted only right after an update and for a known user;
                // otherwise tokenSource stays local.
                if (_updateStatesManager.IsReturnedFromUpdate && !string.IsNullOrEmpty(currentUser))
                {
                    var currentLocationUri = Context.AuthenticationDetails?.LocationUri;

                    //Added as part of updater to updater 23.10-24.2
                    //Updating the LocationURI in the NetworkConfig file
                    if (_updateStatesManager.IsFrom242 && !string.IsNullOrEmpty(currentLocationUri))
                    {
                        // The network config is rewritten and reloaded before the session request
                        // below is made.
                        NetworkConfig.UpdateLocationUriFromLoginResponse(currentLocationUri);
                        await _networkConfigUpdater.UpdateLocalSettingsAsync(alwaysReload: true);
                    }

                    // Session errors are logged and swallowed, so authentication goes on with the
                    // tokens already loaded and tokenSource stays local.
                    try
                    {
                        var session = await AtpOAuthClient.CreateOnDemandSession(Context.NetworkConfig!.Carriers.AtpUrl,
                                Context.AuthenticationDetails.UserId,
                                Context.AuthenticationDetails.RefreshToken,
                                Context.AuthenticationDetails, Context.ClientInfo.DefaultRequestHeaders,
                                Context.AppCancellationToken)
                            .ConfigureAwait(false);
                        if (session is not null)
                        {
                            var currentDataCenterLocation = Context.AuthenticationDetails.LocationUri;
                            Context.AuthenticationDetails.RefreshToken = session.refresh_token;
                            Context.AuthenticationDetails.LocationUri = session.locationuri;
                            // The scheme and host are kept and the path dropped. A null location
                            // becomes an empty string, and text with no http or https prefix has
                            // no match and is kept unchanged.
                            Context.ClientInfo.DataCenterLocation = UrlRegex.Replace(session.locationuri ?? "", "$1");
                            Context.AuthenticationDetails.DvToken = session.access_token;
                            // The comparison ignores case, so a location that differs only in
                            // letter case is not treated as a change.
                            if (!string.Equals(currentDataCenterLocation, session.locationuri,
                                StringComparison.OrdinalIgnoreCase))
                            {
                                await _locationUriChangeService.UpdateLocationUriChange(session.locationuri)
                                    .ConfigureAwait(false);
                            }

                            tokenSource = "atp";
                        }
                    }
                    catch (Exception e)
                    {
                        this.Log().Error(e, "Unable to CreateOnDemandSession ");
                    }
                }

                CreateMetricsForTokens(tokenSource);

                if (_updateStatesManager.IsUpdateAvailable)
                {
                    _updateStatesManager.UpdateAvailable();
                }

                this.Log().Info($"AuthenticateState - RequiresLogin : {Context.AuthenticationDetails.RequiresLogin} " +
                                    $"AuthenticateState - IsFirstAuthentication : {Context.AuthenticationDetails.IsFirstAuthentication}");

                // Because && binds tighter than ||, this reads RequiresLogin ||
                // (IsFirstAuthentication && !KeepMeLoggedIn). For example, a first authentication
                // with KeepMeLoggedIn true and RequiresLogin false skips the login view.
                if (Context.AuthenticationDetails.RequiresLogin ||
                    Context.AuthenticationDetails.IsFirstAuthentication &&
                    !Context.AuthenticationDetails.KeepMeLoggedIn)
                {
                    this.GetOrCreateStartEventInfo(MetricsEvent.OnBoarding);
                    _plansProvider.Clear();

                    // After an update, the toolbar is closed and the tray menu and the update
                    // result view are shown before the login view appears.
                    if (_updateStatesManager.IsReturnedFromUpdate)
                    {
                        ToolbarManager.CloseToolbar();
                        ShowSysTrayMenu();
                        _updateStatesManager.ShowCompletedOrFailedView();
                    }

                    Locator.Current.GetService<INetworkEventsListener>()!.VerifyNetworkAvailability();
                    if (Context.NetworkConfig is null) return AppTriggers.NetworkConfigUnavailable;

                    // Results other than UnrecoverableFailure and Success fall through to the normal
                    // completion path below.
                    switch (await HasUserLoggedIn(cancellationToken).ConfigureAwait(false))
                    {
                        case AuthenticationDetails.AuthenticationCompleteResult.UnrecoverableFailure:
                            // A failure caused by cancellation is reported as an unexpected error
                            // rather than as a logout.
                            if (cancellationToken.IsCancellationRequested) return AppTriggers.UnexpectedErrorOccurred;
                            return AppTriggers.LogoutRequest;
                        case AuthenticationDetails.AuthenticationCompleteResult.Success:
                            // This path returns before CreateMetricEvents, so the post-login
                            // metric events are not started here.
                            return AppTriggers.NetworkConfigMigration;
                    }

                    this.Log().Info("User has LoggedIn");

                }

                // Reached when no login was needed, or when the login result was neither Success
                // nor UnrecoverableFailure.
                CreateMetricEvents();
                return AppTriggers.AuthenticationCompleted;
            }
            catch (Exception e)
            {
                this.Log().Error(e, "An error occured during AuthenticationState.");
                throw;
            }
        }

        /// <summary>
        /// For each of the DV, refresh and NAB tokens, an empty value logs a failure event and a
        /// present value logs an event carrying tokenSource, either local or atp.
        /// </summary>
        private void CreateMetricsForTokens(string tokenSource)
        {
            if (string.IsNullOrEmpty(Context.AuthenticationDetails.DvToken))
            {
                this.CreateSingleEventInfo(MetricsEvent.AccessToken, MetricsEventOperationResult.Failure,
                    (MetricsEventProperties.REASON, "Accesstoken is empty"));
            }
            else
            {
                this.CreateSingleEventInfo(MetricsEvent.AccessToken, (MetricsEventProperties.SOURCE, tokenSource));
            }

            if (string.IsNullOrEmpty(Context.AuthenticationDetails.RefreshToken))
            {
                this.CreateSingleEventInfo(MetricsEvent.RefreshToken, MetricsEventOperationResult.Failure,
                (MetricsEventProperties.REASON, "Refresh token is empty")); ;
            }
            else
            {
                this.CreateSingleEventInfo(MetricsEvent.RefreshToken, (MetricsEventProperties.REASON, tokenSource));
            }
            if (string.IsNullOrEmpty(Context.AuthenticationDetails.NabToken))
            {
                this.CreateSingleEventInfo(MetricsEvent.NabToken, MetricsEventOperationResult.Failure,
                    (MetricsEventProperties.REASON, "Nab token is empty"));
            }
            else
            {
                this.CreateSingleEventInfo(MetricsEvent.NabToken, (MetricsEventProperties.REASON, tokenSource));
            }
        }

        /// <summary>
        /// Starts the post-login steps event, plus start events for the load times of the terms,
        /// plan choice and email screens.
        /// </summary>
        private void CreateMetricEvents()
        {
            this.CreateStartEventInfo(MetricsEvent.PostLoginSteps);
            this.DeleteAndCreateStartEventInfo(MetricsEvent.TermsConditionsLoadtime);
            this.DeleteAndCreateStartEventInfo(MetricsEvent.OnboardingChoosePlanLoadtime);
            this.DeleteAndCreateStartEventInfo(MetricsEvent.EnterEmailNicknameLoadtime);
            this.DeleteAndCreateStartEventInfo(MetricsEvent.EnterEmailLoadtime);
        }

        /// <summary>
        /// Closes any open MasterViewModel conductor, shows SsoWebViewModel in it, and awaits the
        /// completion result from the authentication details with the cancellation token.
        /// </summary>
        private async Task<AuthenticationDetails.AuthenticationCompleteResult> HasUserLoggedIn(CancellationToken cancellationToken)
        {
            TryCloseConductor<MasterViewModel>();
            
            DisplayConductorViewFor<MasterViewModel, SsoWebViewModel>();
            var result = await Context.AuthenticationDetails!.GetAuthenticationCompleteAwaiter(cancellationToken).ConfigureAwait(false);
            // The details are stored whatever the result, including failure.
            Context.AuthenticationDetails.Store();
            return result;
        }

        /// <summary>
        /// Group 1 captures the scheme and host up to the next slash, and the trailing .* consumes
        /// the rest, so replacing with $1 leaves only that prefix.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex("(https?://[^/]*).*",
                             RegexOptions.Compiled);

    }
}
