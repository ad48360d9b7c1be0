using System;
using System.Collections.Generic;

namespace PRIBELIO.Connections
{
    /// <summary>
    /// The known USB devices, one object each (Program.USBDevices). USBDetection keeps their state.
    /// </summary>
    public class USB
    {
        /// <summary>
        /// Driver versions of the Avant units, which are USB audio devices; empty while none is
        /// connected.
        /// </summary>
        public static class Audio
        {
            public static string AvantFullDriver = "";
            public static string AvantA2DDriver = "";
            public static string AvantREMDriver = "";
        }

        public Dictionary<USBDeviceType, USBDevice> Devices { get; private set; }

        public USB()
        {
            // Only the charger's ids come from the code base (WeldeTec c.ValtarenUSBVendorID and
            // c.ChargerProductID). The other ids and minimum drivers are placeholders to be checked
            // against the units' drivers; the simulated bench lists its devices with the same ids.
            Devices = new Dictionary<USBDeviceType, USBDevice>();
            Add(USBDeviceType.SDTPro, "SDT Pro programmer", 0x2BC7, 0x0101, "2.0.0.0");
            Add(USBDeviceType.HiPro, "HI-PRO programmer", 0x2BC7, 0x0102, "2.8.0.0");
            Add(USBDeviceType.AvantFull, "Avant", 0x2BC7, 0x0201, "6.1.7600.0");
            Add(USBDeviceType.AvantA2D, "Avant A2D", 0x2BC7, 0x0202, "6.1.7600.0");
            Add(USBDeviceType.AvantA2D2, "Avant A2D+", 0x2BC7, 0x0203, "6.1.7600.0");
            Add(USBDeviceType.AvantREM1, "Avant REM", 0x2BC7, 0x0204, "6.1.7600.0");
            Add(USBDeviceType.AvantREM2, "Avant REM+", 0x2BC7, 0x0205, "6.1.7600.0");
            Add(USBDeviceType.TrezioCharger, "Trezio charger", 0x2BC7, 0x0000, "1.0.0.0");
        }

        private void Add(USBDeviceType type, string name, ushort vendorId, ushort productId, string minimumDriver)
        {
            Devices.Add(type, new USBDevice(type, name, vendorId, productId, new Version(minimumDriver)));
        }
    }
}
