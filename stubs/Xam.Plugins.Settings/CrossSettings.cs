// Stand-in for Plugin.Settings.CrossSettings (Xam.Plugins.Settings package).
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// The settings store the program uses. Until one is set, a JSON store under the local
    /// application-data folder is created on first use.
    /// </summary>
    public static class CrossSettings
    {
        private static ISettings _current;

        public static ISettings Current
        {
            get => _current ??= new JsonFileSettings();
            set => _current = value;
        }
    }
}
