// Stand-in for the file-backed settings implementation of the Xam.Plugins.Settings package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Keeps each store in "&lt;Folder&gt;/&lt;fileName&gt;.json" ("Settings.json" for the default
    /// store). Every change is written to disk at once.
    /// </summary>
    public class JsonFileSettings : ISettings
    {
        private const string DefaultFileName = "Settings";
        private readonly object _lock = new object();
        private readonly Dictionary<string, JsonObject> _stores = new Dictionary<string, JsonObject>();

        public JsonFileSettings()
            : this(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
        {
        }

        public JsonFileSettings(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }

        public T GetValueOrDefault<T>(string key, T defaultValue, string fileName = null)
        {
            lock (_lock)
            {
                var node = Load(fileName)[key];
                return node == null ? defaultValue : node.Deserialize<T>();
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value, string fileName = null)
        {
            lock (_lock)
            {
                var store = Load(fileName);
                var node = JsonSerializer.SerializeToNode(value);
                if (store.ContainsKey(key) && JsonNode.DeepEquals(store[key], node))
                {
                    return false;
                }

                store[key] = node;
                Save(fileName, store);
                return true;
            }
        }

        public void Remove(string key, string fileName = null)
        {
            lock (_lock)
            {
                var store = Load(fileName);
                if (store.Remove(key))
                {
                    Save(fileName, store);
                }
            }
        }

        public bool Contains(string key, string fileName = null)
        {
            lock (_lock)
            {
                return Load(fileName).ContainsKey(key);
            }
        }

        private string PathOf(string fileName)
        {
            return Path.Combine(Folder, (string.IsNullOrEmpty(fileName) ? DefaultFileName : fileName) + ".json");
        }

        private JsonObject Load(string fileName)
        {
            var path = PathOf(fileName);
            if (!_stores.TryGetValue(path, out var store))
            {
                store = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))?.AsObject() ?? new JsonObject() : new JsonObject();
                _stores[path] = store;
            }

            return store;
        }

        private void Save(string fileName, JsonObject store)
        {
            var path = PathOf(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, store.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
