// Part of the stand-in only (no such class in the real COMMIF SDK): reads the simulated bench file
// that says which hearing aids, programmer boxes, NOAHlink, charger and USB devices are attached.
// The file is EPI_BENCH if that environment variable is set, else bench.ini next to the program.
// Format: "key=value" lines; "#" starts a comment. The file is read again whenever its path or its
// write time changes, so a test can switch benches between calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SoundDesign.COMMIFNet
{
    public static class Bench
    {
        private static readonly object sync = new object();
        private static Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static string loadedPath;
        private static DateTime loadedTime;

        /// <summary>The bench file in use.</summary>
        public static string FilePath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("EPI_BENCH");
                return string.IsNullOrEmpty(env) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bench.ini") : env;
            }
        }

        /// <summary>Reads the bench file again. A missing file gives an empty bench.</summary>
        public static void Reload()
        {
            lock (sync)
            {
                string path = FilePath;
                Dictionary<string, string> v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                DateTime t = DateTime.MinValue;
                if (File.Exists(path))
                {
                    t = File.GetLastWriteTimeUtc(path);
                    foreach (string raw in File.ReadAllLines(path))
                    {
                        string line = raw;
                        int hash = line.IndexOf('#');
                        if (hash >= 0) line = line.Substring(0, hash);
                        int eq = line.IndexOf('=');
                        if (eq <= 0) continue;
                        v[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
                values = v;
                loadedPath = path;
                loadedTime = t;
            }
        }

        private static Dictionary<string, string> Current()
        {
            lock (sync)
            {
                string path = FilePath;
                DateTime t = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
                if (path != loadedPath || t != loadedTime) Reload();
                return values;
            }
        }

        public static string Get(string key, string def = null)
        {
            string s;
            return Current().TryGetValue(key, out s) && s.Length > 0 ? s : def;
        }

        /// <summary>Decimal, or hexadecimal with a 0x prefix.</summary>
        public static long GetLong(string key, long def)
        {
            string s = Get(key);
            if (s == null) return def;
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return long.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return long.Parse(s, CultureInfo.InvariantCulture);
        }

        public static int GetInt(string key, int def) { return (int)GetLong(key, def); }

        public static double GetDouble(string key, double def)
        {
            string s = Get(key);
            return s == null ? def : double.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>yes/true/on/1 are true; no/false/off/0 are false.</summary>
        public static bool GetBool(string key, bool def)
        {
            string s = Get(key);
            if (s == null) return def;
            s = s.ToLowerInvariant();
            return s == "yes" || s == "true" || s == "on" || s == "1";
        }

        /// <summary>All keys starting with prefix, sorted by name.</summary>
        public static List<string> Keys(string prefix)
        {
            List<string> keys = new List<string>();
            foreach (string k in Current().Keys)
                if (k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) keys.Add(k);
            keys.Sort(StringComparer.OrdinalIgnoreCase);
            return keys;
        }
    }
}
