/*
 * Keeps the client's beta-feature flags in step with the account properties returned by the
 * account API. Init fetches them once right away and then again every six hours through an Rx
 * timer, whose subscription is kept in _timerObservable. Each fetch does nothing while login is
 * required. On a successful response it stores the flags in ClientStatus and passes them to the
 * PWA, backtrack, plan-selection and user-management features. It also records the APM token and
 * copies the numeric flag value into ClientInfo. Unsuccessful responses and exceptions are only
 * logged, so the previous values stay in place.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.SharedModel.Services
{
    public class BetaService : IEnableLogger
    {
        private readonly AppDataContext _appDataContext;
        private readonly IAccountApi _nabClient;
        private readonly ClientStatus _clientStatus;
        private readonly ToolbarFeature _toolbarFeature;
        private readonly PwaFeature _pwaFeature;
        private readonly BacktrackFeature _backtrackFeature;
        private readonly PlanSelectionFeature _planSelectionFeature;
        private readonly UserManagementFeature _userManagementFeature;
        private IDisposable _timerObservable;
        
        public BetaService(AppDataContext appDataContext, 
            IAccountApi nabClient, 
            ClientStatus clientStatus,
            ToolbarFeature toolbarFeature,
            PwaFeature pwaFeature,
            BacktrackFeature backtrackFeature,
            PlanSelectionFeature planSelectionFeature,
            UserManagementFeature userManagementFeature)
        {
            _appDataContext = appDataContext;
            _nabClient = nabClient;
            _clientStatus = clientStatus;
            _toolbarFeature = toolbarFeature;
            _pwaFeature = pwaFeature;
            _backtrackFeature = backtrackFeature;
            _planSelectionFeature = planSelectionFeature;
            _userManagementFeature = userManagementFeature;
        }

        /// <summary>
        /// The timer's first tick comes six hours after subscription, because the due time equals
        /// the period, so the direct call covers startup. FetchAccountProperties is async void, so
        /// Init returns at its first await and does not wait for the result.
        /// </summary>
        public void Init()
        {
            FetchAccountProperties();

            // Set to 6 hours interval
            _timerObservable = Observable
                    .Timer(TimeSpan.FromHours(6), TimeSpan.FromHours(6))
                    .Subscribe(x => FetchAccountProperties());
        }

        /// <summary>
        /// Fetch Beta feature
        /// </summary>
        private async void FetchAccountProperties()
        {
            // A skipped fetch is not retried on its own; the next timer tick tries again.
            if (_appDataContext.AuthenticationDetails.RequiresLogin)
            {
                return;
            }

            // The app-wide token cancels the request on shutdown, and the resulting cancellation
            // exception ends up in the catch below.
            var ct = _appDataContext.AppCancellationToken;
            try
            {
                var accountProperties = await _nabClient.GetAccountPropertiesAsync(ct).ConfigureAwait(false);
                if (accountProperties.IsSuccessful)
                {
                    // ClientStatus is set first so that every feature reads the value as
                    // ClientStatus stores it, not the raw response field.
                    _clientStatus.SetBetaFeatures(accountProperties.BetaFeature);
                    _pwaFeature.ApplyBetaFeatures(_clientStatus.BetaFeatures); 
                    _backtrackFeature.ApplyBetaFeatures(_clientStatus.BetaFeatures);
                    _planSelectionFeature.ApplyBetaFeatures(_clientStatus.BetaFeatures);
                    _userManagementFeature.ApplyBetaFeatures(_clientStatus.BetaFeatures);

                    // Set ApmAuthToken to ClientStatus
                    _clientStatus.ApmKey = accountProperties.ApmAuthToken;

                    // Add BetaValue in ClientInfo
                    _appDataContext.ClientInfo.BetaFeaturesValue = (int)_clientStatus.BetaFeatures;
                    
                    this.Log().Info($"Beta feature value " +
                                    $" {_appDataContext.ClientInfo.BetaFeaturesValue}");
                    return;
                }

                // Reached only for an unsuccessful response; flags, APM key and ClientInfo keep
                // their earlier values.
                this.Log().Info("No value set for Beta");
            }
            catch (Exception e)
            {
                this.Log().Error(e, 
                    "Exception occurred while fetching accountProperties from NAB within Beta service.");
            }
        }
    }
}
