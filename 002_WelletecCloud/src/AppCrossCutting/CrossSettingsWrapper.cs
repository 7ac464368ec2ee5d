using Plugin.Settings.Abstractions;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// The settings of one consumer <typeparamref name="T"/>: forwards to the shared settings and,
    /// when a storage name is given, keeps the consumer's keys apart under that name.
    /// </summary>
    public class CrossSettingsWrapper<T> : ISettings
    {
        private readonly ISettings _settings;
        private readonly string _name;

        public CrossSettingsWrapper(ISettings settings, string name = null)
        {
            _settings = settings;
            _name = name;
        }

        public TValue GetValueOrDefault<TValue>(string key, TValue defaultValue)
        {
            return _settings.GetValueOrDefault(Key(key, _name), defaultValue);
        }

        public TValue GetValueOrDefault<TValue>(string key, TValue defaultValue, string fileName)
        {
            return _settings.GetValueOrDefault(Key(key, fileName ?? _name), defaultValue);
        }

        public bool AddOrUpdateValue<TValue>(string key, TValue value)
        {
            return AddOrUpdateValue(key, value, null);
        }

        public bool AddOrUpdateValue<TValue>(string key, TValue value, string fileName)
        {
            var fullKey = Key(key, fileName ?? _name);
            var changed = !_settings.Contains(fullKey) || !Equals(_settings.GetValueOrDefault(fullKey, default(TValue)), value);
            _settings.AddOrUpdateValue(fullKey, value);
            return changed;
        }

        public void Remove(string key)
        {
            _settings.Remove(Key(key, _name));
        }

        public void Remove(string key, string fileName)
        {
            _settings.Remove(Key(key, fileName ?? _name));
        }

        public bool Contains(string key)
        {
            return _settings.Contains(Key(key, _name));
        }

        public bool Contains(string key, string fileName)
        {
            return _settings.Contains(Key(key, fileName ?? _name));
        }

        private static string Key(string key, string name)
        {
            return string.IsNullOrEmpty(name) ? key : $"{name}.{key}";
        }
    }
}
