// Stand-in for Unity's PlayerPrefs (UnityEngine): string values kept in Engine.PrefsFolder/prefs.txt, one escaped key=value a line.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Loads the file lazily into a dictionary, reloading it when the resolved path changes, and
    /// rewrites every pair on each save.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _Values;
        private static string _LoadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Engine.PrefsFolder ?? Directory.GetCurrentDirectory(), "prefs.txt"); }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (_Values == null || _LoadedFrom != path)
                {
                    _Values = new Dictionary<string, string>();
                    _LoadedFrom = path;
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0)
                            {
                                _Values[Unescape(line.Substring(0, eq))] = Unescape(line.Substring(eq + 1));
                            }
                        }
                    }
                }
                return _Values;
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");
        }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'e' ? '=' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Writes the file on every call, whereas Unity keeps the change in memory until Save
            // or quit.
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values)
            {
                lines.Add(Escape(pair.Key) + "=" + Escape(pair.Value));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, lines);
        }
    }
}
