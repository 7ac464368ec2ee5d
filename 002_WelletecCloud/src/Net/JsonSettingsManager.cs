using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Splat;

namespace Welletec.Cloud.Net
{
    /// <summary>
    /// Keeps each settings object as one section, named after its type, of settings.json in the
    /// app-data folder.
    /// </summary>
    public static class JsonSettingsManager
    {
        private static readonly object Lock = new object();

        private static string FilePath => Path.Combine(CrossSolution.CrossSolutionSettings.AppDataPath, "settings.json");

        public static bool SettingsExist()
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// The saved section of <paramref name="type"/>, or a new instance when none is saved.
        /// </summary>
        public static object LoadSettings(Type type)
        {
            lock (Lock)
            {
                var section = ReadAll()[type.Name];
                return section == null ? Activator.CreateInstance(type) : section.ToObject(type);
            }
        }

        public static void SaveSettings(object settings)
        {
            lock (Lock)
            {
                var all = ReadAll();
                all[settings.GetType().Name] = JObject.FromObject(settings);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                var temp = FilePath + ".tmp";
                File.WriteAllText(temp, all.ToString(Formatting.Indented));
                File.Move(temp, FilePath, true);
            }
        }

        private static JObject ReadAll()
        {
            if (!File.Exists(FilePath))
            {
                return new JObject();
            }
            try
            {
                return JObject.Parse(File.ReadAllText(FilePath));
            }
            catch (JsonException ex)
            {
                LogHost.Default.Error(ex, "Settings file unreadable, starting from defaults");
                return new JObject();
            }
        }
    }
}
