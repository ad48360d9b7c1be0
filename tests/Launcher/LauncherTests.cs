/*
 * Runs the launcher under mono against a local HttpListener started by LauncherHelper.Serve. The
 * listener serves the srv folder and stores uploads in srv/Upload. The launcher's config sends its
 * installer and data folder to the work folder and its application to the helper assembly, which
 * exits with FAKE_EPI_EXIT. Each test checks that the launcher returns the same exit code and what
 * is left on the server and in the work folder: 243 uploads and deletes, 242 deletes with no
 * upload, and 241 keeps the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace EPI.Tests
{
    // Runs wPRIBELIO.exe as a user would, against a local server on 127.0.0.1 and a stand-in EPI.exe.
    public class LauncherTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "launch" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly HttpListener server;
        private readonly int port;

        public LauncherTests()
        {
            // Binding port 0 lets the OS pick a free port. The probe then stops so the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Directory.CreateDirectory(Path.Combine(dir, "srv", "Download"));
            Directory.CreateDirectory(Path.Combine(dir, "work"));
            File.WriteAllText(Path.Combine(dir, "srv", "Download", "visit.pribelio"), "LORMEVEX File Version:,6,EPI Version:,1.0.0\nPatient,Ann\n");
            // The returned listener is closed in Dispose, which also ends the helper's accept
            // loop.
            server = LauncherHelper.Serve(Path.Combine(dir, "srv"), port);

            string launcher = Path.Combine(dir, "wPRIBELIO.exe");
            // The launcher is copied next to its own .config file, so the appSettings written
            // below apply to it.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wPRIBELIO.exe"), launcher);
            File.WriteAllText(launcher + ".config",
                "<configuration><appSettings>" +
                "<add key=\"INSTALLER\" value=\"" + Path.Combine(dir, "work", "EPI_Setup.msi") + "\"/>" +
                "<add key=\"DLL_FOLDER\" value=\"" + Path.Combine(dir, "work") + "\"/>" +
                "<add key=\"APPLICATION_PATH\" value=\"" + typeof(LauncherHelper).Assembly.Location + "\"/>" +
                "</appSettings></configuration>");
        }

        public void Dispose()
        {
            server.Close();
            Directory.Delete(dir, true);
        }

        private int RunLauncher(int epiExitCode)
        {
            // The only argument is the URL of the visit file under srv/Download.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "wPRIBELIO.exe") + "\" http://127.0.0.1:" + port + "/Download/visit.pribelio");
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["FAKE_EPI_EXIT"] = epiExitCode.ToString();
            // With http_proxy removed, a proxy set in the environment can't take the request to
            // 127.0.0.1.
            psi.EnvironmentVariables.Remove("http_proxy");
            psi.EnvironmentVariables.Remove("FAKE_EPI_LOG");
            using (Process p = Process.Start(psi))
            {
                // Waits up to 60 seconds, then fails the test if the launcher has not exited.
                Assert.True(p.WaitForExit(60000));
                return p.ExitCode;
            }
        }

        [Fact]
        public void ChangedVisitIsUploadedThenDeleted()
        {
            Assert.Equal(243, RunLauncher(243));

            string uploaded = Path.Combine(dir, "srv", "Upload", "visit.pribelio");
            // On 243 the helper appends "Changed,1" to the local copy, so finding that text shows
            // the edited file was uploaded.
            Assert.Contains("Changed,1", File.ReadAllText(uploaded));
            Assert.False(File.Exists(Path.Combine(dir, "work", "visit.pribelio")));
        }

        [Fact]
        public void UnchangedVisitIsDeletedWithoutUpload()
        {
            Assert.Equal(242, RunLauncher(242));

            // With no Upload folder, the helper never received a POST.
            Assert.False(Directory.Exists(Path.Combine(dir, "srv", "Upload")));
            Assert.False(File.Exists(Path.Combine(dir, "work", "visit.pribelio")));
        }

        [Fact]
        public void InvalidDataFileIsKeptAndItsCodePassedOn()
        {
            Assert.Equal(241, RunLauncher(241));

            // With 241 the downloaded file stays in the work folder.
            Assert.True(File.Exists(Path.Combine(dir, "work", "visit.pribelio")));
        }

        [Fact]
        public void EmptyDataFileIsPassedOnWithoutACrash()
        {
            File.WriteAllText(Path.Combine(dir, "srv", "Download", "visit.pribelio"), "");

            Assert.Equal(241, RunLauncher(241));
        }

        [Fact]
        public void UnsignedInstallerIsNotOffered()
        {
            string installer = Path.Combine(dir, "work", "EPI_Setup.msi");
            // Plain text at the INSTALLER path stands for an unsigned installer. The run returns
            // 242 and leaves the file in place.
            File.WriteAllText(installer, "not a signed installer");

            Assert.Equal(242, RunLauncher(242));
            Assert.True(File.Exists(installer));
        }
    }
}
