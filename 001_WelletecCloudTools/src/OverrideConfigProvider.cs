using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Tools
{
    /// <summary>
    /// Feature values taken from the override config, keyed by property name.
    /// </summary>
    public class OverrideConfigProvider : IFeatureValueProvider
    {
        private Dictionary<string, object> _enabledFeatures = new Dictionary<string, object>();

        public OverrideConfigProvider(ICryptoProvider cryptoProvider)
        {
            var overrideConfigStorage = new OverrideConfigStorage(cryptoProvider);
            // Keys come only from a decrypted config: without one no key is present, so every
            // caller's own fallback applies.
            var isDeploy = overrideConfigStorage.TryDecryptConfig(out OverrideConfig config);
            IsAvailable = isDeploy;
            if (!isDeploy)
            {
                return;
            }

            foreach (PropertyInfo prop in config.GetType().GetProperties())
            {
                // Add throws on a duplicate name, but property names of one type are unique.
                _enabledFeatures.Add(prop.Name, prop.GetValue(config, null));
            }
        }

        /// <summary>
        /// True only when the override file was decrypted; until then no value is overridden.
        /// </summary>
        public bool IsAvailable { get; }

        public T GetFeatureValue<T>(string featureName)
        {
            return GetFeatureValue(featureName, default(T));
        }

        public T GetFeatureValue<T>(string featureName, T defaultValue)
        {
            // The cast throws InvalidCastException when T differs from the stored type, e.g.
            // asking for string on an int property.
            return _enabledFeatures.TryGetValue(featureName, out object value) ? (T)value : defaultValue;
        }

        public IReadOnlyDictionary<string, object> Features
        {
            get
            {
                return new ReadOnlyDictionary<string, object>(_enabledFeatures);
            }
        }
    }
}
