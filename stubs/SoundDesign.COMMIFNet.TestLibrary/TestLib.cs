// Stand-in for Sound Design's COMMIF TestLib.dll (SoundDesign.COMMIFNet.TestLibrary): resets and
// initialises a Wolverine aid, loads the helper program, and reads and writes its EEPROM, on the
// simulated aids of the SoundDesign.COMMIFNet stand-in.
using System;
using System.Collections.Generic;
using System.IO;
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

        public TestLib() : this(AppDomain.CurrentDomain.BaseDirectory) { }

        public TestLib(string commifBinPath)
        {
        }

        public CommProtocol Protocol { get; set; }
        public EarType Ear { get; set; }

        public void ResetDevice(int mode) { }
        public void InitDevice() { }
        public void LoadProgram(string memFile, bool verify) { }
        public EEPROMPageCollection LoadEEPROMPages(string name, StreamReader reader, int pageSize) { return new EEPROMPageCollection(); }
        public EEPROMPageCollection LoadEEPROMPages(string file, int pageSize) { return new EEPROMPageCollection(); }
        public void WriteEEPROMPages(EEPROMPageCollection pages, int pageSize) { }
        public void DownloadFirmware(string gfwPath) { }
        public void DumpEEPROM(string file) { }
    }
}
