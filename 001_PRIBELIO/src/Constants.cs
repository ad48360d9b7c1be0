using System.Configuration;

namespace PRIBELIO
{
    /// <summary>
    /// Exit codes handed to the launcher (wPRIBELIO), which uses the same values.
    /// </summary>
    public static class ReturnCode
    {
        public const int INVALID_PRIBELIO_DATA_FILE = 241;
        public const int NO_CHANGE_TO_PRIBELIO_DATA = 242;
        public const int PRIBELIO_DATA_TO_SAVE = 243;
    }

    /// <summary>
    /// The application's files and folders. Each keeps its installation value as default and can be
    /// set under the same key in the appSettings of EPI.exe.config. Folders end with a separator.
    /// </summary>
    internal static class AppConst
    {
        internal static readonly string VALTAREN_ROOT = Setting("VALTAREN_ROOT", @"C:\Renledex\");
        internal static readonly string PRIBELIO_DLL_FOLDER = Setting("PRIBELIO_DLL_FOLDER", @"C:\Renledex\EPI\");
        internal static readonly string LOCAL_PRIBELIO_DATA_FOLDER = Setting("LOCAL_PRIBELIO_DATA_FOLDER", @"C:\Renledex\EPI\Data\");
        internal static readonly string PRIBELIO_TEMP_DATA_FILE = Setting("PRIBELIO_TEMP_DATA_FILE", @"C:\Renledex\EPI\EPI_Temp.pribelio");
        internal static readonly string PRIBELIO_NOAH_DATA_FILE = Setting("PRIBELIO_NOAH_DATA_FILE", @"C:\Renledex\EPI\EPI_Noah.pribelio");
        internal static readonly string PRIBELIO_HELP_FILE = Setting("PRIBELIO_HELP_FILE", @"C:\Renledex\EPI\EPI_Help.htm");
        // The hidden Online Help item opens the local help file unless a web page is set.
        internal static readonly string WEB_HELP_PAGE_URL = Setting("WEB_HELP_PAGE_URL", PRIBELIO_HELP_FILE);
        // Folder searched for license.xml (or the older "license." file); no trailing separator,
        // LorveNix adds it.
        internal static readonly string LICENSE_FOLDER = Setting("LICENSE_FOLDER", @"C:\Renledex\EPI");
        // Central store of visit files offered by the Open dialog; empty means none.
        internal static readonly string VALTAREN_AUDIOGRAM_DATA_PATH = Setting("VALTAREN_AUDIOGRAM_DATA_PATH", "");
        // A point-of-sale address; when set, unsupported products are listed too.
        internal static readonly string POS_IPADDRESS = Setting("POS_IPADDRESS", "");

        private static string Setting(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }
    }

    /// <summary>
    /// The names the view uses for the same values as AppConst.
    /// </summary>
    internal static class Constants
    {
        internal static readonly string VALTAREN_ROOT = AppConst.VALTAREN_ROOT;
        internal static readonly string PRIBELIO_DLL_FOLDER = AppConst.PRIBELIO_DLL_FOLDER;
        internal static readonly string LOCAL_PRIBELIO_DATA_FOLDER = AppConst.LOCAL_PRIBELIO_DATA_FOLDER;
        internal static readonly string PRIBELIO_TEMP_DATA_FILE = AppConst.PRIBELIO_TEMP_DATA_FILE;
        internal static readonly string PRIBELIO_NOAH_DATA_FILE = AppConst.PRIBELIO_NOAH_DATA_FILE;
        internal static readonly string PRIBELIO_HELP_FILE = AppConst.PRIBELIO_HELP_FILE;
        internal static readonly string WEB_HELP_PAGE_URL = AppConst.WEB_HELP_PAGE_URL;
    }

    /// <summary>
    /// Tab pages of the main form. Each tab's Name is the member's text.
    /// </summary>
    public enum TabType
    {
        Audiogram,
        Fitting,
        Datalog,
        Settings,
        UserSwitch,
        Noah
    }

    /// <summary>
    /// How a message goes to the status line and the progress box.
    /// </summary>
    public enum StatusAction
    {
        Clear,
        Write,
        Append,
        Done
    }

    /// <summary>
    /// What the Noah side has pending for the view (PRIBELIONoah.newSessionData; -1 is nothing).
    /// </summary>
    public enum NoahUpdateState
    {
        ActionData = 1,
        Session = 2,
        OldPatientSet = 3,
        LaunchData = 4,
        NewPatientSet = 5,
        AddActionStop = 6
    }

    /// <summary>
    /// Software components listed in the About box (Program.installedSoftware).
    /// </summary>
    public enum SoftwareIndex
    {
        WeldeTec,
        COMMIF,
        NOAH,
        NOAHlink,
        LorveNix,
        Number_of_Software_Components
    }

    public enum Side
    {
        Left = 0,
        Right = 1
    }
}
