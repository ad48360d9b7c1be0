using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using PRIBELIO.Connections;
using PRIBELIO.Properties;
using WeldeTec;

namespace PRIBELIO
{
    /// <summary>
    /// One line of the About box: a software component, whether it was found and its version.
    /// </summary>
    internal class SoftwareComponent
    {
        public string description;
        public bool installed;
        public Version version;
    }

    /// <summary>
    /// EPI.exe. Command line:
    ///   (none)          stand-alone start (also the start by NOAH, which PRIBELIONoah detects);
    ///   file /v         the launcher's start: the visit file is loaded, and the exit code tells the
    ///                   launcher what to do with it (ReturnCode);
    ///   dummy /r        registers the module with NOAH 4 and exits (the installer's ARGUMENTS);
    ///   dummy /un       unregisters the module from NOAH 4 and exits (the installer's Uninstall).
    /// </summary>
    internal static class Program
    {
        internal static string AppName = "EPI";
        internal static string CompanyShortName = "Renledex";
        internal static string NoahModuleName = CompanyShortName + " " + AppName;
        // Without the leading dot
        internal static string AppDataFileExtension = "pribelio";
        internal static Icon AppIcon;

        internal static bool m_bStandAloneMode = true;
        internal static bool m_bLaunchFromNoah = false;
        internal static bool m_bConnectedToNoah = false;
        internal static string m_commandLineInputFile = "";
        internal static int m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
        internal static string m_sPOS_IPAddress = AppConst.POS_IPADDRESS;

        // Active programmer: -1 none, 1 HiPro, 3 DSP, 4 NOAHlink
        internal static int Programmer = -1;
        // Under a debugger file previews are skipped and parse errors are rethrown
        internal static bool devMode = Debugger.IsAttached;
        // The last exception of a file parser
        internal static Exception parseException;

        internal static PRIBELIODoc Doc;
        internal static PRIBELIOView View;
        internal static PRIBELIONoah Noah;
        internal static USB USBDevices;
        internal static Bluetooth BluetoothDevices;
        internal static Avant Avant;
        internal static List<haProduct> ProductList;
        internal static SoftwareComponent[] installedSoftware;

        [STAThread]
        static int Main(string[] args)
        {
            string option = args.Length > 1 ? args[args.Length - 1].ToLowerInvariant() : "";
            if (option == "/un" || option == "/r")
            {
                // Installer actions: no window, and the NOAH side is not started as a module.
                m_bStandAloneMode = false;
                PRIBELIONoah noah = new PRIBELIONoah();
                bool done = (option == "/un") ? noah.UnregisterFromNoah4() : noah.RegisterToNoah4(false);
                return done ? 0 : 1;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            int exitCode = Start(args);
            if (exitCode >= 0)
            {
                return exitCode;
            }
            Application.Run(View);
            return m_exitValue;
        }

        /// <summary>
        /// Everything up to Application.Run: returns -1 when the View is ready to run, else the
        /// exit code (241 for a server file that is no valid data file).
        /// </summary>
        internal static int Start(string[] args)
        {
            m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
            m_bStandAloneMode = true;
            m_commandLineInputFile = "";
            AppIcon = Resources.EpiAppIcon;
            if (args.Length > 1 && args[args.Length - 1].ToLowerInvariant() == "/v")
            {
                // The launcher passes the path unquoted, so a path with spaces arrives split.
                m_bStandAloneMode = false;
                m_commandLineInputFile = string.Join(" ", args, 0, args.Length - 1);
            }

            // WeldeTec: COMMIF set-up, the PRIBELIO product set and the NOAHlink driver check
            new ZHInit();
            ZH.callingProgram = CallingProgram.PRIBELIO;
            new ZHCOMMIF().IsNOAHLinkRegistered();

            USBDevices = new USB();
            BluetoothDevices = new Bluetooth();
            Avant = new Avant();
            ProductList = Products.PRIBELIO_ProductList;
            installedSoftware = FindInstalledSoftware();

            // Visit files are saved into the local data folder.
            try
            {
                Directory.CreateDirectory(Constants.LOCAL_PRIBELIO_DATA_FOLDER);
            }
            catch (Exception)
            {
            }

            Doc = new PRIBELIODoc();
            if (!m_bStandAloneMode && !IsValidDataFile(m_commandLineInputFile))
            {
                return ReturnCode.INVALID_PRIBELIO_DATA_FILE;
            }

            License.LicenseStatusCode status = Doc.appLicense.LicenseStatus;
            if (status != License.LicenseStatusCode.VALID && status != License.LicenseStatusCode.TRIAL)
            {
                MessageBox.Show("The " + AppName + " license is " + (status == License.LicenseStatusCode.EXPIRED ? "expired" : "not valid for this computer") +
                    ".\n\nMachine ID: " + Doc.appLicense.macAddress, AppName + " - License", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return m_exitValue;
            }

            Noah = IsNoahInstalled() ? new PRIBELIONoah() : null;
            View = new PRIBELIOView();
            if (!m_bStandAloneMode)
            {
                View.LoadFile(m_commandLineInputFile, false, false);
            }
            return -1;
        }

        /// <summary>
        /// The registry value the installer reads: HKLM SOFTWARE\HIMSA\Installationinfo\Noah\v4
        /// (or its WOW6432Node copy) holds a DWORD "Installed" that is not 0.
        /// </summary>
        internal static bool IsNoahInstalled()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\HIMSA\Installationinfo\Noah\v4") ??
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\HIMSA\Installationinfo\Noah\v4");
            if (key == null)
            {
                return false;
            }
            using (key)
            {
                object installed = key.GetValue("Installed");
                return installed is int && (int)installed != 0;
            }
        }

        /// <summary>
        /// True when the file exists, has a known header of version 3 to 6 (found as
        /// PRIBELIOView.LoadFile finds it) and its parser reads it. Leaves the lines in Doc.
        /// </summary>
        internal static bool IsValidDataFile(string pathName)
        {
            try
            {
                Doc.fileLines.Clear();
                Doc.fileLines.AddRange(File.ReadAllLines(pathName));
                Doc.fileData.version = 0;
                foreach (string line in Doc.fileLines)
                {
                    string[] tokens = line.Split(',');
                    switch (tokens[0])
                    {
                        case "ZCRM Data:":
                            Doc.fileData.version = 3;
                            break;
                        case "ZCRM2 Data:":
                            Doc.fileData.version = 4;
                            break;
                        case "LORMEVEX File Version:":
                            if (tokens.Length < 2 || !int.TryParse(tokens[1], out Doc.fileData.version))
                            {
                                Doc.fileData.version = 5;
                            }
                            break;
                        case "Customer-Fitting Info:":
                        case "Customer-Valtaren Info:":
                            return false;
                    }
                    if (Doc.fileData.version != 0)
                    {
                        break;
                    }
                }

                switch (Doc.fileData.version)
                {
                    case 3:
                        return Doc.ParseFile3();
                    case 4:
                        return Doc.ParseFile4();
                    case 5:
                        return Doc.ParseFile5();
                    case 6:
                        return Doc.ParseFile6();
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static SoftwareComponent[] FindInstalledSoftware()
        {
            SoftwareComponent[] software = new SoftwareComponent[(int)SoftwareIndex.Number_of_Software_Components];
            software[(int)SoftwareIndex.WeldeTec] = Component("WeldeTec", true, () => typeof(ZH));
            software[(int)SoftwareIndex.COMMIF] = Component("COMMIF", true, () => typeof(SoundDesign.COMMIFNet.COMMIF));
            software[(int)SoftwareIndex.NOAH] = Component("NOAH", IsNoahInstalled(), () => typeof(Himsa.Noah.Modules.ModuleAPI));
            software[(int)SoftwareIndex.NOAHlink] = Component("NOAHlink", ZH.NOAHLinkInstalled, () => typeof(Himsa.NOAHlink.Interop.NOAHlinkdrv.NOAHlinkClass));
            software[(int)SoftwareIndex.LorveNix] = Component("LorveNix", true, () => typeof(LorveNix.LicenseFactory));
            return software;
        }

        /// <summary>
        /// The version is that of the component's assembly; a component whose assembly does not
        /// load counts as not installed.
        /// </summary>
        private static SoftwareComponent Component(string description, bool installed, Func<Type> type)
        {
            SoftwareComponent component = new SoftwareComponent { description = description, installed = installed };
            try
            {
                component.version = type().Assembly.GetName().Version;
            }
            catch (Exception)
            {
                component.installed = false;
            }
            return component;
        }
    }
}
