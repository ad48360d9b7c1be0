// Stand-in for Sound Design's COMMIF TestLib.dll (SoundDesign.COMMIFNet.TestLibrary): resets a
// Wolverine aid into test mode, loads the helper program that gives access to its EEPROM, and
// reads and writes that EEPROM, on the simulated aids of the SoundDesign.COMMIFNet stand-in.
// It works through the programmer opened with COMMIF (SDA for test access).
// Files: EEPROM dumps and .gfw images are text, one byte per 8 binary digits, any number of bytes
// to a line; .gfw lines starting with "." or "0x" are headers and are skipped. The image is
// written from EEPROM address 0; the aid reads its firmware version from the 20-bit word at byte
// 0xB005 when it starts. A page's Address is its page number (byte address / page size).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SoundDesign.COMMIFNet;

namespace SoundDesign.COMMIFNet.TestLibrary
{
    public enum CommProtocol
    {
        I2C,
        Serial
    }

    public class EEPROMPage
    {
        public EEPROMPage(uint address, byte[] data)
        {
            Address = address;
            Data = data;
        }

        public uint Address { get; private set; }
        public byte[] Data { get; private set; }
    }

    public class EEPROMPageCollection
    {
        private readonly List<EEPROMPage> pages = new List<EEPROMPage>();

        public int Count { get { return pages.Count; } }
        public EEPROMPage this[int index] { get { return pages[index]; } }
        public void Add(EEPROMPage page) { pages.Add(page); }
        public void Clear() { pages.Clear(); }
    }

    public class TestLib
    {
        /// <summary>Options shared by every TestLib object.</summary>
        public static class GlobalPreferences
        {
            public static bool VerifyNVMWrites;
            public static bool GotoFastestSDABaud;
        }

        public TestLib()
        {
            Protocol = CommProtocol.Serial;
        }

        /// <summary>The COMMIF install folder is not needed by the stand-in.</summary>
        public TestLib(string commifBinPath) : this()
        {
        }

        public CommProtocol Protocol { get; set; }
        public EarType Ear { get; set; }

        /// <summary>1 holds the device in reset (firmware stopped) for test access; 2 restarts the
        /// firmware.</summary>
        public void ResetDevice(int mode)
        {
            SimAid aid = Aid(false);
            if (Protocol == CommProtocol.I2C && !COMMIF.CurrentInstance.IsI2CSupported)
                throw new DeviceException("I2C is not supported by the selected programmer");
            if (mode == 1) { aid.Halted = true; aid.TestAccess = false; }
            else if (mode == 2) aid.Reboot();
            else throw new ArgumentException("Unknown reset mode " + mode);
        }

        /// <summary>Opens test access to a device held in reset, over SDA.</summary>
        public void InitDevice()
        {
            SimAid aid = Aid(false);
            if (Protocol != CommProtocol.Serial) throw new DeviceException("Test access needs the serial (SDA) protocol");
            if (!aid.Halted) throw new DeviceException("The device is not held in reset");
            aid.TestAccess = true;
            aid.Program = new byte[0];
        }

        /// <summary>Loads a program image into the device's program memory.</summary>
        public void LoadProgram(string memFile, bool verify)
        {
            SimAid aid = Aid(false);
            if (!aid.TestAccess) throw new DeviceException("The device has not been initialised");
            byte[] image = File.ReadAllBytes(memFile);
            if (image.Length == 0) throw new DeviceException("The memory image " + memFile + " is empty");
            aid.Program = image;
            if (verify && !Equal(aid.Program, 0, image)) throw new DeviceException("Program memory verify failed");
        }

        public EEPROMPageCollection LoadEEPROMPages(string name, StreamReader reader, int pageSize)
        {
            byte[] data = ReadBinaryText(reader, false);
            EEPROMPageCollection pages = new EEPROMPageCollection();
            for (int a = 0; a < data.Length; a += pageSize)
            {
                byte[] page = new byte[pageSize];
                Array.Copy(data, a, page, 0, Math.Min(pageSize, data.Length - a));
                pages.Add(new EEPROMPage((uint)(a / pageSize), page));
            }
            return pages;
        }

        public EEPROMPageCollection LoadEEPROMPages(string file, int pageSize)
        {
            using (StreamReader sr = new StreamReader(file))
            {
                return LoadEEPROMPages(file, sr, pageSize);
            }
        }

        public void WriteEEPROMPages(EEPROMPageCollection pages, int pageSize)
        {
            SimAid aid = Aid(true);
            for (int i = 0; i < pages.Count; i++)
                Write(aid, (int)pages[i].Address * pageSize, pages[i].Data);
        }

        /// <summary>Writes a .gfw image into the EEPROM from address 0.</summary>
        public void DownloadFirmware(string gfwPath)
        {
            SimAid aid = Aid(true);
            byte[] image;
            using (StreamReader sr = new StreamReader(gfwPath))
            {
                image = ReadBinaryText(sr, true);
            }
            if (image.Length == 0) throw new DeviceException("The firmware image " + gfwPath + " holds no data");
            Write(aid, 0, image);
        }

        public void DumpEEPROM(string file)
        {
            SimAid aid = Aid(true);
            using (StreamWriter sw = new StreamWriter(file))
            {
                StringBuilder line = new StringBuilder();
                for (int a = 0; a < aid.Eeprom.Length; a++)
                {
                    line.Append(Convert.ToString(aid.Eeprom[a], 2).PadLeft(8, '0'));
                    if (a % 32 == 31) { sw.WriteLine(line.ToString()); line.Clear(); }
                }
            }
        }

        /// <summary>The aid on Ear behind the open programmer; with helper, the EEPROM helper
        /// program must be running on it.</summary>
        private SimAid Aid(bool helper)
        {
            COMMIF comm = COMMIF.CurrentInstance;
            if (!comm.IsSDASupported) throw new DeviceException("No programmer with SDA access is open");
            SimAid aid = SimAid.At((int)Ear);
            if (aid == null) throw new DeviceException("No hearing aid was detected");
            if (aid.Chip != ChipType.CT_WOLVERINE) throw new DeviceException("TestLib supports Wolverine devices only");
            if (helper && (!aid.TestAccess || aid.Program.Length == 0))
                throw new DeviceException("The EEPROM access program is not loaded");
            return aid;
        }

        private static void Write(SimAid aid, int address, byte[] data)
        {
            if (address < 0 || address + data.Length > aid.Eeprom.Length)
                throw new DeviceException("EEPROM address 0x" + address.ToString("X") + " is out of range");
            Array.Copy(data, 0, aid.Eeprom, address, data.Length);
            if (GlobalPreferences.VerifyNVMWrites && !Equal(aid.Eeprom, address, data))
                throw new DeviceException("EEPROM verify failed at 0x" + address.ToString("X"));
        }

        private static bool Equal(byte[] mem, int address, byte[] data)
        {
            for (int i = 0; i < data.Length; i++) if (mem[address + i] != data[i]) return false;
            return true;
        }

        private static byte[] ReadBinaryText(TextReader reader, bool gfw)
        {
            List<byte> bytes = new List<byte>();
            string ln;
            while ((ln = reader.ReadLine()) != null)
            {
                ln = ln.Trim();
                if (gfw && (ln.StartsWith(".") || ln.StartsWith("0x"))) continue;
                for (int b = 0; b + 8 <= ln.Length; b += 8) bytes.Add(Convert.ToByte(ln.Substring(b, 8), 2));
            }
            return bytes.ToArray();
        }
    }
}
