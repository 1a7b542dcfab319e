// Stand-in for UnityEngine.PlayerPrefs: typed keys in memory, kept in a file when the host names one. Plain code, not the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        private static string _file;

        /// <summary>
        /// Keeps the preferences in the given file (read now, written on each change); null keeps them in memory
        /// only, empty.
        /// </summary>
        internal static void Use(string file)
        {
            _file = file;
            Values.Clear();
            if (file == null || !File.Exists(file))
            {
                return;
            }

            foreach (var line in File.ReadAllLines(file))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }

                var key = Unescape(parts[1]);
                Values[key] = parts[0] switch
                {
                    "int" => int.Parse(parts[2], CultureInfo.InvariantCulture),
                    "float" => float.Parse(parts[2], CultureInfo.InvariantCulture),
                    _ => Unescape(parts[2])
                };
            }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

        private static string Unescape(string s) =>
            s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");

        public static void Save()
        {
            if (_file == null)
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
            File.WriteAllLines(_file, Values.Select(pair => pair.Value switch
            {
                int i => "int\t" + Escape(pair.Key) + "\t" + i.ToString(CultureInfo.InvariantCulture),
                float f => "float\t" + Escape(pair.Key) + "\t" + f.ToString("R", CultureInfo.InvariantCulture),
                _ => "string\t" + Escape(pair.Key) + "\t" + Escape((string)pair.Value)
            }));
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }

    public static partial class EngineHost
    {
        /// <summary>Keeps PlayerPrefs in this file between runs (the example does; tests keep them in memory).</summary>
        public static void UsePreferencesFile(string file) => PlayerPrefs.Use(file);
    }
}
