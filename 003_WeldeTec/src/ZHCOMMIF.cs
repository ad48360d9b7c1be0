/*
 * Routes hearing-aid programming calls either to a NOAHlink device, through one I2C2 driver module
 * per ear, or to the shared COMMIF interface. The choice depends on whether NOAHlink is both
 * connected and preferred. A background worker searches for the device and logs both ears in,
 * while SelectProgrammer, Open, LogoutProgrammer and Close move the state that drives the routing.
 * Changes of availability or active state, search and disconnect phases, and search errors are
 * raised as static events. Driver objects and device status live in static members of ZH. The
 * NOAHlink read paths poll the driver until a status byte clears, stopping when a one-shot timer
 * sets a shared timeout flag.
 */
using System;
using SoundDesign.COMMIFNet;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Himsa.NOAHlink.Interop.HI_I2C2;
using Himsa.NOAHlink.Interop.NOAHlinkdrv;

namespace WeldeTec
{
    public class ZHCOMMIF
    {
        #region Private Member Variables
        /// <summary>
        /// Backing field; the NoahLinkConnected setter compares values from before and after the
        /// assignment to decide whether to raise NoahLinkConnectionChanged.
        /// </summary>
        private bool noahLinkConnected = false;
        /// <summary>
        /// Backing field for NoahLinkPreferred. SelectProgrammer writes it directly, and those
        /// writes raise no change event.
        /// </summary>
        private bool noahLinkPreferred = false;
        internal COMMIF comm;
        
        /// <summary>
        /// Index 0 serves the left ear and index 1 the right, matching the sides used at login and
        /// the ear-to-index mapping in the read and write methods.
        /// </summary>
        private I2C2[] NLI2C2;
        /// <summary>
        /// Reply wait in milliseconds for the polling loops; the constructor sets it to 1000.
        /// </summary>
        internal double timeoutInterval;

        /// <summary>
        /// One-shot timer: each polling method sets its interval and enables it, and it fires at
        /// most once per enable.
        /// </summary>
        internal System.Timers.Timer tmr;
        /// <summary>
        /// Set by the timer's Elapsed handler, which runs on a thread-pool thread, and read by the
        /// polling loops as their stop condition; each loop clears it before starting.
        /// </summary>
        internal bool timeout;

        /// <summary>
        /// Runs the device search and two-ear login; SelectProgrammer's checked path refuses to
        /// continue while it is busy.
        /// </summary>
        public BackgroundWorker findNoahLinkAndLogin_bgw = new BackgroundWorker();
        #endregion

        #region Public Properties
        /// <summary>
        /// Returns true if NOAHlink is the active communication interface
        /// </summary>
        public bool NoahLinkActive
        {
            // True only when both hold; e.g. connected but not preferred gives false, so every
            // routed call goes to COMMIF.
            get { return this.NoahLinkConnected && this.NoahLinkPreferred; }
        }
        /// <summary>
        /// Returns true if a NOAHlink is available to communicate with
        /// </summary>
        public bool NoahLinkConnected
        {
            get { return noahLinkConnected; }
            private set
            {
                // Both old values are read before the field changes, so the event fires when
                // either availability or the combined active state flips; assigning the same value
                // again raises nothing.
                bool oldActive = this.NoahLinkActive;
                bool oldAvailable = this.NoahLinkConnected;
                noahLinkConnected = value;
                if ((this.NoahLinkActive != oldActive) || (this.NoahLinkConnected != oldAvailable))
                {
                    // The args capture the login state as it stands now, which is why callers set
                    // NoahLinkLoggedIn before this property.
                    NoahlinkConnectionEventArgs args = new NoahlinkConnectionEventArgs(this.NoahLinkConnected, this.NoahLinkActive, this.NoahLinkLoggedIn);
                    NoahLinkConnectionChanged(this, args);
                }
            }
        }
        /// <summary>
        /// Returns true if one ore more ears have been sucessfully logged in to.
        /// </summary>
        public bool NoahLinkLoggedIn
        {
            // Set true only after both ears log in during the background search, and false on
            // logout, on power-off, or just before a fresh login.
            get;
            private set;
        }
        /// <summary>
        /// If true, the IOCTL oriented NOAHlink will be used, rather than the legacy driver
        /// </summary>
        public bool NoahLinkPreferred
        {
            get { return noahLinkPreferred; }
            set
            {
                bool oldActive = this.NoahLinkActive;
                noahLinkPreferred = value;
                // Only the combined active state is compared; e.g. changing preference while
                // disconnected raises no event because active stays false.
                if (this.NoahLinkActive != oldActive)
                {
                    NoahlinkConnectionEventArgs args = new NoahlinkConnectionEventArgs(this.NoahLinkConnected, this.NoahLinkActive, this.NoahLinkLoggedIn);
                    NoahLinkConnectionChanged(this, args);
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Joins the shared COMMIF instance, one NOAHlink I2C module per ear and the reply timer,
        /// and, when NOAHlink is installed, its driver events.
        /// </summary>
        public ZHCOMMIF()
        {
            // All calls made while NOAHlink is inactive are forwarded to this shared instance.
            comm = COMMIF.CurrentInstance;
            NLI2C2 = new I2C2[] { new I2C2(), new I2C2() };
            timeoutInterval = 1000;
            tmr = new System.Timers.Timer(timeoutInterval) { AutoReset = false };
            tmr.Elapsed += tmr_Elapsed;
            findNoahLinkAndLogin_bgw.DoWork += findNoahLinkAndLogin_bgw_DoWork;
            // The driver object exists only after IsNOAHLinkRegistered creates it, so its events
            // are hooked only in that case.
            if (IsNOAHLinkRegistered())
            {
                ZH.NLC.OnSysError += ZHCOMMIF_OnSysError;
                ZH.NLC.OnPowerOff += ZHCOMMIF_OnPowerOff;
                ZH.NLC.OnChannelError += ZHCOMMIF_OnChannelError;
                ZH.NLC.OnBatteryStatus += ZHCOMMIF_OnBatteryStatus;
                ZH.NLC.OnUserEvent += ZHCOMMIF_OnUserEvent;
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Looks for the NOAHlink key in both the Wow6432Node and native registry views and, when
        /// either exists, creates the shared driver object once. If creation throws, the install
        /// flag is cleared. If neither key exists, the flag keeps its earlier value and that value
        /// is returned.
        /// </summary>
        public bool IsNOAHLinkRegistered()
        {
            RegistryKey regKey32Bit = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\HIMSA\NOAHlink");
            RegistryKey regKey64Bit = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\HIMSA\NOAHlink");
            if (regKey32Bit != null || regKey64Bit != null)
            {
                try
                {
                    if (ZH.NLC == null)
                    {
                        ZH.NLC = new Himsa.NOAHlink.Interop.NOAHlinkdrv.NOAHlinkClass();
                    }
                    ZH.NOAHLinkInstalled = true;
                }
                catch (Exception)
                {
                    ZH.NOAHLinkInstalled = false;
                }
            }

            // A missing key is null and skipped; found keys are closed whether or not driver
            // creation succeeded.
            if (regKey32Bit != null) regKey32Bit.Close();
            if (regKey64Bit != null) regKey64Bit.Close();

            return ZH.NOAHLinkInstalled;
        }
        #endregion

        #region Event Declarations
        /// <summary>
        /// Carries the COM error code and the driver's text for it; the background search raises it
        /// when a COM call fails.
        /// </summary>
        public class NoahlinkErrorMsgEventArgs : EventArgs
        {
            public Int32 ErrorCode;
            public String Message = String.Empty;

            public NoahlinkErrorMsgEventArgs(Int32 errorCode, String message)
            {
                this.ErrorCode = errorCode;
                this.Message = message;
            }
        }
        public delegate void ErrorMsgEventHandler(object sender, NoahlinkErrorMsgEventArgs e);
        /// <summary>
        /// Static and pre-filled with an empty handler, so it can be raised without a null check
        /// and reaches subscribers whatever instance raises it.
        /// </summary>
        public static event ErrorMsgEventHandler NoahLinkConnectError = delegate { };

        public class NoahlinkConnectionEventArgs : EventArgs
        {
            public NoahlinkConnectionEventArgs(bool available, bool active, bool loggedIn)
            {
                this.Available = available;
                this.ConnectionActive = active;
                this.LoggedIn = loggedIn;
            }

            public bool Available { get; private set; }
            public bool ConnectionActive { get; private set; }
            public bool LoggedIn { get; private set; }
        }
        public delegate void ConnectionEventHandler(object sender, NoahlinkConnectionEventArgs e);
        public static event ConnectionEventHandler NoahLinkConnectionChanged = delegate { };

        /// <summary>
        /// The search events bracket the background search; the disconnect events bracket logout
        /// and power-off.
        /// </summary>
        public static event EventHandler NoahLinkSearchStart = delegate { };
        public static event EventHandler NoahLinkSearchEnd = delegate { };
        public static event EventHandler NoahLinkDisconnectStart = delegate { };
        public static event EventHandler NoahLinkDisconnectEnd = delegate { };
        #endregion

        #region Events
        private void ZHCOMMIF_OnSysError(NOAHlinkEvents NOAHlinkEvent, int Location, string EventString)
        {
        }
        private void ZHCOMMIF_OnPowerOff(PowerOffSource Source)
        {
            // Disable NOAHlink until PowerOn event received.
            NoahLinkDisconnectStart(this, new EventArgs());
            // Clearing the connection first raises the change event before the driver logout runs;
            // the login is cleared before it so that the event reports it gone.
            this.NoahLinkLoggedIn = false;
            this.NoahLinkConnected = false;
            // Status is then set to Disconnected, which is not DeviceFound, so the next Open on
            // NOAHlink searches for the device again.
            ZH.NLC.LogoutQuiet(ZH.nlHandle);
            ZH.NLP.nlStatus = ConnectStatusEnum.Disconnected;
            NoahLinkDisconnectEnd(this, new EventArgs());
        }
        private void ZHCOMMIF_OnChannelError(int hr, string Message)
        {
        }
        private void ZHCOMMIF_OnBatteryStatus(int BatteryLow, int ReminderMinutes, int ShowMessageBox, string Message)
        {
        }
        private void ZHCOMMIF_OnUserEvent(byte SenderTask, int Param1, int Param2, int Param3, int Param4)
        {
        }
        #endregion

        #region Static Event Handlers
        #endregion

        #region Member Event Handlers
        /// <summary>
        /// Runs on the worker's thread-pool thread, so the events it raises reach handlers there.
        /// It replaces the property record, rescans if not yet connected, and reads system info. It
        /// stops if no device is counted; otherwise it logs both ears out and back in and reads
        /// system info again.
        /// </summary>
        internal void findNoahLinkAndLogin_bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                NoahLinkSearchStart(this, new EventArgs());
                // A fresh property record drops any earlier error text and status before the
                // search.
                ZH.NLP = new ZHNOAHlinkProperties();
                if (!this.NoahLinkConnected)
                {
                    ZH.NLC.Rescan();
                }
                ZH.NLC.GetSystemInfo(ZH.nlHandle, out ZH.NLP.kernelVersion, out ZH.NLP.kernelBuildData, out ZH.NLP.serialNum, out ZH.NLP.friendlyName, out ZH.NLP.nlStatus);
                if (ZH.NLC.Count == 0)
                {
                    // Returning here still runs the finally block, so NoahLinkSearchEnd fires even
                    // when no device is found, and the connection state is left as it was.
                    return;
                }
                bool batteryIsLow = ZH.NLC.IsBatteryLow;
                ZH.NLC.GetSystemInfo(ZH.nlHandle, out ZH.NLP.kernelVersion, out ZH.NLP.kernelBuildData, out ZH.NLP.serialNum, out ZH.NLP.friendlyName, out ZH.NLP.nlStatus);
                Int32 remainder = 0;
                Int32 handleItem = 0;
                // Logout errors are swallowed so that the login can follow even when no session
                // was open.
                try
                {
                    NLI2C2[0].Logout(ZH.nlHandle);
                    NLI2C2[1].Logout(ZH.nlHandle);
                    this.NoahLinkLoggedIn = false;
                }
                catch (Exception) { }
                // The left ear logs in on channel 0 and the right on channel 1; both pass the
                // shared handle by ref, so the driver call can replace it.
                NLI2C2[0].Login(0, 0, 0, SIDE.Left, 0, ref remainder, ref handleItem, ref ZH.nlHandle);
                NLI2C2[1].Login(0, 0, 0, SIDE.Right, 1, ref remainder, ref handleItem, ref ZH.nlHandle);
                ZH.NLC.GetSystemInfo(ZH.nlHandle, out ZH.NLP.kernelVersion, out ZH.NLP.kernelBuildData, out ZH.NLP.serialNum, out ZH.NLP.friendlyName, out ZH.NLP.nlStatus);
                // LoggedIn is set before Connected so that the change event raised by the
                // Connected setter reports the login.
                this.NoahLinkLoggedIn = true;
                this.NoahLinkConnected = true;
            }
            catch (COMException ex)
            {
                // Only COM failures are handled; any other exception leaves DoWork and the
                // BackgroundWorker hands it to RunWorkerCompleted as its Error. Here the code
                // becomes driver text, is stored on the shared properties and is raised as
                // NoahLinkConnectError.
                this.NoahLinkConnected = false;
                ZH.NLP.NOAHlinkErr = ZH.NLC.get_ErrorString((Interface_errors)ex.ErrorCode);
                ZHCOMMIF.NoahlinkErrorMsgEventArgs eventArgs = new NoahlinkErrorMsgEventArgs(ex.ErrorCode, ZH.NLP.NOAHlinkErr);
                ZHCOMMIF.NoahLinkConnectError(this, eventArgs);
            }
            finally
            {
                NoahLinkSearchEnd(this, new EventArgs());
            }
        }
        private void tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timeout = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// For NOAHlink with a status other than Connected, it marks the link connected and
        /// preferred at once and returns without checks. Only with status Connected does it check
        /// that the worker is idle, a device is counted and the battery is not low. Any other
        /// programmer turns preference off and forwards the choice to COMMIF.
        /// </summary>
        public void SelectProgrammer(ProgrammerType theProgrammer)
        {
            if (theProgrammer == ProgrammerType.NOAHLink)
            {
                if (ZH.NLP.nlStatus != ConnectStatusEnum.Connected)
                {
                    this.NoahLinkConnected = true;
                    // This bypasses the NoahLinkPreferred setter, so only the Connected setter
                    // above can raise an event, and the active state it reports still uses the old
                    // preference.
                    this.noahLinkPreferred = true;

                    return;
                }
                if (findNoahLinkAndLogin_bgw.IsBusy)
                {
                    throw new Exception("Background login attempt to NOAHLink is still running");
                }
                try
                {
                    if (ZH.NLC.Count == 0)
                    {
                        this.NoahLinkConnected = false;
                        // Thrown inside the try, this is caught by the general handler below and
                        // rewrapped, giving the message "NOAHlink error." then "Inner Exception:
                        // No NOAHlink was found" on the next line.
                        throw new Exception("No NOAHlink was found");
                    }
                    this.NoahLinkConnected = true;
                    this.noahLinkPreferred = true;

                    // The link is already marked connected and preferred, so a low battery throws
                    // with NOAHlink left active.
                    bool batteryIsLow = ZH.NLC.IsBatteryLow;
                    if (batteryIsLow)
                    {
                        throw new Exception("NOAHlink battery is low");
                    }
                }
                catch (COMException ex)
                {
                    // The rethrow below escapes as a plain exception: catch blocks of one try do
                    // not catch each other's exceptions, so the general handler never sees it.
                    string noahLinkErrMsg = ZH.NLC.get_ErrorString((Interface_errors)ex.ErrorCode);
                    ZH.NLP.NOAHlinkErr = noahLinkErrMsg;
                    throw new Exception(noahLinkErrMsg);
                }
                catch (Exception ex)
                {
                    throw new Exception("NOAHlink error.\nInner Exception: " + ex.Message, ex);
                }
            }
            else
            {
                this.noahLinkPreferred = false;
                comm.SelectProgrammer(theProgrammer);
            }
        }

        /// <summary>
        /// With NOAHlink inactive, opens COMMIF. Otherwise it makes sure the device was found, then
        /// configures each ear in its own batch: supply voltage, pin levels and pulls, clock type,
        /// I2C setup and timing, idle-high data lines and a 512-byte input buffer. Success marks
        /// the link connected; any failure marks it disconnected and throws.
        /// </summary>
        public void Open()
        {
            if (!this.NoahLinkActive)
            {
                comm.Open();
            }
            else
            {
                byte voltage = (byte)0x74;
                double period = 1.0 / 108;
                // 1/108 times 10^9 is 9259259.26, truncated to 9259259; this value fills every
                // timing argument of SetI2CTiming below.
                int timing = (int)((period * Math.Pow(10, 9)));
                try
                {
                    // Any status other than DeviceFound triggers a search, including Connected and
                    // Disconnected.
                    if (ZH.NLP.nlStatus != ConnectStatusEnum.DeviceFound)
                    {
                        ZH.zSearchForNoahLinkDevice(true);
                    }

                    for (int side = 0; side < 2; ++side)
                    {
                        byte[] outData = new byte[512];
                        NLI2C2[side].BeginMultiCmd(1);
                        NLI2C2[side].SetOutputVoltage(ZH.nlHandle, voltage);
                        NLI2C2[side].SetIOSpecification(ZH.nlHandle, IOState.SDAPin, LevelSelect.LEVEL_3_3V, Pull.UpCurrentSource);

                        NLI2C2[side].SetIOSpecification(ZH.nlHandle, IOState.P0Pin, LevelSelect.LEVEL_5V, Pull.PullDown100K);

                        NLI2C2[side].SetIOSpecification(ZH.nlHandle, IOState.SCLPin, LevelSelect.LEVEL_5V, Pull.UpCurrentSource);
                        NLI2C2[side].SetIOSpecification(ZH.nlHandle, IOState.T0Pin, LevelSelect.LEVEL_3_3V, Pull.UpCurrentSource);
                        NLI2C2[side].SetIOSpecification(ZH.nlHandle, IOState.P1Pin, LevelSelect.LEVEL_5V, Pull.PullDown100K);
                        NLI2C2[side].SetIOSpecification(ZH.nlHandle, IOState.T1Pin, LevelSelect.LEVEL_5V, Pull.PullDown100K);
                        NLI2C2[side].SetClockSpecification(ZH.nlHandle, PIN.SDAPin, CLOCK_TYPE.CLOCK_PUSHPULL, CLOCK_TERMINATION.NO_TERM);
                        NLI2C2[side].SetupI2C(ZH.nlHandle, (byte)0x00, (byte)0x01, (byte)0x2A);
                        NLI2C2[side].SetI2CTiming(ZH.nlHandle, 1, 8, timing, 1, 8, timing, timing);
                        NLI2C2[side].SetOutputDataLines(ZH.nlHandle, PIN.SDAPin, LEVEL.LEVEL_HI);
                        NLI2C2[side].SetOutputDataLines(ZH.nlHandle, PIN.SCLPin, LEVEL.LEVEL_HI);
                        NLI2C2[side].AllocateInputBuffer(ZH.nlHandle, 512);
                        NLI2C2[side].EndMultiCmd(ZH.nlHandle, 1, out outData);
                    }
                    // Reached only after both sides are configured; a throw on the right side
                    // leaves the left side's batch already sent.
                    NoahLinkConnected = true;
                }
                catch (COMException ex)
                {
                    NoahLinkConnected = false;
                    ZH.NLP.NOAHlinkErr = ZH.NLC.get_ErrorString((Interface_errors)ex.ErrorCode);
                    switch (ex.ErrorCode)
                    {
                        // This one code sets the status to Disconnected, so the next Open searches
                        // again, and throws the channel-specific exception. Every other code keeps
                        // the status and throws the general one. Neither throw is caught by the
                        // general handler below.
                        case -2147215612:

                            ZH.NLP.nlStatus = ConnectStatusEnum.Disconnected;
                            throw new ZHEx.NoahLinkChannelException("NOAHlink channel not found.\nInner Exception: " + ZH.NLP.NOAHlinkErr, ex.InnerException);
                        default:
                            throw new ZHEx.NoahLinkException("NOAHlink could not be initialized.\nInner Exception: " + ZH.NLP.NOAHlinkErr, ex.InnerException);
                    }
                }
                catch (Exception ex)
                {
                    NoahLinkConnected = false;
                    throw new Exception("NOAHlink could not be initialized.\nInner Exception: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Acts only for NOAHlink while connected. A live device gets both ears logged out,
        /// bracketed by the disconnect events. A dead one skips the driver calls and raises no
        /// events. Either way the link ends disconnected and not preferred.
        /// </summary>
        public void LogoutProgrammer(int programmerType)
        {
            ProgrammerType eProgrammerType = (ProgrammerType)programmerType;
            if (eProgrammerType == ProgrammerType.NOAHLink && this.NoahLinkConnected)
            {
                bool success = ZH.zIsNoahLinkAlive();
                if (success)
                {
                    NoahLinkDisconnectStart(this, new EventArgs());
                    NLI2C2[0].Logout(ZH.nlHandle);
                    NLI2C2[1].Logout(ZH.nlHandle);
                    // The device stays attached and only the ear sessions close, so status returns
                    // to Connected and SelectProgrammer takes its checked path next time.
                    ZH.NLP.nlStatus = ConnectStatusEnum.Connected;
                    this.NoahLinkLoggedIn = false;
                }
                // Connected is cleared first, so its setter raises the change event; clearing
                // preference afterwards leaves the active state false and raises nothing.
                this.NoahLinkConnected = false;
                this.NoahLinkPreferred = false;
                if (success)
                {
                    NoahLinkDisconnectEnd(this, new EventArgs());
                }
            }
            return;
        }

        public void Close()
        {
            if (this.NoahLinkActive)
            {
                // Closing NOAHlink is a full logout that also clears preference, so later calls go
                // to COMMIF until NOAHlink is selected again.
                LogoutProgrammer((int)ProgrammerType.NOAHLink);
            }
            else
            {
                comm.Close();
            }
        }

        public bool IsI2CSupported
        {
            get
            {
                // NOAHlink always reports I2C support; otherwise COMMIF decides.
                return this.NoahLinkActive || comm.IsI2CSupported;
            }
        }
        public bool IsSDASupported
        {
            get
            {
                // SDA is never available over NOAHlink.
                return !this.NoahLinkActive && comm.IsSDASupported;
            }
        }

        /// <summary>
        /// Device address and I2C timeout are COMMIF settings only; with NOAHlink active this and
        /// SetI2CTimeout do nothing.
        /// </summary>
        public void SetI2CDevAddr(Byte address)
        {
            if (!this.NoahLinkActive)
            {
                comm.SetI2CDevAddr(address);
            }
        }

        public void SetI2CTimeout(int timeoutInMs)
        {
            if (!this.NoahLinkActive)
            {
                comm.SetI2CTimeout(timeoutInMs);
            }
        }

        /// <summary>
        /// No side or connection check is made over NOAHlink.
        /// </summary>
        public void SetSideAndCheckConnection(EarType ear)
        {
            if (!this.NoahLinkActive)
            {
                comm.SetSideAndCheckConnection(ear);
            }
        }

        public double TimingSDA(EarType ear)
        {
            if (!this.NoahLinkActive)
            {
                return comm.TimingSDA(ear);
            }
            // With NOAHlink active, -1.0 is returned in place of a measurement.
            return -1.0;
        }

        public ChipType WhichChip(EarType ear)
        {
            if (!this.NoahLinkActive)
            {
                return comm.WhichChip(ear);
            }
            else
            {
                return ChipType.Unknown;
            }
        }

        /// <summary>
        /// Sends nbytesToAid bytes to the chosen ear as batch 1, then builds and runs batch 2 to
        /// read nbytesFromAid bytes. While the status byte at index 2 is nonzero, batch 2 is re-run
        /// every 100 ms until it reads zero or the timer fires. Returns the result without its
        /// 3-byte header.
        /// </summary>
        public byte[] WriteAndReadNoahLink(EarType ear, byte[] outdata, int nbytesToAid, int nbytesFromAid)
        {
            if (!this.NoahLinkActive)
            {
                throw new Exception("This function is only supported for NOAHlink");
            }
            byte[] inbuffer = new byte[100];
            // Any ear other than Left uses the right module.
            int index = (ear == EarType.Left) ? 0 : 1;
            byte[] result = new byte[512];

            NLI2C2[index].BeginMultiCmd(1);
            NLI2C2[index].EnableIO(ZH.nlHandle, 1);
            // The length is in bits: e.g. 4 bytes to send gives 32.
            NLI2C2[index].SendData(ZH.nlHandle, (byte)0, nbytesToAid * 8, ref outdata);
            NLI2C2[index].EnableIO(ZH.nlHandle, 0);
            NLI2C2[index].Delay(5);
            NLI2C2[index].EndMultiCmd(ZH.nlHandle, 1, out result);

            // Batch 2 is numbered so that the polling loop can re-run it with ExecuteMultiCmd
            // without rebuilding it.
            NLI2C2[index].BeginMultiCmd(2);
            NLI2C2[index].EnableIO(ZH.nlHandle, 1);
            NLI2C2[index].ReceiveData(ZH.nlHandle, (byte)0, nbytesFromAid * 8, (byte)0);
            NLI2C2[index].EnableIO(ZH.nlHandle, 0);
            NLI2C2[index].GetInputBuffer(ZH.nlHandle, out inbuffer);
            NLI2C2[index].EndMultiCmd(ZH.nlHandle, 1, out result);

            bool done = result[2] == 0;
            this.timeout = false;
            // The wait is 100 ms when ZH.handle holds -1 for this ear, else timeoutInterval (1000
            // by default); with a 100 ms sleep per retry this allows about one or about ten
            // retries.
            this.tmr.Interval = (ZH.handle[index] == -1) ? 100 : this.timeoutInterval;
            // The timer runs only if the first attempt left a nonzero status; if done is already
            // true the loop is skipped and the timer stays off.
            this.tmr.Enabled = !done;

            while (!done && !this.timeout)
            {
                result = new byte[512];
                NLI2C2[index].ExecuteMultiCmd(ZH.nlHandle, (byte)2, out result);
                if (result[2] != 0)
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                done = true;
                this.tmr.Enabled = false;
                this.timeout = false;
            }
            // When the loop ends by timeout, status codes 1 to 5 become their own exceptions and
            // any other nonzero status a general one.
            if (!done)
            {
                if (result[2] == 1)
                {
                    throw new ZHEx.NoahLinkException("NOAHlink - An I2C communication failure occurred.\nNACK was observed on the I2C bus. A hearing aid may not be connected.");
                }
                if (result[2] == 2)
                {
                    throw new ZHEx.NoahLinkException("NOAHlink - An I2C communication failure occurred.\nA timeout has occurred");
                }
                if (result[2] == 3)
                {
                    throw new Exception("NOAHlink - An I2C communication failure occurred.\nThe input buffer is full");
                }
                if (result[2] == 4)
                {
                    throw new Exception("NOAHlink - An I2C communication failure occurred.\nInput buffer overflow");
                }
                if (result[2] == 5)
                {
                    throw new ZHEx.NoahLinkException("NOAHlink - An I2C communication failure occurred.\nI2C bus was not ready");
                }
                throw new ZHEx.NoahLinkException("NOAHlink - An I2C communication failure occurred.\nThe read did not complete (status " + result[2] + ").");
            }
            // E.g. a 512-byte result yields 509 payload bytes, copied from offset 3.
            byte[] payload = new byte[result.Length - 3];
            Array.Copy(result, 3, payload, 0, payload.Length);
            return payload;
        }

        /// <summary>
        /// Over NOAHlink, reads nbytes from the chosen ear with one batch and polls it until the
        /// status clears; otherwise forwards to COMMIF.
        /// </summary>
        public byte[] ReadI2C(EarType ear, int nbytes)
        {
            if (this.NoahLinkActive)
            {
                byte[] inbuffer = new byte[100];
                int index = (ear == EarType.Left) ? 0 : 1;
                bool done = false;
                byte[] result = new byte[512];

                NLI2C2[index].BeginMultiCmd(1);
                NLI2C2[index].EnableIO(ZH.nlHandle, 1);
                NLI2C2[index].ReceiveData(ZH.nlHandle, (byte)0, nbytes * 8, (byte)0);
                NLI2C2[index].EnableIO(ZH.nlHandle, 0);
                NLI2C2[index].GetInputBuffer(ZH.nlHandle, out inbuffer);
                // This batch is numbered 1, and the loop below re-executes batch 1 until the
                // status byte at index 2 is zero or the timer fires, which throws. The whole
                // result is returned, header included.
                NLI2C2[index].EndMultiCmd(ZH.nlHandle, 0, out result);

                this.timeout = false;
                this.tmr.Interval = this.timeoutInterval;
                // Unlike WriteAndReadNoahLink, the timer is armed unconditionally and the loop
                // runs the batch at least once, whatever EndMultiCmd returned.
                this.tmr.Enabled = true;

                while (!done && !this.timeout)
                {
                    result = new byte[512];
                    NLI2C2[index].ExecuteMultiCmd(ZH.nlHandle, (byte)1, out result);
                    if (result[2] != 0)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    done = true;
                    this.tmr.Enabled = false;
                    this.timeout = false;
                }
                if (!done)
                {
                    throw new ZHEx.NoahLinkException("NOAHlink - An I2C communication failure occurred.\nThe read did not complete (status " + result[2] + ").");
                }
                return result;
            }
            else
            {
                return comm.ReadI2C(ear, nbytes);
            }
        }

        /// <summary>
        /// Over NOAHlink the write is sent as one batch and does not check a status byte or wait on
        /// the timer; otherwise it forwards to COMMIF.
        /// </summary>
        public void WriteI2C(EarType ear, byte[] outdata, int nbytes)
        {
            if (this.NoahLinkActive)
            {
                int index = (ear == EarType.Left) ? 0 : 1;
                byte[] result = new byte[512];
                NLI2C2[index].BeginMultiCmd(1);
                NLI2C2[index].EnableIO(ZH.nlHandle, 1);
                // Lengths are given to the driver in bits: nbytes of outdata are sent, as on the
                // other interface.
                NLI2C2[index].SendData(ZH.nlHandle, (byte)0, nbytes * 8, ref outdata);
                NLI2C2[index].EnableIO(ZH.nlHandle, 0);
                NLI2C2[index].EndMultiCmd(ZH.nlHandle, 1, out result);
                return;
            }
            comm.WriteI2C(ear, outdata, nbytes);
        }

        /// <summary>
        /// SDA transfers exist only on COMMIF; with NOAHlink active this and WriteSDA throw before
        /// forwarding.
        /// </summary>
        public byte[] ReadSDA(EarType ear, byte[] outdata, int preamblelen, int totallen)
        {
            if (this.NoahLinkActive)
            {
                throw new Exception("SDA is not supported on NOAHlink");
            }
            return comm.ReadSDA(ear, outdata, preamblelen, totallen);
        }

        public byte[] WriteSDA(EarType ear, byte[] outdata, int preamblelen, int totallen)
        {
            if (this.NoahLinkActive)
            {
                throw new Exception("SDA is not supported on NOAHlink");
            }
            return comm.WriteSDA(ear, outdata, preamblelen, totallen);
        }

        #endregion
    }
}
