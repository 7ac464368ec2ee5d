using System.Linq;

namespace Welletec.Cloud.Abstractions
{
    public static class FeatureValueProviderExtensions
    {
        /// <summary>
        /// The features as (name, value) pairs, as metrics events take their properties.
        /// </summary>
        public static (string, object)[] ToPropertiesArray(this IFeatureValueProvider featureValueProvider)
        {
            return featureValueProvider.Features?.Select(f => (f.Key, f.Value)).ToArray() ?? new (string, object)[0];
        }
    }
}
