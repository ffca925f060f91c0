// Stand-in for the Unity engine: PlayerPrefs, one file under the data folder (loaded at first use, written on Save and on quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, int> s_values;
        static string FilePath => Path.Combine(Host.DataPath, "playerprefs.txt");

        // One entry a line: the key (URI-escaped), a tab, the value.
        static Dictionary<string, int> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, int>();
                if (File.Exists(FilePath))
                    foreach (var parts in File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Where(p => p.Length == 2))
                        s_values[Uri.UnescapeDataString(parts[0])] = int.Parse(parts[1], CultureInfo.InvariantCulture);
                return s_values;
            }
        }

        internal static void Unload() => s_values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? v : defaultValue;

        public static void Save() =>
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + p.Value.ToString(CultureInfo.InvariantCulture)));
    }
}
