using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Where metrics go: the APM intake URL and its token. When the feature is switched on in the override
    /// config, its ApmUrl/ApmAuthToken values are used; otherwise (or when a value is empty) the app settings.
    /// </summary>
    public class ApmSettingsFeature : FeatureValue
    {
        private const string ApmUrlKey = "ApmUrl";
        private const string ApmAuthTokenKey = "ApmAuthToken";

        public ApmSettingsFeature(IFeatureValueProvider featureValueProvider)
            : base(featureValueProvider)
        {
        }

        public string ApmUrl()
        {
            return GetOverride(ApmUrlKey) ?? AppSettings.ApmUrl;
        }

        public string ApmAuthToken()
        {
            return GetOverride(ApmAuthTokenKey) ?? AppSettings.ApmAuthToken;
        }

        private string GetOverride(string key)
        {
            if (!FeatureValueProvider.IsAvailable || !IsEnabled)
                return null;
            var value = FeatureValueProvider.GetFeatureValue<string>(key);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
