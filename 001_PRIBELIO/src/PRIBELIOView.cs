using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using PRIBELIO.Connections;
using PRIBELIO.Properties;
using WeldeTec;

namespace PRIBELIO
{
    public class PRIBELIOView : Form
    {
        /// <summary>
        /// Win32 message and parameter values tested in WndProc: a device-change message whose
        /// WParam equals DBT_DEVNODES_CHANGED starts a background device scan, and an activation
        /// message whose low word equals WA_CLICKACTIVE arms the first-click hand-off done in
        /// OnActivated.
        /// </summary>
        const int WM_DEVICECHANGE = 0x219;
        const int WM_ACTIVATE = 0x0006;
        const int WA_CLICKACTIVE = 2;
        const int DBT_DEVNODES_CHANGED = 0x0007;

        // Programmer identifiers
        private const int NO_PROGRAMMER = -1;
        /// <summary>
        /// Values stored in Program.Programmer by ActiveProgrammerChangedHandler, one per
        /// programmer device; NO_PROGRAMMER also tells that handler there are no open hearing-aid
        /// connections to close before switching.
        /// </summary>
        private const int HIPRO_PROGRAMMER = 1;
        private const int SDT_PROGRAMMER = 3;
        private const int NOAHLINK_PROGRAMMER = 4;

        // NOAHlink error codes
        private const int NOAHLINK_GENERAL_ERROR = -2147215614;
        /// <summary>
        /// Error codes compared with the ErrorCode of a ZHCOMMIF.NoahlinkErrorMsgEventArgs in
        /// OnNoahLinkDisplayError; a code matching none of these four shows the message text
        /// carried by the event instead.
        /// </summary>
        private const int NOAHLINK_DEFAULT_NOT_AVAILABLE = -2147215610;
        private const int NOAHLINK_NOT_RESPONDING = -2147215607;
        private const int NOAHLINK_HEADER_NOT_VALID = -2147215606;

        /// <summary>
        /// Shared progress box for hearing-aid operations. DisplayCircle(true) replaces it with a
        /// new Progress every time an operation starts, while DisplayStatus creates one only when
        /// none exists yet, so status text written before any start still has a box to go to.
        /// </summary>
        internal Progress progressIndicator;
        /// <summary>
        /// Static flag that handlers clear while a hearing-aid connection is opened or a
        /// configuration is changed and set back to true before refreshing pages; any code that
        /// clears it must set it again on every path.
        /// </summary>
        internal static bool enablePainting = true;

        /// <summary>
        /// Raised by the NoahConnected and ActiveProgrammer setters only when the value really
        /// changes. Both setters invoke these events directly, so the subscriptions made in the
        /// constructor must exist before either setter runs.
        /// </summary>
        public event EventHandler NoahConnection_Changed;
        public event EventHandler ActiveProgrammer_Changed;

        /// <summary>
        /// Preferences object created and loaded from preferencesFileName in the constructor; the
        /// fitting splitter position and the NoahLink scan-on-start choice are read from it.
        /// </summary>
        internal Preferences UserPreferences { get { return userPreferences; } }

        #region PRIBELIOView Instance Data Members

        internal List<Progress> progressDialogList = new List<Progress>();
        
        internal int commDuration = 65535;

        /// <summary>
        /// Per-side flags and warning text, index 0 for left and 1 for right; LoadDefaults resets
        /// every entry to false or to an empty string.
        /// </summary>
        internal bool[] m_bAdjustOSL = new bool[2];
        internal bool[] m_bAdjustOKP = new bool[2];
        internal bool[] m_bSelectAll = new bool[2];
        internal bool[] m_bDisplayAdjacentBandWarning = new bool[2];
        internal string[] m_sStimulusLevelWarning = new string[2];

        /// <summary>
        /// Tab pages exist from field initialisation so the constructor can fill them. The
        /// constructor sets each Name to its TabType name, which GetTab looks up; the Noah tab is
        /// given only its caption text.
        /// </summary>
        private TabPage audiogramTab = new TabPage();
        private TabPage fittingTab = new TabPage();
        private TabPage datalogTab = new TabPage();
        private TabPage settingsTab = new TabPage();
        private TabPage switchTab = new TabPage();
        private TabPage noahTab = new TabPage();

        /// <summary>
        /// While true, leaving the Audiogram tab is cancelled in dpTabControl_Deselecting and
        /// closing the form is refused in FormClosing.
        /// </summary>
        internal bool manualEntryMode = false;

        /// <summary>
        /// Set by the export menu just before SaveVisitData, which then builds a local file name
        /// with an "Export " prefix instead of reusing the command-line input file; SaveVisitData
        /// clears it after a file save.
        /// </summary>
        internal bool m_fileIsExporting = false;
        /// <summary>
        /// Bare file name (no folder) of the last file LoadFile got past its version checks;
        /// PreviewFileData shows it in the window title in standalone mode.
        /// </summary>
        internal string fileName;

        // These data members are used to determine whether data was read from the
        // server data store or from a local data store
        private string preferencesFileName = Path.Combine(Constants.VALTAREN_ROOT, Program.AppName + "_Prefs.txt");
        
        /// <summary>
        /// Set by SelectFile according to whether the open dialog starts in the central store data
        /// path; PreviewFileData uses it to label the title "Server" or "Local".
        /// </summary>
        internal bool m_bUsingServerFile = false;
        /// <summary>
        /// The print objects stay null until PRIBELIOView_Load creates and links them, so the
        /// print, preview and page setup handlers depend on Load having run.
        /// </summary>
        private PrintPreviewDialog previewDlg = null;
        private PageSetupDialog setupDlg = null;
        private PrintDocument printDoc = null;
        private PrintDialog printDlg = null;

        /// <summary>
        /// Backing field of UserPreferences; the same instance is handed to PreferencesView for
        /// editing and to the fitting container's EditPreferences event.
        /// </summary>
        private Preferences userPreferences;
        /// <summary>
        /// Progress box used only for NoahLink search and disconnect feedback; the ref overload of
        /// DisplayCircle creates it on first use and again on every start.
        /// </summary>
        private Progress NoahLinkProgressBox;
        /// <summary>
        /// Runs FindKnownDevices once synchronously in Load and again on a worker thread after each
        /// device-node change; its DevicesEnumerated event leads to ConnectionsChanged.
        /// </summary>
        private USBDetection usbDetect;
        /// <summary>
        /// Last programmer for which ActiveProgrammer_Changed was raised; the setter compares
        /// against it so the event fires once per real change.
        /// </summary>
        private BasicDevice prevActiveProgrammer;
        /// <summary>
        /// Set in WndProc when the window is activated by a mouse click, read and cleared in
        /// OnActivated.
        /// </summary>
        private bool handleFirstClickOnActivated;

        /// <summary>
        /// Programmers currently available, mapped to their display names.
        /// RefreshActiveProgrammerComboBox binds the combo box to it and LoadDeviceIcons adds and
        /// removes entries as devices come and go.
        /// </summary>
        private Dictionary<BasicDevice, string> AvailableProgrammers = new Dictionary<BasicDevice, string>();
        /// <summary>
        /// Display name for each of the three programmer devices; LoadDeviceIcons copies an entry
        /// into AvailableProgrammers when that device becomes available, so its keys must be the
        /// same device objects LoadDeviceIcons checks.
        /// </summary>
        private Dictionary<BasicDevice, string> AllProgrammers = new Dictionary<BasicDevice, string>()
        {
            { Program.USBDevices.Devices[USBDeviceType.SDTPro], "DSP" },
            { Program.USBDevices.Devices[USBDeviceType.HiPro], "HiPro" },
            { Program.BluetoothDevices.NoahLink, "NOAHLink" }
        };

        /// <summary>
        /// True only when both the left and the right fitting page report SideFittingMode; false
        /// when either page is missing or is not a DrawablePage_Fitting.
        /// </summary>
        internal bool DualFittingMode
        {
            get
            {
                bool result = false;
                // Indexing the Find result with [0] relies on the constructor having added a
                // control named fittingPanel to the fitting tab; an empty result would throw here
                // instead of giving false.
                DrawablePage_SplitContainer fittingContainer = (fittingTab.Controls.Find("fittingPanel", false)[0] as DrawablePage_SplitContainer);

                if (fittingContainer != null)
                {
                    DrawablePage_Fitting left = (fittingContainer.LeftPage as DrawablePage_Fitting);
                    DrawablePage_Fitting right = (fittingContainer.RightPage as DrawablePage_Fitting);
                    if (left != null && right != null && left.SideFittingMode && right.SideFittingMode)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// True when at least one side is in fitting mode; the New button and FormClosing both
        /// refuse to go on while it is true.
        /// </summary>
        internal bool EitherFittingMode
        {
            get
            {
                bool result = false;
                DrawablePage_SplitContainer fittingContainer = (fittingTab.Controls.Find("fittingPanel", false)[0] as DrawablePage_SplitContainer);

                if (fittingContainer != null)
                {
                    DrawablePage_Fitting left = (fittingContainer.LeftPage as DrawablePage_Fitting);
                    DrawablePage_Fitting right = (fittingContainer.RightPage as DrawablePage_Fitting);
                    if (left != null && right != null)
                    {
                        if (left.SideFittingMode || right.SideFittingMode)
                        {
                            result = true;
                        }
                    }
                }
                return result;
            }
        }

        #endregion PRIBELIOView Instance Data Members

        #region Designer Controls

        private IContainer components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem openVisitDataToolStripMenuItem;
        private ToolStripMenuItem enterAudiogramToolStripMenuItem;
        private ToolStripMenuItem launchAvantA2DToolStripMenuItem;
        private ToolStripMenuItem launchAvantREMToolStripMenuItem;
        private ToolStripMenuItem readDataFromHearingAidsToolStripMenuItem;
        private ToolStripMenuItem sendDataToHearingAidsToolStripMenuItem;
        private ToolStripMenuItem printToolStripMenuItem;
        private ToolStripMenuItem printPreviewToolStripMenuItem;
        private ToolStripMenuItem pageSetupToolStripMenuItem;
        private ToolStripMenuItem printAllToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem toolbarToolStripMenuItem;
        private ToolStripMenuItem statusBarToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutPRIBELIOToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator3;
        private GroupBox Customer;
        private TextBox patientLastNameTextBox;
        private TextBox patientMiddleNameTextBox;
        private TextBox patientFirstNameTextBox;
        private GroupBox leftHAGroupBox;
        private GroupBox groupBox3;
        private ComboBox LeftTip;
        private ComboBox LeftProduct;
        private TextBox HC_LicenseNumber;
        private GroupBox rightHAGroupBox;
        private ComboBox RightTip;
        private ComboBox RightProduct;
        private GroupBox groupBox4;
        private TextBox consultantMiddleNameTextBox;
        private TextBox consultantFirstNameTextBox;
        private TextBox consultantLastNameTextBox;
        private TabControl DPTabControl;
        private ToolStripSeparator toolStripSeparator4;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ComboBox Gender;
        private ToolStripMenuItem recoverDataToolStripMenuItem;
        private ComboBox LeftLink;
        private ComboBox RightLink;
        private ToolStripMenuItem exportDataToFileToolStripMenuItem;
        private ToolStripMenuItem copyMachineIDToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem1;
        private ToolStripMenuItem onlineHelpToolStripMenuItem;
        private ToolStripMenuItem preferencesToolStripMenuItem;
        private ToolStripStatusLabel noahLinkConnectionStatusLabel;
        private ToolStripStatusLabel hiProConnectionStatusLabel;
        private ToolStripStatusLabel dspConnectionStatusLabel;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ComboBox activeProgrammerComboBox;
        private ToolStrip toolStrip1;
        private ToolStripButton newToolStripButton;
        private ToolStripButton openToolStripButton;
        private ToolStripButton saveToolStripButton;
        private ToolStripButton printToolStripButton;
        private ToolStripSeparator toolStripSeparator;
        private ToolStripButton enterAudiogramToolStripButton;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton detectHearingAidsToolStripButton;
        private ToolStripButton muteLeftHAToolStripButton;
        private ToolStripButton muteRightHAToolStripButton;
        private ToolStripButton readDataFromHearingAidstoolStripButton;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton launchAvantA2DToolStripButton;
        private ToolStripButton launchAvantREMToolStripButton;
        private ToolStripButton programRemoteToolStripButton;
        private ToolStripButton diagnosticsButton;
        private GroupBox groupBox1;
        private ToolStrip toolStrip2;
        private ToolStripButton noahLinkRescanToolStripButton;
        private ToolStripButton noahlinkDisconnectToolStripButton;
        private Label label1;

        #endregion Designer Controls

        #region Accessors and Mutators
        /// <summary>
        /// The name properties read and write the text boxes directly, so they return the
        /// placeholder words First, Middle or Last whenever a box shows its placeholder; callers
        /// such as Name_Leave, SaveVisitData and FormClosing compare against those words.
        /// </summary>
        private string ConsultantFirstName
        {
            get { return this.consultantFirstNameTextBox.Text; }
            set { this.consultantFirstNameTextBox.Text = value; }
        }

        private string ConsultantMiddleName
        {
            get { return this.consultantMiddleNameTextBox.Text; }
            set { this.consultantMiddleNameTextBox.Text = value; }
        }

        private string ConsultantLastName
        {
            get { return this.consultantLastNameTextBox.Text; }
            set { this.consultantLastNameTextBox.Text = value; }
        }

        private string PatientFirstName
        {
            get { return this.patientFirstNameTextBox.Text; }
            set { this.patientFirstNameTextBox.Text = value; }
        }

        private string PatientMiddleName
        {
            get { return this.patientMiddleNameTextBox.Text; }
            set { this.patientMiddleNameTextBox.Text = value; }
        }

        private string PatientLastName
        {
            get { return this.patientLastNameTextBox.Text; }
            set { this.patientLastNameTextBox.Text = value; }
        }

        /// <summary>
        /// Currently selected programmer device, taken from the combo box item, which is a
        /// KeyValuePair whose Key is the device.
        /// </summary>
        internal BasicDevice ActiveProgrammer
        {
            get
            {
                BasicDevice result = null;
                // Null when the combo box has no items or no programmer is available;
                // LoadDeviceIcons treats null as "no previous programmer" and skips restoring it.
                if (activeProgrammerComboBox.Items.Count > 0 && AvailableProgrammers.Count > 0)
                {
                    result = ((KeyValuePair<BasicDevice, string>)activeProgrammerComboBox.SelectedItem).Key;
                }
                return result;
            }
            set
            {
                // The value must be a key of AvailableProgrammers: the dictionary lookup throws
                // for any other device, including null, before anything is selected.
                activeProgrammerComboBox.SelectedItem = new KeyValuePair<BasicDevice, string>(value, AvailableProgrammers[value]);
                // The change event fires only when the selection differs from the last programmer
                // that raised it, so selecting the same device again does not close the
                // hearing-aid connections again.
                if (ActiveProgrammer != prevActiveProgrammer)
                {
                    prevActiveProgrammer = ActiveProgrammer;
                    ActiveProgrammer_Changed(this, null);
                }
            }
        }

        #endregion Accessors and Mutators

        #region Construction

        /// <summary>
        /// Order matters here: InitializeComponent must create the controls before anything touches
        /// them, preferences must be loaded before the fitting splitter reads its position from
        /// them, and LoadDefaults runs only after every tab page exists.
        /// </summary>
        public PRIBELIOView()
        {
            this.Cursor = Cursors.WaitCursor;
            InitializeComponent();
            // Double buffering cuts flicker when the drawable pages repaint; the wait cursor set
            // above stays until the end of construction.
            this.SetStyle(ControlStyles.DoubleBuffer, true);

            usbDetect = new USBDetection();
            Icon = Program.AppIcon;
            this.Text = Program.AppName;
            aboutPRIBELIOToolStripMenuItem.Text = "About " + Program.AppName + " ...";
            onlineHelpToolStripMenuItem.Visible = false;

            // These ZHCOMMIF events may arrive off the UI thread; every handler wired here except
            // OnNoahLinkConnectionChanged marshals itself back with Invoke before touching
            // controls.
            ZHCOMMIF.NoahLinkConnectError += new ZHCOMMIF.ErrorMsgEventHandler(OnNoahLinkDisplayError);
            ZHCOMMIF.NoahLinkConnectionChanged += new ZHCOMMIF.ConnectionEventHandler(OnNoahLinkConnectionChanged);
            ZHCOMMIF.NoahLinkSearchStart += new EventHandler(ZHCOMMIF_NoahLinkSearchStart);
            ZHCOMMIF.NoahLinkSearchEnd += new EventHandler(ZHCOMMIF_NoahLinkSearchEnd);
            ZHCOMMIF.NoahLinkDisconnectStart += new EventHandler(ZHCOMMIF_NoahLinkDisconnectStart);
            ZHCOMMIF.NoahLinkDisconnectEnd += new EventHandler(ZHCOMMIF_NoahLinkDisconnectEnd);
            // Both a NoahLink connection change and the end of a USB enumeration lead to
            // ConnectionsChanged, which refreshes the device icons and the programmer list.
            Program.BluetoothDevices.NoahLink.ConnectionChanged += new EventHandler(ConnectionsChanged);
            usbDetect.DevicesEnumerated += new EventHandler(ConnectionsChanged);

            // Each USB device reports a driver below its minimum through OldUSBDriverVersionFound,
            // which shows one warning box per report.
            foreach (USBDevice device in Program.USBDevices.Devices.Values)
            {
                device.OldDriverVersion += new USBDevice.OldDriverEventHandler(OldUSBDriverVersionFound);
            }

            userPreferences = new Preferences();
            userPreferences.LoadFromFile(preferencesFileName);

            // Sets the right padding to the current left padding while keeping top and bottom, so
            // the strip's items are inset equally on both sides.
            statusStrip1.Padding = new Padding(statusStrip1.Padding.Left, statusStrip1.Padding.Top, statusStrip1.Padding.Left, statusStrip1.Padding.Bottom);

            // Fills the product, link and tip boxes before LoadDefaults and UpdateHearingAidGUI
            // select items in them.
            AddProductsLinksAndTips();
            Size = new Size(980, 700);

            DrawablePage_Audiogram audiogramPage = new DrawablePage_Audiogram();
            DrawablePage_SplitContainer fittingContainer = new DrawablePage_SplitContainer();
            DrawablePage_DataLog datalogPage = new DrawablePage_DataLog();
            DrawablePage_SplitContainer settingsContainer = new DrawablePage_SplitContainer();
            DrawablePage_SplitContainer switchContainer = new DrawablePage_SplitContainer();

            // Lets the fitting container open the preferences editor through the same Preferences
            // instance this form saves and loads.
            fittingContainer.EditPreferences += new EditPreferencesEventHandler(UserPreferences.EditPreferences);

            audiogramPage.Dock = DockStyle.Fill;
            fittingContainer.Dock = DockStyle.Fill;
            datalogPage.Dock = DockStyle.Fill;
            settingsContainer.Dock = DockStyle.Fill;
            switchContainer.Dock = DockStyle.Fill;

            // These names are what DualFittingMode, EitherFittingMode and UpdateGUITabs search for
            // with Controls.Find, so they must not change.
            fittingContainer.Name = "fittingPanel";
            settingsContainer.Name = "settingsPanel";

            // Fitting pages
            DrawablePage_Fitting leftFitting = new DrawablePage_Fitting(0);
            DrawablePage_Fitting rightFitting = new DrawablePage_Fitting(1);
            // The fitting splitter starts at the percentage saved in the preferences; the settings
            // and switch containers below are instead fixed at 50 percent.
            fittingContainer.ExpandSplitterPercentPosition = UserPreferences.FittingSliderPercentPosition;
            fittingContainer.MoveSplitter(fittingContainer.ExpandSplitterPercentPosition);
            fittingContainer.PreferencesSliderPositionSave = true;
            // Each fitting side forwards expand and focus requests to its container, and forwards
            // gang adjustments, fitting-mode changes, master changes and send requests to the
            // opposite side, so an action on one ear reaches the other. Fitting-mode changes also
            // reach this form, which locks the matching product box.
            leftFitting.Expand += new SideEventHandler(fittingContainer.MoveSplitter);
            rightFitting.Expand += new SideEventHandler(fittingContainer.MoveSplitter);
            leftFitting.SwitchFocus += new SideEventHandler(fittingContainer.ChangeFocus);
            rightFitting.SwitchFocus += new SideEventHandler(fittingContainer.ChangeFocus);
            leftFitting.GangAdjust += new GangAdjustEventHandler(rightFitting.GangAdjustReceive);
            rightFitting.GangAdjust += new GangAdjustEventHandler(leftFitting.GangAdjustReceive);
            leftFitting.FittingModeChange += new FittingModeChangeEventHandler(rightFitting.FittingChanged);
            rightFitting.FittingModeChange += new FittingModeChangeEventHandler(leftFitting.FittingChanged);
            leftFitting.FittingModeChange += new FittingModeChangeEventHandler(leftSideFitting_FittingModeChange);
            rightFitting.FittingModeChange += new FittingModeChangeEventHandler(rightSideFitting_FittingModeChange);
            leftFitting.MasterChanged += new SideEventHandler(rightFitting.OnMasterChanged);
            rightFitting.MasterChanged += new SideEventHandler(leftFitting.OnMasterChanged);
            leftFitting.SendFitting += new EventHandler(rightFitting.OnSendFitting);
            rightFitting.SendFitting += new EventHandler(leftFitting.OnSendFitting);
            fittingContainer.LeftPage = leftFitting;
            fittingContainer.RightPage = rightFitting;

            // Settings pages
            DrawablePage_Settings leftSettings = new DrawablePage_Settings(0);
            // The two settings pages are siblings of each other, and a read on either side also
            // runs the read handler of the other side; the splitter is fixed at the middle.
            DrawablePage_Settings rightSettings = new DrawablePage_Settings(1);
            leftSettings.Sibling = rightSettings;
            rightSettings.Sibling = leftSettings;
            leftSettings.ReadSettings += new EventHandler(rightSettings.readButton_Click);
            rightSettings.ReadSettings += new EventHandler(leftSettings.readButton_Click);
            settingsContainer.MoveSplitter(50.0);
            settingsContainer.IsSplitterFixed = true;
            settingsContainer.LeftPage = leftSettings;
            settingsContainer.RightPage = rightSettings;

            // User switch pages
            DrawablePage_Switch leftSwitch = new DrawablePage_Switch(0);
            // The user switch pages are wired like the settings pages: siblings, a read on one
            // side triggers the other, and a fixed middle splitter.
            DrawablePage_Switch rightSwitch = new DrawablePage_Switch(1);
            leftSwitch.Sibling = rightSwitch;
            rightSwitch.Sibling = leftSwitch;
            leftSwitch.ReadSettings += new EventHandler(rightSwitch.readButton_Click);
            rightSwitch.ReadSettings += new EventHandler(leftSwitch.readButton_Click);
            switchContainer.MoveSplitter(50.0);
            switchContainer.IsSplitterFixed = true;
            switchContainer.LeftPage = leftSwitch;
            switchContainer.RightPage = rightSwitch;

            // Each tab gets exactly one control, which DPTabControl_Click, DPTabControl_Selected
            // and GetMasterFittingPageLocation reach as Controls[0].
            audiogramTab.Controls.Add(audiogramPage);
            fittingTab.Controls.Add(fittingContainer);
            datalogTab.Controls.Add(datalogPage);
            settingsTab.Controls.Add(settingsContainer);
            switchTab.Controls.Add(switchContainer);

            // Tab names are the TabType names so GetTab can find a tab by TabType.ToString(); the
            // User Switch tab shows a spaced caption but keeps the enum name as its Name.
            audiogramTab.Name = TabType.Audiogram.ToString();
            audiogramTab.Text = TabType.Audiogram.ToString();
            fittingTab.Name = TabType.Fitting.ToString();
            fittingTab.Text = TabType.Fitting.ToString();
            datalogTab.Name = TabType.Datalog.ToString();
            datalogTab.Text = TabType.Datalog.ToString();
            settingsTab.Name = TabType.Settings.ToString();
            settingsTab.Text = TabType.Settings.ToString();
            switchTab.Name = TabType.UserSwitch.ToString();
            switchTab.Text = "User Switch";

            // Adding order gives the audiogram tab index 0, which LoadDefaults selects.
            DPTabControl.TabPages.Add(audiogramTab);
            DPTabControl.TabPages.Add(fittingTab);
            DPTabControl.TabPages.Add(datalogTab);
            DPTabControl.TabPages.Add(settingsTab);
            DPTabControl.TabPages.Add(switchTab);

            // The Noah tab and its page exist only when Program.IsNoahInstalled() is true; the
            // page is named "Noah" because NoahConnectionChangedHandler, SaveVisitData and
            // SelectTab look it up by that name. DisplayNoahTab can later add or remove the tab.
            if (Program.IsNoahInstalled())
            {
                DrawablePage_Noah noahPage = new DrawablePage_Noah();
                noahPage.Name = "Noah";
                noahPage.Dock = DockStyle.Fill;
                noahTab.Controls.Add(noahPage);
                noahTab.Text = "NOAH";
                DPTabControl.TabPages.Add(noahTab);
            }

            // The form subscribes to its own events so the NoahConnected and ActiveProgrammer
            // setters always have a handler to call.
            NoahConnection_Changed += new EventHandler(NoahConnectionChangedHandler);
            ActiveProgrammer_Changed += new EventHandler(ActiveProgrammerChangedHandler);
            DPTabControl.Selected += new TabControlEventHandler(DPTabControl_Selected);

            // LoadDefaults resets the boxes and Program.Doc; UpdateToolbar then reads isMuted from
            // both aids, so it must follow.
            LoadDefaults();
            UpdateToolbar();

            // The temporary data file is deleted in FormClosing, so finding it here means the
            // previous session did not pass through FormClosing; Recover Data is enabled to reload
            // it.
            if (File.Exists(Constants.PRIBELIO_TEMP_DATA_FILE))
            {
                recoverDataToolStripMenuItem.Enabled = true;
            }

            this.Cursor = Cursors.Arrow;
        }

        #endregion Construction

        #region Event Handlers and Implementations for UI

        /// <summary>
        /// Backed by the static Program.m_bConnectedToNoah; the setter raises
        /// NoahConnection_Changed only on a real change, which shows or hides the Avant buttons and
        /// refreshes the Noah page.
        /// </summary>
        internal bool NoahConnected
        {
            get { return Program.m_bConnectedToNoah; }
            set
            {
                if (Program.m_bConnectedToNoah != value)
                {
                    Program.m_bConnectedToNoah = value;
                    NoahConnection_Changed(this, null);
                }
            }
        }

        private void DPTabControl_Click(object sender, EventArgs e)
        {
            // When user clicks on the tab control, it likes to activate the first fitting
            // page, not the one they clicked on.  Check controls for a doubled page and
            // set focus accordingly.
            TabPage tabpage = ((TabControl)sender).SelectedTab;

            // Only split containers hold a pair of pages that can have a master; when no page is
            // master, or the tab holds a single page, focus goes to the tab page itself.
            if (tabpage.Controls[0] is DrawablePage_SplitContainer)
            {
                DrawablePage[] pageArray = ((DrawablePage_SplitContainer)tabpage.Controls[0]).AllPages;
                DrawablePage masterPage = null;
                foreach (DrawablePage page in pageArray)
                {
                    if (page.Master)
                    {
                        masterPage = page;
                        break;
                    }
                }
                if (masterPage != null)
                {
                    masterPage.Focus();
                }
                else
                {
                    tabpage.Focus();
                }
            }
            else
            {
                tabpage.Focus();
            }
        }
        /// <summary>
        /// Prohibits exit from the Audiogram tab unless manualEntryMode boolean is false.
        /// </summary>
        /// <param name="sender">An object representing what initiated this handler.</param>
        /// <param name="e">Tab Control Cancel Event Arguments.</param>
        private void dpTabControl_Deselecting(object sender, TabControlCancelEventArgs e)
        {
            // Make sure user has selected Accept or Discard before allowing exit from Audiogram tab
            if (manualEntryMode)
            {
                // Put a message on the screen and prohibit exit (Canceling) until user has either
                // accepted or discarded changes
                MessageBox.Show("You must complete manual entry of audiometric data before exiting the Audiogram tab.\n\n" +
                    "Right click to Accept or Discard changes.", Program.AppName + " - Audiometric Data Entry",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.audiogramTab.Focus();
                e.Cancel = true;
            }
        }

        private void DP_TabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            Pen redPen = new Pen(Color.Red);
            Graphics g = this.CreateGraphics();
            g.DrawLine(redPen, 0, 0, 200, 200);
            redPen.Dispose();
            g.Dispose();
            return;
        }

        /// <summary>
        /// Disables the left product box while that side is in fitting mode and enables it again
        /// when the mode ends; the right-side handler below does the same for the right box.
        /// </summary>
        private void leftSideFitting_FittingModeChange(object sender, FittingModeChangeEventArgs e)
        {
            LeftProduct.Enabled = !e.InFittingMode;
        }

        private void rightSideFitting_FittingModeChange(object sender, FittingModeChangeEventArgs e)
        {
            RightProduct.Enabled = !e.InFittingMode;
        }

        /// <summary>
        /// Only the Fitting and Audiogram tabs rebuild curve graphics when selected: a single page
        /// gets one call, a split container one call for each of its pages.
        /// </summary>
        private void DPTabControl_Selected(object sender, TabControlEventArgs e)
        {
            if (e.TabPage == fittingTab || e.TabPage == audiogramTab)
            {
                if (e.TabPage.Controls[0] is DrawablePage)
                {
                    DrawablePage fPage = ((DrawablePage)e.TabPage.Controls[0]);
                    fPage.CreateCurveGraphics();
                }
                else if (e.TabPage.Controls[0] is DrawablePage_SplitContainer)
                {
                    DrawablePage_SplitContainer container = (DrawablePage_SplitContainer)e.TabPage.Controls[0];
                    DrawablePage[] pageArray = container.AllPages;
                    foreach (DrawablePage page in pageArray)
                    {
                        page.CreateCurveGraphics();
                    }
                }
            }
        }


        /// <summary>
        /// Commits only a real change: the new gender goes into the file data, the temporary
        /// recovery file is rewritten and the exit code marks data to save.
        /// SelectionChangeCommitted fires only for user choices, so SetTextBoxesAndEnables setting
        /// the box does not come here.
        /// </summary>
        private void Gender_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (Program.Doc.fileData.sCustomerGender != (string)Gender.SelectedItem)
            {
                Program.Doc.fileData.sCustomerGender = (string)Gender.SelectedItem;
                Program.View.SaveFile(Constants.PRIBELIO_TEMP_DATA_FILE);
                Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
            }
        }

        /// <summary>
        /// Applies the product, link and tip chosen in the boxes of one side to that side's hearing
        /// aid, recalculating defaults when anything differs, then refreshes the side's boxes and
        /// the fitting and settings pages.
        /// </summary>
        private void OnHearingAidConfigChange(object sender, EventArgs e)
        {
            // Left is side 0, right is side 1
            int side, tipValue, linkValue;
            haProduct newProduct;
            bool bAdaptiveProcessing = true;

            // Any of the three left boxes selects side 0 and any other sender, the right boxes,
            // selects side 1; all three values of that side are read, not only the box that
            // changed.
            if (sender == LeftProduct || sender == LeftTip || sender == LeftLink)
            {
                side = 0;
                // Products are matched by their description text, which is what
                // AddProductsLinksAndTips put into the product boxes.
                newProduct = Program.ProductList.Find(h => h.description == (string)LeftProduct.SelectedItem);
                tipValue = HearingAid.GetTipByName(LeftTip.SelectedItem.ToString());
                linkValue = HearingAid.GetLinkByName(LeftLink.SelectedItem.ToString());
            }
            else
            {
                side = 1;
                newProduct = Program.ProductList.Find(h => h.description == (string)RightProduct.SelectedItem);
                tipValue = HearingAid.GetTipByName(RightTip.SelectedItem.ToString());
                linkValue = HearingAid.GetLinkByName(RightLink.SelectedItem.ToString());
            }

            HearingAid hearingAid = Program.Doc.hearingAid[side];
            haProduct oldProduct = Program.Doc.hearingAid[side].Product;

            // Need to update the status line with new HA configuration
            if (oldProduct.description != newProduct.description || hearingAid.tip != tipValue || hearingAid.link != linkValue)
            {
                // The fit recalculation is evaluated only when switching from one real product to
                // a different real product; choosing or leaving ZH.NoProduct keeps adaptive
                // processing at true.
                if (oldProduct != ZH.NoProduct && oldProduct != newProduct && newProduct != ZH.NoProduct)
                {
                    bAdaptiveProcessing = Program.Doc.EvalFitRecalculation(oldProduct, newProduct);
                }
                // Defaults are set before ChangeConfig applies the new product, link and tip;
                // painting is held off from here until the pages have been updated below.
                Program.Doc.SetHearingAidDefaults(side, false, bAdaptiveProcessing);
                enablePainting = false;
                hearingAid.ChangeConfig(newProduct, linkValue, tipValue, bAdaptiveProcessing);
            }

            // The boxes are then set from the hearing aid object, so they show what the aid holds
            // after ChangeConfig even when nothing changed; painting is re-enabled before the
            // repaint.
            UpdateHearingAidGUI(side);
            UpdateGUITabs();
            enablePainting = true;
            InvalidatePage();
        }
        #region Text Box Events

        #region Name Box Events
        /// <summary>
        /// Called by SetTextBoxesAndEnables after names are loaded; an empty box is colored gray as
        /// well, though no placeholder word is put into it.
        /// </summary>
        private void Name_Init()
        {
            // Placeholder text ("First", "Middle", "Last") is shown in gray,
            // real names in black.
            TextBox[] textboxes = new TextBox[6] { patientFirstNameTextBox, patientMiddleNameTextBox, patientLastNameTextBox, consultantFirstNameTextBox, consultantMiddleNameTextBox, consultantLastNameTextBox };
            
            foreach (TextBox tb in textboxes)
            {
                if (tb != null)
                {
                    if (string.IsNullOrEmpty(tb.Text) || tb.Text == "First" || tb.Text == "Middle" || tb.Text == "Last")
                    {
                        tb.ForeColor = Color.LightGray;
                        continue;
                    }
                }
                tb.ForeColor = Color.Black;
            }
        }

        private void Name_Enter(object sender, EventArgs e)
        {
            // When the user clicks in these text boxes, we want to get rid of the
            // "First", "Middle", or "Last" text.
            TextBox tb = (TextBox)sender;
            string tbValue = tb.Text;
            bool first, middle, last;
            first = middle = last = false;

            // Only a box showing its own placeholder is cleared: a first-name box is cleared when
            // it reads First, but a first-name box reading Last keeps its text.
            if(tb == patientFirstNameTextBox || tb == consultantFirstNameTextBox)
            {
                if (tbValue == "First")
                    first = true;
            }
            else if (tb == patientMiddleNameTextBox || tb == consultantMiddleNameTextBox)
            {
                if (tbValue == "Middle")
                    middle = true;
            }
            else if (tb == patientLastNameTextBox || tb == consultantLastNameTextBox)
            {
                if (tbValue == "Last")
                    last = true;
            }

            // The text turns black in every case, so whatever the user types appears in black.
            if (tb.ForeColor != Color.Black)
                tb.ForeColor = Color.Black;

            if(first || middle || last)
                tb.Text = "";
        }
        /// <summary>
        /// Corrects the first and last name fields if they are empty.
        /// Saves the patient and consultant name data if it has changed.
        /// </summary>
        /// <param name="sender">An object representing the sender of this command.</param>
        /// <param name="e">EventArgs object representing the arguments given to the method.</param>
        private void Name_Leave(object sender, EventArgs e)
        {
            // When the user leaves these text boxes with every name empty, restore the
            // "First", "Middle", and "Last" text.
            TextBox tb = (TextBox)sender;
            
            
            // The license box is also wired to this handler; it matches neither group, so the
            // placeholder step is skipped and only the save step runs for it.
            TextBox firstB = null;
            TextBox middleB = null;
            TextBox lastB = null;

            if (tb == consultantFirstNameTextBox || tb == consultantMiddleNameTextBox || tb == consultantLastNameTextBox)
            {
                firstB = consultantFirstNameTextBox;
                middleB = consultantMiddleNameTextBox;
                lastB = consultantLastNameTextBox;
            }
            else if (tb == patientFirstNameTextBox || tb == patientMiddleNameTextBox || tb == patientLastNameTextBox)
            {
                firstB = patientFirstNameTextBox;
                middleB = patientMiddleNameTextBox;
                lastB = patientLastNameTextBox;
            }

            // Placeholders are restored only when all three boxes of the group are empty or
            // already show placeholders. Example: first and middle empty and last filled restores
            // nothing, and the two empty names are then stored below as empty strings.
            if (firstB != null)
            {
                if (string.IsNullOrEmpty(firstB.Text) || firstB.Text == "First")
                {
                    if (middleB != null)
                    {
                        if (string.IsNullOrEmpty(middleB.Text) || middleB.Text == "Middle")
                        {
                            if (lastB != null)
                            {
                                if (string.IsNullOrEmpty(lastB.Text) || lastB.Text == "Last")
                                {
                                    firstB.Text = "First";
                                    firstB.ForeColor = Color.LightGray;
                                    middleB.Text = "Middle";
                                    middleB.ForeColor = Color.LightGray;
                                    lastB.Text = "Last";
                                    lastB.ForeColor = Color.LightGray;
                                }
                            }
                        }
                    }
                }
            }

            // Each name is copied into the file data only when it differs from the stored value
            // and is not its own placeholder word, so a group showing First, Middle, Last never
            // overwrites stored names.
            bool changed = false;
            // Update the file data if it has changed
            if (Program.Doc.fileData.sCustomerFirstName != PatientFirstName && PatientFirstName != "First")
            {
                Program.Doc.fileData.sCustomerFirstName = PatientFirstName;
                changed = true;
            }
            if (Program.Doc.fileData.sCustomerMiddleName != PatientMiddleName && PatientMiddleName != "Middle")
            {
                Program.Doc.fileData.sCustomerMiddleName = PatientMiddleName;
                changed = true;
            }
            if (Program.Doc.fileData.sCustomerLastName != PatientLastName && PatientLastName != "Last")
            {
                Program.Doc.fileData.sCustomerLastName = PatientLastName;
                changed = true;
            }

            if (Program.Doc.fileData.sHCFirstName != ConsultantFirstName && ConsultantFirstName != "First")
            {
                Program.Doc.fileData.sHCFirstName = ConsultantFirstName;
                changed = true;
            }
            if (Program.Doc.fileData.sHCMiddleName != ConsultantMiddleName && ConsultantMiddleName != "Middle")
            {
                Program.Doc.fileData.sHCMiddleName = ConsultantMiddleName;
                changed = true;
            }
            if (Program.Doc.fileData.sHCLastName != ConsultantLastName && ConsultantLastName != "Last")
            {
                Program.Doc.fileData.sHCLastName = ConsultantLastName;
                changed = true;
            }

            // The license is copied only when non-empty, so clearing the license box never clears
            // the stored value.
            if (Program.Doc.fileData.sHCLicenseNumber != HC_LicenseNumber.Text && HC_LicenseNumber.Text != "")
            {
                Program.Doc.fileData.sHCLicenseNumber = HC_LicenseNumber.Text;
                changed = true;
            }

            // Any change rewrites the temporary recovery file and marks the session as having data
            // to save for the exit code.
            if (changed)
            {
                Program.View.SaveFile(Constants.PRIBELIO_TEMP_DATA_FILE);
                Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
            }
        }

        #endregion // Name Box Events


        #endregion Text Box Events
        #region File Menu Events
        /// <summary>
        /// Prints only when the user confirms the dialog; an invalid printer is reported in a
        /// message box instead of being thrown.
        /// </summary>
        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (printDlg.ShowDialog() == DialogResult.OK)
                {
                    printDoc.Print();
                }
            }
            catch (InvalidPrinterException ipe)
            {
                MessageBox.Show("Printer settings are not valid.\n\n" + ipe.Message, Program.AppName + " - Printer",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Any exception from the preview dialog is caught and shown, so a printer problem does not
        /// end the program.
        /// </summary>
        private void printPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            previewDlg.UseAntiAlias = true;
            previewDlg.WindowState = FormWindowState.Normal;
            try
            {
                previewDlg.ShowDialog();
            }
            catch (Exception ex)
            {
                // Prevent a media disconnect exception that occurred when a
                // USB printer was NOT connected, but a prior USB printer
                // had been.  The printer needed to be re-installed.
                MessageBox.Show("Printer settings are not valid.\n\n" 
                    + ex.Message + "\n\nTry the Print function to install a printer.", Program.AppName + " - Printer",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


        }

        /// <summary>
        /// Page and printer settings from the dialog are copied to printDoc only on OK; print and
        /// preview use them through that shared document.
        /// </summary>
        private void pageSetupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (setupDlg.ShowDialog() == DialogResult.OK)
                {
                    printDoc.DefaultPageSettings = setupDlg.PageSettings;
                    printDoc.PrinterSettings = setupDlg.PrinterSettings;
                }
            }
            catch (Exception ex)
            {
                // Prevent a media disconnect exception that occurred when a
                // USB printer was NOT connected, but a prior USB printer
                // had been.  The printer needed to be re-installed.
                MessageBox.Show("Printer settings are not valid.\n\n" 
                    + ex.Message + "\n\nTry the Print function to install a printer.", Program.AppName + " - Printer",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Prints a snapshot of the whole window: the form is drawn into a bitmap of its own size
        /// and scaled into the page margins. HasMorePages is never set, so each print job is one
        /// page.
        /// </summary>
        private void pd_Print(object sender, PrintPageEventArgs e)
        {
            Rectangle screenBounds;
            Bitmap screenBitmap;

            screenBounds = new Rectangle(0,
                                         0,
                                         this.Width,
                                         this.Height);
            screenBitmap = new System.Drawing.Bitmap(this.Width, this.Height);

            // DrawToBitmap must come before DrawImage; the bitmap is disposed right after, once it
            // has been drawn onto the page.
            this.DrawToBitmap(screenBitmap, screenBounds);
            e.Graphics.DrawImage(screenBitmap, e.MarginBounds);
            screenBitmap.Dispose();
        }

        #endregion File Menu Events
        #region Help Menu Events
        private void aboutPRIBELIOToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string aboutText = "";
            Assembly currentAsm = System.Reflection.Assembly.GetEntryAssembly();
            var copyrightAttribute = currentAsm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0] as AssemblyCopyrightAttribute;
            string copyright = copyrightAttribute.Copyright;
            var companyAttribute = currentAsm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0] as AssemblyCompanyAttribute;
            string company = companyAttribute.Company;
            int i;

            aboutText += Program.AppName + " - 30009-001 Rev A v" + System.Windows.Forms.Application.ProductVersion + "\n\n";
            aboutText += string.Format("{0} {1}\n\n", copyright, company);
            aboutText += "SOFTWARE\t\tVERSION\n";
            // One line per entry up to SoftwareIndex.Number_of_Software_Components, showing the
            // version when installed and "Not Installed/Found" otherwise.
            for (i = 0; i < (int)SoftwareIndex.Number_of_Software_Components; i++)
            {
                aboutText += Program.installedSoftware[i].description + "\t\t";
                if (Program.installedSoftware[i].installed)
                {
                    aboutText += Program.installedSoftware[i].version + "\n";
                }
                else
                {
                    aboutText += "Not Installed/Found\n";
                }
            }

            aboutText += "\nHARDWARE\t\tVERSION\n";

            // Hardware lines appear only for connected devices; the A2D and REM lines each appear
            // once when either of their two devices is connected.
            if (Program.USBDevices.Devices[USBDeviceType.AvantFull].Connected)
            {
                aboutText += "Avant\t\t" + Connections.USB.Audio.AvantFullDriver + "\n";
            }

            if (Program.USBDevices.Devices[USBDeviceType.AvantA2D].Connected ||
                Program.USBDevices.Devices[USBDeviceType.AvantA2D2].Connected)
            {
                aboutText += "AvantA2D\t\t" + Connections.USB.Audio.AvantA2DDriver + "\n";
            }

            if (Program.USBDevices.Devices[USBDeviceType.AvantREM1].Connected ||
                Program.USBDevices.Devices[USBDeviceType.AvantREM2].Connected)
            {
                aboutText += "AvantREM\t\t" + Connections.USB.Audio.AvantREMDriver + "\n";
            }

            if (Program.USBDevices.Devices[USBDeviceType.SDTPro].Connected)
            {
                aboutText += "SDT Pro\t\t\t" + Program.USBDevices.Devices[USBDeviceType.SDTPro].Driver + "\n";
            }
            if (Program.USBDevices.Devices[USBDeviceType.HiPro].Connected)
            {
                aboutText += "HIPRO\t\t\t" + Program.USBDevices.Devices[USBDeviceType.HiPro].Driver + "\n";
            }
            if (Program.USBDevices.Devices[USBDeviceType.TrezioCharger].Connected)
            {
                aboutText += "Charger\t\t\t" + Program.USBDevices.Devices[USBDeviceType.TrezioCharger].Driver + "\n";
            }

            // ToShortDateString formats the expiry in the current culture's short date pattern.
            aboutText += "\nLicense Expires\t\t" + Program.Doc.appLicense.dateOfExpiry.ToShortDateString();
            if (Program.Doc.appLicense.LicenseStatus == License.LicenseStatusCode.TRIAL)
                aboutText += " (TRIAL)";
            aboutText += "\nMachine ID \t\t" + Program.Doc.appLicense.macAddress;
            MessageBox.Show(aboutText, "About " + Program.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Places the machine ID on the clipboard and shows it in a confirmation box.
        /// </summary>
        private void copyMachineIDToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(Program.Doc.appLicense.macAddress);
            MessageBox.Show("Machine ID: " + Program.Doc.appLicense.macAddress + " was copied to the clipboard", Program.AppName + " - MachineID", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion Help Menu Events
        #region Tool Menu Events
        private void detectHearingAidsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Detect();
        }

        /// <summary>
        /// Opens a detecting connection to each side in turn, left then right, and reports the
        /// result in the status bar and message boxes; sides are handled independently, so a
        /// missing left aid does not stop the right one.
        /// </summary>
        private void Detect()
        {
            bool detectLockout;
            HearingAid.OpenStatus hresult;
            string message;
            string sSelectedSide;
            int previousTip;
            haProduct previousProduct;
            bool bAdaptiveProcessing = false;

            DisplayCircle(true);
            DisplayStatus(StatusAction.Write, "");

            /// Important note ...
            /// AFC training and fittings are based on the particular hearing aid.
            /// AFC training and fittings must be cleared when the hearing aid is swapped out.
            /// In other words, it must be treated as if it is intended for a different user.
            /// This prevents the programmer from learning the unfitted hearing aid "signature"
            for (int loop = 0; loop < 2; ++loop)
            {
                if (loop == 0)
                {
                    sSelectedSide = "Left"; // Selecting LEFT
                }
                else
                {
                    sSelectedSide = "Right"; // Selecting RIGHT
                }

                HearingAid hearingAid = Program.Doc.hearingAid[loop];
                previousTip = hearingAid.tip;
                previousProduct = hearingAid.Product;


                DisplayStatus(StatusAction.Append, sSelectedSide + ": ");

                // Painting is held off while the connection opens; when detectLockout is reported,
                // the tabs and the side's boxes are refreshed at once, before the result is
                // reported.
                enablePainting = false;
                hresult = hearingAid.OpenConnection(true, out detectLockout);
                if (detectLockout)
                {
                    UpdateGUITabs();
                    enablePainting = true;
                    UpdateHearingAidGUI(loop);
                }
                enablePainting = true;
                // No aid gives a warning, any other status than OK an error box with the status
                // name, and only OK can clear the AFC, data log and settings state below.
                if (hresult == HearingAid.OpenStatus.NoAid)
                {
                    DisplayStatus(StatusAction.Append, "No aid detected. ");
                    MessageBox.Show(sSelectedSide + " hearing aid not detected", "Detect Aids",
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                else if (hresult != HearingAid.OpenStatus.OK)
                {
                    message = "Could not read data from " + sSelectedSide + " hearing aid\n\n";
                    message += "Error:\t" + hresult.ToString();
                    MessageBox.Show(message, Program.AppName + " - Detect Aid",
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    DisplayStatus(StatusAction.Append, "Detected. ");
                    if (detectLockout)
                    {
                        Program.Doc.ClearAFCDone(loop);
                        Program.Doc.ClearDataLog(loop);
                        Program.Doc.ClearSettings(loop);

                        // If the product or tip has changed, the fitting must be recalculated
                        if (previousProduct.description != hearingAid.Product.description || previousTip != hearingAid.tip)
                        {
                            bAdaptiveProcessing = Program.Doc.EvalFitRecalculation(previousProduct, hearingAid.Product);

                            // Recalculate hearing aid tables to scale the fitting to the custom tip.  This will adjust the ORT, MPO, etc ...
                            Program.Doc.CalculateFittingData(loop, bAdaptiveProcessing);
                        }
                    }
                }
            }

            // Both sides' boxes are refreshed at the end from whatever the aids reported.
            DisplayCircle(false);
            UpdateHearingAidGUI(0);
            UpdateHearingAidGUI(1);
        }

        /// <summary>
        /// The audiogram entry dialog is modal and disposed as soon as it closes.
        /// </summary>
        private void enterAudiogramToolStripButton_Click(object sender, EventArgs e)
        {
            EnterAudiogram dialog = new EnterAudiogram();
            dialog.ShowDialog(this);
            dialog.Dispose();
        }

        /// <summary>
        /// Export is refused in standalone mode, where LoadDefaults also disables this menu item;
        /// otherwise the export flag makes SaveVisitData build an "Export" file name and show where
        /// the data went.
        /// </summary>
        private void exportDataToFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (Program.m_bStandAloneMode)
            {
                MessageBox.Show("This function is not available in standalone mode", Program.AppName + " - Export",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            m_fileIsExporting = true;
            SaveVisitData(true);
        }

        /// <summary>
        /// Application.Exit raises FormClosing, so every exit check there still applies and can
        /// cancel the exit.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Does nothing when the help file is not present.
        /// </summary>
        private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (File.Exists(Constants.PRIBELIO_HELP_FILE))
            {
                Help.ShowHelp(null, Constants.PRIBELIO_HELP_FILE);
            }
        }

        /// <summary>
        /// Picks the first connected device in the order AvantFull, AvantA2D, AvantA2D2 and
        /// launches A2D with it; nothing happens when none is connected.
        /// </summary>
        private void launchAvantA2DToolStripMenuItem_Click(object sender, EventArgs e)
        {
            USBDeviceType? device = null;

            if (Program.USBDevices.Devices[USBDeviceType.AvantFull].Connected)
            {
                device = USBDeviceType.AvantFull;
            }
            else if (Program.USBDevices.Devices[USBDeviceType.AvantA2D].Connected)
            {
                device = USBDeviceType.AvantA2D;
            }
            else if (Program.USBDevices.Devices[USBDeviceType.AvantA2D2].Connected)
            {
                device = USBDeviceType.AvantA2D2;
            }

            if (device.HasValue)
            {
                Program.Avant.LaunchA2D(device.Value);
            }
        }

        /// <summary>
        /// Same choice as the A2D launcher with the REM devices: AvantFull first, then AvantREM1,
        /// then AvantREM2.
        /// </summary>
        private void launchAvantREMToolStripMenuItem_Click(object sender, EventArgs e)
        {
            USBDeviceType? device = null;

            if (Program.USBDevices.Devices[USBDeviceType.AvantFull].Connected)
            {
                device = USBDeviceType.AvantFull;
            }
            else if (Program.USBDevices.Devices[USBDeviceType.AvantREM1].Connected)
            {
                device = USBDeviceType.AvantREM1;
            }
            else if (Program.USBDevices.Devices[USBDeviceType.AvantREM2].Connected)
            {
                device = USBDeviceType.AvantREM2;
            }

            if (device.HasValue)
            {
                Program.Avant.LaunchREM(device.Value);
            }
        }

        /// <summary>
        /// Toggles amplification on one side: the sender picks the side, a connection is opened and
        /// the current isMuted decides whether Mute or Unmute is sent.
        /// </summary>
        private void muteHAToolStripButton_Click(object sender, EventArgs e)
        {
            string side = "Left";
            string message;
            int sideValue = 0;

            DisplayCircle(true);
            DisplayStatus(StatusAction.Write, "");

            // Left is site = 0
            // Right is site = 1
            if (sender == muteRightHAToolStripButton)
            {
                sideValue = 1;
                side = "Right";
            }

            HearingAid hearingAid = Program.Doc.hearingAid[sideValue];
            // The status text names the action that is about to be attempted, based on the state
            // before the toggle.
            if (hearingAid.isMuted)
            {
                DisplayStatus(StatusAction.Append, "Enabling Amplification on " + side + ": ");
            }
            else
            {
                DisplayStatus(StatusAction.Append, "Disabling Amplification on " + side + ": ");
            }

            HearingAid.OpenStatus hresult;
            bool detectLockout;

            enablePainting = false;
            hresult = hearingAid.OpenConnection(true, out detectLockout);
            if (detectLockout)
            {
                UpdateGUITabs();
                enablePainting = true;
                UpdateHearingAidGUI(sideValue);
            }
            enablePainting = true;

            if (hresult == HearingAid.OpenStatus.NoAid)
            {
                DisplayStatus(StatusAction.Append, "No aid detected. ");
                MessageBox.Show(side + " hearing aid not detected", "Detect Aids",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                // When no aid is found or the open fails, the side is marked unmuted, which
                // UpdateToolbar then shows.
                hearingAid.isMuted = false;
            }
            else if (hresult != HearingAid.OpenStatus.OK)
            {
                message = "Could not open hearing aid\n\n";
                message += "Error:\t" + hresult.ToString();
                MessageBox.Show(message, Program.AppName + " - Amplify Aid",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                hearingAid.isMuted = false;
            }
            else if (sender == muteLeftHAToolStripButton)
            {
                // isMuted takes the outcome: after Mute it is the call's result, after Unmute its
                // inverse, so a failed Unmute leaves the aid marked muted and Done is written only
                // on success.
                if (!hearingAid.isMuted)
                {
                    hearingAid.isMuted = hearingAid.SetSettings("Mute", hearingAid.settings);
                    // Tinnitus masking is switched only on aids that have the feature, and its
                    // result does not affect isMuted.
                    if (hearingAid.isTinnitusMaskerFeatured)
                    {
                        hearingAid.SetSettings("disableTinnitusMasking", hearingAid.settings);
                    }
                    if (hearingAid.isMuted)
                    {
                        DisplayStatus(StatusAction.Done, " ");
                    }
                }
                else
                {
                    // The right branch below repeats this logic for the right button; both rely on
                    // sender to tell them apart.
                    hearingAid.isMuted = !hearingAid.SetSettings("Unmute", hearingAid.settings);
                    if (hearingAid.isTinnitusMaskerFeatured)
                    {
                        hearingAid.SetSettings("enableTinnitusMasking", hearingAid.settings);
                    }
                    if (!hearingAid.isMuted)
                    {
                        DisplayStatus(StatusAction.Done, " ");
                    }
                }
            }
            else if (sender == muteRightHAToolStripButton)
            {
                if (!hearingAid.isMuted)
                {
                    hearingAid.isMuted = hearingAid.SetSettings("Mute", hearingAid.settings);
                    if (hearingAid.isTinnitusMaskerFeatured)
                    {
                        hearingAid.SetSettings("disableTinnitusMasking", hearingAid.settings);
                    }
                    if (hearingAid.isMuted)
                    {
                        DisplayStatus(StatusAction.Done, " ");
                    }
                }
                else
                {
                    hearingAid.isMuted = !hearingAid.SetSettings("Unmute", hearingAid.settings);
                    if (hearingAid.isTinnitusMaskerFeatured)
                    {
                        hearingAid.SetSettings("enableTinnitusMasking", hearingAid.settings);
                    }
                    if (!hearingAid.isMuted)
                    {
                        DisplayStatus(StatusAction.Done, " ");
                    }
                }
            }

            DisplayCircle(false);
            UpdateHearingAidGUI(0);
            UpdateHearingAidGUI(1);
        }

        /// <summary>
        /// Clears all hearing-aid data in memory after a Yes/No prompt that defaults to No; it is
        /// refused outright while either side is in fitting mode, and the aids themselves are not
        /// contacted.
        /// </summary>
        private void newToolStripButton_Click(object sender, EventArgs e)
        {
            if (EitherFittingMode)
            {
                MessageBox.Show("Must End Fitting Mode to clear data", Program.AppName + " - Clear Data",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            DialogResult result;
            string message = "This will clear all hearing aid related data.\n\n";
            message += "No changes will be made to connected hearing aids.\n\n";
            message += "Continue?";
            result = MessageBox.Show(message, Program.AppName + " - Clear Data",
                MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                // Fresh aid objects with ZH.NoProduct replace both sides, each model is rebuilt
                // around its new aid so model and aid stay paired, and defaults are set with
                // adaptive processing on.
                Program.Doc.hearingAid[0] = new HearingAid(ZH.NoProduct, 0);
                Program.Doc.hearingAid[1] = new HearingAid(ZH.NoProduct, 1);
                Program.Doc.hearingAidModel[0] = new HearingAidModel(Program.Doc.hearingAid[0]);
                Program.Doc.hearingAidModel[1] = new HearingAidModel(Program.Doc.hearingAid[1]);
                Program.Doc.SetHearingAidDefaults(0, false, true);
                Program.Doc.SetHearingAidDefaults(1, false, true);
                // Only the product boxes are reset here before the repaint; tip and link boxes
                // keep their selection.
                LeftProduct.SelectedItem = "NONE";
                RightProduct.SelectedItem = "NONE";
                InvalidatePage();
            }

        }

        private void onlineHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(null, Constants.WEB_HELP_PAGE_URL);
        }

        /// <summary>
        /// Opens a visit file and, outside standalone mode, offers to import it into the current
        /// record.
        /// </summary>
        private void openVisitData_Click(object sender, EventArgs e)
        {
            // The current customer's names and ID are captured before SelectFile, since loading a
            // file rewrites Program.Doc.fileData.
            string sLastName = Program.Doc.fileData.sCustomerLastName;
            string sFirstName = Program.Doc.fileData.sCustomerFirstName;
            string sCustomerID = Program.Doc.fileData.sCustomerID;

            // Handle the importing of data whenever PRIBELIO is not running standalone and a file
            // was loaded.
            if (SelectFile(!Program.m_bStandAloneMode) && !Program.m_bStandAloneMode)
            {
                PRIBELIODoc.FileData fileData = Program.Doc.fileData;
                // Import is allowed only when the trimmed first and last names match exactly, case
                // included: " A" matches "A" but "a" does not.
                if ((String.Compare(sFirstName.Trim(), fileData.sCustomerFirstName.Trim(), StringComparison.Ordinal) == 0) &&
                    (String.Compare(sLastName.Trim(), fileData.sCustomerLastName.Trim(), StringComparison.Ordinal) == 0))
                {
                    DialogResult result = MessageBox.Show("The data read from the file can be imported into this record.\n\nContinue?", 
                        Program.AppName + " - Import Data", MessageBoxButtons.YesNo);
                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        // All imported data will have the server customer's ID overlayed on it.
                        fileData.sCustomerID = sCustomerID;

                        // Just save the imported data in the Server visit file.
                        this.SaveVisitData(false);
                        Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
                    }
                }
                else
                {
                    string message = "There is a mismatch in the customer information.\n\n";
                    message += "Server Customer Name:\t" + sLastName + "," + sFirstName + "\n";
                    message += "File Customer Name:\t\t" + fileData.sCustomerLastName + "," + fileData.sCustomerFirstName + "\n";
                    message += "\nThe data cannot be imported.";

                    MessageBox.Show(message, Program.AppName + " - Import Data", MessageBoxButtons.OK);
                    Program.m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;

                    // Handle the prepopulation of appropriate PRIBELIO data
                    if (File.Exists(Program.m_commandLineInputFile))
                    {
                        // The command-line input file is reloaded without preview or import,
                        // putting back the record the rejected file had replaced.
                        LoadFile(Program.m_commandLineInputFile, false, false);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the audiogram, fitting, AFC, Data Log, and Settings from the hearing aids being used.
        /// </summary>
        /// <param name="sender">An object representing what initiated this handler.</param>
        /// <param name="e">EventArgs that are a part of this handler.</param>
        private void readDataFromHearingAidsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reads audiogram, fitting, AFC, data log and settings from each side in turn; each
            // step runs only when the previous one succeeded, and a side that fails does not stop
            // the other.
            bool status, detectLockout;
            bool saveToFile = false;

            DisplayCircle(true);
            DisplayStatus(StatusAction.Write, "");

            // Handle each side: Left, then Right
            for (int i = 0; i < 2; ++i)
            {
                HearingAid.OpenStatus hresult;
                string message;
                string side;

                // These if statements set what ear side we are reading data from and operates on now.
                if (i == 0)
                {
                    side = "Left";
                }
                else
                {
                    side = "Right";
                }

                HearingAid currentHearingAid = Program.Doc.hearingAid[i];
                HearingAidModel currentHearingAidModel = Program.Doc.hearingAidModel[i];
                // The title is reset to the plain application name, dropping any Server or Local
                // file label set by PreviewFileData.
                this.Text = Program.AppName;

                DisplayStatus(StatusAction.Append, side + ": Validating");

                enablePainting = false;
                // Painting is held off while the connection opens, and a reported lockout
                // refreshes the tabs and the side's boxes straight away.
                hresult = currentHearingAid.OpenConnection(true, out detectLockout);
                if (detectLockout)
                {
                    UpdateGUITabs();
                    enablePainting = true;
                    UpdateHearingAidGUI(i);
                }
                enablePainting = true;

                if (hresult == HearingAid.OpenStatus.NoAid)
                {
                    DisplayStatus(StatusAction.Append, ": No aid detected. ");
                }
                else if (hresult != HearingAid.OpenStatus.OK)
                {
                    message = "Could not read data from " + side + " hearing aid\n\n";
                    message += "Error:\t" + hresult.ToString();
                    MessageBox.Show(message, Program.AppName + " - Read Data Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    Application.DoEvents();
                }
                else
                {
                    DisplayStatus(StatusAction.Append, ", Audiogram");
                    // The model is updated after every successful read so the pages show the aid's
                    // data step by step.
                    status = currentHearingAid.ReadDataFromHearingAid(true, false, false, false, 0);
                    if (!status)
                    {
                        DisplayStatus(StatusAction.Append, ": Failed. ");
                    }
                    else
                    {
                        currentHearingAidModel.Update(currentHearingAid);
                        // One successful audiogram read on either side is enough to write the
                        // temporary file and mark data to save at the end.
                        saveToFile = true;
                        // The audiogram-derived values and the filter parameters are recalculated
                        // before the fitting is read.
                        Program.Doc.CalcMedRxAudiogram(i);

                        // Recalculate internal filter parameters
                        Program.Doc.CalculateFittingData(i, true);

                        DisplayStatus(StatusAction.Append, ", Fitting");
                        status = currentHearingAid.ReadDataFromHearingAid(false, true, false, false, 0);
                        if (!status)
                        {
                            DisplayStatus(StatusAction.Append, ": Failed. ");
                        }
                        else
                        {
                            currentHearingAidModel.Update(currentHearingAid);
                            DisplayStatus(StatusAction.Append, ", AFC");
                            status = currentHearingAid.ReadDataFromHearingAid(false, false, true, false, 0);
                            if (!status)
                            {
                                DisplayStatus(StatusAction.Append, ": Failed. ");
                            }
                            else
                            {
                                currentHearingAidModel.Update(currentHearingAid);                                
                                // Gain margin and figure of merit are computed from the AFC data
                                // just read.
                                Program.View.CalculateGainMarginAndFigureOfMerit(i);
                                if (currentHearingAid.dataLogEnabled)
                                {
                                    DisplayStatus(StatusAction.Append, ", DataLog");
                                    status = currentHearingAid.GetDataLog();
                                    if (!status)
                                    {
                                        DisplayStatus(StatusAction.Append, ": Failed. ");
                                        // A data log failure skips the settings read and the Done
                                        // text for this side only; the loop goes on to the next
                                        // side.
                                        continue;
                                    }
                                    currentHearingAidModel.Update(currentHearingAid);
                                }

                                // A settings read failure is reported, but the model is still
                                // updated and the side ends with Done.
                                if (currentHearingAid.settingsEnabled)
                                {
                                    DisplayStatus(StatusAction.Append, ", Settings");
                                    status = currentHearingAid.GetSettings();
                                    if (!status)
                                    {
                                        DisplayStatus(StatusAction.Append, ": Failed. ");
                                    }
                                    currentHearingAidModel.Update(currentHearingAid);
                                }

                                DisplayStatus(StatusAction.Append, " Done. ");
                            }
                        }
                    }
                }
            }

            // Written once after both sides, so a partial read on one side is still kept in the
            // temporary file.
            if (saveToFile)
            {
                Program.View.SaveFile(Constants.PRIBELIO_TEMP_DATA_FILE);
                Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
            }

            DisplayCircle(false);
            UpdateHearingAidGUI(0);
            UpdateHearingAidGUI(1);
        }

        /// <summary>
        /// Reloads the temporary data file with preview on and import off; when the file is gone a
        /// warning is shown instead.
        /// </summary>
        private void recoverDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (File.Exists(Constants.PRIBELIO_TEMP_DATA_FILE))
            {
                LoadFile(Constants.PRIBELIO_TEMP_DATA_FILE, true, false);
                return;
            }

            MessageBox.Show("No data file to recover from was found.", Program.AppName + " - Recover",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// The toolbar Save button always shows where the data was saved.
        /// </summary>
        public void saveVisitData_Click(object sender, EventArgs e)
        {
            SaveVisitData(true);
        }

        /// <summary>
        /// Saves the visit data into a data log file.
        /// </summary>
        /// <param name="displaySavedFile">A bool determing if the file should be displayed.</param>
        private void SaveVisitData(bool displaySavedFile)
        {
            string dataFilePath = "";
            /// If we have connected to Noah, we should just skip all of this and save the new file in Noah.
            if (NoahConnected)
            {
                // When connected to Noah, the session is added there and the Noah page refreshed;
                // no file is written and the method returns here.
                Program.Noah.AddActionToNoah();
                ((DrawablePage_Noah)noahTab.Controls["Noah"]).RefreshControls();
                if (DPTabControl.SelectedTab == noahTab)
                    noahTab.Refresh();
                return;
            }

            // Handle determining the path file to use when saving the data.
            if (!Program.m_bStandAloneMode && !m_fileIsExporting && File.Exists(Program.m_commandLineInputFile))
            {
                // This is the fully qualified input file obtained from VALTAREN central store.
                dataFilePath = Program.m_commandLineInputFile;
            }
            else
            {
                // Build a temporary operational file using customer's last an first names in the fully qualified file name.
                DateTime now = DateTime.Now;
                // The name part is built from the non-placeholder names. Example: last L, first F,
                // middle M gives "L, F M"; only F gives "Last, F"; only M gives "Last, FirstM",
                // with no space.
                if (!string.IsNullOrEmpty(Program.View.PatientLastName) && string.Compare(Program.View.PatientLastName, "Last") != 0)
                {
                    dataFilePath = Program.View.PatientLastName;
                }
                if (!string.IsNullOrEmpty(Program.View.PatientFirstName) && string.Compare(Program.View.PatientFirstName, "First") != 0)
                {
                    if (string.IsNullOrEmpty(dataFilePath))
                    {
                        dataFilePath = "Last, " + Program.View.PatientFirstName;
                    }
                    else
                    {
                        dataFilePath += ", " + Program.View.PatientFirstName;
                    }
                }
                if (!string.IsNullOrEmpty(Program.View.PatientMiddleName) && string.Compare(Program.View.PatientMiddleName, "Middle") != 0)
                {
                    if (string.IsNullOrEmpty(dataFilePath))
                    {
                        dataFilePath = "Last, First" + Program.View.PatientMiddleName;
                    }
                    else
                    {
                        dataFilePath += " " + Program.View.PatientMiddleName;
                    }
                }
                // With no usable name the base becomes "Temporary <AppName> File".
                if (string.IsNullOrEmpty(dataFilePath))
                {
                    dataFilePath = "Temporary " + Program.AppName + " File";
                }
                else if (NoahConnected)
                {
                    dataFilePath = "Noah_" + dataFilePath;
                }

                if (m_fileIsExporting)
                {
                    dataFilePath = "Export " + dataFilePath;
                }

                // The folder constant is joined by plain concatenation, so it must end with a path
                // separator. Example: "Export L, F - " followed by the yyMMdd date, a dot and the
                // data extension.
                dataFilePath = Constants.LOCAL_PRIBELIO_DATA_FOLDER + dataFilePath + " - " +
                    now.ToString("yyMMdd") + "." + Program.AppDataFileExtension;
            }
            // A failed write always shows an error box; on success, the location is shown only
            // when displaySavedFile is true, and outside standalone mode the folder is not shown.
            if (!this.SaveFile(dataFilePath))
            {
                MessageBox.Show("The data could not be saved to " + dataFilePath, Program.AppName + " - Save Data",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Tell the user where the data was saved.
            else if (displaySavedFile)
            {
                string message = string.Empty;

                if (Program.m_bStandAloneMode)
                {
                    message = "Data saved to " + dataFilePath;
                }
                else
                {
                    message = "Data saved";
                }
                DisplayStatus(StatusAction.Write, message);
                MessageBox.Show(message);
            }
            // The export flag is cleared whether the file save succeeded or failed.
            m_fileIsExporting = false;
        }

        /// <summary>
        /// Sends audiogram, fitting and AFC data to each valid side, explains any recalculation or
        /// default AFC substitution, verifies the audiogram and fitting, then sends the AFC data
        /// once more; any failing step ends that side with "Failed" and moves on.
        /// </summary>
        private void sendDataToHearingAidsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool status, detectLockout;
            HearingAid.OpenStatus hresult;
            string message, side;
            haProduct writeProduct, readProduct;
            int readTip;

            DisplayCircle(true);
            DisplayStatus(StatusAction.Write, "");

            for (int loop = 0; loop < 2; ++loop)
            {
                if (loop == 0)
                {
                    side = "Left";
                }
                else
                {
                    side = "Right";
                }

                HearingAid hearingAid = Program.Doc.hearingAid[loop];
                readProduct = hearingAid.Product;
                readTip = hearingAid.tip;

                DisplayStatus(StatusAction.Append, side + ": Verifying");

                // Sides without a valid aid are skipped before any connection is opened.
                if (hearingAid.isValid == false)
                {
                    DisplayStatus(StatusAction.Append, ": No aid detected. ");
                    continue;
                }

                this.Text = Program.AppName;

                enablePainting = false;
                // The connection is opened with false, unlike Detect and Read Data, which pass
                // true; a reported lockout refreshes the tabs and boxes at once.
                hresult = hearingAid.OpenConnection(false, out detectLockout);
                if (detectLockout)
                {
                    UpdateGUITabs();
                    enablePainting = true;
                    UpdateHearingAidGUI(loop);
                }
                enablePainting = true;

                if (hresult == HearingAid.OpenStatus.NoAid)
                {
                    DisplayStatus(StatusAction.Append, ": No aid detected. ");
                    continue;
                }
                else if (hresult != HearingAid.OpenStatus.OK)
                {
                    message = "Could not send data to " + side + " hearing aid\n\n";
                    message += "Error:\t" + hresult.ToString();
                    MessageBox.Show(message, Program.AppName + " - Send Data Error",
                         MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    continue;
                }

                message = "";

                // The aid is read again from Program.Doc after opening, and its product becomes
                // the write target compared with the product captured before opening.
                hearingAid = Program.Doc.hearingAid[loop];
                writeProduct = hearingAid.Product;

                DisplayStatus(StatusAction.Append, ", Sending Audiogram");
                status = hearingAid.SendDataToHearingAid(true, false, false, false, 0);
                if (!status)
                {
                    DisplayStatus(StatusAction.Append, ": Failed. ");
                    continue;
                }
                DisplayStatus(StatusAction.Append, ", Fitting");
                status = hearingAid.SendDataToHearingAid(false, true, false, false, 0);
                if (!status)
                {
                    DisplayStatus(StatusAction.Append, ": Failed. ");
                    continue;
                }

                // The recalculation note is added only when the open reported a lockout and a real
                // product had been read before.
                if (detectLockout && readProduct != ZH.NoProduct)
                {
                    message = "The fitting data was retrieved from a " + readProduct.description + "(" + readTip.ToString() +
                    ") hearing aid\n" +
                    "and was written to a " + writeProduct.description + "(" + hearingAid.tip.ToString() + ") hearing aid.\n\n" +
                    "This required the fitting data to be recalculated and adjustments, if any, were lost.";
                }

                DisplayStatus(StatusAction.Append, ", AFC");
                // All AFC coefficients are specific to the product and tip combination ... even in VALTAREN
                // If the product has changed, need to obtain default coefficients anyway
                // Cannot modify AFC coefficients without knowing what product is connected
                if (readProduct == ZH.NoProduct || readProduct.numAFCCoeffts != writeProduct.numAFCCoeffts ||
                    readProduct.isPower != writeProduct.isPower || readTip != hearingAid.tip)
                {
                    // Set defaults for the AFC coefficients, gain margin, and figure of merit
                    // Must be sure that the numAFCCoeffts loaded in memory is the number
                    // to be written to the hearing aid
                    TransferDefaultAFC_CoefficientsToDataRecord(loop);

                    message += "\n\nThe AFC coefficients from the source data are incompatible with the\n" +
                        "target hearing aid and were not written.\n\n" +
                        "A default set of coefficients was written instead.";
                }
                
                // The AFC data, possibly replaced by defaults above, is sent after the fitting;
                // the gain margin is then recomputed from what was sent.
                status = hearingAid.SendDataToHearingAid(false, false, true, false, 0);
                if (!status)
                {
                    DisplayStatus(StatusAction.Append, ": Failed. ");
                    continue;
                }

                // Any note collected above is shown once per side, after the AFC send and before
                // verification.
                Program.View.CalculateGainMarginAndFigureOfMerit(loop);


                if (!string.IsNullOrEmpty(message))
                {
                    // This message box instructs that fitting have been recalculated.
                    MessageBox.Show(message, Program.AppName + " - Send Data to Hearing Aid",
                        MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                }

                // Verify that the data were written correctly
                DisplayStatus(StatusAction.Append, ", Verifying Audiogram");
                // Verification covers the audiogram, then the fitting; AFC data is not verified in
                // this sequence.
                status = hearingAid.VerifyHearingAidData(true, false, false, 0);
                if (!status)
                {
                    DisplayStatus(StatusAction.Append, ": Failed. ");
                    continue;
                }
                DisplayStatus(StatusAction.Append, ", Fitting");
                status = hearingAid.VerifyHearingAidData(false, true, false, 0);
                if (!status)
                {
                    DisplayStatus(StatusAction.Append, ": Failed. ");
                    continue;
                }
                // After verification the AFC data is sent a second time, and only then is the side
                // reported done.
                status = hearingAid.SendDataToHearingAid(false, false, true, false, 0);
                if (!status)
                {
                    DisplayStatus(StatusAction.Append, ": Failed. ");
                    continue;
                }

                DisplayStatus(StatusAction.Append, " Done. ");
            }
            DisplayCircle(false);
            UpdateHearingAidGUI(0);
            UpdateHearingAidGUI(1);
        }

        /// <summary>
        /// The status bar and toolbar menu items each flip the visibility of their strip.
        /// </summary>
        private void statusBarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            statusStrip1.Visible = !statusStrip1.Visible;
        }

        private void toolbarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStrip1.Visible = !toolStrip1.Visible;
        }
        #endregion Tool Menu Events
        #region View Menu Events

        /// <summary>
        /// Opens the preferences editor modally on the same Preferences instance this form uses.
        /// </summary>
        private void preferencesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PreferencesView newPrefs = new PreferencesView(userPreferences);
            newPrefs.ShowDialog();
        }
        #endregion View Menu Events
        #region Toolbar Events

        /// <summary>
        /// Routes the user's choice through the ActiveProgrammer setter so the change event and
        /// programmer switch happen.
        /// </summary>
        private void activeProgrammerComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            ActiveProgrammer = ((KeyValuePair<BasicDevice, string>)activeProgrammerComboBox.SelectedItem).Key;
        }

        private void ActiveProgrammerChangedHandler(object sender, EventArgs e)
        {
            // Close any open connections to prevent issues when switching between
            // programmers having different connection characteristics
            if (Program.Programmer != NO_PROGRAMMER)
            {
                Program.Doc.hearingAid[0].CloseConnection();
                Program.Doc.hearingAid[1].CloseConnection();
            }

            // Maps the selected device to its programmer constant; any other value, including
            // null, gives NO_PROGRAMMER.
            if (ActiveProgrammer == Program.USBDevices.Devices[USBDeviceType.SDTPro])
            {
                Program.Programmer = SDT_PROGRAMMER;
            }
            else if (ActiveProgrammer == Program.USBDevices.Devices[USBDeviceType.HiPro])
            {
                Program.Programmer = HIPRO_PROGRAMMER;
            }
            else if (ActiveProgrammer == Program.BluetoothDevices.NoahLink)
            {
                Program.Programmer = NOAHLINK_PROGRAMMER;
            }
            else
            {
                Program.Programmer = NO_PROGRAMMER;
            }
        }

        /// <summary>
        /// Runs a full detection first so the diagnostics dialog works with current aid data.
        /// </summary>
        private void diagnosticsButton_Click(object sender, EventArgs e)
        {
            Detect();
            DiagnosticsForm diag = new DiagnosticsForm();
            diag.ShowDialog();
        }

        /// <summary>
        /// Rescans for NOAHLink when the NOAH Rescan item is selected.
        /// </summary>
        /// <param name="sender">An object representing the sender of the action.</param>
        /// <param name="e">An EventArgs object.</param>
        private void noahlinkRescanButton_Click(object sender, EventArgs e)
        {
            // The icons are refreshed right after the rescan request; later state changes arrive
            // through ConnectionsChanged.
            Program.BluetoothDevices.NoahLink.Rescan();
            this.LoadDeviceIcons();
        }

        /// <summary>
        /// Calls for the disconnection of NOAHLink when the NOAH Disconnect item is selected.
        /// </summary>
        /// <param name="sender">An object representing the sender of the action.</param>
        /// <param name="e">An EventArgs object.</param>
        private void noahlinkDisconnectButton_Click(object sender, EventArgs e)
        {
            // The button is disabled at once so it cannot be pressed twice; LoadDeviceIcons
            // enables it again only if NoahLink is still available.
            noahlinkDisconnectToolStripButton.Enabled = false;
            if (Program.BluetoothDevices.NoahLink.Available)
            {
                Program.BluetoothDevices.NoahLink.Disconnect(true);
            }
            this.LoadDeviceIcons();
        }

        private void programRemoteToolStripButton_Click(object sender, EventArgs e)
        {
            // Write the serial numbers of both hearing aids to the remote control
            WriteSerialNumbersToRemote(true);
        }

        /// <summary>
        /// Checks the charger, then the remote, and writes serial numbers only when both are found;
        /// only the write step is inside the try block, so its errors are shown in a message box.
        /// </summary>
        private static void WriteSerialNumbersToRemote(bool useSelectedHearingAids)
        {
            if (!ZH.OpenCharger())
            {
                MessageBox.Show("A USB capable charger was not detected", Program.AppName + " - Charger",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            bool remote = ZH.OpenRemote();
            if (!remote)
            {
                MessageBox.Show("A remote was not detected or the remote is not yet ready to receive serial numbers.\n\n" +
                    "At least 20 seconds must elapse after a remote is inserted into the charger pocket.", Program.AppName + " - Charger",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                if (useSelectedHearingAids)
                {
                    string[] serialNumbers = new string[2];
                    haProduct[] products = new haProduct[2];
                    // Index 0 is the left aid and 1 the right one, for both the serial numbers and
                    // the products passed to the remote.
                    for (int side = 0; side < 2; side++)
                    {
                        serialNumbers[side] = Program.Doc.hearingAid[side].serialNumber;
                        products[side] = Program.Doc.hearingAid[side].Product;
                    }

                    ZH.WriteSerialNumbersToRemote(serialNumbers, products);
                }
                else
                {
                    ZH.WriteSerialNumbersToRemote();
                }

                MessageBox.Show("Serial number(s) sent to remote", Program.AppName + " - Charger",
                    MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while writing the serial numbers to the remote.\n\n" + ex.Message,
                    Program.AppName + " - Charger", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion Toolbar Events
        #region Program Events
        /// <summary>
        /// Loads the device icons into the GUI.
        /// </summary>
        /// <param name="sender">Object that represent the sender of the action.</param>
        /// <param name="e">Arguments sent in the event.</param>
        private void ConnectionsChanged(object sender, EventArgs e)
        {
            // Enumeration and NoahLink events can come from worker threads, so the call is passed
            // to the UI thread with the synchronous Invoke before any control is touched.
            if (InvokeRequired)
            {
                this.Invoke(new EventHandler(ConnectionsChanged), new object[] { sender, e });
                return;
            }

            this.LoadDeviceIcons();
        }

        private void NoahConnectionChangedHandler(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                this.Invoke(new EventHandler(NoahConnectionChangedHandler), new object[] { sender, e });
                return;
            }

            // The Avant launch buttons are hidden while connected to Noah and shown again after
            // disconnecting.
            launchAvantA2DToolStripButton.Visible = !NoahConnected;
            launchAvantREMToolStripButton.Visible = !NoahConnected;

            // This handler expects the Noah page that the constructor creates only when
            // Program.IsNoahInstalled() is true.
            DrawablePage_Noah noahPage = noahTab.Controls.Find("Noah", false)[0] as DrawablePage_Noah;
            noahPage.RefreshControls();
        }

        private void ZHCOMMIF_NoahLinkDisconnectEnd(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler(ZHCOMMIF_NoahLinkDisconnectEnd), new object[] { sender, e });
                return;
            }

            // Stops the NoahLink progress circle and appends the done text to that box.
            DisplayCircle(ref NoahLinkProgressBox, false);
            DisplayStatus(NoahLinkProgressBox, StatusAction.Done, null);
        }

        private void ZHCOMMIF_NoahLinkDisconnectStart(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler(ZHCOMMIF_NoahLinkDisconnectStart), new object[] { sender, e });
                return;
            }

            DisplayCircle(ref NoahLinkProgressBox, true);
            DisplayStatus(NoahLinkProgressBox, StatusAction.Write, "Disconnecting NOAHLink device... ");
        }

        private void ZHCOMMIF_NoahLinkSearchStart(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler(ZHCOMMIF_NoahLinkSearchStart), new object[] { sender, e });
                return;
            }

            DisplayCircle(ref NoahLinkProgressBox, true);
            DisplayStatus(NoahLinkProgressBox, StatusAction.Write, "Searching for NOAHLink device... ");
        }

        private void ZHCOMMIF_NoahLinkSearchEnd(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler(ZHCOMMIF_NoahLinkSearchEnd), new object[] { sender, e });
                return;
            }

            // The search result is appended to the text written when the search started, giving
            // "Searching for NOAHLink device... Found" or "... Not Found".
            if (Program.BluetoothDevices.NoahLink.Available)
            {
                DisplayStatus(NoahLinkProgressBox, StatusAction.Append, "Found");
            }
            else
            {
                DisplayStatus(NoahLinkProgressBox, StatusAction.Append, "Not Found");
            }
            DisplayCircle(ref NoahLinkProgressBox, false);
        }

        /// <summary>
        /// Only copies the reported state into the NoahLink object; no controls are touched, so no
        /// Invoke is done here.
        /// </summary>
        private void OnNoahLinkConnectionChanged(object sender, ZHCOMMIF.NoahlinkConnectionEventArgs e)
        {
            Program.BluetoothDevices.NoahLink.LoggedIn = e.LoggedIn;
            Program.BluetoothDevices.NoahLink.Available = e.Available;
            Program.BluetoothDevices.NoahLink.Connected = e.ConnectionActive;
        }

        /// <summary>
        /// Shows a NoahLink error on the UI thread, with fixed texts for the four known codes and
        /// the event's own message for others.
        /// </summary>
        public void OnNoahLinkDisplayError(object sender, ZHCOMMIF.NoahlinkErrorMsgEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ZHCOMMIF.ErrorMsgEventHandler(this.OnNoahLinkDisplayError), new object[] { sender, e });
                return;
            }

            string message = string.Empty;
            string disconnectText = "To connect, remove the NOAHlink device from the Control Panel (under Devices and Printers),"
                                  + " turn off the NOAHlink, re-pair the device with the NOAHlink Pairing Wizard, and rescan"
                                  + " for bluetooth devices. This may take multiple tries.";
            // The general-error and not-responding cases add the same re-pairing instructions; the
            // other two cases show a single short line.
            switch (e.ErrorCode)
            {
                case NOAHLINK_GENERAL_ERROR:
                    message = "NOAHlink driver error - Another user was logged in. This can happen if " + Program.AppName + 
                              " has previously crashed or another application is using NOAHlink. " + Environment.NewLine;
                    message += disconnectText;
                    break;
                case NOAHLINK_HEADER_NOT_VALID:
                    message = "Invalid header";
                    break;
                case NOAHLINK_DEFAULT_NOT_AVAILABLE:
                    message = "NOAHlink driver error - Default NOAHLink not found.";
                    break;
                case NOAHLINK_NOT_RESPONDING:
                    message = "Timeout - NOAHlink does not respond" + Environment.NewLine;
                    message += disconnectText;
                    break;
                default:
                    message = e.Message;
                    break;
            }

            MessageBox.Show(message, Program.AppName + " - NOAHlink Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Warns about a driver older than the device's minimum, showing both versions; the warning
        /// does not stop the device from being used.
        /// </summary>
        private void OldUSBDriverVersionFound(object sender, USBDevice.OldDriverEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new USBDevice.OldDriverEventHandler(OldUSBDriverVersionFound), new object[] { sender, e });
                return;
            }

            string message = "The driver for the " + e.Device.FriendlyName + " is below the minimum recommended driver version.\n\n" +
                "Installed Driver Version: " + e.Device.Driver.ToString() + "\n" +
                "Minimum Recommended Version: " + e.Device.MinimumDriver.ToString() + "\n\n" +
                "Unknown errors may occur as a result. It is recommended to install a newer driver.";
            MessageBox.Show(message, Program.AppName + " - Old Driver Found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        #endregion Program Events

        /// <summary>
        /// The event handler for closing PRIBELIO.
        /// </summary>
        /// <param name="sender">An object that represents the sender of the event.</param>
        /// <param name="e">A FormClosingEventArgs that contains the event data.</param>
        private void PRIBELIOView_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Checks run in a fixed order: fitting mode and manual entry refuse the exit outright,
            // missing names or gender may return the user to the form, a session with no changes
            // asks for confirmation outside standalone mode, data to save may raise AFC concerns
            // and is then saved, and cleanup always follows once the exit goes ahead.
            DialogResult ret = DialogResult.None;
            string message = "";
            bool patientNamesEmpty, genderNotSelected;
            patientNamesEmpty = genderNotSelected = false;

            // Need to exit Fitting Mode before saving data
            if (this.EitherFittingMode)
            {
                MessageBox.Show("Must End Fitting Mode to exit " + Program.AppName, Program.AppName + " - Cannot Exit",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                e.Cancel = true;
                return;
            }

            // Must either accept or discard changes before exiting
            if (this.manualEntryMode)
            {
                MessageBox.Show("Must complete manual entry of audiometric data before exiting " + Program.AppName + ".\n\n" +
                    "Right click to Accept or Discard changes.", Program.AppName + " - Audiometric Data Entry", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                e.Cancel = true;
                return;
            }

            // A name counts as missing when it is empty or still shows its placeholder; the
            // message collects one bullet per missing item.
            if (this.PatientLastName == "Last" || string.IsNullOrEmpty(this.PatientLastName))
            {
                // Provide opportunity to continue and provide customers last name
                message += "- The customer's last name has not been provided.\n\n";
                patientNamesEmpty = true;
            }
            if ((this.PatientFirstName == "First") || (string.IsNullOrEmpty(this.patientFirstNameTextBox.Text)))
            {
                // Provide opportunity to continue and provide customers first name
                message += "- The customer's first name has not been provided.\n\n";
                patientNamesEmpty = true;
            }

            // Check for gender requirement
            if (string.IsNullOrEmpty((string)Gender.SelectedItem) || ((string)Gender.SelectedItem == "NONE"))
            {
                message += "- The customer's gender has not been provided.\n\n";
                genderNotSelected = true;
            }

            // The missing-information prompt is skipped when launched from or connected to Noah.
            // No lets the exit go on and, when a name is missing, marks no change so nothing is
            // saved below; a missing gender alone does not stop the save.
            if (patientNamesEmpty || genderNotSelected)
            {
                // Message to the user for the bullets. 
                if (!Program.m_bLaunchFromNoah && !NoahConnected)
                {
                    message = "THERE IS MISSING INFORMATION.\n\n" + message;
                    message += "Click YES to supply the missing information.\n\n";
                    message += "IF YOU CLICK NO, " + Program.AppName + " DATA WILL NOT BE SAVED.";
                    ret = MessageBox.Show(message, Program.AppName + " - Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                    if (ret == System.Windows.Forms.DialogResult.No)
                    {
                        e.Cancel = false;
                        if (patientNamesEmpty)
                        {
                            Program.m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
                        }
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }


            if (!Program.m_bStandAloneMode)
            {
                // If no new data, confirm the exit since the PRIBELIO file won't be saved
                if (Program.m_exitValue == ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA)
                {
                    message = "During this " + Program.AppName + " session no new audiogram data was\n";
                    message += "generated and no fitting data was sent to the hearing aid.\n\n";
                    message += "Are you sure you want to exit " + Program.AppName + "?";
                    ret = MessageBox.Show(message, Program.AppName + " - Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (ret == System.Windows.Forms.DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // Only when data is marked to save are the AFC checks run and the visit saved; the
            // checks look only at sides holding a valid aid.
            if (Program.m_exitValue == ReturnCode.PRIBELIO_DATA_TO_SAVE)
            {
                message = "";
                for (int side = 0; side < 2; ++side)
                {
                    HearingAid currentHearingAid = Program.Doc.hearingAid[side];

                    if (currentHearingAid.isValid)
                    {
                        // String to display which side for the warning message
                        string sSelectedSide = (side == 0) ? "Left" : "Right";

                        // A side with no AFC training gets one concern; a trained side whose
                        // training is not current gets another.
                        if (Program.Doc.bIsAFCDone(side) == false)
                        {
                            message += "AFC training has not been conducted on the " + sSelectedSide + " hearing aid.\n" +
                            "Do the product and tip type match the current configuration?\n\n";
                        }
                        else if (!currentHearingAid.isAFCTrgCurrent)
                        {
                            message += "AFC training is not current on the " + sSelectedSide + " hearing aid.\n";
                        }

                        // Default coefficients are a separate concern and can be reported together
                        // with either training concern.
                        if (TestAFCDefaultCoeffts(side))
                        {
                            message += "AFC coefficients are currently set to defaults on the " + sSelectedSide + " hearing aid.\n";
                        }

                        if (string.IsNullOrEmpty(message) == false)
                        {
                            message += "\n";
                        }
                    }
                }

                if (!String.IsNullOrEmpty(message))
                {
                    message = Program.AppName + " has some concerns ....\n\n" + message;
                    message = message + "Click Yes to return to " + Program.AppName + ". Click No to save the data, as-is, and exit.";
                    // Yes cancels the exit and returns to the form; No falls through to the save.
                    ret = MessageBox.Show(message, Program.AppName + " - Data Concerns", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                    if (ret == System.Windows.Forms.DialogResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                // Saved without a confirmation box, through the same Noah or file path as the Save
                // button.
                SaveVisitData(false);
            }

            // Both connections are closed and NoahLink is disconnected before the temporary files
            // go.
            Program.Doc.hearingAid[0].CloseConnection();
            Program.Doc.hearingAid[1].CloseConnection();

            if (Program.BluetoothDevices.NoahLink.Available)
            {
                Program.BluetoothDevices.NoahLink.Disconnect(true);
            }

            // The temporary files are deleted so the next start does not offer Recover Data; the
            // exit code set after this carries Program.m_exitValue to the caller.
            if (File.Exists(Constants.PRIBELIO_TEMP_DATA_FILE))
            {
                File.Delete(Constants.PRIBELIO_TEMP_DATA_FILE);
            }

            if (File.Exists(Constants.PRIBELIO_NOAH_DATA_FILE))
            {
                File.Delete(Constants.PRIBELIO_NOAH_DATA_FILE);
            }

            // Set Valtaren exit code
            Environment.ExitCode = Program.m_exitValue;
        }

        /// <summary>
        /// Returns the master fitting page, the right page when it is master and the left
        /// otherwise, with sideOffset set to minus or plus the splitter distance. Example: splitter
        /// at 400 pixels with the right page master gives the right page and -400; otherwise the
        /// left page and 400.
        /// </summary>
        internal DrawablePage GetMasterFittingPageLocation(out int sideOffset)
        {
            // This function's purpose is to provide an additional offset if the current window is side by side.
            // The defaulted offset is not enough to handle the turned off fitting controls.
            // Once we have a side by side window, the left side is enough of an offset with the turned off fitting controls.
            // Anything else spills over onto the right side.
            DrawablePage currentFittingMasterWindow;
            TabPage currentFittingTabPage = Program.View.GetTab(TabType.Fitting);
            DrawablePage_SplitContainer current = ((DrawablePage_SplitContainer)currentFittingTabPage.Controls[0]);
            currentFittingMasterWindow = current.LeftPage;
            sideOffset = 0;

            if (current.RightPage.Master)
            {
                currentFittingMasterWindow = current.RightPage;

                // Side offset for the current Fitting window.
                sideOffset = -current.SplitterDistance;
            }
            else
            {
                sideOffset = current.SplitterDistance;
            }

            return currentFittingMasterWindow;
        }

        /// <summary>
        /// Keeps the tab control filling the form. Example: form 980 by 700 with the tab control at
        /// (12, 106) gives a height of 700 - (106 + 60) = 534 and a width of 980 - (12 * 2 + 6) =
        /// 950.
        /// </summary>
        private void PRIBELIOView_Resize(object sender, EventArgs e)
        {
            Size resized = this.Size;
            Point tabControlLocation = this.DPTabControl.Location;

            resized.Height -= (tabControlLocation.Y + 60);
            resized.Width -= (tabControlLocation.X * 2 + 6);
            this.DPTabControl.Size = resized;

        }

        /// <summary>
        /// Runs after the constructor and before the form is first shown: builds the print objects,
        /// completes a Noah launch, warns when the service needed for USB detection is not running,
        /// enumerates devices once and may start a NoahLink scan.
        /// </summary>
        private void PRIBELIOView_Load(object sender, EventArgs e)
        {
            // Save Output Printer Settings
            previewDlg = new PrintPreviewDialog();
            setupDlg = new PageSetupDialog();

            printDoc = new PrintDocument();
            printDlg = new PrintDialog();

            printDoc.DocumentName = "Print Document";

            // All three dialogs share printDoc, so page setup changes appear in preview and in the
            // printed page.
            previewDlg.Document = printDoc;
            setupDlg.Document = printDoc;

            // Default page is landscape with margins of 50 hundredths of an inch, half an inch, on
            // every side.
            setupDlg.PageSettings.Landscape = true;
            setupDlg.PageSettings.Margins = new Margins(50, 50, 50, 50);

            printDlg.Document = printDoc;
            printDlg.AllowSelection = true;
            printDlg.AllowSomePages = true;

            // Each page printed or previewed is drawn by pd_Print.
            printDoc.PrintPage += new PrintPageEventHandler(this.pd_Print);


            // If launching from Noah, bring the software current with Noah data since Noah doesn't save anything.
            if (Program.m_bLaunchFromNoah)
            {
                CompleteLaunchFromNoah();
            }

            ServiceController wmiService = new ServiceController();
            // Stopped is the starting value, so a lookup that throws NotImplementedException
            // counts as not running and the warning is shown.
            ServiceControllerStatus wmiStatus = ServiceControllerStatus.Stopped;
            try
            {
                wmiService.ServiceName = "Windows Management Instrumentation";
                wmiStatus = wmiService.Status;
            }
            catch (NotImplementedException)
            {
                // Mono has no service control: go on as when the service is not running.
            }
            if (wmiStatus != ServiceControllerStatus.Running)
            {
                MessageBox.Show("Windows Management Instrumentation service not running. USB device detection will not function.",
                    Program.AppName + " - Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Explicitly synchronize the USB detection scheme.
            ThreadStart enumDevice = new ThreadStart(usbDetect.FindKnownDevices);
            // Join makes the first enumeration finish before Load goes on, so the device state is
            // known before the form appears; later scans started from WndProc run in the
            // background.
            Thread enumThread = new Thread(enumDevice);
            enumThread.IsBackground = false;
            enumThread.Start();
            enumThread.Join();

            // The scan-on-start preference decides whether NoahLink is searched for at startup.
            if (userPreferences.NLScanOnStart)
            {
                Program.BluetoothDevices.NoahLink.Rescan();
            }

        }

        /// <summary>
        /// Runs only when newSessionData equals NewPatientSet. It is reset to -1 so the branch runs
        /// once. Without a NOAH connection, the program exits with NO_CHANGE.
        /// </summary>
        private void CompleteLaunchFromNoah()
        {
            // Handle the prepopulation of appropriate PRIBELIO data
            // If this is in response to handling a new session, need to load from the NOAH data file
            // otherwise from the visit file.
            if (Program.Noah.newSessionData == (int)NoahUpdateState.NewPatientSet)
            {
                Program.Noah.newSessionData = -1;
                Program.Noah.ConnectToNoah(true, true);
                if (NoahConnected)
                {
                    Program.Noah.CompleteLaunchFromNoah();
                }
                else
                {
                    Program.m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
                    // Application.Exit still passes through FormClosing, which then sees the
                    // no-change exit value.
                    Application.Exit();
                    return;
                }
            }
        }

        #endregion Event Handlers and Implementations for UI

        #region Products, Links and Tips

        /// <summary>
        /// Fills the product boxes of both sides and their fixed tip and link lists.
        /// </summary>
        internal void AddProductsLinksAndTips()
        {
            foreach (haProduct product in Program.ProductList)
            {
                // Unsupported products are listed too when a POS IP address is set.
                if (product.isSupported || !string.IsNullOrEmpty(Program.m_sPOS_IPAddress))
                {
                    // Products are keyed by description: a second product with the same
                    // description is not added, and both boxes always get the same list.
                    if (!LeftProduct.Items.Contains(product.description))
                    {
                        LeftProduct.Items.Add(product.description);
                        RightProduct.Items.Add(product.description);
                    }
                }
            }

            // Tips are listed in the order of values -1, 1, 0, 2 and links in -1, 0, 1, the same
            // for both sides; UpdateHearingAidGUI selects items by the same GetTipByValue and
            // GetLinkByValue texts.
            LeftTip.Items.Add(HearingAid.GetTipByValue(-1));
            LeftTip.Items.Add(HearingAid.GetTipByValue(1));
            LeftTip.Items.Add(HearingAid.GetTipByValue(0));
            LeftTip.Items.Add(HearingAid.GetTipByValue(2));
            LeftLink.Items.Add(HearingAid.GetLinkByValue(-1));
            LeftLink.Items.Add(HearingAid.GetLinkByValue(0));
            LeftLink.Items.Add(HearingAid.GetLinkByValue(1));

            RightTip.Items.Add(HearingAid.GetTipByValue(-1));
            RightTip.Items.Add(HearingAid.GetTipByValue(1));
            RightTip.Items.Add(HearingAid.GetTipByValue(0));
            RightTip.Items.Add(HearingAid.GetTipByValue(2));
            RightLink.Items.Add(HearingAid.GetLinkByValue(-1));
            RightLink.Items.Add(HearingAid.GetLinkByValue(0));
            RightLink.Items.Add(HearingAid.GetLinkByValue(1));
        }

        #endregion Products, Links and Tips

        #region File Import

        /// <summary>
        /// Version 3 keeps its header in the first line; the left test date is field 23 of the
        /// sixth line and the right one field 23 of the seventh, so a line needs at least 24 fields
        /// to give a date.
        /// </summary>
        internal bool bImportFormat3FileData()
        {
            string line = Program.Doc.fileLines[0];
            string[] tokens = line.Split(',');
            Program.Doc.ParseZCRMData(tokens, 3);

            string leftTestDate = "";
            string rightTestDate = "";
            // A missing line or a short line leaves that side's date empty, which
            // bPreviewFileDataBeforeLoad treats as absent.
            if (Program.Doc.fileLines.Count >= 6)
            {
                line = Program.Doc.fileLines[5];
                tokens = line.Split(',');
                if (tokens.Length > 23)
                {
                    leftTestDate = tokens[23];
                }
            }
            if (Program.Doc.fileLines.Count >= 7)
            {
                line = Program.Doc.fileLines[6];
                tokens = line.Split(',');
                if (tokens.Length > 23)
                {
                    rightTestDate = tokens[23];
                }
            }

            PRIBELIODoc.FileData fileData = Program.Doc.fileData;
            return bPreviewFileDataBeforeLoad(fileData.sCustomerFirstName, fileData.sCustomerMiddleName, fileData.sCustomerLastName,
                fileData.sCustomerID, fileData.sCustomerBirthDate, leftTestDate, rightTestDate,
                fileData.sHCFirstName, fileData.sHCMiddleName, fileData.sHCLastName, fileData.sHCLicenseNumber, "");
        }

        /// <summary>
        /// Version 4 keeps its header in the first line and one test date in field 5 of the
        /// twentieth line, used for both sides.
        /// </summary>
        internal bool bImportFormat4FileData()
        {
            string line = Program.Doc.fileLines[0];
            string[] tokens = line.Split(',');
            Program.Doc.ParseZCRMData(tokens, 4);

            string testDate = "";
            if (Program.Doc.fileLines.Count >= 20)
            {
                line = Program.Doc.fileLines[19];
                tokens = line.Split(',');
                if (tokens.Length > 5)
                {
                    testDate = tokens[5];
                }
            }

            PRIBELIODoc.FileData fileData = Program.Doc.fileData;
            return bPreviewFileDataBeforeLoad(fileData.sCustomerFirstName, fileData.sCustomerMiddleName, fileData.sCustomerLastName,
                fileData.sCustomerID, fileData.sCustomerBirthDate, testDate, testDate,
                fileData.sHCFirstName, fileData.sHCMiddleName, fileData.sHCLastName, fileData.sHCLicenseNumber, "");
        }

        /// <summary>
        /// Version 5 keeps its header in the second line and the test date in field 5 of the
        /// twenty-third line; gender is not shown for this version.
        /// </summary>
        internal bool bImportFormat5FileData()
        {
            string line = Program.Doc.fileLines[1];
            string[] tokens = line.Split(',');
            Program.Doc.ParseZCRMData(tokens, 5);

            string testDate = "";
            if (Program.Doc.fileLines.Count >= 23)
            {
                line = Program.Doc.fileLines[22];
                tokens = line.Split(',');
                if (tokens.Length > 5)
                {
                    testDate = tokens[5];
                }
            }

            PRIBELIODoc.FileData fileData = Program.Doc.fileData;
            return bPreviewFileDataBeforeLoad(fileData.sCustomerFirstName, fileData.sCustomerMiddleName, fileData.sCustomerLastName,
                fileData.sCustomerID, fileData.sCustomerBirthDate, testDate, testDate,
                fileData.sHCFirstName, fileData.sHCMiddleName, fileData.sHCLastName, fileData.sHCLicenseNumber, "");
        }

        /// <summary>
        /// Version 6 reads the same lines as version 5 and also passes the customer's gender to the
        /// preview.
        /// </summary>
        internal bool bImportFormat6FileData()
        {
            string line = Program.Doc.fileLines[1];
            string[] tokens = line.Split(',');
            Program.Doc.ParseZCRMData(tokens, 6);

            string testDate = "";
            if (Program.Doc.fileLines.Count >= 23)
            {
                line = Program.Doc.fileLines[22];
                tokens = line.Split(',');
                if (tokens.Length > 5)
                {
                    testDate = tokens[5];
                }
            }

            PRIBELIODoc.FileData fileData = Program.Doc.fileData;
            return bPreviewFileDataBeforeLoad(fileData.sCustomerFirstName, fileData.sCustomerMiddleName, fileData.sCustomerLastName,
                fileData.sCustomerID, fileData.sCustomerBirthDate, testDate, testDate,
                fileData.sHCFirstName, fileData.sHCMiddleName, fileData.sHCLastName, fileData.sHCLicenseNumber, fileData.sCustomerGender);
        }

        /// <summary>
        /// Builds a preview of the file's customer, test date and consultant details for the user
        /// and returns true only when the user answers Yes.
        /// </summary>
        internal bool bPreviewFileDataBeforeLoad(string sCustomerFirstName, string sCustomerMiddleName, string sCustomerLastName,
            string sCustomerID, string sCustomerBirthDate, string sLeftSideTestDate, string sRightSideTestDate,
            string sHCFirstName, string sHCMiddleName, string sHCLastName, string sHCLicenseNumber, string sCustomerGender)
        {
            // Show the most recent test date of the two sides
            string testDate;
            // With both dates present, the later one is shown, and the right date on a tie. A
            // date that cannot be read counts as the earliest; ParseFile3 passes it over too.
            if (!string.IsNullOrEmpty(sLeftSideTestDate) && !string.IsNullOrEmpty(sRightSideTestDate))
            {
                DateTime leftDate, rightDate;
                DateTime.TryParse(sLeftSideTestDate, out leftDate);
                DateTime.TryParse(sRightSideTestDate, out rightDate);
                testDate = (leftDate > rightDate) ? sLeftSideTestDate : sRightSideTestDate;
            }
            else if (!string.IsNullOrEmpty(sLeftSideTestDate))
            {
                testDate = sLeftSideTestDate;
            }
            else if (!string.IsNullOrEmpty(sRightSideTestDate))
            {
                testDate = sRightSideTestDate;
            }
            else
            {
                testDate = "";
            }

            // Each section appears only when its value is non-empty; a name appears when any one
            // of its three parts is present.
            string message = "";
            if (!string.IsNullOrEmpty(sCustomerFirstName) || !string.IsNullOrEmpty(sCustomerMiddleName) || !string.IsNullOrEmpty(sCustomerLastName))
            {
                message += "Customer: " + sCustomerFirstName + " " + sCustomerMiddleName + " " + sCustomerLastName;
            }
            if (!string.IsNullOrEmpty(sCustomerID))
            {
                message += "\n\nCustomer ID: " + sCustomerID;
            }
            if (!string.IsNullOrEmpty(sCustomerBirthDate))
            {
                message += "\n\nCustomer Birth Date: " + sCustomerBirthDate;
            }
            if (!string.IsNullOrEmpty(sCustomerGender))
            {
                message += "\n\nCustomer Gender: " + sCustomerGender;
            }
            if (!string.IsNullOrEmpty(testDate))
            {
                message += "\n\nTest Date: " + testDate;
            }
            if (!string.IsNullOrEmpty(sHCFirstName) || !string.IsNullOrEmpty(sHCMiddleName) || !string.IsNullOrEmpty(sHCLastName))
            {
                message += "\n\nHC: " + sHCFirstName + " " + sHCMiddleName + " " + sHCLastName;
            }
            if (!string.IsNullOrEmpty(sHCLicenseNumber))
            {
                message += "\n\nHC License: " + sHCLicenseNumber;
            }
            message += "\n\nDO YOU WANT TO IMPORT THIS VISIT DATA?";

            // No and closing the box both give false, which LoadFile turns into a restore of the
            // previous file data.
            DialogResult result = MessageBox.Show(message, Program.AppName + " - Import Data", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return result == DialogResult.Yes;
        }

        /// <summary>
        /// Versions 1 and 2 and any unknown version give false, so such files are declined whenever
        /// a preview is asked for.
        /// </summary>
        internal bool PreviewFileData()
        {
            bool result = false;
            switch (Program.Doc.fileData.version)
            {
                case 3:
                    result = bImportFormat3FileData();
                    break;
                case 4:
                    result = bImportFormat4FileData();
                    break;
                case 5:
                    result = bImportFormat5FileData();
                    break;
                case 6:
                    result = bImportFormat6FileData();
                    break;
                case 1:
                case 2:
                    break;
                default:
                    result = false;
                    break;
            }

            // The window title is labeled only in standalone mode and only when the user accepted
            // the file.
            if (result && Program.m_bStandAloneMode)
            {
                if (m_bUsingServerFile)
                {
                    this.Text = Program.AppName + " Server: " + fileName;
                }
                else
                {
                    this.Text = Program.AppName + " Local: " + fileName;
                }
            }
            return result;
        }

        /// <summary>
        /// Loads a visit file; true when it was loaded. preview asks the user before parsing, except
        /// in devMode, and a declined file leaves the file data as it was. import takes a snapshot
        /// of the current file data before reading and passes it to ClassCopy after parsing, for
        /// version and the customer's first and last names.
        /// </summary>
        public bool LoadFile(string pathName, bool preview, bool import)
        {
            // The snapshot is taken only when it may be needed: to restore after a declined
            // preview, or to put back the named fields after an import.
            PRIBELIODoc.FileData savedFileData = new PRIBELIODoc.FileData();
            if (import || preview)
            {
                Program.Doc.ClassCopy(savedFileData, Program.Doc.fileData, null);
            }

            // fileLines is cleared first so lines from an earlier file never mix with the new one.
            Program.Doc.fileLines.Clear();
            StreamReader streamReader = new StreamReader(pathName);
            while (!streamReader.EndOfStream)
            {
                Program.Doc.fileLines.Add(streamReader.ReadLine());
            }
            streamReader.Close();

            // Determine the file version from the first recognised header line
            Program.Doc.fileData.version = 0;
            // The version comes from the first line whose first comma field is a known header, and
            // the scan stops there. Example: "ZCRM2 Data:,..." gives 4. A "LORMEVEX File Version:"
            // line takes its version from the second field and falls back to 5 when that field is
            // not an integer.
            foreach (string line in Program.Doc.fileLines)
            {
                string[] tokens = line.Split(',');
                switch (tokens[0])
                {
                    case "Customer-Fitting Info:":
                        Program.Doc.fileData.version = 1;
                        break;
                    case "Customer-Valtaren Info:":
                        Program.Doc.fileData.version = 2;
                        break;
                    case "ZCRM Data:":
                        Program.Doc.fileData.version = 3;
                        break;
                    case "ZCRM2 Data:":
                        Program.Doc.fileData.version = 4;
                        break;
                    case "LORMEVEX File Version:":
                        if (!int.TryParse(tokens[1], out Program.Doc.fileData.version))
                        {
                            Program.Doc.fileData.version = 5;
                        }
                        break;
                }

                if (Program.Doc.fileData.version != 0)
                {
                    break;
                }
            }

            // No recognised header line in the whole file means the file is rejected before
            // anything else changes.
            if (Program.Doc.fileData.version == 0)
            {
                MessageBox.Show("An incorrect file format has been detected.", Program.Doc.m_szPribelioErrorCaption);
                return false;
            }

            // Version 1 is rejected here; version 2 passes this check but still ends in false
            // later, in the preview when one is asked for, or in the parse switch.
            if (Program.Doc.fileData.version < 2)
            {
                MessageBox.Show("The " + Program.AppName + " data file\n" + pathName + "\nis File Version " +
                    Program.Doc.fileData.version.ToString() + " which is not supported.", Program.AppName + " - File Version Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Set before the preview so PreviewFileData can show the file name in the title.
            fileName = Path.GetFileName(pathName);

            if (!Program.devMode)
            {
                if (preview && !PreviewFileData())
                {
                    // A declined preview puts back the snapshot taken before reading.
                    Program.Doc.ClassCopy(Program.Doc.fileData, savedFileData, null);
                    return false;
                }
            }

            bool parsed = false;
            try
            {
                switch (Program.Doc.fileData.version)
                {
                    case 3:
                        parsed = Program.Doc.ParseFile3();
                        break;
                    case 4:
                        parsed = Program.Doc.ParseFile4();
                        break;
                    case 5:
                        parsed = Program.Doc.ParseFile5();
                        break;
                    case 6:
                        parsed = Program.Doc.ParseFile6();
                        break;
                    default:
                        return false;
                }
            }
            catch
            {
                // A parser that throws leaves parsed false. Any exception therefore ends in the
                // error box, or in a rethrow of Program.parseException when devMode is set.
                if (!parsed)
                {
                    if (Program.devMode)
                    {
                        throw Program.parseException;
                    }
                    MessageBox.Show("There was an error while loading the " + Program.AppName + " data file.", Program.Doc.m_szPribelioErrorCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            // The named fields are put back from the snapshot, so the file's contents are kept
            // apart from the current record's version and customer names.
            if (import)
            {
                string[] fieldNames = new string[] { "version", "sCustomerFirstName", "sCustomerLastName" };
                Program.Doc.ClassCopy(Program.Doc.fileData, savedFileData, fieldNames);
            }

            // Boxes, status text and both sides' GUI are refreshed only after a successful parse.
            SetTextBoxesAndEnables();
            DisplayStatus(StatusAction.Write, pathName + " File Version " + Program.Doc.fileData.version.ToString());
            UpdateHearingAidGUI(0);
            UpdateHearingAidGUI(1);
            UpdateGUITabs();
            return true;
        }

        /// <summary>
        /// PackFile6 runs before writing, so a saved file carries whatever that call packs into
        /// fileLines, not the lines last read by LoadFile. False when the file could not be written.
        /// </summary>
        public bool SaveFile(string pathName)
        {
            // The file data is packed into fileLines before anything is written.
            Program.Doc.PackFile6();
            // A failed write gives no message here; the caller decides. The Recover menu is
            // enabled only after the temporary file has been written in full.
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(pathName))
                {
                    for (int i = 0; i < Program.Doc.fileLines.Count; i++)
                    {
                        streamWriter.WriteLine(Program.Doc.fileLines[i]);
                    }
                }

                // Only a write to the temporary file enables Recover Data; saves to any other path
                // leave it as it is.
                if (pathName == Constants.PRIBELIO_TEMP_DATA_FILE)
                {
                    recoverDataToolStripMenuItem.Enabled = true;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the open dialog filtered on the data extension, starting in the central store path
        /// when it is set and passes TestCentralStoreDataDirectory, otherwise in the local data
        /// folder; a cancelled dialog gives false.
        /// </summary>
        private bool SelectFile(bool import)
        {
            string selectedFile;
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Title = "Open";
            openDialog.Filter = Program.AppName + " Files (*" + Program.AppDataFileExtension + ")|*" + Program.AppDataFileExtension;

            if (!string.IsNullOrEmpty(Program.Doc.m_sValtarenAudiogramDataPath) && Program.Doc.TestCentralStoreDataDirectory())
            {
                m_bUsingServerFile = true;
                openDialog.InitialDirectory = Program.Doc.m_sValtarenAudiogramDataPath;
            }
            else
            {
                m_bUsingServerFile = false;
                openDialog.InitialDirectory = Constants.LOCAL_PRIBELIO_DATA_FOLDER;
            }

            // The dialog is shown with this form as owner, so it stays in front of the main
            // window.
            if (openDialog.ShowDialog(this) == DialogResult.OK)
            {
                selectedFile = openDialog.FileName;
            }
            else
            {
                return false;
            }

            return LoadFile(selectedFile, true, import);
        }

        /// <summary>
        /// Writes both hearing-aid objects, to a nesting depth of 10, into
        /// "&lt;appname&gt;Dump.log" in the DLL folder, replacing any earlier dump.
        /// </summary>
        public void DumpData()
        {
            string dumpFile = Path.Combine(Constants.PRIBELIO_DLL_FOLDER, Program.AppName.ToLower() + "Dump.log");
            StreamWriter streamWriter = new StreamWriter(dumpFile);
            ObjectDumper.Write(Program.Doc.hearingAid[0], 10, streamWriter);
            ObjectDumper.Write(Program.Doc.hearingAid[1], 10, streamWriter);
            streamWriter.Close();
        }

        /// <summary>
        /// Commas are removed because file lines are split on commas when read; then surrounding
        /// spaces are trimmed. Example: " A,B " gives "AB".
        /// </summary>
        internal string FormatTextBox(string str)
        {
            str = str.Replace(",", "");
            str = str.Trim();
            return str;
        }

        #endregion File Import

        #region AFC Calculations

        /// <summary>
        /// A coefficient is in range when its scaled value lies within -1.0 to 1.0. Example: 524288
        /// with scale factor 0 gives exactly 1.0 and passes; 524289 is just outside.
        /// </summary>
        internal bool bIsAFC_CoefficientQ1D19WithinRange(int nAFC_CoefficientQ1D19, int nAFC_ScaleFactor)
        {
            return Math.Abs(ConvertAFC_CoefficientQ1D19toDouble(nAFC_CoefficientQ1D19, nAFC_ScaleFactor)) <= 1.0;
        }

        /// <summary>
        /// Divides by 2^19 (524288) and by 2 raised to the scale factor. Example: 262144 with scale
        /// factor 1 gives 262144 / (524288 * 2) = 0.25.
        /// </summary>
        internal double ConvertAFC_CoefficientQ1D19toDouble(int nAFC_CoefficientQ1D19, int nAFC_ScaleFactor)
        {
            return nAFC_CoefficientQ1D19 / (524288.0 * (1 << nAFC_ScaleFactor));
        }

        /// <summary>
        /// From the two AFC paths and the aid's microphone and receiver data, computes the gain
        /// margin and the tip-corrected maximum gain over 256 analysis frequencies, then the figure
        /// of merit, the safe gain at threshold and the ORT of every fitting channel.
        /// </summary>
        internal void CalculateGainMarginAndFigureOfMerit(int side)
        {
            HearingAid hearingAid = Program.Doc.hearingAid[side];

            // An aid whose training is not current and whose coefficients still match the defaults
            // is marked as not done, and nothing else is computed.
            if (!hearingAid.isAFCTrgCurrent && TestAFCDefaultCoeffts(side))
            {
                Program.Doc.ClearAFCDone(side);
                return;
            }

            // AFC is marked done and the side's figure of merit reset to 0 before the new value is
            // computed.
            Program.Doc.SetAFCDone(side);
            Program.Doc.m_trainingFigOfMerit[side] = 0.0;

            double[] afcPath1 = new double[64];
            double[] afcPath2 = new double[64];
            double[] convolved1 = new double[68];
            double[] convolved2 = new double[68];
            double[] spectrum1 = new double[256];
            double[] spectrum2 = new double[256];
            double[] frequencies = new double[256];
            double[] maxSpectrum = new double[256];
            double[] micResponse = new double[256];
            double[] rcvrResponse = new double[256];
            double[] gainMargin = new double[256];
            // The five fixed filter taps are convolved with each 64-tap path; the convolved arrays
            // hold 68 values, matching a full convolution of 64 and 5 taps (64 + 5 - 1).
            double[] filterCoeffts = new double[] { 0.7943282347, -0.8406552081, -0.2860880731, 0.2690832311, 0.0813837041 };

            // Scale the Q31 coefficients to doubles
            for (int i = 0; i < 64; i++)
            {
                // Coefficients are Q31 values, so dividing by 2^31 maps them into doubles.
                // Example: 1073741824 (2^30) gives 0.5.
                afcPath1[i] = hearingAid.afcCoefficients[0][i] / Math.Pow(2.0, 31.0);
                afcPath2[i] = hearingAid.afcCoefficients[1][i] / Math.Pow(2.0, 31.0);
            }

            AFCAnalyze.AFCConvCalc(afcPath1, filterCoeffts, convolved1);
            AFCAnalyze.AFCConvCalc(afcPath2, filterCoeffts, convolved2);
            // Both paths share one frequencies array, and the per-bin maximum of the two spectra
            // is what the gain margin is computed from.
            AFCAnalyze.AFCFFTCalc(convolved1, spectrum1, frequencies);
            AFCAnalyze.AFCFFTCalc(convolved2, spectrum2, frequencies);
            AFCAnalyze.AFCMaxArray(spectrum1, spectrum2, maxSpectrum);

            // Microphone sensitivity; eight point tables use every other frequency
            double[] micSens = new double[hearingAid.Product.numMicSensFreqs];
            double[] micFreqs = new double[hearingAid.Product.numMicSensFreqs];
            for (int i = 0; i < hearingAid.Product.numMicSensFreqs; i++)
            {
                // With an eight-point table, entry i uses the frequency at index 2i, so entry 3
                // uses ptaFreqs[6]; other table sizes use index i directly.
                int freqIndex = (hearingAid.Product.numMicSensFreqs == 8) ? 2 * i : i;
                micSens[i] = hearingAid.micSens[i];
                micFreqs[i] = PRIBELIODoc.ptaFreqs[freqIndex];
            }
            AFCAnalyze.AFCMicInter(micSens, micFreqs, frequencies, micResponse);

            // Receiver sensitivity
            double[] rcvrSens = new double[16];
            double[] retspl = new double[16];
            double[] couplerCorrection = new double[16];
            double[] rcvrFreqs = new double[16];
            // Receiver sensitivity, RETSPL and coupler correction are all taken at the first 16
            // ptaFreqs frequencies.
            for (int i = 0; i < 16; i++)
            {
                rcvrSens[i] = hearingAid.rcvrSens[i];
                rcvrFreqs[i] = PRIBELIODoc.ptaFreqs[i];
                retspl[i] = hearingAid.retspl[i];
                couplerCorrection[i] = hearingAid.couplerTable2CCto711[i];
            }
            AFCAnalyze.AFCRcvrInter(rcvrSens, retspl, couplerCorrection, rcvrFreqs, frequencies, rcvrResponse);
            AFCAnalyze.AFCGMCalc(maxSpectrum, micResponse, rcvrResponse, gainMargin);

            for (int i = 0; i < 256; i++)
            {
                // Gain margin and maximum gain share the 256 analysis frequencies.
                Program.Doc.m_MaxGainInterpolatedFreq[side, i] = Program.Doc.m_GainMarginFreq[side, i] = frequencies[i];
                Program.Doc.m_GainMarginMag[side, i] = gainMargin[i];
            }

            // Interpolate the tip corrected maximum gain onto the analysis frequencies
            int band = 0;
            // The first band starts with the tip-corrected maximum gain at the first two fitting
            // frequencies. Example: maxGain 40 with a tip delta of 5 gives 35.
            int lowerGain = hearingAid.maxGain[0] - hearingAid.tipGainDeltaFromFoamTable[0];
            int upperGain = hearingAid.maxGain[1] - hearingAid.tipGainDeltaFromFoamTable[1];
            for (int i = 0; i < 256; i++)
            {
                // When an analysis frequency passes the band's upper fitting frequency, the band
                // moves up one step and both end gains are recomputed; the loop moves at most one
                // band per analysis frequency.
                if (Program.Doc.m_MaxGainInterpolatedFreq[side, i] > hearingAid.fitData.Freqs[band + 1])
                {
                    band++;
                    lowerGain = hearingAid.maxGain[band] - hearingAid.tipGainDeltaFromFoamTable[band];
                    upperGain = hearingAid.maxGain[band + 1] - hearingAid.tipGainDeltaFromFoamTable[band + 1];
                }
                Program.Doc.m_MaxGainInterpolatedMag[side, i] = Program.Doc.InterpolateLinear(hearingAid.fitData.Freqs[band], lowerGain,
                    hearingAid.fitData.Freqs[band + 1], upperGain, Program.Doc.m_MaxGainInterpolatedFreq[side, i]);
            }

            // Convergence of the training
            double[] convergence = new double[8];
            double[] trainingResults = new double[3];
            for (int i = 0; i < 3; i++)
            {
                trainingResults[i] = hearingAid.afcTrainingResults[i];
            }
            // The convergence factor, derived from the training results and both paths, scales the
            // figure of merit below.
            double convergenceFactor = AFCAnalyze.AFCChkConv(0.5, 0.06, trainingResults, afcPath1, afcPath2, convergence);

            // Figure of merit
            double[] merits = new double[4];
            // The copy length comes from the array's second dimension, the number of points stored
            // per side.
            int numGainPoints = Program.Doc.m_MaxGainInterpolatedMag.GetLength(1);
            double[] maxGainMag = new double[numGainPoints];
            for (int i = 0; i < numGainPoints; i++)
            {
                maxGainMag[i] = Program.Doc.m_MaxGainInterpolatedMag[side, i];
            }
            AFCAnalyze.AFCMeritCalc(6.0, gainMargin, maxGainMag, frequencies, merits);
            Program.Doc.m_Merits_Out_Ave = merits[0];
            Program.Doc.m_Merits_Out_Max = merits[1];
            // Example: maximum merit 8, average merit 4 and convergence 0.5 give (0.75 * 8 + 0.25
            // * 4) * 0.5 = 3.5.
            Program.Doc.m_trainingFigOfMerit[side] = (0.75 * merits[1] + 0.25 * merits[0]) * convergenceFactor;

            // Safe gain is computed from the new gain data before each channel's ORT is set again
            // from the aid's own values.
            Program.Doc.CalculateSafeGainAtThreshold(side);

            // Every fitting channel's ORT is passed back through SetORT with the value from
            // ort[0], after the safe gain has been computed.
            for (int channel = 0; channel < hearingAid.fittingChannels; channel++)
            {
                Program.Doc.SetORT(side, channel, (int)hearingAid.ort[0][channel], 0, true);
            }
        }

        /// <summary>
        /// For each side and display channel, stores OST minus ORT. Example: OST 100 and ORT 60
        /// give 40.
        /// </summary>
        internal void CalculateOutputDynamicRange()
        {
            for (int side = 0; side < 2; side++)
            {
                HearingAidModel model = Program.Doc.hearingAidModel[side];
                for (int channel = 0; channel < model.DisplayPointChannels; channel++)
                {
                    int[] adjustRange = model.DisplayPtsToAdjRange(channel);
                    foreach (int point in adjustRange)
                    {
                        // Each point of the channel's range writes the same cell, so the value
                        // from the range's last point is what remains.
                        Program.Doc.m_nOutputDynamicRange[side, channel] = (int)model.Ost[0][point] - (int)model.Ort[0][point];
                    }
                }
            }
        }

        /// <summary>
        /// Compares only path 0, over the product's number of coefficients, with a tolerance of
        /// 100. Example: a difference of 150 at any index gives false; a product with zero
        /// coefficients gives true.
        /// </summary>
        public bool TestAFCDefaultCoeffts(int side)
        {
            HearingAid hearingAid = Program.Doc.hearingAid[side];
            bool isDefault = true;

            // The loop stops at the first coefficient outside the tolerance.
            for (int i = 0; i < hearingAid.Product.numAFCCoeffts; i++)
            {
                float difference = hearingAid.afcCoefficients[0][i] - hearingAid.defaultAFCCoefficients[0][i];
                if (Math.Abs(difference) > 100f)
                {
                    isDefault = false;
                    break;
                }
            }
            return isDefault;
        }

        /// <summary>
        /// Copies all three default paths over the working coefficients, starting at index 0; each
        /// working array must be at least as long as its default array.
        /// </summary>
        internal void TransferDefaultAFC_CoefficientsToDataRecord(int nSide)
        {
            HearingAid hearingAid = Program.Doc.hearingAid[nSide];
            hearingAid.defaultAFCCoefficients[0].CopyTo(hearingAid.afcCoefficients[0], 0);
            hearingAid.defaultAFCCoefficients[1].CopyTo(hearingAid.afcCoefficients[1], 0);
            hearingAid.defaultAFCCoefficients[2].CopyTo(hearingAid.afcCoefficients[2], 0);
        }

        #endregion AFC Calculations

        #region GUI Updates

        /// <summary>
        /// Adding or removing is skipped when the tab is already in the wanted state, so repeated
        /// calls are harmless.
        /// </summary>
        public void DisplayNoahTab(bool show)
        {
            if (show)
            {
                if (!DPTabControl.TabPages.Contains(noahTab))
                {
                    DPTabControl.TabPages.Add(noahTab);
                    noahTab.Invalidate();
                }
            }
            else if (DPTabControl.TabPages.Contains(noahTab))
            {
                DPTabControl.TabPages.Remove(noahTab);
            }
        }

        /// <summary>
        /// Refreshes the mute buttons and synchronously repaints only the selected tab.
        /// </summary>
        internal void InvalidatePage()
        {
            UpdateToolbar();
            DPTabControl.SelectedTab.Refresh();
        }

        /// <summary>
        /// Resets the per-side flags, selects NONE in every product, tip, link and gender box,
        /// shows the first tab and resets the document defaults.
        /// </summary>
        private void LoadDefaults()
        {
            for (int side = 0; side < 2; side++)
            {
                m_bAdjustOSL[side] = false;
                m_bAdjustOKP[side] = false;
                m_bSelectAll[side] = false;
                m_bDisplayAdjacentBandWarning[side] = false;
                m_sStimulusLevelWarning[side] = "";
            }

            LeftProduct.SelectedItem = "NONE";
            RightProduct.SelectedItem = "NONE";
            LeftTip.SelectedItem = "NONE";
            RightTip.SelectedItem = "NONE";
            LeftLink.SelectedItem = "NONE";
            RightLink.SelectedItem = "NONE";
            Gender.SelectedItem = "NONE";

            // Export is enabled only outside standalone mode, matching the check in its menu
            // handler.
            exportDataToFileToolStripMenuItem.Enabled = !Program.m_bStandAloneMode;
            DPTabControl.SelectedIndex = 0;
            Program.Doc.LoadDefaults();
        }

        /// <summary>
        /// Sets the enabled state, icons and tooltips of the device-dependent buttons and labels
        /// from the current device state, then brings the programmer list and the combo box in step
        /// with it.
        /// </summary>
        internal void LoadDeviceIcons()
        {
            if (!Program.USBDevices.Devices[USBDeviceType.AvantA2D].Connected &&
                !Program.USBDevices.Devices[USBDeviceType.AvantA2D2].Connected &&
                !Program.USBDevices.Devices[USBDeviceType.AvantFull].Connected)
            {
                launchAvantA2DToolStripButton.Enabled = false;
                launchAvantA2DToolStripMenuItem.Enabled = false;
            }
            else
            {
                launchAvantA2DToolStripButton.Enabled = true;
                launchAvantA2DToolStripMenuItem.Enabled = true;
            }

            if (!Program.USBDevices.Devices[USBDeviceType.AvantREM1].Connected &&
                !Program.USBDevices.Devices[USBDeviceType.AvantREM2].Connected &&
                !Program.USBDevices.Devices[USBDeviceType.AvantFull].Connected)
            {
                launchAvantREMToolStripButton.Enabled = false;
                launchAvantREMToolStripMenuItem.Enabled = false;
            }
            else
            {
                launchAvantREMToolStripButton.Enabled = true;
                launchAvantREMToolStripMenuItem.Enabled = true;
            }

            // Detect, read and mute need a programmer: they are enabled when the SDT Pro, the
            // HiPro or NoahLink is available, and the DSP label shows a red ball when none is.
            if (!Program.USBDevices.Devices[USBDeviceType.SDTPro].Connected &&
                !Program.USBDevices.Devices[USBDeviceType.HiPro].Connected &&
                !Program.BluetoothDevices.NoahLink.Available)
            {
                detectHearingAidsToolStripButton.Enabled = false;
                readDataFromHearingAidsToolStripMenuItem.Enabled = false;
                readDataFromHearingAidstoolStripButton.Enabled = false;
                muteLeftHAToolStripButton.Enabled = false;
                muteRightHAToolStripButton.Enabled = false;
                dspConnectionStatusLabel.Image = Resources.Aqua_Ball_Red_icon;
                dspConnectionStatusLabel.ToolTipText = "Programmer not detected";
                dspConnectionStatusLabel.Visible = true;
            }
            else
            {
                detectHearingAidsToolStripButton.Enabled = true;
                readDataFromHearingAidsToolStripMenuItem.Enabled = true;
                readDataFromHearingAidstoolStripButton.Enabled = true;
                muteLeftHAToolStripButton.Enabled = true;
                muteRightHAToolStripButton.Enabled = true;
                // With a programmer present, the DSP label shows only for the SDT Pro and is
                // hidden when another programmer is the only one.
                if (Program.USBDevices.Devices[USBDeviceType.SDTPro].Connected)
                {
                    dspConnectionStatusLabel.Image = Resources.DSP_Programmer;
                    dspConnectionStatusLabel.ToolTipText = "DSP Programmer Detected";
                    dspConnectionStatusLabel.Visible = true;
                }
                else
                {
                    dspConnectionStatusLabel.Visible = false;
                }
            }

            // The HiPro and NoahLink labels are visible only while their device is connected or
            // available.
            hiProConnectionStatusLabel.Visible = Program.USBDevices.Devices[USBDeviceType.HiPro].Connected;
            noahLinkConnectionStatusLabel.Visible = Program.BluetoothDevices.NoahLink.Available;

            if (Program.USBDevices.Devices[USBDeviceType.HiPro].Connected)
            {
                hiProConnectionStatusLabel.Image = Resources.HiPro_Programmer;
                hiProConnectionStatusLabel.ToolTipText = "HiPro Detected";
            }

            // Disconnect is offered only while NoahLink is available; rescan only while it is not,
            // and only when NoahLink is installed and a Bluetooth radio is connected.
            if (Program.BluetoothDevices.NoahLink.Available)
            {
                noahLinkConnectionStatusLabel.Image = Resources.NoahLink;
                noahLinkConnectionStatusLabel.ToolTipText = "NOAHLink Detected";
                noahlinkDisconnectToolStripButton.Enabled = true;
                noahLinkRescanToolStripButton.Enabled = false;
            }
            else
            {
                noahlinkDisconnectToolStripButton.Enabled = false;
                noahLinkRescanToolStripButton.Enabled = ZH.NOAHLinkInstalled && Connections.Bluetooth.RadioConnected;
            }

            // Writing serial numbers to the remote needs the charger to be connected.
            if (Program.USBDevices.Devices[USBDeviceType.TrezioCharger].Connected)
            {
                programRemoteToolStripButton.Enabled = true;
            }
            else
            {
                programRemoteToolStripButton.Enabled = false;
            }

            // Keep the list of available programmers in step with the connected devices
            BasicDevice previousProgrammer = ActiveProgrammer;
            BasicDevice[] programmers = new BasicDevice[]
            {
                Program.USBDevices.Devices[USBDeviceType.SDTPro],
                Program.USBDevices.Devices[USBDeviceType.HiPro],
                Program.BluetoothDevices.NoahLink
            };

            foreach (BasicDevice device in programmers)
            {
                // A newly available device is added with its display name; when it is the only
                // one, the combo box is bound and it becomes active, raising the change event.
                if (device.Available && !AvailableProgrammers.ContainsKey(device))
                {
                    AvailableProgrammers.Add(device, AllProgrammers[device]);
                    if (AvailableProgrammers.Count == 1)
                    {
                        RefreshActiveProgrammerComboBox();
                        ActiveProgrammer = device;
                    }
                }
                else if (!device.Available && AvailableProgrammers.ContainsKey(device))
                {
                    AvailableProgrammers.Remove(device);
                    if (AvailableProgrammers.Count > 0 && !AvailableProgrammers.ContainsKey(ActiveProgrammer))
                    {
                        BasicDevice[] remaining = new BasicDevice[AvailableProgrammers.Count];
                        AvailableProgrammers.Keys.CopyTo(remaining, 0);
                        ActiveProgrammer = remaining[0];
                    }
                    AvailableProgrammers.Remove(device);
                }
            }

            // The combo box is rebound to the final list, and the previous programmer is selected
            // again when it is still available.
            RefreshActiveProgrammerComboBox();
            if (previousProgrammer != null && AvailableProgrammers.ContainsKey(previousProgrammer))
            {
                ActiveProgrammer = previousProgrammer;
            }
        }

        /// <summary>
        /// With no programmers the combo box is unbound; otherwise it is bound to the dictionary
        /// with Value as the shown text and Key as the value.
        /// </summary>
        private void RefreshActiveProgrammerComboBox()
        {
            if (AvailableProgrammers.Count == 0)
            {
                activeProgrammerComboBox.DataSource = null;
                return;
            }

            activeProgrammerComboBox.DataSource = new BindingSource(AvailableProgrammers, null);
            activeProgrammerComboBox.DisplayMember = "Value";
            activeProgrammerComboBox.ValueMember = "Key";
        }

        /// <summary>
        /// Selects the tab for a TabType; a tab not currently in the tab control is ignored.
        /// </summary>
        public void SelectTab(TabType toTabType)
        {
            TabPage tab = null;
            switch (toTabType)
            {
                case TabType.Audiogram:
                    tab = audiogramTab;
                    break;
                case TabType.Fitting:
                    tab = fittingTab;
                    break;
                case TabType.Datalog:
                    tab = datalogTab;
                    break;
                case TabType.Settings:
                    tab = settingsTab;
                    break;
                case TabType.UserSwitch:
                    tab = switchTab;
                    break;
                case TabType.Noah:
                    tab = noahTab;
                    break;
            }

            switch (toTabType)
            {
                case TabType.Audiogram:
                case TabType.Fitting:
                case TabType.Datalog:
                case TabType.Settings:
                case TabType.UserSwitch:
                    if (DPTabControl.TabPages.Contains(tab))
                    {
                        DPTabControl.SelectedTab = tab;
                    }
                    break;
                // When the Noah tab is already shown, selecting it again changes nothing, so its
                // controls are refreshed and the tab repainted instead.
                case TabType.Noah:
                    if (DPTabControl.TabPages.Contains(tab))
                    {
                        if (DPTabControl.SelectedTab == tab)
                        {
                            ((DrawablePage_Noah)tab.Controls["Noah"]).RefreshControls();
                            tab.Refresh();
                        }
                        else
                        {
                            DPTabControl.SelectedTab = tab;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Looks the tab up by its Name, which the constructor set to the TabType name; the indexer
        /// gives null when no tab has that name.
        /// </summary>
        public TabPage GetTab(TabType type)
        {
            return DPTabControl.TabPages[type.ToString()];
        }

        /// <summary>
        /// Copies the file data into the name, gender and license boxes, applies placeholder colors
        /// and sets which boxes can be edited.
        /// </summary>
        public void SetTextBoxesAndEnables()
        {
            PatientFirstName = Program.Doc.fileData.sCustomerFirstName;
            PatientMiddleName = Program.Doc.fileData.sCustomerMiddleName;
            PatientLastName = Program.Doc.fileData.sCustomerLastName;
            Gender.SelectedItem = Program.Doc.fileData.sCustomerGender;
            ConsultantFirstName = Program.Doc.fileData.sHCFirstName;
            ConsultantMiddleName = Program.Doc.fileData.sHCMiddleName;
            ConsultantLastName = Program.Doc.fileData.sHCLastName;
            HC_LicenseNumber.Text = Program.Doc.fileData.sHCLicenseNumber;
            Name_Init();

            // Names can only be edited when running standalone without NOAH
            bool editable = Program.m_bStandAloneMode && !NoahConnected && !Program.m_bLaunchFromNoah;
            patientFirstNameTextBox.Enabled = editable;
            patientMiddleNameTextBox.Enabled = editable;
            patientLastNameTextBox.Enabled = editable;

            // A gender already set is editable only under the same rule as the names; while it is
            // NONE it stays editable unless connected to or launched from Noah, even outside
            // standalone mode.
            if (Gender.Text != "NONE")
            {
                Gender.Enabled = editable;
            }
            else
            {
                Gender.Enabled = !NoahConnected && !Program.m_bLaunchFromNoah;
            }

            consultantFirstNameTextBox.Enabled = editable;
            consultantMiddleNameTextBox.Enabled = editable;
            consultantLastNameTextBox.Enabled = editable;
            HC_LicenseNumber.Enabled = editable;
        }

        /// <summary>
        /// Updates the fitting and settings pages of both sides; the audiogram, data log and switch
        /// pages are not updated here.
        /// </summary>
        public void UpdateGUITabs()
        {
            DrawablePage_SplitContainer fittingContainer = fittingTab.Controls.Find("fittingPanel", false)[0] as DrawablePage_SplitContainer;
            DrawablePage_Fitting leftFitting = fittingContainer.LeftPage as DrawablePage_Fitting;
            DrawablePage_Fitting rightFitting = fittingContainer.RightPage as DrawablePage_Fitting;
            leftFitting.UpdateGUI();
            rightFitting.UpdateGUI();

            DrawablePage_SplitContainer settingsContainer = settingsTab.Controls.Find("settingsPanel", false)[0] as DrawablePage_SplitContainer;
            DrawablePage_Settings leftSettings = settingsContainer.LeftPage as DrawablePage_Settings;
            DrawablePage_Settings rightSettings = settingsContainer.RightPage as DrawablePage_Settings;
            leftSettings.UpdateGUI();
            rightSettings.UpdateGUI();
        }

        /// <summary>
        /// Sets one side's product, link and tip boxes from its hearing aid and opens the link and
        /// tip boxes only when the aid allows a choice.
        /// </summary>
        public void UpdateHearingAidGUI(int side)
        {
            HearingAid hearingAid = Program.Doc.hearingAid[side];
            ComboBox productBox, linkBox, tipBox;

            if (side == 0)
            {
                productBox = LeftProduct;
                linkBox = LeftLink;
                tipBox = LeftTip;
            }
            else
            {
                // Any nonzero side uses the right-hand boxes.
                side = 1;
                productBox = RightProduct;
                linkBox = RightLink;
                tipBox = RightTip;
            }

            productBox.SelectedItem = hearingAid.Product.description;
            linkBox.SelectedItem = HearingAid.GetLinkByValue(hearingAid.link);
            // The link box is enabled only for multi-link aids.
            linkBox.Enabled = hearingAid.multiLink;
            tipBox.SelectedItem = HearingAid.GetTipByValue(hearingAid.tip);
            // The tip box is open for multi-tip products, including those that are multi-tip only
            // in PRIBELIO.
            tipBox.Enabled = hearingAid.multiTip || hearingAid.PRIBELIOOnlyMultiTip;
            InvalidatePage();
        }

        /// <summary>
        /// Each mute button shows what a click will do: a muted aid shows the speaker-off icon and
        /// the Enable text.
        /// </summary>
        public void UpdateToolbar()
        {
            if (Program.Doc.hearingAid[0].isMuted)
            {
                muteLeftHAToolStripButton.Image = Resources.Blue_Speaker_Off;
                muteLeftHAToolStripButton.Text = "Enable Left Amplification";
            }
            else
            {
                muteLeftHAToolStripButton.Image = Resources.Blue_Speaker_On;
                muteLeftHAToolStripButton.Text = "Disable Left Amplification";
            }

            if (Program.Doc.hearingAid[1].isMuted)
            {
                muteRightHAToolStripButton.Image = Resources.Red_Speaker_Off;
                muteRightHAToolStripButton.Text = "Enable Right Amplification";
            }
            else
            {
                muteRightHAToolStripButton.Image = Resources.Red_Speaker_On;
                muteRightHAToolStripButton.Text = "Disable Right Amplification";
            }
        }

        /// <summary>
        /// Static so other classes can report status; it goes through Program.View and creates the
        /// shared progress box if none exists yet.
        /// </summary>
        internal static void DisplayStatus(StatusAction action, string data)
        {
            if (Program.View.progressIndicator == null)
            {
                Program.View.progressIndicator = new Progress();
            }
            DisplayStatus(Program.View.progressIndicator, action, data);
        }

        /// <summary>
        /// Returns without effect when no view exists; an unknown action leaves both the status bar
        /// and the progress box unchanged.
        /// </summary>
        internal static void DisplayStatus(Progress progressBox, StatusAction action, string message)
        {
            if (Program.View == null)
            {
                return;
            }

            // Only the first line of the message goes to the status bar
            string firstLine = string.Empty;
            // The status bar gets only the first line of the trimmed message, the progress box the
            // whole message. Example: "  Reading\nLeft" shows "Reading" in the bar.
            if (!string.IsNullOrEmpty(message))
            {
                firstLine = message.Trim().Split('\n')[0];
            }

            // Clear empties the bar, Write replaces it, Append adds to it and Done adds "Done.  "
            // whatever the message.
            switch (action)
            {
                case StatusAction.Clear:
                    Program.View.toolStripStatusLabel2.Text = "";
                    break;
                case StatusAction.Write:
                    Program.View.toolStripStatusLabel2.Text = firstLine;
                    break;
                case StatusAction.Append:
                    Program.View.toolStripStatusLabel2.Text += firstLine;
                    break;
                case StatusAction.Done:
                    Program.View.toolStripStatusLabel2.Text += "Done.  ";
                    break;
                default:
                    return;
            }

            // Refresh paints the progress box and the strip straight away, so status updates
            // appear during long operations on the UI thread.
            progressBox.DisplayStatus(action, message);
            progressBox.Refresh();
            Program.View.toolStripStatusLabel2.Invalidate();
            Program.View.statusStrip1.Refresh();
        }

        /// <summary>
        /// Starting always creates a new Progress in progressIndicator; stopping acts on the one already there.
        /// </summary>
        internal static void DisplayCircle(bool state)
        {
            if (state)
            {
                Program.View.progressIndicator = new Progress();
            }
            Program.View.progressIndicator.DisplayCircle(state);
        }

        /// <summary>
        /// Starting always creates a new box in the caller's variable; stopping uses the existing
        /// box, or a new one when the variable is still null.
        /// </summary>
        internal static void DisplayCircle(ref Progress progressBox, bool state)
        {
            if (progressBox == null || state)
            {
                progressBox = new Progress();
            }
            progressBox.DisplayCircle(state);
        }

        #endregion GUI Updates

        #region Window Messages

        /// <summary>
        /// Watches for click activation and device-node changes; every message is still passed on
        /// to the base WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_ACTIVATE)
            {
                // Remember that the window was activated by a mouse click
                if (Low16(m.WParam) == WA_CLICKACTIVE)
                {
                    handleFirstClickOnActivated = true;
                }
            }
            else if (m.Msg == WM_DEVICECHANGE && m.WParam == (IntPtr)DBT_DEVNODES_CHANGED && Program.View != null)
            {
                Thread detectThread = new Thread(new ThreadStart(usbDetect.FindKnownDevices));
                detectThread.IsBackground = true;
                detectThread.Start();
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// After the base activation, if the window was activated by a click, the click is handed
        /// to the tool strip item under the cursor.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Pass the click that activated the window on to the tool strip item under the cursor
            if (handleFirstClickOnActivated)
            {
                Point cursorPosition = System.Windows.Forms.Cursor.Position;
                Point clientPoint = this.PointToClient(cursorPosition);
                Control child = this.GetChildAtPoint(clientPoint);

                // Descends through nested controls under the cursor until a ToolStrip is found,
                // and stops when no child control lies at that point.
                while (handleFirstClickOnActivated && child != null)
                {
                    ToolStrip toolStrip = child as ToolStrip;
                    if (toolStrip != null)
                    {
                        handleFirstClickOnActivated = false;
                        clientPoint = toolStrip.PointToClient(cursorPosition);
                        foreach (object item in toolStrip.Items)
                        {
                            ToolStripItem toolStripItem = item as ToolStripItem;
                            // Only the first item under the cursor is used: a menu item opens its
                            // drop-down, any other item is clicked.
                            if (toolStripItem != null && toolStripItem.Bounds.Contains(clientPoint))
                            {
                                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                                if (menuItem != null)
                                {
                                    menuItem.ShowDropDown();
                                }
                                else
                                {
                                    toolStripItem.PerformClick();
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        child = child.GetChildAtPoint(child.PointToClient(cursorPosition));
                    }
                }

                // The flag is cleared even when no ToolStrip was found, so a later keyboard
                // activation does not act on a stale click.
                handleFirstClickOnActivated = false;
            }
        }

        /// <summary>
        /// On 64-bit processes ToInt32 throws OverflowException when the value does not fit, so the
        /// value is read as 64 bits and cut to its low 32 bits. Example: 0x1_0000_0002 gives 2.
        /// </summary>
        private static int GetIntUnchecked(IntPtr value)
        {
            if (IntPtr.Size == 8)
            {
                return unchecked((int)value.ToInt64());
            }
            return value.ToInt32();
        }

        /// <summary>
        /// Keeps the low 16 bits as a signed short. Example: 0x00010002 gives 2, which is
        /// WA_CLICKACTIVE.
        /// </summary>
        private static int Low16(IntPtr value)
        {
            return unchecked((short)GetIntUnchecked(value));
        }

        #endregion Window Messages

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the components container when one exists, then lets the base form dispose its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every menu, box, strip and button and wires their events. The
        /// product, link, tip and gender boxes use SelectionChangeCommitted, which fires only for
        /// user choices, so selections set in code do not re-enter their handlers; the license
        /// box's Leave also goes to Name_Leave, and the Open button and menu share
        /// openVisitData_Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PRIBELIOView));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openVisitDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.enterAudiogramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.launchAvantA2DToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.launchAvantREMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readDataFromHearingAidsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendDataToHearingAidsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportDataToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printPreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pageSetupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recoverDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolbarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusBarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyMachineIDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.onlineHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutPRIBELIOToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Customer = new System.Windows.Forms.GroupBox();
            this.Gender = new System.Windows.Forms.ComboBox();
            this.patientMiddleNameTextBox = new System.Windows.Forms.TextBox();
            this.patientFirstNameTextBox = new System.Windows.Forms.TextBox();
            this.patientLastNameTextBox = new System.Windows.Forms.TextBox();
            this.leftHAGroupBox = new System.Windows.Forms.GroupBox();
            this.LeftLink = new System.Windows.Forms.ComboBox();
            this.LeftTip = new System.Windows.Forms.ComboBox();
            this.LeftProduct = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.HC_LicenseNumber = new System.Windows.Forms.TextBox();
            this.rightHAGroupBox = new System.Windows.Forms.GroupBox();
            this.RightLink = new System.Windows.Forms.ComboBox();
            this.RightTip = new System.Windows.Forms.ComboBox();
            this.RightProduct = new System.Windows.Forms.ComboBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.consultantMiddleNameTextBox = new System.Windows.Forms.TextBox();
            this.consultantFirstNameTextBox = new System.Windows.Forms.TextBox();
            this.consultantLastNameTextBox = new System.Windows.Forms.TextBox();
            this.DPTabControl = new System.Windows.Forms.TabControl();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.dspConnectionStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.hiProConnectionStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.noahLinkConnectionStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.activeProgrammerComboBox = new System.Windows.Forms.ComboBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.newToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.openToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.saveToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.printToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.enterAudiogramToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.detectHearingAidsToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.muteLeftHAToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.muteRightHAToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.readDataFromHearingAidstoolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.launchAvantA2DToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.launchAvantREMToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.programRemoteToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.diagnosticsButton = new System.Windows.Forms.ToolStripButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.noahLinkRescanToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.noahlinkDisconnectToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.menuStrip1.SuspendLayout();
            this.Customer.SuspendLayout();
            this.leftHAGroupBox.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.rightHAGroupBox.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolsToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1232, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openVisitDataToolStripMenuItem,
            this.toolStripSeparator2,
            this.enterAudiogramToolStripMenuItem,
            this.launchAvantA2DToolStripMenuItem,
            this.launchAvantREMToolStripMenuItem,
            this.readDataFromHearingAidsToolStripMenuItem,
            this.sendDataToHearingAidsToolStripMenuItem,
            this.exportDataToFileToolStripMenuItem,
            this.toolStripSeparator1,
            this.printToolStripMenuItem,
            this.printPreviewToolStripMenuItem,
            this.pageSetupToolStripMenuItem,
            this.printAllToolStripMenuItem,
            this.toolStripSeparator3,
            this.exitToolStripMenuItem,
            this.recoverDataToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.toolsToolStripMenuItem.Text = "File";
            // 
            // openVisitDataToolStripMenuItem
            // 
            this.openVisitDataToolStripMenuItem.Name = "openVisitDataToolStripMenuItem";
            this.openVisitDataToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.openVisitDataToolStripMenuItem.Text = "Open Visit Data";
            this.openVisitDataToolStripMenuItem.Click += new System.EventHandler(this.openVisitData_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(226, 6);
            // 
            // enterAudiogramToolStripMenuItem
            // 
            this.enterAudiogramToolStripMenuItem.Name = "enterAudiogramToolStripMenuItem";
            this.enterAudiogramToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.enterAudiogramToolStripMenuItem.Text = "Enter Audiogram";
            this.enterAudiogramToolStripMenuItem.Click += new System.EventHandler(this.enterAudiogramToolStripButton_Click);
            // 
            // launchAvantA2DToolStripMenuItem
            // 
            this.launchAvantA2DToolStripMenuItem.Enabled = false;
            this.launchAvantA2DToolStripMenuItem.Name = "launchAvantA2DToolStripMenuItem";
            this.launchAvantA2DToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.launchAvantA2DToolStripMenuItem.Text = "Launch Avant A2D";
            this.launchAvantA2DToolStripMenuItem.Click += new System.EventHandler(this.launchAvantA2DToolStripMenuItem_Click);
            // 
            // launchAvantREMToolStripMenuItem
            // 
            this.launchAvantREMToolStripMenuItem.Enabled = false;
            this.launchAvantREMToolStripMenuItem.Name = "launchAvantREMToolStripMenuItem";
            this.launchAvantREMToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.launchAvantREMToolStripMenuItem.Text = "Launch Avant REM";
            this.launchAvantREMToolStripMenuItem.Click += new System.EventHandler(this.launchAvantREMToolStripMenuItem_Click);
            // 
            // readDataFromHearingAidsToolStripMenuItem
            // 
            this.readDataFromHearingAidsToolStripMenuItem.Name = "readDataFromHearingAidsToolStripMenuItem";
            this.readDataFromHearingAidsToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.readDataFromHearingAidsToolStripMenuItem.Text = "Read Data From Hearing Aids";
            this.readDataFromHearingAidsToolStripMenuItem.Click += new System.EventHandler(this.readDataFromHearingAidsToolStripMenuItem_Click);
            // 
            // sendDataToHearingAidsToolStripMenuItem
            // 
            this.sendDataToHearingAidsToolStripMenuItem.Name = "sendDataToHearingAidsToolStripMenuItem";
            this.sendDataToHearingAidsToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.sendDataToHearingAidsToolStripMenuItem.Text = "Send Data To Hearing Aids";
            this.sendDataToHearingAidsToolStripMenuItem.Click += new System.EventHandler(this.sendDataToHearingAidsToolStripMenuItem_Click);
            // 
            // exportDataToFileToolStripMenuItem
            // 
            this.exportDataToFileToolStripMenuItem.Name = "exportDataToFileToolStripMenuItem";
            this.exportDataToFileToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.exportDataToFileToolStripMenuItem.Text = "Export Data To File";
            this.exportDataToFileToolStripMenuItem.Click += new System.EventHandler(this.exportDataToFileToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(226, 6);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.printToolStripMenuItem.Text = "Print";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // printPreviewToolStripMenuItem
            // 
            this.printPreviewToolStripMenuItem.Name = "printPreviewToolStripMenuItem";
            this.printPreviewToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.printPreviewToolStripMenuItem.Text = "Print Preview";
            this.printPreviewToolStripMenuItem.Click += new System.EventHandler(this.printPreviewToolStripMenuItem_Click);
            // 
            // pageSetupToolStripMenuItem
            // 
            this.pageSetupToolStripMenuItem.Name = "pageSetupToolStripMenuItem";
            this.pageSetupToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.pageSetupToolStripMenuItem.Text = "Page Setup";
            this.pageSetupToolStripMenuItem.Click += new System.EventHandler(this.pageSetupToolStripMenuItem_Click);
            // 
            // printAllToolStripMenuItem
            // 
            this.printAllToolStripMenuItem.Enabled = false;
            this.printAllToolStripMenuItem.Name = "printAllToolStripMenuItem";
            this.printAllToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.printAllToolStripMenuItem.Text = "Print All";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(226, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // recoverDataToolStripMenuItem
            // 
            this.recoverDataToolStripMenuItem.Enabled = false;
            this.recoverDataToolStripMenuItem.Name = "recoverDataToolStripMenuItem";
            this.recoverDataToolStripMenuItem.Size = new System.Drawing.Size(229, 22);
            this.recoverDataToolStripMenuItem.Text = "Recover Data";
            this.recoverDataToolStripMenuItem.Click += new System.EventHandler(this.recoverDataToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.Checked = true;
            this.viewToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolbarToolStripMenuItem,
            this.statusBarToolStripMenuItem,
            this.toolStripSeparator4,
            this.preferencesToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // toolbarToolStripMenuItem
            // 
            this.toolbarToolStripMenuItem.Name = "toolbarToolStripMenuItem";
            this.toolbarToolStripMenuItem.Size = new System.Drawing.Size(144, 22);
            this.toolbarToolStripMenuItem.Text = "Toolbar";
            this.toolbarToolStripMenuItem.Click += new System.EventHandler(this.toolbarToolStripMenuItem_Click);
            // 
            // statusBarToolStripMenuItem
            // 
            this.statusBarToolStripMenuItem.Name = "statusBarToolStripMenuItem";
            this.statusBarToolStripMenuItem.Size = new System.Drawing.Size(144, 22);
            this.statusBarToolStripMenuItem.Text = "Status Bar";
            this.statusBarToolStripMenuItem.Click += new System.EventHandler(this.statusBarToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(141, 6);
            // 
            // preferencesToolStripMenuItem
            // 
            this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(144, 22);
            this.preferencesToolStripMenuItem.Text = "Preferences...";
            this.preferencesToolStripMenuItem.Click += new System.EventHandler(this.preferencesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyMachineIDToolStripMenuItem,
            this.helpToolStripMenuItem1,
            this.onlineHelpToolStripMenuItem,
            this.aboutPRIBELIOToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // copyMachineIDToolStripMenuItem
            // 
            this.copyMachineIDToolStripMenuItem.Name = "copyMachineIDToolStripMenuItem";
            this.copyMachineIDToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.copyMachineIDToolStripMenuItem.Text = "Copy MachineID";
            this.copyMachineIDToolStripMenuItem.Click += new System.EventHandler(this.copyMachineIDToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(162, 22);
            this.helpToolStripMenuItem1.Text = "Help";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            // 
            // onlineHelpToolStripMenuItem
            // 
            this.onlineHelpToolStripMenuItem.Name = "onlineHelpToolStripMenuItem";
            this.onlineHelpToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.onlineHelpToolStripMenuItem.Text = "Online Help";
            this.onlineHelpToolStripMenuItem.Click += new System.EventHandler(this.onlineHelpToolStripMenuItem_Click);
            // 
            // aboutPRIBELIOToolStripMenuItem
            // 
            this.aboutPRIBELIOToolStripMenuItem.Name = "aboutPRIBELIOToolStripMenuItem";
            this.aboutPRIBELIOToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.aboutPRIBELIOToolStripMenuItem.Text = "About PRIBELIO ...";
            this.aboutPRIBELIOToolStripMenuItem.Click += new System.EventHandler(this.aboutPRIBELIOToolStripMenuItem_Click);
            // 
            // Customer
            // 
            this.Customer.Controls.Add(this.Gender);
            this.Customer.Controls.Add(this.patientMiddleNameTextBox);
            this.Customer.Controls.Add(this.patientFirstNameTextBox);
            this.Customer.Controls.Add(this.patientLastNameTextBox);
            this.Customer.Location = new System.Drawing.Point(12, 52);
            this.Customer.Name = "Customer";
            this.Customer.Size = new System.Drawing.Size(349, 48);
            this.Customer.TabIndex = 2;
            this.Customer.TabStop = false;
            this.Customer.Text = "Customer";
            // 
            // Gender
            // 
            this.Gender.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Gender.FormattingEnabled = true;
            this.Gender.Items.AddRange(new object[] {
            "NONE",
            "MALE",
            "FEMALE"});
            this.Gender.Location = new System.Drawing.Point(278, 18);
            this.Gender.MaxDropDownItems = 3;
            this.Gender.Name = "Gender";
            this.Gender.Size = new System.Drawing.Size(65, 21);
            this.Gender.TabIndex = 3;
            this.Gender.SelectionChangeCommitted += new System.EventHandler(this.Gender_SelectionChangeCommitted);
            // 
            // patientMiddleNameTextBox
            // 
            this.patientMiddleNameTextBox.ForeColor = System.Drawing.Color.LightGray;
            this.patientMiddleNameTextBox.Location = new System.Drawing.Point(96, 18);
            this.patientMiddleNameTextBox.Name = "patientMiddleNameTextBox";
            this.patientMiddleNameTextBox.Size = new System.Drawing.Size(86, 20);
            this.patientMiddleNameTextBox.TabIndex = 1;
            this.patientMiddleNameTextBox.Text = "Middle";
            this.patientMiddleNameTextBox.Enter += new System.EventHandler(this.Name_Enter);
            this.patientMiddleNameTextBox.Leave += new System.EventHandler(this.Name_Leave);
            // 
            // patientFirstNameTextBox
            // 
            this.patientFirstNameTextBox.ForeColor = System.Drawing.Color.LightGray;
            this.patientFirstNameTextBox.Location = new System.Drawing.Point(5, 18);
            this.patientFirstNameTextBox.Name = "patientFirstNameTextBox";
            this.patientFirstNameTextBox.Size = new System.Drawing.Size(86, 20);
            this.patientFirstNameTextBox.TabIndex = 0;
            this.patientFirstNameTextBox.Text = "First";
            this.patientFirstNameTextBox.Enter += new System.EventHandler(this.Name_Enter);
            this.patientFirstNameTextBox.Leave += new System.EventHandler(this.Name_Leave);
            // 
            // patientLastNameTextBox
            // 
            this.patientLastNameTextBox.ForeColor = System.Drawing.Color.LightGray;
            this.patientLastNameTextBox.Location = new System.Drawing.Point(187, 18);
            this.patientLastNameTextBox.Name = "patientLastNameTextBox";
            this.patientLastNameTextBox.Size = new System.Drawing.Size(86, 20);
            this.patientLastNameTextBox.TabIndex = 2;
            this.patientLastNameTextBox.Text = "Last";
            this.patientLastNameTextBox.Enter += new System.EventHandler(this.Name_Enter);
            this.patientLastNameTextBox.Leave += new System.EventHandler(this.Name_Leave);
            // 
            // leftHAGroupBox
            // 
            this.leftHAGroupBox.Controls.Add(this.LeftLink);
            this.leftHAGroupBox.Controls.Add(this.LeftTip);
            this.leftHAGroupBox.Controls.Add(this.LeftProduct);
            this.leftHAGroupBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.leftHAGroupBox.Location = new System.Drawing.Point(367, 52);
            this.leftHAGroupBox.Name = "leftHAGroupBox";
            this.leftHAGroupBox.Size = new System.Drawing.Size(235, 48);
            this.leftHAGroupBox.TabIndex = 3;
            this.leftHAGroupBox.TabStop = false;
            this.leftHAGroupBox.Text = "Left HA Product / Link / Tip";
            // 
            // LeftLink
            // 
            this.LeftLink.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LeftLink.FormattingEnabled = true;
            this.LeftLink.Location = new System.Drawing.Point(104, 18);
            this.LeftLink.Name = "LeftLink";
            this.LeftLink.Size = new System.Drawing.Size(53, 21);
            this.LeftLink.TabIndex = 9;
            this.LeftLink.SelectionChangeCommitted += new System.EventHandler(this.OnHearingAidConfigChange);
            // 
            // LeftTip
            // 
            this.LeftTip.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LeftTip.FormattingEnabled = true;
            this.LeftTip.Location = new System.Drawing.Point(159, 18);
            this.LeftTip.Name = "LeftTip";
            this.LeftTip.Size = new System.Drawing.Size(70, 21);
            this.LeftTip.TabIndex = 1;
            this.LeftTip.SelectionChangeCommitted += new System.EventHandler(this.OnHearingAidConfigChange);
            // 
            // LeftProduct
            // 
            this.LeftProduct.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LeftProduct.FormattingEnabled = true;
            this.LeftProduct.Location = new System.Drawing.Point(4, 18);
            this.LeftProduct.Name = "LeftProduct";
            this.LeftProduct.Size = new System.Drawing.Size(98, 21);
            this.LeftProduct.TabIndex = 0;
            this.LeftProduct.SelectionChangeCommitted += new System.EventHandler(this.OnHearingAidConfigChange);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.HC_LicenseNumber);
            this.groupBox3.Location = new System.Drawing.Point(1100, 52);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(97, 48);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "License";
            // 
            // HC_LicenseNumber
            // 
            this.HC_LicenseNumber.Location = new System.Drawing.Point(6, 18);
            this.HC_LicenseNumber.Name = "HC_LicenseNumber";
            this.HC_LicenseNumber.Size = new System.Drawing.Size(83, 20);
            this.HC_LicenseNumber.TabIndex = 0;
            this.HC_LicenseNumber.Leave += new System.EventHandler(this.Name_Leave);
            // 
            // rightHAGroupBox
            // 
            this.rightHAGroupBox.Controls.Add(this.RightLink);
            this.rightHAGroupBox.Controls.Add(this.RightTip);
            this.rightHAGroupBox.Controls.Add(this.RightProduct);
            this.rightHAGroupBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.rightHAGroupBox.Location = new System.Drawing.Point(604, 52);
            this.rightHAGroupBox.Name = "rightHAGroupBox";
            this.rightHAGroupBox.Size = new System.Drawing.Size(235, 48);
            this.rightHAGroupBox.TabIndex = 4;
            this.rightHAGroupBox.TabStop = false;
            this.rightHAGroupBox.Text = "Right HA Product / Link / Tip";
            // 
            // RightLink
            // 
            this.RightLink.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RightLink.FormattingEnabled = true;
            this.RightLink.Location = new System.Drawing.Point(105, 18);
            this.RightLink.Name = "RightLink";
            this.RightLink.Size = new System.Drawing.Size(53, 21);
            this.RightLink.TabIndex = 2;
            this.RightLink.SelectionChangeCommitted += new System.EventHandler(this.OnHearingAidConfigChange);
            // 
            // RightTip
            // 
            this.RightTip.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RightTip.FormattingEnabled = true;
            this.RightTip.Location = new System.Drawing.Point(160, 18);
            this.RightTip.Name = "RightTip";
            this.RightTip.Size = new System.Drawing.Size(70, 21);
            this.RightTip.TabIndex = 1;
            this.RightTip.SelectionChangeCommitted += new System.EventHandler(this.OnHearingAidConfigChange);
            // 
            // RightProduct
            // 
            this.RightProduct.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RightProduct.FormattingEnabled = true;
            this.RightProduct.Location = new System.Drawing.Point(4, 18);
            this.RightProduct.Name = "RightProduct";
            this.RightProduct.Size = new System.Drawing.Size(98, 21);
            this.RightProduct.TabIndex = 0;
            this.RightProduct.SelectionChangeCommitted += new System.EventHandler(this.OnHearingAidConfigChange);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.consultantMiddleNameTextBox);
            this.groupBox4.Controls.Add(this.consultantFirstNameTextBox);
            this.groupBox4.Controls.Add(this.consultantLastNameTextBox);
            this.groupBox4.Location = new System.Drawing.Point(842, 52);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(256, 48);
            this.groupBox4.TabIndex = 5;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Hearing Consultant";
            // 
            // consultantMiddleNameTextBox
            // 
            this.consultantMiddleNameTextBox.ForeColor = System.Drawing.Color.LightGray;
            this.consultantMiddleNameTextBox.Location = new System.Drawing.Point(92, 18);
            this.consultantMiddleNameTextBox.Name = "consultantMiddleNameTextBox";
            this.consultantMiddleNameTextBox.Size = new System.Drawing.Size(74, 20);
            this.consultantMiddleNameTextBox.TabIndex = 2;
            this.consultantMiddleNameTextBox.Text = "Middle";
            this.consultantMiddleNameTextBox.Enter += new System.EventHandler(this.Name_Enter);
            this.consultantMiddleNameTextBox.Leave += new System.EventHandler(this.Name_Leave);
            // 
            // consultantFirstNameTextBox
            // 
            this.consultantFirstNameTextBox.ForeColor = System.Drawing.Color.LightGray;
            this.consultantFirstNameTextBox.Location = new System.Drawing.Point(4, 18);
            this.consultantFirstNameTextBox.Name = "consultantFirstNameTextBox";
            this.consultantFirstNameTextBox.Size = new System.Drawing.Size(86, 20);
            this.consultantFirstNameTextBox.TabIndex = 0;
            this.consultantFirstNameTextBox.Text = "First";
            this.consultantFirstNameTextBox.Enter += new System.EventHandler(this.Name_Enter);
            this.consultantFirstNameTextBox.Leave += new System.EventHandler(this.Name_Leave);
            // 
            // consultantLastNameTextBox
            // 
            this.consultantLastNameTextBox.ForeColor = System.Drawing.Color.LightGray;
            this.consultantLastNameTextBox.Location = new System.Drawing.Point(168, 18);
            this.consultantLastNameTextBox.Name = "consultantLastNameTextBox";
            this.consultantLastNameTextBox.Size = new System.Drawing.Size(86, 20);
            this.consultantLastNameTextBox.TabIndex = 2;
            this.consultantLastNameTextBox.Text = "Last";
            this.consultantLastNameTextBox.Enter += new System.EventHandler(this.Name_Enter);
            this.consultantLastNameTextBox.Leave += new System.EventHandler(this.Name_Leave);
            // 
            // DPTabControl
            // 
            this.DPTabControl.Location = new System.Drawing.Point(12, 106);
            this.DPTabControl.Name = "DPTabControl";
            this.DPTabControl.SelectedIndex = 0;
            this.DPTabControl.Size = new System.Drawing.Size(216, 135);
            this.DPTabControl.TabIndex = 7;
            this.DPTabControl.TabStop = false;
            this.DPTabControl.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.DP_TabControl_DrawItem);
            this.DPTabControl.Deselecting += new System.Windows.Forms.TabControlCancelEventHandler(this.dpTabControl_Deselecting);
            this.DPTabControl.Click += new System.EventHandler(this.DPTabControl_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.AllowDrop = true;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabel3,
            this.dspConnectionStatusLabel,
            this.hiProConnectionStatusLabel,
            this.noahLinkConnectionStatusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 431);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.ShowItemToolTips = true;
            this.statusStrip1.Size = new System.Drawing.Size(1232, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 8;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(44, 17);
            this.toolStripStatusLabel1.Text = "Status";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(1147, 17);
            this.toolStripStatusLabel3.Spring = true;
            // 
            // dspConnectionStatusLabel
            // 
            this.dspConnectionStatusLabel.Image = ((System.Drawing.Image)(resources.GetObject("dspConnectionStatusLabel.Image")));
            this.dspConnectionStatusLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.dspConnectionStatusLabel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.dspConnectionStatusLabel.Margin = new System.Windows.Forms.Padding(5, 3, 0, 2);
            this.dspConnectionStatusLabel.Name = "dspConnectionStatusLabel";
            this.dspConnectionStatusLabel.Size = new System.Drawing.Size(16, 17);
            // 
            // hiProConnectionStatusLabel
            // 
            this.hiProConnectionStatusLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.hiProConnectionStatusLabel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.hiProConnectionStatusLabel.Margin = new System.Windows.Forms.Padding(5, 3, 0, 2);
            this.hiProConnectionStatusLabel.Name = "hiProConnectionStatusLabel";
            this.hiProConnectionStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // noahLinkConnectionStatusLabel
            // 
            this.noahLinkConnectionStatusLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.noahLinkConnectionStatusLabel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.noahLinkConnectionStatusLabel.Name = "noahLinkConnectionStatusLabel";
            this.noahLinkConnectionStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // activeProgrammerComboBox
            // 
            this.activeProgrammerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.activeProgrammerComboBox.FormattingEnabled = true;
            this.activeProgrammerComboBox.Location = new System.Drawing.Point(67, 9);
            this.activeProgrammerComboBox.Name = "activeProgrammerComboBox";
            this.activeProgrammerComboBox.Size = new System.Drawing.Size(95, 21);
            this.activeProgrammerComboBox.TabIndex = 11;
            this.activeProgrammerComboBox.SelectionChangeCommitted += new System.EventHandler(this.activeProgrammerComboBox_SelectionChangeCommitted);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton,
            this.openToolStripButton,
            this.saveToolStripButton,
            this.printToolStripButton,
            this.toolStripSeparator,
            this.enterAudiogramToolStripButton,
            this.toolStripSeparator5,
            this.detectHearingAidsToolStripButton,
            this.muteLeftHAToolStripButton,
            this.muteRightHAToolStripButton,
            this.readDataFromHearingAidstoolStripButton,
            this.toolStripSeparator6,
            this.launchAvantA2DToolStripButton,
            this.launchAvantREMToolStripButton,
            this.programRemoteToolStripButton,
            this.diagnosticsButton});
            this.toolStrip1.Location = new System.Drawing.Point(12, 23);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(360, 30);
            this.toolStrip1.TabIndex = 12;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // newToolStripButton
            // 
            this.newToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("newToolStripButton.Image")));
            this.newToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.newToolStripButton.Name = "newToolStripButton";
            this.newToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.newToolStripButton.Text = "&New";
            this.newToolStripButton.ToolTipText = "Clear fitting data";
            this.newToolStripButton.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // openToolStripButton
            // 
            this.openToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripButton.Image")));
            this.openToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.openToolStripButton.Name = "openToolStripButton";
            this.openToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.openToolStripButton.Text = "&Open";
            this.openToolStripButton.Click += new System.EventHandler(this.openVisitData_Click);
            // 
            // saveToolStripButton
            // 
            this.saveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripButton.Image")));
            this.saveToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveToolStripButton.Name = "saveToolStripButton";
            this.saveToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.saveToolStripButton.Text = "&Save";
            this.saveToolStripButton.Click += new System.EventHandler(this.saveVisitData_Click);
            // 
            // printToolStripButton
            // 
            this.printToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.printToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("printToolStripButton.Image")));
            this.printToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.printToolStripButton.Name = "printToolStripButton";
            this.printToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.printToolStripButton.Text = "&Print";
            this.printToolStripButton.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(6, 30);
            // 
            // enterAudiogramToolStripButton
            // 
            this.enterAudiogramToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.enterAudiogramToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("enterAudiogramToolStripButton.Image")));
            this.enterAudiogramToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.enterAudiogramToolStripButton.Name = "enterAudiogramToolStripButton";
            this.enterAudiogramToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.enterAudiogramToolStripButton.Text = "enterAudiogramToolStripButton";
            this.enterAudiogramToolStripButton.ToolTipText = "Manually enter an audiogram";
            this.enterAudiogramToolStripButton.Click += new System.EventHandler(this.enterAudiogramToolStripButton_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
            // 
            // detectHearingAidsToolStripButton
            // 
            this.detectHearingAidsToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.detectHearingAidsToolStripButton.Enabled = false;
            this.detectHearingAidsToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("detectHearingAidsToolStripButton.Image")));
            this.detectHearingAidsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.detectHearingAidsToolStripButton.Name = "detectHearingAidsToolStripButton";
            this.detectHearingAidsToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.detectHearingAidsToolStripButton.Text = "toolStripButton2";
            this.detectHearingAidsToolStripButton.ToolTipText = "Detect connected hearing aids";
            this.detectHearingAidsToolStripButton.Click += new System.EventHandler(this.detectHearingAidsToolStripMenuItem_Click);
            // 
            // muteLeftHAToolStripButton
            // 
            this.muteLeftHAToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.muteLeftHAToolStripButton.Enabled = false;
            this.muteLeftHAToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("muteLeftHAToolStripButton.Image")));
            this.muteLeftHAToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.muteLeftHAToolStripButton.Name = "muteLeftHAToolStripButton";
            this.muteLeftHAToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.muteLeftHAToolStripButton.Click += new System.EventHandler(this.muteHAToolStripButton_Click);
            // 
            // muteRightHAToolStripButton
            // 
            this.muteRightHAToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.muteRightHAToolStripButton.Enabled = false;
            this.muteRightHAToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("muteRightHAToolStripButton.Image")));
            this.muteRightHAToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.muteRightHAToolStripButton.Name = "muteRightHAToolStripButton";
            this.muteRightHAToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.muteRightHAToolStripButton.Click += new System.EventHandler(this.muteHAToolStripButton_Click);
            // 
            // readDataFromHearingAidstoolStripButton
            // 
            this.readDataFromHearingAidstoolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.readDataFromHearingAidstoolStripButton.Enabled = false;
            this.readDataFromHearingAidstoolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("readDataFromHearingAidstoolStripButton.Image")));
            this.readDataFromHearingAidstoolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.readDataFromHearingAidstoolStripButton.Name = "readDataFromHearingAidstoolStripButton";
            this.readDataFromHearingAidstoolStripButton.Size = new System.Drawing.Size(23, 27);
            this.readDataFromHearingAidstoolStripButton.Text = "Read Data From Hearing Aids";
            this.readDataFromHearingAidstoolStripButton.ToolTipText = "Read data from hearing aids";
            this.readDataFromHearingAidstoolStripButton.Click += new System.EventHandler(this.readDataFromHearingAidsToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 30);
            // 
            // launchAvantA2DToolStripButton
            // 
            this.launchAvantA2DToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.launchAvantA2DToolStripButton.Enabled = false;
            this.launchAvantA2DToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("launchAvantA2DToolStripButton.Image")));
            this.launchAvantA2DToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.launchAvantA2DToolStripButton.Name = "launchAvantA2DToolStripButton";
            this.launchAvantA2DToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.launchAvantA2DToolStripButton.Text = "Launch Avant A2D";
            this.launchAvantA2DToolStripButton.Click += new System.EventHandler(this.launchAvantA2DToolStripMenuItem_Click);
            // 
            // launchAvantREMToolStripButton
            // 
            this.launchAvantREMToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.launchAvantREMToolStripButton.Enabled = false;
            this.launchAvantREMToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("launchAvantREMToolStripButton.Image")));
            this.launchAvantREMToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.launchAvantREMToolStripButton.Name = "launchAvantREMToolStripButton";
            this.launchAvantREMToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.launchAvantREMToolStripButton.Text = "Launch Avant REM";
            this.launchAvantREMToolStripButton.Click += new System.EventHandler(this.launchAvantREMToolStripMenuItem_Click);
            // 
            // programRemoteToolStripButton
            // 
            this.programRemoteToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.programRemoteToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("programRemoteToolStripButton.Image")));
            this.programRemoteToolStripButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.programRemoteToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.programRemoteToolStripButton.Name = "programRemoteToolStripButton";
            this.programRemoteToolStripButton.Size = new System.Drawing.Size(23, 27);
            this.programRemoteToolStripButton.Text = "Write Serial Numbers to Remote";
            this.programRemoteToolStripButton.Click += new System.EventHandler(this.programRemoteToolStripButton_Click);
            // 
            // diagnosticsButton
            // 
            this.diagnosticsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.diagnosticsButton.Image = ((System.Drawing.Image)(resources.GetObject("diagnosticsButton.Image")));
            this.diagnosticsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.diagnosticsButton.Name = "diagnosticsButton";
            this.diagnosticsButton.Size = new System.Drawing.Size(23, 27);
            this.diagnosticsButton.Text = "Diagnostics";
            this.diagnosticsButton.Click += new System.EventHandler(this.diagnosticsButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.toolStrip2);
            this.groupBox1.Controls.Add(this.activeProgrammerComboBox);
            this.groupBox1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBox1.Location = new System.Drawing.Point(341, 18);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(221, 35);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(2, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Programmer";
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noahLinkRescanToolStripButton,
            this.noahlinkDisconnectToolStripButton});
            this.toolStrip2.Location = new System.Drawing.Point(163, 8);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(58, 25);
            this.toolStrip2.TabIndex = 0;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // noahLinkRescanToolStripButton
            // 
            this.noahLinkRescanToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.noahLinkRescanToolStripButton.Enabled = false;
            this.noahLinkRescanToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("noahLinkRescanToolStripButton.Image")));
            this.noahLinkRescanToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.noahLinkRescanToolStripButton.Name = "noahLinkRescanToolStripButton";
            this.noahLinkRescanToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.noahLinkRescanToolStripButton.ToolTipText = "Bluetooth Scan";
            this.noahLinkRescanToolStripButton.Click += new System.EventHandler(this.noahlinkRescanButton_Click);
            // 
            // noahlinkDisconnectToolStripButton
            // 
            this.noahlinkDisconnectToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.noahlinkDisconnectToolStripButton.Enabled = false;
            this.noahlinkDisconnectToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("noahlinkDisconnectToolStripButton.Image")));
            this.noahlinkDisconnectToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.noahlinkDisconnectToolStripButton.Name = "noahlinkDisconnectToolStripButton";
            this.noahlinkDisconnectToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.noahlinkDisconnectToolStripButton.Text = "Disconnect NOAHLink";
            this.noahlinkDisconnectToolStripButton.Click += new System.EventHandler(this.noahlinkDisconnectButton_Click);
            // 
            // PRIBELIOView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1232, 453);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.DPTabControl);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.rightHAGroupBox);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.leftHAGroupBox);
            this.Controls.Add(this.Customer);
            this.Controls.Add(this.menuStrip1);
            this.DoubleBuffered = true;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "PRIBELIOView";
            this.Text = "PRIBELIO";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PRIBELIOView_FormClosing);
            this.Load += new System.EventHandler(this.PRIBELIOView_Load);
            this.Resize += new System.EventHandler(this.PRIBELIOView_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.Customer.ResumeLayout(false);
            this.Customer.PerformLayout();
            this.leftHAGroupBox.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.rightHAGroupBox.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Windows Form Designer generated code
    }
}
