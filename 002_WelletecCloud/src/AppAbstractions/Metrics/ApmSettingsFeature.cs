using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.CrossSolution;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Where metrics go: the APM intake URL and its token. When the feature is switched on in the override
    /// config, its ApmUrl/ApmAuthToken values are used; otherwise (or when a value is empty) those of the
    /// network configuration's carriers, or of the global settings saved from it before one is loaded.
    /// </summary>
    public class ApmSettingsFeature : FeatureValue
    {
        private const string ApmUrlKey = "ApmUrl";
        private const string ApmAuthTokenKey = "ApmAuthToken";
        private readonly AppDataContext _appDataContext;

        public ApmSettingsFeature(IFeatureValueProvider featureValueProvider, AppDataContext appDataContext)
            : base(featureValueProvider)
        {
            _appDataContext = appDataContext;
        }

        public string ApmUrl()
        {
            var carriers = _appDataContext.NetworkConfig?.Carriers;
            return GetOverride(ApmUrlKey) ?? (CrossSolutionSettings.IsStaging
                ? carriers?.StagingApmUrl ?? GlobalSettings.StagingApmUrl
                : carriers?.ApmUrl ?? GlobalSettings.ApmUrl);
        }

        public string ApmAuthToken()
        {
            var carriers = _appDataContext.NetworkConfig?.Carriers;
            return GetOverride(ApmAuthTokenKey) ?? (CrossSolutionSettings.IsStaging
                ? carriers?.StagingApmAuthToken ?? GlobalSettings.StagingApmAuthToken
                : carriers?.ApmAuthToken ?? GlobalSettings.ApmAuthToken);
        }

        private static JsonGlobalNCSettings GlobalSettings =>
            (JsonGlobalNCSettings)JsonSettingsManager.LoadSettings(typeof(JsonGlobalNCSettings));

        private string GetOverride(string key)
        {
            if (!FeatureValueProvider.IsAvailable || !IsEnabled)
                return null;
            var value = FeatureValueProvider.GetFeatureValue<string>(key);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
