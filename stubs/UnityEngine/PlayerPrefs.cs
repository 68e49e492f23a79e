// Stand-in for the Unity engine: PlayerPrefs, kept in the file PlayerPrefs.txt of the data folder
// (Application.persistentDataPath) as a JSON object; every change is written at once.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Values().TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values()[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Values().TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values()[key] = value;
            Save();
        }

        private static string FilePath()
        {
            return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        }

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
                JsonObject json = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
                if (json == null)
                {
                    return;
                }
                foreach (KeyValuePair<string, JsonNode> pair in json)
                {
                    JsonValue value = pair.Value as JsonValue;
                    int number;
                    string text;
                    if (value != null && value.TryGetValue(out number))
                    {
                        values[pair.Key] = number;
                    }
                    else if (value != null && value.TryGetValue(out text))
                    {
                        values[pair.Key] = text;
                    }
                }
            }
            catch (JsonException)
            {
                Debug.LogWarning("PlayerPrefs: cannot read " + path);
            }
        }

        private static void Save()
        {
            JsonObject json = new JsonObject();
            foreach (KeyValuePair<string, object> pair in values)
            {
                json[pair.Key] = pair.Value is int ? JsonValue.Create((int)pair.Value) : JsonValue.Create((string)pair.Value);
            }
            File.WriteAllText(FilePath(), json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
