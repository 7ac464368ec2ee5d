using System.Collections.Generic;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Feature switches and values, keyed by feature name.
    /// </summary>
    public interface IFeatureValueProvider
    {
        bool IsAvailable { get; }

        IReadOnlyDictionary<string, object> Features { get; }

        T GetFeatureValue<T>(string featureName);

        T GetFeatureValue<T>(string featureName, T defaultValue);
    }
}
