// Stand-in for UnityEngine's PlayerPrefs: a plain key/value file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's PlayerPrefs, this has no GetFloat, SetFloat, DeleteKey or DeleteAll, and
    /// values are kept in a text file rather than the platform's own preference store.
    /// </summary>
    public sealed class PlayerPrefs
    {
        // One line per key: kind (i or s), tab, key, tab, value; tabs, newlines and backslashes in key and value escaped.
        static Dictionary<string, object> s_Values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                if (Application.persistentDataPath != null && File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string key = Unescape(p[1]), v = Unescape(p[2]);
                        s_Values[key] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                    }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void Save()
        {
            if (s_Values == null || Application.persistentDataPath == null) return;
            var sb = new StringBuilder();
            foreach (var kv in s_Values)
            {
                string kind = kv.Value is int ? "i" : "s";
                sb.Append(kind).Append('\t').Append(Escape(kv.Key)).Append('\t')
                  .Append(Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))).Append('\n');
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }

        internal static void Forget() => s_Values = null;

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
