// Stand-in for the Unity engine: UnityEngine.PlayerPrefs, a real key-value store kept in
// UnityPlayerPrefs.json under Application.persistentDataPath; every change is written at once.
// PrefsFile is the file-backed store it shares with the PreviewLabs stand-in.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly PrefsFile file = new PrefsFile("UnityPlayerPrefs.json");

        internal static void Reload() { file.Reload(); }

        static void Set(string key, object value)
        {
            file.Values[key] = value;
            file.Save();
        }

        public static int GetInt(string key, int defaultValue = 0) { return file.GetInt(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return file.GetString(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static bool HasKey(string key) { return file.Values.ContainsKey(key); }
    }

    // Values keep their type: ints, floats (as doubles), strings and bools.
    internal class PrefsFile
    {
        readonly string fileName;
        Dictionary<string, object> values;

        internal PrefsFile(string fileName) { this.fileName = fileName; }

        string FilePath { get { return Path.Combine(Application.persistentDataPath, fileName); } }

        internal void Reload() { values = null; }

        internal Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        internal void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }

        internal int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out object v) && (v is long || v is int) ? System.Convert.ToInt32(v) : defaultValue;
        }

        internal float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out object v) && (v is double || v is float) ? System.Convert.ToSingle(v) : defaultValue;
        }

        internal string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }
    }
}
