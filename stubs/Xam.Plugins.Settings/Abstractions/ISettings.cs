// Stand-in for Plugin.Settings.Abstractions.ISettings (Xam.Plugins.Settings package).
namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Values stored by key. A file name picks a separate store; null means the default one.
    /// </summary>
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue, string fileName = null);

        bool AddOrUpdateValue<T>(string key, T value, string fileName = null);

        void Remove(string key, string fileName = null);

        bool Contains(string key, string fileName = null);
    }
}
