// Stand-in for UnityEngine.PlayerPrefs: a real key-value store, saved to PlayerPrefs.txt under
// Application.persistentDataPath (one line a key: key, tab, type letter, tab, value).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string _loadedPath;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null || _loadedPath != FilePath)
                {
                    _loadedPath = FilePath;
                    _values = File.Exists(FilePath)
                        ? File.ReadAllLines(FilePath).Select(line => line.Split('\t', 2)).ToDictionary(cells => cells[0], cells => cells[1])
                        : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var value) && value[0] == 'f' ? float.Parse(value.Substring(2), CultureInfo.InvariantCulture) : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var value) && value[0] == 'i' ? int.Parse(value.Substring(2), CultureInfo.InvariantCulture) : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var value) && value[0] == 's' ? Unescape(value.Substring(2)) : defaultValue;

        public static void SetFloat(string key, float value) => Values[key] = "f\t" + value.ToString("R", CultureInfo.InvariantCulture);
        public static void SetInt(string key, int value) => Values[key] = "i\t" + value.ToString(CultureInfo.InvariantCulture);
        public static void SetString(string key, string value) => Values[key] = "s\t" + Escape(value);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        /// <summary>
        /// Only this call writes the file; Unity also writes the preferences to disk by itself when
        /// the application quits, which this stub never does.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(pair => pair.Key + "\t" + pair.Value));
        }

        private static string Escape(string value) => value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string value) =>
            System.Text.RegularExpressions.Regex.Replace(value, @"\\(.)", match => match.Groups[1].Value == "n" ? "\n" : match.Groups[1].Value == "r" ? "\r" : match.Groups[1].Value);
    }
}
