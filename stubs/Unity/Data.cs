// Stand-in for the Unity engine: PlayerPrefs in a JSON file (path from the PLAYER_PREFS setting),
// JsonUtility handed on to System.Text.Json, and the clipboard as a string the host sets and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
    public static class PlayerPrefs {
        static Dictionary<string, JsonElement> values;
        static string loadedFrom;

        static string FilePath => Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? "playerprefs.json";

        static Dictionary<string, JsonElement> Values {
            get {
                if (values == null || loadedFrom != FilePath) {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(loadedFrom))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        /// <summary>
        /// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        static void Set(string key, object value) {
            Values[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v.GetString() : defaultValue;
    }

    public static class JsonUtility {
        /// <summary>
        /// System.Text.Json also writes public properties, which Unity's JsonUtility skips.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class GUIUtility {
        public static string systemCopyBuffer = "";
    }
}
