using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace EPI.Tests
{
    // Points Mono's file-backed registry at a folder of the test run, and marks Noah installed or not there.
    public static class TestRegistry
    {
        static TestRegistry()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "epireg" + Guid.NewGuid().ToString("N"))).FullName);
        }

        public static void Use() { }

        public static void SetNoahInstalled(bool installed)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\HIMSA\Installationinfo\Noah\v4"))
                key.SetValue("Installed", installed ? 1 : 0, RegistryValueKind.DWord);
        }
    }

    [CollectionDefinition("Registry", DisableParallelization = true)]
    public class RegistryCollection { }
}
