using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;
using PRIBELIO.Connections;

namespace PRIBELIO
{
    /// <summary>
    /// Starts the MedRx Avant program, outside the suite, in audiometer (A2D) or real-ear (REM)
    /// mode for the connected Avant unit. Its path is appSettings "AvantProgram".
    /// </summary>
    internal class Avant
    {
        private const string DefaultProgram = @"C:\Program Files (x86)\MedRx\Avant\Avant.exe";

        /// <summary>
        /// The Avant program started by LaunchA2D and LaunchREM.
        /// </summary>
        internal string ProgramPath { get; set; }

        internal Avant()
        {
            ProgramPath = ConfigurationManager.AppSettings["AvantProgram"];
            if (string.IsNullOrEmpty(ProgramPath))
            {
                ProgramPath = DefaultProgram;
            }
        }

        internal Process LaunchA2D(USBDeviceType device)
        {
            return Launch("A2D", device);
        }

        internal Process LaunchREM(USBDeviceType device)
        {
            return Launch("REM", device);
        }

        /// <summary>
        /// Arguments: the mode and the unit's device name, e.g. "A2D AvantFull". Returns null when
        /// the program could not be started, after telling the user.
        /// </summary>
        private Process Launch(string mode, USBDeviceType device)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(ProgramPath, mode + " " + device);
                info.UseShellExecute = false;
                return Process.Start(info);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The Avant " + mode + " program could not be started.\n\n" + ProgramPath + "\n" + ex.Message,
                    Program.AppName + " - Avant", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
    }
}
