// Stand-in for the PreviewLabs.PlayerPrefs replacement library (not its code): a real key-value store
// kept in memory and written to PreviewLabs.PlayerPrefs.json under Application.persistentDataPath by
// Save(). Ints, floats, strings and bools are kept with their type.
using UnityEngine;

namespace PreviewLabs
{
    public static class PlayerPrefs
    {
        static readonly PrefsFile file = new PrefsFile("PreviewLabs.PlayerPrefs.json");

        internal static void Reload() { file.Reload(); }

        /// <summary>Writes every value to the file.</summary>
        public static void Save() { file.Save(); }

        public static bool HasKey(string key) { return file.Values.ContainsKey(key); }

        public static void DeleteKey(string key) { file.Values.Remove(key); }

        public static int GetInt(string key) { return file.GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return file.GetInt(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return file.GetFloat(key, defaultValue); }
        public static string GetString(string key) { return file.GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return file.GetString(key, defaultValue); }
        public static bool GetBool(string key, bool defaultValue)
        {
            return file.Values.TryGetValue(key, out object v) && v is bool b ? b : defaultValue;
        }

        public static void SetInt(string key, int value) { file.Values[key] = value; }
        public static void SetFloat(string key, float value) { file.Values[key] = (double)value; }
        public static void SetString(string key, string value) { file.Values[key] = value; }
        public static void SetBool(string key, bool value) { file.Values[key] = value; }
    }
}
