using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace EPI.Tests
{
    /// <summary>
    /// ZH is static and the simulated bench is one file named by EPI_BENCH, so the tests that use
    /// them run one at a time and apart from the rest.
    /// </summary>
    [CollectionDefinition("ZH", DisableParallelization = true)]
    public class ZHCollection { }

    public static class ZHBench
    {
        private static readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "epibench" + Guid.NewGuid().ToString("N"))).FullName;
        private static int count;

        static ZHBench()
        {
            // NOAHlink counts as installed when its registry key exists before ZH starts
            TestRegistry.Use();
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\HIMSA\NOAHlink").Close();
        }

        /// <summary>
        /// Writes a new bench file with the given lines and makes it the current bench.
        /// </summary>
        public static string Write(params string[] lines)
        {
            string path = Path.Combine(dir, "bench" + (++count) + ".ini");
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("EPI_BENCH", path);
            return path;
        }

        /// <summary>
        /// A directory of the test run for input and output files.
        /// </summary>
        public static string Dir { get { return dir; } }
    }
}
