using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace PRIBELIO.Connections
{
    /// <summary>
    /// Mono has neither WMI nor a Bluetooth API. There the device facts come from the simulated
    /// bench file (stubs/bench.ini): appSettings "BenchFile", else the environment variable
    /// EPI_BENCH, else bench.ini beside EPI.exe. Lines are "key=value"; "#" starts a comment.
    /// </summary>
    internal static class BenchFile
    {
        internal static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

        internal static string FilePath
        {
            get
            {
                string path = ConfigurationManager.AppSettings["BenchFile"];
                if (string.IsNullOrEmpty(path))
                {
                    path = Environment.GetEnvironmentVariable("EPI_BENCH");
                }
                return string.IsNullOrEmpty(path) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bench.ini") : path;
            }
        }

        /// <summary>
        /// The file as it is now; a missing file is an empty bench.
        /// </summary>
        internal static Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string path = FilePath;
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string text = (line.IndexOf('#') >= 0) ? line.Substring(0, line.IndexOf('#')) : line;
                    int equals = text.IndexOf('=');
                    if (equals > 0)
                    {
                        values[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                    }
                }
            }
            return values;
        }

        internal static bool GetBool(string key, bool defaultValue)
        {
            string value;
            if (!Read().TryGetValue(key, out value) || value.Length == 0)
            {
                return defaultValue;
            }
            return IsYes(value);
        }

        internal static bool IsYes(string value)
        {
            value = value.ToLowerInvariant();
            return value == "yes" || value == "true" || value == "on" || value == "1";
        }
    }
}
