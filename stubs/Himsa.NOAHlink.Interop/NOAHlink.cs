// Stand-in for HIMSA's NOAHlink COM interop (Himsa.NOAHlink.Interop): the NOAHlinkdrv driver object
// and the HI_I2C2 I2C module. The NOAHlink is attached or not as the bench file says (key
// "noahlink"); its I2C transfers reach the simulated aids of the SoundDesign.COMMIFNet stand-in.
//
// Events of NOAHlinkClass (subscribe with +=, handler shapes as in WeldeTec's ZHCOMMIF):
//   OnSysError(NOAHlinkEvents, int, string)         OnSysErrorEventHandler
//   OnPowerOff(PowerOffSource)                      OnPowerOffEventHandler   raised by Rescan when a link that was there is gone
//   OnChannelError(int, string)                     OnChannelErrorEventHandler
//   OnBatteryStatus(int, int, int, string)          OnBatteryStatusEventHandler raised by Rescan when the bench says the battery is low
//   OnUserEvent(byte, int, int, int, int)           OnUserEventEventHandler
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SoundDesign.COMMIFNet;

namespace Himsa.NOAHlink
{
    // Parent namespace; WeldeTec imports it with "using Himsa.NOAHlink;".
}

namespace Himsa.NOAHlink.Interop.NOAHlinkdrv
{
    public enum ConnectStatusEnum
    {
        cCS_NOT_CONNECTED = 0,
        /// <summary>A NOAHlink is attached but no channel is logged in.</summary>
        Connected = 1,
        /// <summary>A NOAHlink is attached and an I2C channel is logged in.</summary>
        DeviceFound = 2,
        /// <summary>The NOAHlink was powered off or went away.</summary>
        Disconnected = 3
    }

    /// <summary>HRESULTs of the driver (as carried in COMException.ErrorCode).</summary>
    public enum Interface_errors
    {
        IE_OK = 0,
        IE_NOT_CONNECTED = unchecked((int)0x80041701),
        IE_NOT_LOGGED_IN = unchecked((int)0x80041702),
        IE_BAD_HANDLE = unchecked((int)0x80041703),
        IE_CHANNEL_NOT_FOUND = unchecked((int)0x80041704)
    }

    public enum PowerOffSource
    {
        User = 0,
        BatteryLow = 1,
        Link = 2
    }

    public enum NOAHlinkEvents
    {
        SystemError = 0,
        ChannelLost = 1
    }

    public delegate void OnSysErrorEventHandler(NOAHlinkEvents NOAHlinkEvent, int Location, string EventString);
    public delegate void OnPowerOffEventHandler(PowerOffSource Source);
    public delegate void OnChannelErrorEventHandler(int hr, string Message);
    public delegate void OnBatteryStatusEventHandler(int BatteryLow, int ReminderMinutes, int ShowMessageBox, string Message);
    public delegate void OnUserEventEventHandler(byte SenderTask, int Param1, int Param2, int Param3, int Param4);

    public class NOAHlinkClass
    {
        private bool seen;

#pragma warning disable 67   // system errors, channel errors and user events have no cause on the simulated bench
        public event OnSysErrorEventHandler OnSysError;
        public event OnChannelErrorEventHandler OnChannelError;
        public event OnUserEventEventHandler OnUserEvent;
#pragma warning restore 67
        public event OnPowerOffEventHandler OnPowerOff;
        public event OnBatteryStatusEventHandler OnBatteryStatus;

        public NOAHlinkClass()
        {
            seen = Present;
        }

        internal static bool Present { get { return Bench.GetBool("noahlink", false); } }

        /// <summary>Logged-in channels, shared by all I2C2 objects: side -> handle.</summary>
        internal static readonly Dictionary<int, byte> LoggedIn = new Dictionary<int, byte>();

        internal static COMException Error(Interface_errors e)
        {
            return new COMException(ErrorText(e), (int)e);
        }

        private static string ErrorText(Interface_errors e)
        {
            switch (e)
            {
                case Interface_errors.IE_OK: return "No error";
                case Interface_errors.IE_NOT_CONNECTED: return "NOAHlink is not connected";
                case Interface_errors.IE_NOT_LOGGED_IN: return "No channel is logged in";
                case Interface_errors.IE_BAD_HANDLE: return "Invalid handle";
                case Interface_errors.IE_CHANNEL_NOT_FOUND: return "Channel not found";
                default: return "Unknown NOAHlink error 0x" + ((int)e).ToString("X8");
            }
        }

        /// <summary>Number of NOAHlink devices found (0 or 1).</summary>
        public int Count { get { return Present ? 1 : 0; } }

        public bool IsBatteryLow
        {
            get
            {
                if (!Present) throw Error(Interface_errors.IE_NOT_CONNECTED);
                return Bench.GetBool("noahlink.battery_low", false);
            }
        }

        /// <summary>Looks for the device again; a device that went away raises OnPowerOff.</summary>
        public void Rescan()
        {
            Bench.Reload();
            bool now = Present;
            if (seen && !now)
            {
                LoggedIn.Clear();
                if (OnPowerOff != null) OnPowerOff(PowerOffSource.Link);
            }
            if (now && Bench.GetBool("noahlink.battery_low", false) && OnBatteryStatus != null)
                OnBatteryStatus(1, Bench.GetInt("noahlink.battery_minutes", 10), 0, "NOAHlink battery is low");
            seen = now;
        }

        public void GetSystemInfo(byte handle, out string kernelVersion, out string kernelBuildData, out string serialNum, out string friendlyName, out ConnectStatusEnum status)
        {
            if (!Present)
            {
                kernelVersion = kernelBuildData = serialNum = friendlyName = "";
                status = seen ? ConnectStatusEnum.Disconnected : ConnectStatusEnum.cCS_NOT_CONNECTED;
                return;
            }
            kernelVersion = Bench.Get("noahlink.kernel", "2.0.0.7");
            kernelBuildData = Bench.Get("noahlink.build", "2009-05-12");
            serialNum = Bench.Get("noahlink.serial", "NL000001");
            friendlyName = Bench.Get("noahlink.name", "NOAHlink");
            status = LoggedIn.Count > 0 ? ConnectStatusEnum.DeviceFound : ConnectStatusEnum.Connected;
        }

        /// <summary>Logs out every channel of the handle without reporting errors.</summary>
        public void LogoutQuiet(byte handle)
        {
            List<int> sides = new List<int>();
            foreach (KeyValuePair<int, byte> kv in LoggedIn)
                if (kv.Value == handle) sides.Add(kv.Key);
            foreach (int s in sides) LoggedIn.Remove(s);
        }

        public string get_ErrorString(Interface_errors error)
        {
            return ErrorText(error);
        }

        /// <summary>Number of tasks running in the NOAHlink; fails when it is not there.</summary>
        public int GetNumberOfTasks()
        {
            if (!Present) throw Error(Interface_errors.IE_NOT_CONNECTED);
            return 2 + LoggedIn.Count;
        }
    }
}
