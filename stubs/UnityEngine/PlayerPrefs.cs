// Stand-in for the Unity engine: PlayerPrefs, kept as a JSON object in the file PlayerPrefs.txt of the
// data folder (Application.persistentDataPath); every change is written at once.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        public static bool HasKey(string key) => Values().ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => Values().GetValueOrDefault(key) is int value ? value : defaultValue;

        public static string GetString(string key, string defaultValue) => Values().GetValueOrDefault(key) as string ?? defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        private static void Set(string key, object value)
        {
            Values()[key] = value;
            // Unity itself writes preferences to disk only on PlayerPrefs.Save or when the
            // application quits, while this stub serializes the whole dictionary and overwrites
            // the file on every SetInt or SetString call.
            File.WriteAllText(FilePath(), JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }

        private static string FilePath() => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, object> Values()
        {
            if (values == null)
            {
                Load();
            }
            return values;
        }

        // Reads the file again (Engine.Start); a missing or broken file gives no keys.
        internal static void Load()
        {
            values = new Dictionary<string, object>();
            string path = FilePath();
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
                {
                    if (pair.Value.ValueKind == JsonValueKind.String)
                    {
                        values[pair.Key] = pair.Value.GetString();
                    }
                    else if (pair.Value.ValueKind == JsonValueKind.Number && pair.Value.TryGetInt32(out int number))
                    {
                        values[pair.Key] = number;
                    }
                }
            }
            catch (JsonException)
            {
                Debug.LogWarning("PlayerPrefs: cannot read " + path);
            }
        }
    }
}
