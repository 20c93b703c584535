// Stand-in for Unity's EditorPrefs and EditorUtility.DisplayDialog (UnityEditor): preferences kept in <project>/Library/EditorPrefs.json; dialogs printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEditor
{
    public static class EditorPrefs
    {
        sealed class Store
        {
            public Dictionary<string, bool> Bools { get; set; } = new Dictionary<string, bool>();
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string storePath;

        // Read once per project folder, written on every change.
        static Store Current
        {
            get
            {
                // Unity keeps editor preferences per user, shared by all projects; this stub keeps
                // one file per project.
                var path = Path.Combine(AssetDatabase.ProjectFolder, "Library", "EditorPrefs.json");
                if (store != null && path == storePath) return store;
                storePath = path;
                store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                return store;
            }
        }

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(storePath));
            File.WriteAllText(storePath, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
        }

        static void Set<T>(Func<Store, Dictionary<string, T>> kind, string key, T value)
        {
            Remove(key);
            kind(Current)[key] = value;
            Save();
        }

        static T Get<T>(Func<Store, Dictionary<string, T>> kind, string key, T defaultValue) =>
            kind(Current).TryGetValue(key, out var value) ? value : defaultValue;

        static bool Remove(string key) => Current.Bools.Remove(key) | Current.Ints.Remove(key) | Current.Strings.Remove(key);

        public static bool GetBool(string key, bool defaultValue = false) => Get(s => s.Bools, key, defaultValue);
        public static void SetBool(string key, bool value) => Set(s => s.Bools, key, value);
        public static int GetInt(string key, int defaultValue = 0) => Get(s => s.Ints, key, defaultValue);
        public static void SetInt(string key, int value) => Set(s => s.Ints, key, value);
        public static string GetString(string key, string defaultValue = "") => Get(s => s.Strings, key, defaultValue);
        public static void SetString(string key, string value) => Set(s => s.Strings, key, value);
        public static bool HasKey(string key) => Current.Bools.ContainsKey(key) || Current.Ints.ContainsKey(key) || Current.Strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Remove(key)) Save();
        }
    }

    public static class EditorUtility
    {
        // Prints the dialog and answers with its ok button.
        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            Console.WriteLine($"[Dialog] {title}\n{message}\n[{ok}]" + (string.IsNullOrEmpty(cancel) ? "" : $" [{cancel}]"));
            // Always the ok answer; Unity waits for the user and gives false on cancel.
            return true;
        }
    }
}
