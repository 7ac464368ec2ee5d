using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;
using Splat;
using Welletec.CrossSolution;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The application's settings store: key/value pairs kept in a JSON file under the application
    /// data folder, one file per storage name (the default one when no name is given). Every write
    /// saves the file.
    /// </summary>
    public class SettingsImplementation : ISettings, IEnableLogger
    {
        private const string DefaultFileName = "settings";

        private readonly object _lock = new object();
        private readonly string _folder;
        private readonly Dictionary<string, JObject> _files = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);

        public SettingsImplementation()
            : this(Path.Combine(CrossSolutionSettings.AppDataPath, "Settings"))
        {
        }

        public SettingsImplementation(string folder)
        {
            _folder = folder;
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            return GetValueOrDefault(key, defaultValue, null);
        }

        public T GetValueOrDefault<T>(string key, T defaultValue, string fileName)
        {
            lock (_lock)
            {
                var token = Load(fileName)[key];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return defaultValue;
                }

                try
                {
                    return token.ToObject<T>();
                }
                catch (Exception exception) when (exception is JsonException || exception is ArgumentException || exception is FormatException || exception is InvalidCastException)
                {
                    this.Log().Warn(exception, $"Setting {key} could not be read as {typeof(T).Name}.");
                    return defaultValue;
                }
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            return AddOrUpdateValue(key, value, null);
        }

        public bool AddOrUpdateValue<T>(string key, T value, string fileName)
        {
            lock (_lock)
            {
                var settings = Load(fileName);
                var token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                if (JToken.DeepEquals(settings[key], token))
                {
                    return false;
                }

                settings[key] = token;
                Save(fileName, settings);
                return true;
            }
        }

        public void Remove(string key)
        {
            Remove(key, null);
        }

        public void Remove(string key, string fileName)
        {
            lock (_lock)
            {
                var settings = Load(fileName);
                if (settings.Remove(key))
                {
                    Save(fileName, settings);
                }
            }
        }

        public bool Contains(string key)
        {
            return Contains(key, null);
        }

        public bool Contains(string key, string fileName)
        {
            lock (_lock)
            {
                return Load(fileName).ContainsKey(key);
            }
        }

        private string GetPath(string fileName)
        {
            return Path.Combine(_folder, (string.IsNullOrEmpty(fileName) ? DefaultFileName : fileName) + ".json");
        }

        private JObject Load(string fileName)
        {
            var path = GetPath(fileName);
            if (_files.TryGetValue(path, out var settings))
            {
                return settings;
            }

            settings = new JObject();
            try
            {
                if (File.Exists(path))
                {
                    settings = JObject.Parse(File.ReadAllText(path));
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is JsonException)
            {
                this.Log().Error(exception, $"Settings file {path} could not be read; starting empty.");
            }

            _files[path] = settings;
            return settings;
        }

        private void Save(string fileName, JObject settings)
        {
            var path = GetPath(fileName);
            try
            {
                Directory.CreateDirectory(_folder);
                var temporaryPath = path + ".tmp";
                File.WriteAllText(temporaryPath, settings.ToString(Formatting.Indented));
                File.Move(temporaryPath, path, true);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                this.Log().Error(exception, $"Settings file {path} could not be written.");
            }
        }
    }
}
