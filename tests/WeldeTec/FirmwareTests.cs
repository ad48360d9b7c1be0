/*
 * Sets up its files in a fresh work folder under ZHBench.Dir and makes that folder the working
 * directory. It also places the EEI2C_OTP_RW.mem file next to the ZH assembly. Dispose restores
 * the old working directory, closes handle 0 and deletes both files placed next to the library.
 * Image builds EEPROM contents, BinaryLines writes them as text lines of binary digits, and
 * ReadDump reads such lines back. FirmwareDataFiles writes the minimal per-version inputs for the
 * analysis. The first test relies on state the bench keeps between calls, such as the aid held in
 * reset after the baseline dump.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WeldeTec;
using Xunit;

namespace EPI.Tests
{
    /// <summary>
    /// Hearing-aid firmware download, EEPROM read (baseline and target analysis) and firmware
    /// update through ZH, on files the tests make: the EEPROM helper program next to the library,
    /// a .gfw image, the firmware data files under Data\&lt;version&gt;\ and EEPROM dumps.
    /// </summary>
    [Collection("ZH")]
    public class FirmwareTests : IDisposable
    {
        private const int FwVersionAddress = 0xB005;
        private readonly string appDir = Path.GetDirectoryName(typeof(ZH).Assembly.Location);
        /// <summary>
        /// The work folder is inside the bench folder, and every relative Data path resolves here
        /// once it is the current directory.
        /// </summary>
        private readonly string work = Directory.CreateDirectory(Path.Combine(ZHBench.Dir, "fw" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string oldDir = Directory.GetCurrentDirectory();

        public FirmwareTests()
        {
            // The four bytes are written as they stand; Dispose deletes the file again.
            File.WriteAllBytes(Path.Combine(appDir, "EEI2C_OTP_RW.mem"), new byte[] { 0x5A, 0xA5, 0x01, 0x02 });
            // The firmware data folders are relative to the working directory
            Directory.SetCurrentDirectory(work);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
            ZH.zClose(0);
            File.Delete(Path.Combine(appDir, "EEI2C_OTP_RW.mem"));
            // This removes the update file that the third test copies next to the library.
            File.Delete(Path.Combine(appDir, "FirmwareUpdate_4200"));
        }

        /// <summary>
        /// An EEPROM image: a byte pattern, one block descriptor at the start, and the firmware
        /// version as a 20-bit word at 0xB005.
        /// </summary>
        private static byte[] Image(int length, int fwVersion, int seed)
        {
            byte[] b = new byte[length];
            for (int i = 16; i < length; i++)
                b[i] = (byte)(i * seed >> 3);
            Array.Clear(b, 0, 16);
            b[5] = 0x10; // the descriptor table counts one descriptor (the word at byte 3 is 1)
            // Trace for 3800 (0xED8): byte 0 gets 0x00, byte 1 gets 0xED, and the high nibble of
            // byte 2 gets 8. The low nibble of byte 2 keeps the pattern.
            b[FwVersionAddress] = (byte)(fwVersion >> 12);
            b[FwVersionAddress + 1] = (byte)(fwVersion >> 4);
            b[FwVersionAddress + 2] = (byte)((fwVersion & 0xF) << 4 | (b[FwVersionAddress + 2] & 0x0F));
            return b;
        }

        private static string[] BinaryLines(byte[] b)
        {
            List<string> lines = new List<string>();
            // Each line holds up to 32 bytes, written as eight binary digits per byte, so a full
            // line has 256 characters. The last line is shorter when the length is not a multiple
            // of 32.
            for (int a = 0; a < b.Length; a += 32)
            {
                StringBuilder s = new StringBuilder();
                for (int i = a; i < Math.Min(a + 32, b.Length); i++)
                    s.Append(Convert.ToString(b[i], 2).PadLeft(8, '0'));
                lines.Add(s.ToString());
            }
            return lines.ToArray();
        }

        private static byte[] ReadDump(string file)
        {
            List<byte> bytes = new List<byte>();
            foreach (string ln in File.ReadAllLines(file))
                for (int b = 0; b + 8 <= ln.Length; b += 8)
                    bytes.Add(Convert.ToByte(ln.Substring(b, 8), 2));
            return bytes.ToArray();
        }

        private static void FirmwareDataFiles(string dir)
        {
            Directory.CreateDirectory(dir);
            // These three files are the smallest inputs the EEPROM analysis reads for one firmware
            // version: the user data addresses, one layout block tying MDSP address 9000 to
            // EEPROM, and a listing.
            File.WriteAllLines(Path.Combine(dir, "UserData.txt"), new[]
            {
                "#define EEPROM_SERIAL 0xC000", "#define EEPROM_CAL 0xC005", "#define EEPROM_FIT 0xC019", "#define EEPROM_END 0xC100"
            });
            File.WriteAllLines(Path.Combine(dir, "Valtaren HA Layout.txt"), new[]
            {
                "\t<Block Target='EEP' MDSPBus='MEM_X' MDSPAddr='9000'>", "\t\tEEPAddr='B100'", "\t\tLength= 4 words", "\t</Block>"
            });
            File.WriteAllLines(Path.Combine(dir, "Valtaren HA.MDSP.LST"), new[]
            {
                "XMEM", "listing", "address", "-------", "9000 = 00000", "9001 = 00000"
            });
        }

        [Fact]
        public void FirmwareDownloadThenEepromBaselineAndTargetAnalysis()
        {
            ZHJobTests.Bench(false);
            byte[] image = Image(0xC000, 3800, 7);
            string gfw = Path.Combine(work, "Valtaren HA test.gfw");
            // The .gfw file is a header line and a start address, followed by the image in binary
            // text lines.
            List<string> gfwLines = new List<string> { ".image test", "0x0000" };
            gfwLines.AddRange(BinaryLines(image));
            File.WriteAllLines(gfw, gfwLines);

            ZH.zDownloadFirmware(new[] { "/v", gfw }, 0);
            // After the download, the programmer value must be back at -1.
            Assert.Equal(-1, ZH.programmer);

            // The aid runs the new image and keeps its own data
            int h = ZH.zOpen(0, new[] { 0, 0 });
            ZH.zGetConfig(h);
            Assert.Equal("TREZIO32", ZH.hearingAid[0].product.description);
            Assert.Equal("AB12CD", ZH.hearingAid[0].serialNumber);
            ZH.zClose(h);

            FirmwareDataFiles(Path.Combine(work, "Data", "3800"));
            ZH.zReadEEPROMMain("AnalyzeBaseline", "", 3800, null, 0);
            byte[] dump = ReadDump(Path.Combine(work, "Data", "3800", "DumpFile_3800.txt"));
            // The dump always covers 0x10000 bytes. Its first 0xC000 bytes must equal the
            // downloaded image.
            Assert.Equal(0x10000, dump.Length);
            for (int i = 0; i < image.Length; i++)
                Assert.Equal(image[i], dump[i]);
            Assert.True(File.Exists(Path.Combine(work, "Data", "3800", "RawEEPROM_Baseline_3800.txt")));
            // The baseline X/Y memory file must have an entry at 0x09000, the MDSP address given
            // in the layout file.
            Assert.Contains("0x09000 0x", File.ReadAllText(Path.Combine(work, "Data", "3800", "XYMemData_Baseline_3800.txt")));

            // The baseline dump leaves the aid held in reset; the target analysis dumps it again,
            // restarts it and finds no change yet
            string target = Path.Combine(work, "aid0");
            // The target path is a prefix, and the report is written to that prefix plus
            // "_Report.txt".
            ZH.zReadEEPROMMain("AnalyzeTarget", target, 0, null, 0);
            Assert.Contains("No differences in GFW", File.ReadAllText(target + "_Report.txt"));

            // A new audiogram is saved in the aid's EEPROM, and the next target analysis finds it
            h = ZH.zOpen(0, new[] { 0, 0 });
            ZH.zGetConfig(h);
            double[] audiogram = new double[16];
            // Audiogram values run 20, 22, ... 50, so the EEPROM is certain to change from the
            // baseline.
            for (int i = 0; i < 16; i++)
                audiogram[i] = 20 + 2 * i;
            ZH.zSetAudiogram(h, audiogram);
            ZH.zClose(h);

            target = Path.Combine(work, "aid1");
            ZH.zReadEEPROMMain("AnalyzeTarget", target, 0, null, 0);
            string report = File.ReadAllText(target + "_Report.txt");
            Assert.Contains("Raw EEPROM", report);
            Assert.DoesNotContain("No differences in GFW", report);
            Assert.Contains("User Data", report);
            Assert.Contains("XY Memory", report);
        }

        [Fact]
        public void TargetAnalysisReadsTheImageTheAidCameWith()
        {
            // An aid of its own on this bench, whose image no other test has replaced
            ZHJobTests.Bench(false, "left.serial = AT3800");
            FirmwareDataFiles(Path.Combine(work, "Data", "3800"));
            ZH.zReadEEPROMMain("AnalyzeBaseline", "", 3800, null, 0);
            string target = Path.Combine(work, "aid");
            ZH.zReadEEPROMMain("AnalyzeTarget", target, 0, null, 0);
            Assert.Contains("No differences in GFW", File.ReadAllText(target + "_Report.txt"));
        }

        [Fact]
        public void FirmwareUpdateIsMadeFromTwoDumpsAndKeepsTheAidsData()
        {
            ZHJobTests.Bench(false);
            ZHBench.Write(new List<string>(ZHJobTests.Aid("left", 31, 3710, 131092, "UP3710")) { "programmer.dsp = yes" }.ToArray());
            // Clears the product list, so the aid is identified again from the settings just
            // written.
            ZH.haProductList = new List<haProduct>();

            // Both images use the same pattern seed, so apart from the version bytes at 0xB005
            // they differ only in the inverted range below.
            byte[] from = Image(0x10000, 3710, 3), to = Image(0x10000, 3800, 3);
            // Inverts the 256 bytes from 0x2000 to 0x20FF. Together with the version bytes, this
            // is expected to make the comparison report two patched pages.
            for (int i = 0x2000; i < 0x2100; i++)
                to[i] ^= 0xFF;
            Directory.CreateDirectory(Path.Combine(work, "Data", "3710"));
            Directory.CreateDirectory(Path.Combine(work, "Data", "3800"));
            File.WriteAllLines(Path.Combine(work, "Data", "3710", "DumpFile_3710.txt"), BinaryLines(from));
            File.WriteAllLines(Path.Combine(work, "Data", "3800", "DumpFile_3800.txt"), BinaryLines(to));
            // Reads the 3710 and 3800 dumps from Data in the working directory and writes
            // FirmwareUpdate_3800 and its comparison file into the work folder.
            ZH.zReadEEPROMMain("GenerateFWPatch", "", 3800, new[] { 3710 }, 0);
            Assert.Contains("Pages patched 2", File.ReadAllText(Path.Combine(work, "UpdateTo_3800_Comparison.txt")));
            // The library looks for its update file under this name, next to itself
            File.Copy(Path.Combine(work, "FirmwareUpdate_3800"), Path.Combine(appDir, "FirmwareUpdate_4200"), true);

            int h = ZH.zOpen(0, new[] { 0, 0 });
            ZH.zGetConfig(h);
            Assert.Equal(3710u, ZH.hearingAid[0].product.fwVersion);
            double[] mic = new double[102], none = new double[102];
            for (int i = 0; i < 16; i++)
                mic[i] = 1 + i / 16.0;
            ZH.zCommand(h, "set_cal_mic", mic, none);
            // An aid on 3710 must see that the copied update file applies to it.
            Assert.True(ZH.zCheckFirmwareUpdateAvailability(h));

            ZH.zUpdateHAFirmware(h, true);

            h = ZH.zOpen(0, new[] { 0, 0 });
            ZH.zGetConfig(h);
            // Reopening after the update must show version 3800, with the same product and serial
            // number.
            Assert.Equal(3800u, ZH.hearingAid[0].product.fwVersion);
            Assert.Equal("TREZIO32", ZH.hearingAid[0].product.description);
            Assert.Equal("UP3710", ZH.hearingAid[0].serialNumber);
            double[] micSens = new double[16], rcvr = new double[16], retspl = new double[16], coupler = new double[16];
            ZH.zGetCalibration(h, micSens, rcvr, retspl, coupler);
            for (int i = 0; i < 16; i++)
                Assert.Equal(mic[i], micSens[i], 4);
            // Nothing more to update
            Assert.False(ZH.zCheckFirmwareUpdateAvailability(h));
        }
    }
}
