// Stand-in for ObneLio's USB charger driver class ZUsbChgrDev (ZUsbClassLibraryNet), written from
// WeldeTec's callers (Charger.cs, ValtarenUSBCharger.cs). It simulates one charger: 64 KiB program
// memory whose application carries its version string, a bootloader, a 256-byte EEPROM, two
// hearing-aid pockets, a remote and pulse settings. What is attached comes from the bench file
// (SoundDesign.COMMIFNet.Bench: EPI_BENCH, else bench.ini in the base directory):
//   charger = yes                      attached
//   charger.vid / charger.pid          USB ids (default 0x2BC7 / 0x0000)
//   charger.app_version / .bl_version  versions of the installed application and bootloader
//   charger.left / charger.right       empty | charging | charged | shorted, with
//   charger.left.battery (volts)       the cell voltage in that pocket
//   charger.remote                     absent | not_ready | ready | charged
// Results that WeldeTec casts to its ObneLio enums are boxed ints (the CLR unboxes an int to an
// int-based enum).
using System;
using System.Globalization;
using System.IO;
using System.Text;
using SoundDesign.COMMIFNet;

namespace ObneLio
{
    public class ZUsbChgrDev
    {
        public class tFwVer
        {
            public string sAppVersion;
            public string sBlVersion;
        }

        // The application's version string sits at a fixed place in program memory
        internal const int AppStart = 0x1000, VersionAddr = 0x1F00, VersionLen = 16, MemSize = 0x10000;
        internal const int TaskComplete = 0x22, TaskRemoteUnavail = 0x55, TaskLeftSnFailed = 0x66, TaskRightSnFailed = 0x77;
        internal const double AdcVoltsPerBit = 0.0041562;

        private readonly ushort vendor, product;

        public ZUsbChgrDev(ushort vendorId, ushort productId)
        {
            vendor = vendorId;
            product = productId;
        }

        public bool zIsUsbChgrDevAttached()
        {
            return Bench.GetBool("charger", false) && Bench.GetInt("charger.vid", 0x2BC7) == vendor && Bench.GetInt("charger.pid", 0) == product;
        }

        public void zChargerCommand(string cmd, object parms, out object result)
        {
            if (!zIsUsbChgrDevAttached())
                throw new Exception("eUSB_RSP_NO_DEVICE_ATTACHED: No charger is attached");
            SimCharger s = SimCharger.Current();
            lock (s)
                result = s.Execute(cmd, parms);
        }
    }

    /// <summary>
    /// The state of the simulated charger. A new bench file (path or write time) means a new charger.
    /// </summary>
    internal class SimCharger
    {
        private static SimCharger current;
        private static string benchKey;

        private readonly byte[] flash = new byte[ZUsbChgrDev.MemSize];
        private readonly byte[] eeprom = new byte[256];
        private readonly uint[] pulseHeight = { 1500, 1500, 1500 }, pulseWidth = { 500, 500, 500 };
        private uint pulsePeriod = 1000;
        private readonly string blVersion;
        private bool inBootloader;
        private readonly DateTime poweredOn = DateTime.UtcNow;
        private DateTime testStarted = DateTime.MinValue;

        internal static SimCharger Current()
        {
            string path = Bench.FilePath;
            string key = path + "|" + (File.Exists(path) ? File.GetLastWriteTimeUtc(path).Ticks : 0);
            lock (typeof(SimCharger))
            {
                if (current == null || key != benchKey)
                {
                    current = new SimCharger();
                    benchKey = key;
                }
                return current;
            }
        }

        private SimCharger()
        {
            for (int i = 0; i < flash.Length; i++)
                flash[i] = 0xFF;
            for (int i = 0; i < eeprom.Length; i++)
                eeprom[i] = 0xFF;
            WriteVersion(Bench.Get("charger.app_version", "30003-005C"));
            blVersion = Bench.Get("charger.bl_version", "1.5");
            eeprom[0x40] = eeprom[0x44] = 100;  // charge rates
            eeprom[0x41] = eeprom[0x45] = 10;   // float rates
        }

        internal object Execute(string cmd, object parms)
        {
            switch (cmd)
            {
                case "read_firmware_version":
                    return new ZUsbChgrDev.tFwVer { sAppVersion = ReadVersion(), sBlVersion = blVersion };
                case "read_remote_status":
                    return RemoteStatus();
                case "write_serial_numbers":
                    return WriteRemoteSerials((double[])parms);
                case "read_serial_nums":
                    {
                        int[] sn = new int[8];
                        for (int i = 0; i < 4; i++)
                        {
                            sn[i] = eeprom[0x01 + i];
                            sn[4 + i] = eeprom[0x05 + i];
                        }
                        return sn;
                    }
                case "write_eeprom_mem":
                    {
                        uint[] p = (uint[])parms;
                        if (p[0] > 255 || p[1] > 255)
                            throw new Exception("eUSB_RSP_WRITE_ERROR: EEPROM address or value out of range");
                        eeprom[p[0]] = (byte)p[1];
                        return (int)1;
                    }
                case "read_eeprom_mem":
                    return eeprom[(byte)parms];
                case "read_prog_mem":
                    {
                        uint[] p = (uint[])parms;
                        if (p[1] < 1)
                            throw new Exception("eUSB_RSP_MEM_READ_LEN_TOO_SMALL: Nothing to read");
                        if (p[1] > 64)
                            throw new Exception("eUSB_RSP_MEM_READ_LEN_TOO_LARGE: At most 64 bytes can be read at once");
                        if (p[0] + p[1] > flash.Length)
                            throw new Exception("eUSB_RSP_FAIL: Address beyond program memory");
                        byte[] b = new byte[p[1]];
                        Array.Copy(flash, p[0], b, 0, p[1]);
                        return b;
                    }
                case "reset":
                    // The bootloader flag at EEPROM 0xFF decides what runs after the reset
                    inBootloader = eeprom[0xFF] == 2;
                    testStarted = DateTime.MinValue;
                    return (int)1;
                case "download_firmware":
                    return Download((string[])parms, ZUsbChgrDev.AppStart);
                case "download_utility":
                    return Download((string[])parms, 0);
                case "read_charger_voltages":
                    return Voltages();
                case "execute_charger_test":
                    return string.Join("; ", RunTest(out int failedBits));
                case "execute_bitmapped_charger_test":
                    {
                        string[] lines = RunTest(out int bits);
                        string[] r = new string[lines.Length + 1];
                        r[0] = "0x" + bits.ToString("X2");
                        Array.Copy(lines, 0, r, 1, lines.Length);
                        return r;
                    }
                case "set_charger_pulse_height":
                    {
                        uint[] p = Pocket(parms, 0, 5000, "pulse height (mV)");
                        pulseHeight[p[0]] = p[1];
                        return (int)1;
                    }
                case "set_charger_pulse_width":
                    {
                        uint[] p = Pocket(parms, 1, 10000, "pulse width (us)");
                        pulseWidth[p[0]] = p[1];
                        return (int)1;
                    }
                case "set_charger_pulse_period":
                    {
                        uint ms = (uint)parms;
                        if (ms < 1 || ms > 60000)
                            throw new Exception("eUSB_RSP_FAIL: Pulse period out of range");
                        pulsePeriod = ms;
                        return (int)1;
                    }
                default:
                    throw new Exception("eUSB_CMD_UNKNOWN: Unknown charger command " + cmd);
            }
        }

        private void WriteVersion(string v)
        {
            byte[] b = Encoding.ASCII.GetBytes(v);
            for (int i = 0; i < ZUsbChgrDev.VersionLen; i++)
                flash[ZUsbChgrDev.VersionAddr + i] = i < b.Length ? b[i] : (byte)0;
        }

        private string ReadVersion()
        {
            int n = 0;
            while (n < ZUsbChgrDev.VersionLen && flash[ZUsbChgrDev.VersionAddr + n] != 0 && flash[ZUsbChgrDev.VersionAddr + n] != 0xFF)
                n++;
            return Encoding.ASCII.GetString(flash, ZUsbChgrDev.VersionAddr, n);
        }

        private int RemoteStatus()
        {
            switch (Bench.Get("charger.remote", "absent").ToLowerInvariant())
            {
                case "not_ready": return 1;
                case "ready": return 2;
                case "charged": return 3;
                default: return 0;
            }
        }

        /// <summary>
        /// Stores the two 20-bit serial words on the remote (kept in EEPROM 0x01 and 0x05, 4 bytes
        /// each, high byte first); 0xFFFFF leaves a side empty.
        /// </summary>
        private int WriteRemoteSerials(double[] sn)
        {
            if (RemoteStatus() < 2)
                return ZUsbChgrDev.TaskRemoteUnavail;
            for (int side = 0; side < 2; side++)
            {
                if (sn[side] < 0 || sn[side] > 0xFFFFF || sn[side] != Math.Floor(sn[side]))
                    return side == 0 ? ZUsbChgrDev.TaskLeftSnFailed : ZUsbChgrDev.TaskRightSnFailed;
            }
            for (int side = 0; side < 2; side++)
            {
                uint v = (uint)sn[side];
                for (int i = 0; i < 4; i++)
                    eeprom[(side == 0 ? 0x01 : 0x05) + i] = (byte)(v >> (24 - 8 * i));
            }
            return ZUsbChgrDev.TaskComplete;
        }

        /// <summary>
        /// Writes an Intel HEX image into program memory. Only the bootloader accepts it, and every
        /// record must have a good checksum and land at or above lowest.
        /// </summary>
        private int Download(string[] lines, int lowest)
        {
            if (!inBootloader)
                throw new Exception("eUSB_RSP_FAIL: The charger is not in its bootloader");
            int upper = 0;
            bool end = false;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0)
                    continue;
                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                    throw new Exception("eUSB_RSP_BAD_CRC_FROM_PC: Malformed image line " + line);
                byte[] rec = new byte[(line.Length - 1) / 2];
                for (int i = 0; i < rec.Length; i++)
                    rec[i] = byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber);
                int sum = 0;
                foreach (byte b in rec)
                    sum += b;
                if ((sum & 0xFF) != 0 || rec[0] != rec.Length - 5)
                    throw new Exception("eUSB_RSP_BAD_CRC_FROM_PC: Bad checksum in image line " + line);
                int addr = upper + (rec[1] << 8) + rec[2];
                switch (rec[3])
                {
                    case 0:
                        if (addr < lowest || addr + rec[0] > flash.Length)
                            throw new Exception("eUSB_RSP_WRITE_ERROR: Image data at 0x" + addr.ToString("X4") + " is outside the allowed range");
                        Array.Copy(rec, 4, flash, addr, rec[0]);
                        break;
                    case 1:
                        end = true;
                        break;
                    case 2:
                        upper = ((rec[4] << 8) + rec[5]) << 4;
                        break;
                    case 4:
                        upper = ((rec[4] << 8) + rec[5]) << 16;
                        break;
                }
                if (end)
                    break;
            }
            if (!end)
                throw new Exception("eUSB_RSP_FAIL: The image has no end record");
            return (int)1;
        }

        private static int PocketState(string side, out double volts)
        {
            volts = Bench.GetDouble("charger." + side + ".battery", 0);
            switch (Bench.Get("charger." + side, "empty").ToLowerInvariant())
            {
                case "charging": return 2;
                case "charged": return 3;
                case "shorted": volts = 0; return 4;
                default: volts = 0; return 0;
            }
        }

        /// <summary>
        /// State, battery ADC, charge ADC, insertion and charging time (50 ms counts) for each aid
        /// pocket; remote state, insertion and charging time; time under test.
        /// </summary>
        private int[] Voltages()
        {
            int[] d = new int[14];
            int on = (int)((DateTime.UtcNow - poweredOn).TotalMilliseconds / 50);
            string[] sides = { "left", "right" };
            for (int p = 0; p < 2; p++)
            {
                double v;
                int state = PocketState(sides[p], out v);
                int insert = state == 0 ? 0 : on, charge = state == 2 ? on : 0;
                d[5 * p] = state;
                d[5 * p + 1] = (int)Math.Round(v / ZUsbChgrDev.AdcVoltsPerBit);
                d[5 * p + 2] = state == 2 ? (int)Math.Round((v + pulseHeight[p] / 10000.0) / ZUsbChgrDev.AdcVoltsPerBit) : 0;
                // The right pocket reports charging time before insertion time
                d[5 * p + 3] = p == 0 ? insert : charge;
                d[5 * p + 4] = p == 0 ? charge : insert;
            }
            int remote = RemoteStatus();
            d[10] = remote == 0 ? 0 : (remote == 3 ? 3 : 2);
            d[11] = remote == 0 ? 0 : on;
            d[12] = remote == 1 || remote == 2 ? on : 0;
            d[13] = testStarted == DateTime.MinValue ? 0 : (int)((DateTime.UtcNow - testStarted).TotalMilliseconds / 50);
            return d;
        }

        /// <summary>
        /// Checks each pocket (an inserted cell between 1.0 and 1.5 V, no short), the remote and the
        /// pulse settings. Bit n of failedBits is set when subtest n fails.
        /// </summary>
        private string[] RunTest(out int failedBits)
        {
            testStarted = DateTime.UtcNow;
            failedBits = 0;
            string[] names = { "Left pocket", "Right pocket" }, sides = { "left", "right" };
            string[] lines = new string[4];
            for (int p = 0; p < 2; p++)
            {
                double v;
                int state = PocketState(sides[p], out v);
                bool ok = state == 4 ? false : (state == 0 || (v >= 1.0 && v <= 1.5));
                lines[p] = names[p] + ": " + (ok ? "PASS" : "FAIL") + (state == 0 ? " (empty)" : state == 4 ? " (shorted)" : " (" + v.ToString("0.00", CultureInfo.InvariantCulture) + " V)");
                if (!ok)
                    failedBits |= 1 << p;
            }
            int remote = RemoteStatus();
            lines[2] = "Remote: " + (remote >= 2 ? "PASS" : "FAIL") + " (" + new[] { "absent", "not ready", "ready", "charged" }[remote] + ")";
            if (remote < 2)
                failedBits |= 4;
            bool pulses = pulsePeriod > Math.Max(pulseWidth[0], pulseWidth[1]) / 1000;
            lines[3] = "Pulse: " + (pulses ? "PASS" : "FAIL") + " (" + pulsePeriod + " ms)";
            if (!pulses)
                failedBits |= 8;
            return lines;
        }

        private static uint[] Pocket(object parms, uint min, uint max, string what)
        {
            uint[] p = (uint[])parms;
            if (p[0] > 2 || p[1] < min || p[1] > max)
                throw new Exception("eUSB_RSP_FAIL: Pocket or " + what + " out of range");
            return p;
        }
    }
}
