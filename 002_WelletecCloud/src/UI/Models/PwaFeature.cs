using System;
using System.Reactive.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Splat;
using BetaFeatures = Welletec.Cloud.Abstractions.BetaFeatures;

namespace Welletec.Cloud.UI.Models;

/// <summary>
/// Decides whether the web app view may be shown and which address it loads, re-evaluating whenever
/// sign-in, onboarding, network config or plan changes.
/// </summary>
public class PwaFeature : FeatureValue
{
    public bool CanShowPwa
    {
        get => _canShowPwa;
        private set => this.RaiseAndSetIfChanged(ref _canShowPwa, value);
    }

    public bool IsPwaEnabled
    {
        get => _isPwaEnabled;
        private set => this.RaiseAndSetIfChanged(ref _isPwaEnabled, value);
    }

    /// <summary>
    ///     The PWA url is updated independently of the feature enabled.
    ///     The url is changed at runtime when polling the NetworkConfig service so we need to read it every
    ///     time it's needed instead of once at startup.
    /// </summary>
    public string PwaUrl { get; private set; }

    public string VZCloudWebPageUrl => _appDataContext.NetworkConfig.Carriers.VZCloudWebPageUrl;

    public PwaFeature(
        IFeatureValueProvider featureValueProvider,
        AppDataContext appDataContext,
        AppStatus appStatus,
        ClientStatus clientStatus,
        UserSettings userSettings)
        : base(featureValueProvider)
    {
        _appDataContext = appDataContext;
        _appStatus = appStatus;
        _clientStatus = clientStatus;
        _userSettings = userSettings;
        // WhenAnyValue fires once immediately with the current values, so the state is evaluated
        // during construction as well as on each later change.
        this.WhenAnyValue(x => x._appStatus.LoginStatus,
            x => x._userSettings.OnBoardingStatus,
            x => x._appDataContext.NetworkConfig,
            x => x._clientStatus.CurrentPlanInfo.IsContactsOnly,
            CheckPwaEnabled).Subscribe();

        // Runs the check again with the current beta flags, which WhenAnyValue above does not
        // observe.
        ApplyBetaFeatures(_clientStatus.BetaFeatures);
    }

    /// <summary>
    ///     Because the PWA Feature setting can be updated at runtime and the ContactsOnly state isn't reported
    ///     before the PWA feature is initialized we check it again when the BetaFeatures are loaded/updated.
    /// </summary>
    /// <param name="betaFeatures">by pass to the ClientStatus</param>
    public bool ApplyBetaFeatures(BetaFeatures betaFeatures)
    {
        return CheckPwaEnabled(_appStatus.LoginStatus,
            _userSettings.OnBoardingStatus,
            _appDataContext.NetworkConfig,
            betaFeatures,
            _clientStatus.CurrentPlanInfo.IsContactsOnly);
    }

    private bool CheckPwaEnabled(LoginStatus status,
        OnBoardingStatus onBoardingStatus,
        NetworkConfig networkConfig, bool isContactsOnly)
    {
        return CheckPwaEnabled(status, onBoardingStatus, networkConfig, _clientStatus.BetaFeatures, isContactsOnly);
    }

    private bool CheckPwaEnabled(LoginStatus status, OnBoardingStatus onBoardingStatus,
        NetworkConfig networkConfig, BetaFeatures betaFeatures, bool isContactsOnly)
    {
        // When the provider is available its flag wins outright; beta flags and the carrier config
        // are used only as the fallback.
        var isFeatureEnabled = FeatureValueProvider.IsAvailable
            ? IsEnabled
            : betaFeatures.HasFlag(BetaFeatures.PWA) || networkConfig?.Carriers?.IsPwaEnabled == true;

        // Visibility ignores the feature flag: a signed-in, onboarded user without a contacts-only
        // plan can see the entry point even while the feature is off.
        CanShowPwa = !status.IsLoggedOut && !isContactsOnly && onBoardingStatus.IsCompleted();

        // Treats both null and empty as missing; without a location URI the feature stays off even
        // when every other condition holds.
        var hasLocationUri = _appDataContext.AuthenticationDetails?.LocationUri != null &&
                             _appDataContext.AuthenticationDetails?.LocationUri != "";

        if (CanShowPwa && isFeatureEnabled && !hasLocationUri)
            this.Log().Info("Disabling PWA due to missing location URI.");

        var newIsPwaEnabled = CanShowPwa && isFeatureEnabled && hasLocationUri;

        if (newIsPwaEnabled != IsPwaEnabled) IsPwaEnabled = newIsPwaEnabled;

        // A non-empty provider value overrides the carrier address; otherwise the address comes
        // from the current network config, or null if none is loaded.
        var pwaUrlKey = FeatureValueProvider.GetFeatureValue<string>(PWA_URL_KEY);

        PwaUrl = string.IsNullOrEmpty(pwaUrlKey) ? _appDataContext.NetworkConfig?.Carriers?.PwaUrl : pwaUrlKey;

        return newIsPwaEnabled;
    }
    
    private const string PWA_URL_KEY = "PwaUrl";
    
    private readonly AppDataContext _appDataContext;
    private readonly AppStatus _appStatus;
    private readonly ClientStatus _clientStatus;
    private readonly UserSettings _userSettings;
    private bool _canShowPwa;
    private bool _isPwaEnabled;
}
