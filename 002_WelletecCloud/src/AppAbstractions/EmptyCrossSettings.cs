using Plugin.Settings.Abstractions;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Settings that keep nothing: every read gives the default value, every write is dropped.
    /// </summary>
    public class EmptyCrossSettings : ISettings
    {
        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            return defaultValue;
        }

        public T GetValueOrDefault<T>(string key, T defaultValue, string fileName)
        {
            return defaultValue;
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            return false;
        }

        public bool AddOrUpdateValue<T>(string key, T value, string fileName)
        {
            return false;
        }

        public void Remove(string key)
        {
        }

        public void Remove(string key, string fileName)
        {
        }

        public bool Contains(string key)
        {
            return false;
        }

        public bool Contains(string key, string fileName)
        {
            return false;
        }
    }
}
