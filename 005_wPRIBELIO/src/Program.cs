/*
 * Launches the EPI application on a data file given by URL, keeping both the data and the
 * application up to date. Main first offers to run an installer left from an earlier run, but only
 * if IsSignedByOwnPublisher accepts it. It then downloads the data file, starts the application,
 * and reads the file's first line for a version. If that version is newer, it fetches the matching
 * installer in the background for the next launch. After the application exits, its exit code
 * decides whether the file is uploaded back, deleted or kept.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace wPRIBELIO
{
    //An enum like class to store the used return values
    internal static class ReturnCode
    {
        /// <summary>
        /// Exit codes shared with the main application; Main passes the application's exit code on
        /// as its own and acts on 242 and 243.
        /// </summary>
        public static int INVALID_PRIBELIO_DATA_FILE = 241;
        public static int NO_CHANGE_TO_PRIBELIO_DATA = 242;
        public static int PRIBELIO_DATA_TO_SAVE = 243;
    }

    /// <summary>
    /// Each path is read from appSettings, falling back to the default when the key is absent.
    /// </summary>
    internal static class ApplicationConstants
    {
        //These default to the installation location; wPRIBELIO.exe.config may set them
        internal static readonly string INSTALLER = Setting("INSTALLER", @"C:\Renledex\EPI\EPI_Setup.msi");
        internal static readonly string DLL_FOLDER = Setting("DLL_FOLDER", @"C:\Renledex\EPI\");
        internal static readonly string APPLICATION_PATH = Setting("APPLICATION_PATH", @"C:\Renledex\EPI\EPI.exe");
        internal const string PRIBELIO_USERNAME = @"PRIBELIO";
        internal const string PRIBELIO_PASSWORD = @"<password>";

        private static string Setting(string key, string defaultValue)
        {
            return System.Configuration.ConfigurationManager.AppSettings[key] ?? defaultValue;
        }
    }

    static class Program
    {



        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Set first so that every early return reports that no data changed.
            Environment.ExitCode = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;

            // INSTALLER is where an earlier run's background download saved a newer installer, so
            // it is only offered when that file exists and passes the signature check.
            if (File.Exists(ApplicationConstants.INSTALLER) && IsSignedByOwnPublisher(ApplicationConstants.INSTALLER))
            {
                DialogResult dr;
                dr = MessageBox.Show("A new version of " + AppName + " is available for install.\n" +
                    "Would you like to install it now?", AppName + " - Install", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Asterisk);

                if (dr == DialogResult.Yes)
                {
                    Process install = new Process();
                    install.StartInfo.FileName = ApplicationConstants.INSTALLER;

                    try
                    {
                        install.Start();
                        install.WaitForExit();
                        // The installer is removed only after exit code 0, so a failed or
                        // cancelled install is offered again next launch.
                        if (install.ExitCode == 0)
                        {
                            File.Delete(ApplicationConstants.INSTALLER);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                }
            }

            //Retrieve the application arguments
            string[] args = Environment.GetCommandLineArgs();

            // GetCommandLineArgs puts the executable path at index 0, so exactly one user
            // argument, the data file URL, is required.
            if (args.Length != 2)
            {
                MessageBox.Show("Incorrect arguments supplied.\n" +
                    "This program must be called with the URL of the target " + AppName + " Data file.",
                    AppName + " - Arguments Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //The URL of the .pribelio file to be downloaded
            string fileToDownload = args[1];

            //Name of the .pribelio file
            string filename = Path.GetFileName(fileToDownload);

            //The location on the http server to upload the pribelio file
            string upload = fileToDownload.Remove(fileToDownload.Length - filename.Length);
            // The upload folder is the download URL minus its file name, with Download renamed; a
            // URL ending in /Download/a.pribelio gives an upload folder ending in /Upload/.
            // Replace changes every occurrence, not just the folder name.
            upload = upload.Replace("Download", "Upload");


            // The data file is stored locally under its own name in DLL_FOLDER, overwriting any
            // file of that name.
            filename = Path.Combine(ApplicationConstants.DLL_FOLDER, filename);

            WebClient pribelioClient = new WebClient();
            WebClient appClient = new WebClient();

            pribelioClient.Credentials = new NetworkCredential(ApplicationConstants.PRIBELIO_USERNAME, ApplicationConstants.PRIBELIO_PASSWORD);
            appClient.Credentials = new NetworkCredential(ApplicationConstants.PRIBELIO_USERNAME, ApplicationConstants.PRIBELIO_PASSWORD);

            try
            {
                pribelioClient.DownloadFile(fileToDownload, filename);
            }
            catch (Exception ex)
            {
                string msg = "There was an error during the file download process\n" + ex.Message + "\n" +
                    "The application will now exit.";
                MessageBox.Show(msg, AppName + " - Download Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //Read the top line of the file to get the manifest
            StreamReader sr = new StreamReader(filename);
            // Only the first line is needed; the reader is closed before the application starts so
            // it can open the file.
            string firstline = sr.ReadLine();
            sr.Close();

            Process mainApplication = new Process();
            mainApplication.StartInfo.FileName = ApplicationConstants.APPLICATION_PATH;
            // The application receives the local copy's path followed by the /v switch.
            mainApplication.StartInfo.Arguments = filename + " /v";

            //The application must be running in order for
            //Screenshots to be taken. The time the user should
            //be using to add feedback should not be penalised
            //Therefore the application is run pre-emptively.
            try
            {
                mainApplication.Start();
            }
            catch (Exception ex)
            {
                // Nothing used the downloaded file, so it is removed before exiting.
                File.Delete(filename);
                MessageBox.Show("The application " + ApplicationConstants.APPLICATION_PATH + " could not be started.\n" + ex.Message,
                    AppName + " - Start Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The first line is comma separated; field 2 must be "EPI Version:" and field 3 a
            // version, as in "a,b,EPI Version:,2.1.5". An empty file gives one empty field and
            // skips the check; a malformed field 3 makes the Version constructor throw.
            string[] data = (firstline ?? "").Split(',');
            if (data.Length >= 4 && data[2] == AppName + " Version:")
            {
                Version dataFileVersion = new Version(data[3]);
                
                Version applicationVersion;
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(ApplicationConstants.APPLICATION_PATH);
                
                // Only major, minor and build are taken, so the revision never affects the
                // comparison.
                applicationVersion = new Version(versionInfo.FileMajorPart,versionInfo.FileMinorPart,versionInfo.FileBuildPart);

                bool update = false;


                // The parts are compared in order, so the first differing part decides: data 2.1.5
                // against application 2.1.4 sets update, while 1.9.9 against 2.0.0 does not.
                if (dataFileVersion.Major > applicationVersion.Major)
                    update = true;
                else if (dataFileVersion.Major == applicationVersion.Major)
                    if (dataFileVersion.Minor > applicationVersion.Minor)
                        update = true;
                    else if (dataFileVersion.Minor == applicationVersion.Minor)
                        if (dataFileVersion.Build > applicationVersion.Build)
                            update = true;

                if (update)
                {
                    //An update is available

                    string msiFolder = upload.Replace("Upload", "Application");

                    // The installer is looked up in the folder named Application beside Upload, so
                    // version 2.1.5 gives .../Application/EPI_Setup_2_1_5.msi.
                    string msiName = AppName + "_Setup_" + dataFileVersion.Major.ToString() + "_" + dataFileVersion.Minor.ToString() + "_" + dataFileVersion.Build.ToString() + ".msi";

                    Uri target = new Uri(msiFolder + msiName);
                    try
                    {
                        // The download runs while the user works in the application and lands at
                        // INSTALLER, where the signature check at the next launch finds it.
                        appClient.DownloadFileAsync(target, ApplicationConstants.INSTALLER);
                    }
                    catch
                    { 
                    }
                }
            }

            

            // Blocks until the user closes the application, whose exit code drives everything
            // below.
            mainApplication.WaitForExit();

            Environment.ExitCode = mainApplication.ExitCode;

            // The file is deleted for "no change" or after a successful upload; any other exit
            // code leaves it on disk.
            bool deleteFile = (mainApplication.ExitCode == ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA);

            if (mainApplication.ExitCode == ReturnCode.PRIBELIO_DATA_TO_SAVE)
            {
                try
                {
                    // Posts the edited file to Upload.php in the upload folder derived from the
                    // download URL.
                    pribelioClient.UploadFile(upload + "Upload.php", filename);

                    deleteFile = true;
                }
                catch (Exception ex)
                {
                    string msg;

                    msg = "Data upload of the file " + filename + " failed.\n" + ex.Message + 
                        "\nThe file will not be deleted from your hard disk.";

                    MessageBox.Show(msg, AppName + " - Upload Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    // Reset so the caller is not told the data was saved when the upload failed.
                    Environment.ExitCode = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
                }

            }

            if (deleteFile)
            {
                File.Delete(filename);
            }

            // An installer download still in progress is cancelled before the process ends.
            if (appClient.IsBusy)
                appClient.CancelAsync();

            Application.Exit();
        }

        //An installer runs only when its Authenticode signature is valid and made by the publisher that signed this launcher
        static bool IsSignedByOwnPublisher(string file)
        {
            // The file info is copied into unmanaged memory because WinTrustData refers to it only
            // through the pFile pointer.
            WinTrustFileInfo fileInfo = new WinTrustFileInfo { pcwszFilePath = Path.GetFullPath(file) };
            WinTrustData trustData = new WinTrustData { pFile = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo)) };
            try
            {
                Marshal.StructureToPtr(fileInfo, trustData.pFile, false);
                // A result of 0 means the signature verified; the signer subject must also match
                // the certificate on this launcher's own executable. CreateFromSignedFile throws
                // for an unsigned file, which the catch turns into false.
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, trustData) == 0 &&
                    X509Certificate.CreateFromSignedFile(file).Subject == X509Certificate.CreateFromSignedFile(Application.ExecutablePath).Subject;
            }
            catch
            {
                //Without Authenticode (no wintrust.dll) or with an unsigned file nothing is trusted
                return false;
            }
            finally
            {
                // DestroyStructure frees the marshalled path string inside the block before the
                // block itself is released.
                Marshal.DestroyStructure(trustData.pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(trustData.pFile);
            }
        }

        static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WinTrustData pWVTData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WinTrustFileInfo
        {
            /// <summary>
            /// cbStruct carries each structure's own size, as the native API expects.
            /// </summary>
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string pcwszFilePath;
            public IntPtr hFile, pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        class WinTrustData
        {
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr pPolicyCallbackData, pSIPClientData;
            public int dwUIChoice = 2, fdwRevocationChecks = 0, dwUnionChoice = 1; //No UI, no revocation check, a file
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData, pwszURLReference;
            public int dwProvFlags, dwUIContext;
        }

        /// <summary>
        /// Used in every message title, in the version tag expected in the data file and in the
        /// installer file name.
        /// </summary>
        static string AppName
        {
            get
            {
                return "EPI";
            }
        }

    }
}
