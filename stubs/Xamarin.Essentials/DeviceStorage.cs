// Stand-in for the storage behind Xamarin.Essentials Preferences and SecureStorage: both maps
// live in one JSON file in the data folder, read from disk on every read and saved on every write.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    internal static class DeviceStorage
    {
        private const string DataFolderVariable = "TELTEREX_DATA";
        private const string FileName = "device-storage.json";

        private static readonly object _lock = new object();

        // The file holds two separate maps, so a key in Preferences never shows up in SecureStorage.
        private class StorageFile
        {
            [JsonProperty("preferences")]
            public Dictionary<string, string> Preferences { get; set; } = new Dictionary<string, string>();

            [JsonProperty("secureStorage")]
            public Dictionary<string, string> SecureStorage { get; set; } = new Dictionary<string, string>();
        }

        public enum Store
        {
            Preferences,
            SecureStorage
        }

        // TELTEREX_DATA when set, otherwise ".telterex" under the user's home folder.
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(DataFolderVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".telterex");
                }
                return folder;
            }
        }

        public static string FilePath => Path.Combine(DataFolder, FileName);

        // A missing key gives null.
        public static string Get(Store store, string key)
        {
            CheckKey(key);
            lock (_lock)
            {
                return Map(Load(), store).TryGetValue(key, out var value) ? value : null;
            }
        }

        public static bool ContainsKey(Store store, string key)
        {
            CheckKey(key);
            lock (_lock)
            {
                return Map(Load(), store).ContainsKey(key);
            }
        }

        public static void Set(Store store, string key, string value)
        {
            CheckKey(key);
            lock (_lock)
            {
                var file = Load();
                Map(file, store)[key] = value;
                Save(file);
            }
        }

        // Returns whether the key was there.
        public static bool Remove(Store store, string key)
        {
            CheckKey(key);
            lock (_lock)
            {
                var file = Load();
                if (!Map(file, store).Remove(key))
                {
                    return false;
                }
                Save(file);
                return true;
            }
        }

        public static void Clear(Store store)
        {
            lock (_lock)
            {
                var file = Load();
                Map(file, store).Clear();
                Save(file);
            }
        }

        private static void CheckKey(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
        }

        private static Dictionary<string, string> Map(StorageFile file, Store store)
        {
            return store == Store.Preferences ? file.Preferences : file.SecureStorage;
        }

        private static StorageFile Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
            {
                return new StorageFile();
            }

            var text = File.ReadAllText(path);
            StorageFile file;
            try
            {
                file = JsonConvert.DeserializeObject<StorageFile>(text);
            }
            catch (JsonException e)
            {
                throw new InvalidDataException($"The device storage file {path} is not valid JSON.", e);
            }

            // An empty file, or one without a map, counts as empty maps.
            file = file ?? new StorageFile();
            file.Preferences = file.Preferences ?? new Dictionary<string, string>();
            file.SecureStorage = file.SecureStorage ?? new Dictionary<string, string>();
            return file;
        }

        // Writes a temporary file next to the real one and then swaps it in, so a reader never sees
        // half a file.
        private static void Save(StorageFile file)
        {
            Directory.CreateDirectory(DataFolder);

            var path = FilePath;
            var temporaryPath = path + ".tmp";
            File.WriteAllText(temporaryPath, JsonConvert.SerializeObject(file, Formatting.Indented));
            if (File.Exists(path))
            {
                File.Replace(temporaryPath, path, null);
            }
            else
            {
                File.Move(temporaryPath, path);
            }
        }
    }
}
