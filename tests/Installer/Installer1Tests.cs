/*
 * Tests the installer's Commit and Uninstall against Mono's file-backed registry set up by
 * TestRegistry. The target folder holds a copy of the launcher helper named EPI.exe, which appends
 * its arguments to the file named by FAKE_EPI_LOG, so the log shows each start of EPI.exe. With
 * Noah marked installed, Commit starts it with ARGUMENTS and Uninstall starts it again with "/un".
 * Without Noah, nothing starts. The "Registry" collection turns off parallel runs.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Threading;
using CustomInstaller;
using Microsoft.Win32;
using Xunit;

namespace EPI.Tests
{
    [Collection("Registry")]
    public class Installer1Tests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "inst" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string log;

        public Installer1Tests()
        {
            // The call forces TestRegistry's static constructor to run, so MONO_REGISTRY_PATH is
            // set before any registry access.
            TestRegistry.Use();
            File.Copy(typeof(LauncherHelper).Assembly.Location, Path.Combine(dir, "EPI.exe"));
            log = Path.Combine(dir, "starts.txt");
            Environment.SetEnvironmentVariable("FAKE_EPI_LOG", log);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FAKE_EPI_LOG", null);
            // Resets the Noah flag so the next test in the collection starts with Noah not
            // installed.
            TestRegistry.SetNoahInstalled(false);
            Directory.Delete(dir, true);
        }

        private Installer1 Installer()
        {
            Installer1 installer = new Installer1();
            installer.Context = new InstallContext(null, new[] { "TARGETDIR=" + dir + Path.DirectorySeparatorChar, "ARGUMENTS=dummy /r" });
            return installer;
        }

        private string WaitForStarts(int lines)
        {
            // Polls up to 100 times at 100 ms, about 10 seconds, until the log has the wanted
            // number of lines. Returns an empty string if no log ever appears.
            for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < lines); i++)
                Thread.Sleep(100);
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        [Fact]
        public void WithNoahCommitStartsEpiWithTheArgumentsAndUninstallUnregistersAndWaits()
        {
            TestRegistry.SetNoahInstalled(true);

            Installer().Commit(new Hashtable());
            // Trim removes the newline the helper appends, so the log must hold exactly the
            // ARGUMENTS value.
            Assert.Equal("dummy /r", WaitForStarts(1).Trim());

            Installer().Uninstall(null);
            // The log is read with no polling, so this passes only if Uninstall waited for the
            // started process to write its line.
            Assert.EndsWith("dummy /un", File.ReadAllText(log).Trim());
        }

        [Fact]
        public void WithoutNoahNothingIsStarted()
        {
            // A fresh or reset registry must report Noah as not installed.
            Assert.False(Installer1.IsNoahInstalled());

            Installer().Commit(new Hashtable());
            Installer().Uninstall(null);

            // A fixed one-second wait gives any wrongly started process time to write before the
            // test checks that no log exists.
            Thread.Sleep(1000);
            Assert.False(File.Exists(log));
        }
    }
}
