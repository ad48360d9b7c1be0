/*
 * Runs as a setup custom action tied to a Noah v4 installation. After an install is committed, it
 * launches the installed EPI executable with caller-supplied arguments if Noah is registered. On
 * uninstall, it first runs that executable with "dummy /un" and waits for it to exit, then does
 * the base uninstall. Both paths use the same registry check, which tries the native hive first
 * and then WOW6432Node.
 */
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;

namespace CustomInstaller
{
	/// <summary>
	/// RunInstaller(true) lets installer tooling find this class and run it as a custom action.
	/// </summary>
	[RunInstaller(true)]
    public class Installer1 : Installer
    {
        private System.ComponentModel.IContainer components;

        private static string AppName { get { return "EPI"; } }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        public Installer1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Custom commit events.
        /// </summary>
        /// <param name="savedState">Collection used to store any persistable data required by the installer.</param>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            if (Installer1.IsNoahInstalled())
            {
                // TARGETDIR is concatenated directly, so it must end with a path separator:
                // "C:\App\" yields "C:\App\EPI.exe". Both TARGETDIR and ARGUMENTS must be supplied
                // as context parameters.
                Process.Start(Context.Parameters["TARGETDIR"].ToString() + AppName + ".exe", Context.Parameters["ARGUMENTS"].ToString());
            }
            this.Dispose();
        }

        public override void Uninstall(IDictionary savedState)
        {
            if (Installer1.IsNoahInstalled())
            {
                Process proc = Process.Start(Context.Parameters["TARGETDIR"].ToString() + AppName + ".exe", "dummy /un");
                if (proc != null)
                {
                    // Waiting stops the base uninstall from running while the executable is still
                    // busy. Process.Start returns null when no new process was started, hence the
                    // check.
                    proc.WaitForExit();
                }
            }
            base.Uninstall(savedState);
            this.Dispose();
        }

        /// <summary>
        /// Checks if Noah is installed by looking for the Installed registry value.
        /// </summary>
        /// <returns>Returns whether noah is installed.</returns>
        public static bool IsNoahInstalled()
        {
            bool isInstalled = false;
            RegistryKey regSoftware = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\HIMSA\Installationinfo\Noah\v4");
            // Check the 32-bit registy hive on native 64-bit systems
            if (regSoftware == null)
            {
                regSoftware = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\HIMSA\\Installationinfo\\Noah\\v4");
            }

            if (regSoftware != null)
            {
                object installed = regSoftware.GetValue("Installed");
                // Only an integer (DWORD) value counts. A missing or string value leaves the
                // result false, and any nonzero value means installed: 1 gives true, 0 gives
                // false.
                if (installed != null && installed is int)
                {
                    isInstalled = (int)installed != 0;
                }
                regSoftware.Close();
            }
            
            return isInstalled;
        }
    }
}
