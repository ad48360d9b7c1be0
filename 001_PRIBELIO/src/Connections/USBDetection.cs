using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Threading;

namespace PRIBELIO.Connections
{
    /// <summary>
    /// Finds which known USB devices (Program.USBDevices) are attached, by vendor and product id,
    /// and their driver versions: through WMI on Windows, from the bench file on Mono.
    /// </summary>
    public class USBDetection
    {
        private static readonly object sync = new object();
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        /// <summary>
        /// Raised after each enumeration.
        /// </summary>
        public event EventHandler DevicesEnumerated;

        private class FoundDevice
        {
            public ushort VendorId;
            public ushort ProductId;
            public Version Driver;
        }

        /// <summary>
        /// Runs on worker threads, one enumeration at a time. Devices that connect with an old
        /// driver raise their OldDriverVersion. The events go through the synchronization context
        /// of the thread that created this object (the View's UI thread, which may be waiting for
        /// this enumeration), so the enumerating thread never waits for the UI; without a context
        /// they are raised here.
        /// </summary>
        public void FindKnownDevices()
        {
            lock (sync)
            {
                List<FoundDevice> found = BenchFile.OnMono ? FromBench() : FromWMI();
                foreach (USBDevice device in Program.USBDevices.Devices.Values)
                {
                    FoundDevice match = found.Find(f => f.VendorId == device.VendorId && f.ProductId == device.ProductId);
                    if (device.Update(match != null, (match == null) ? null : match.Driver))
                    {
                        Raise(device.RaiseOldDriverVersion);
                    }
                }

                Dictionary<USBDeviceType, USBDevice> devices = Program.USBDevices.Devices;
                USB.Audio.AvantFullDriver = DriverText(devices[USBDeviceType.AvantFull]);
                USB.Audio.AvantA2DDriver = DriverText(devices[USBDeviceType.AvantA2D], devices[USBDeviceType.AvantA2D2]);
                USB.Audio.AvantREMDriver = DriverText(devices[USBDeviceType.AvantREM1], devices[USBDeviceType.AvantREM2]);
            }

            Raise(() =>
            {
                EventHandler handler = DevicesEnumerated;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
        }

        private void Raise(Action raise)
        {
            if (context != null)
            {
                context.Post(state => raise(), null);
            }
            else
            {
                raise();
            }
        }

        private static string DriverText(params USBDevice[] devices)
        {
            foreach (USBDevice device in devices)
            {
                if (device.Connected && device.Driver != null)
                {
                    return device.Driver.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// The signed drivers of the present USB devices; their DeviceID reads
        /// USB\VID_vvvv&amp;PID_pppp\serial. No answer (WMI service stopped) finds nothing.
        /// </summary>
        private static List<FoundDevice> FromWMI()
        {
            List<FoundDevice> found = new List<FoundDevice>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT DeviceID, DriverVersion FROM Win32_PnPSignedDriver WHERE DeviceID LIKE 'USB\\\\VID_%'"))
                {
                    foreach (ManagementBaseObject driver in searcher.Get())
                    {
                        string id = (driver["DeviceID"] as string ?? "").ToUpperInvariant();
                        int vid = id.IndexOf("VID_"), pid = id.IndexOf("PID_");
                        ushort vendorId, productId;
                        if (vid < 0 || pid < 0 || id.Length < pid + 8 ||
                            !ushort.TryParse(id.Substring(vid + 4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vendorId) ||
                            !ushort.TryParse(id.Substring(pid + 4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out productId))
                        {
                            continue;
                        }
                        found.Add(new FoundDevice { VendorId = vendorId, ProductId = productId, Driver = ParseVersion(driver["DriverVersion"] as string) });
                    }
                }
            }
            catch (Exception)
            {
            }
            return found;
        }

        /// <summary>
        /// The bench file names the attached devices and their driver versions (see BenchFile).
        /// </summary>
        private static List<FoundDevice> FromBench()
        {
            List<FoundDevice> found = new List<FoundDevice>();
            Dictionary<string, string> bench = BenchFile.Read();
            foreach (USBDevice device in Program.USBDevices.Devices.Values)
            {
                string key = benchKeys[device.Type], value, driver;
                if (bench.TryGetValue(key, out value) && BenchFile.IsYes(value))
                {
                    bench.TryGetValue(key + ".driver", out driver);
                    found.Add(new FoundDevice { VendorId = device.VendorId, ProductId = device.ProductId, Driver = ParseVersion(driver) ?? device.MinimumDriver });
                }
            }
            return found;
        }

        private static readonly Dictionary<USBDeviceType, string> benchKeys = new Dictionary<USBDeviceType, string>
        {
            { USBDeviceType.SDTPro, "programmer.dsp" },
            { USBDeviceType.HiPro, "programmer.hipro" },
            { USBDeviceType.AvantFull, "avant.full" },
            { USBDeviceType.AvantA2D, "avant.a2d" },
            { USBDeviceType.AvantA2D2, "avant.a2d2" },
            { USBDeviceType.AvantREM1, "avant.rem1" },
            { USBDeviceType.AvantREM2, "avant.rem2" },
            { USBDeviceType.TrezioCharger, "charger" }
        };

        private static Version ParseVersion(string text)
        {
            Version version;
            return Version.TryParse((text ?? "").Trim(), out version) ? version : null;
        }
    }
}
