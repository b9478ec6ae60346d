// Unity engine stand-in: PlayerPrefs kept in a file (PlayerPrefs.txt) under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string s_File;

        static Dictionary<string, object> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (s_File != file) Load();
                return s_Values;
            }
        }

        internal static void Load()
        {
            s_File = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
            s_Values = new Dictionary<string, object>();
            if (!File.Exists(s_File)) return;
            foreach (var line in File.ReadAllLines(s_File))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3) continue;
                var key = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));
                if (parts[1] == "i") s_Values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                else if (parts[1] == "f") s_Values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                else s_Values[key] = Encoding.UTF8.GetString(Convert.FromBase64String(parts[2]));
            }
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Values)
            {
                sb.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(kv.Key))).Append('\t');
                if (kv.Value is int) sb.Append("i\t").Append(((int)kv.Value).ToString(CultureInfo.InvariantCulture));
                else if (kv.Value is float) sb.Append("f\t").Append(((float)kv.Value).ToString("R", CultureInfo.InvariantCulture));
                else sb.Append("s\t").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes((string)kv.Value)));
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(s_File));
            File.WriteAllText(s_File, sb.ToString());
        }

        /// Writes the values to the file, as Save.
        public static void Flush() { Save(); }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        /// Kept as the int 1 / 0.
        public static void SetBool(string key, bool value) { SetInt(key, value ? 1 : 0); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        /// <summary>
        /// Unity's PlayerPrefs has no bool methods; here a bool is read back from the stored int,
        /// and any nonzero int counts as true.
        /// </summary>
        public static bool GetBool(string key) { return GetBool(key, false); }
        public static bool GetBool(string key, bool defaultValue) { return GetInt(key, defaultValue ? 1 : 0) != 0; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
    }
}
