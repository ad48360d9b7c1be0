/*
 * Checks that one USBDetection enumeration fills Program.USBDevices from the bench. It covers
 * which known devices are connected or available, the driver versions they report, the Avant audio
 * driver strings, and the OldDriverVersion warning for a driver below its minimum. A second
 * enumeration with a smaller bench then shows the warning is not repeated, and that devices gone
 * from the bench lose their connection and driver.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using PRIBELIO;
using PRIBELIO.Connections;
using Xunit;

namespace EPI.Tests
{
    /// <summary>
    /// USB detection on Mono reads the bench file, as WMI reports the devices on Windows.
    /// </summary>
    [Collection("ZH")]
    public class DeviceDetectionTests
    {
        [Fact]
        public void KnownDevicesComeFromTheBenchWithTheirDrivers()
        {
            // Without a UI thread's context the events are raised on the enumerating thread
            SynchronizationContext.SetSynchronizationContext(null);
            // Handlers are attached to this instance's devices before any enumeration runs, so the
            // first enumeration's warning is caught.
            Program.USBDevices = new USB();
            USBDetection detection = new USBDetection();
            List<USBDevice> oldDrivers = new List<USBDevice>();
            int enumerations = 0;
            foreach (USBDevice device in Program.USBDevices.Devices.Values)
            {
                device.OldDriverVersion += (sender, e) => oldDrivers.Add(e.Device);
            }
            detection.DevicesEnumerated += (sender, e) => enumerations++;

            ZHBench.Write("programmer.dsp = yes", "programmer.dsp.driver = 1.9.0.0", "programmer.hipro = yes", "programmer.hipro.driver = 2.8.1.0",
                "avant.a2d = yes", "avant.a2d.driver = 6.1.7600.16385", "avant.rem2 = yes", "charger = no");
            detection.FindKnownDevices();
            Dictionary<USBDeviceType, USBDevice> devices = Program.USBDevices.Devices;
            // Eight entries even though the bench names fewer: absent devices stay in the
            // dictionary, only marked not connected.
            Assert.Equal(8, devices.Count);
            Assert.True(devices[USBDeviceType.SDTPro].Connected && devices[USBDeviceType.HiPro].Available);
            Assert.Equal(new Version(2, 8, 1, 0), devices[USBDeviceType.HiPro].Driver);
            Assert.False(devices[USBDeviceType.TrezioCharger].Connected || devices[USBDeviceType.AvantFull].Connected);
            Assert.Equal("6.1.7600.16385", USB.Audio.AvantA2DDriver);
            Assert.Equal(devices[USBDeviceType.AvantREM2].MinimumDriver.ToString(), USB.Audio.AvantREMDriver);   // no driver given
            // AvantFull is not on this bench, so its string is empty rather than the minimum
            // driver.
            Assert.Equal("", USB.Audio.AvantFullDriver);
            Assert.Equal(new[] { devices[USBDeviceType.SDTPro] }, oldDrivers);   // 1.9 is below the minimum
            Assert.Equal(1, enumerations);

            // The next enumeration warns no more; unplugged devices go
            ZHBench.Write("programmer.dsp = yes", "programmer.dsp.driver = 1.9.0.0", "charger = yes");
            detection.FindKnownDevices();
            Assert.Single(oldDrivers);
            Assert.False(devices[USBDeviceType.HiPro].Connected);
            // A device that leaves the bench loses its driver version too, not only its
            // connection.
            Assert.Null(devices[USBDeviceType.HiPro].Driver);
            Assert.True(devices[USBDeviceType.TrezioCharger].Connected);
            // The A2D string is cleared as well, since the A2D device is gone from this bench.
            Assert.Equal("", USB.Audio.AvantA2DDriver);
            Assert.Equal(2, enumerations);
        }
    }
}
