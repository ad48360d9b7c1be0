/*
 * Drives ZH's charger functions against settings written by ZHBench.Write: opening the charger and
 * its remote, writing aid serial numbers to the remote, the self-test reports, reset, and firmware
 * download. Bench writes one charger setup and clears ZH.chargerProductList before each open. The
 * "ZH" collection keeps these tests apart from others that use ZH's static state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WeldeTec;
using Xunit;

namespace EPI.Tests
{
    [Collection("ZH")]
    public class ChargerTests
    {
        private static void Bench(string app, string bl, string remote, string left = "charging")
        {
            ZHBench.Write("charger = yes", "charger.app_version = " + app, "charger.bl_version = " + bl,
                          "charger.remote = " + remote, "charger.left = " + left, "charger.left.battery = 1.25",
                          "charger.right = empty");
            // Each open starts with the calling program set and an empty charger product list.
            ZH.callingProgram = CallingProgram.PRIBELIO;
            ZH.chargerProductList = new List<chgrProduct>();
        }

        [Fact]
        public void OpenChargerAndRemoteAndWriteSerialNumbersToTheRemote()
        {
            ZHBench.Write("charger = no");
            // With no charger in the settings, OpenCharger returns false.
            Assert.False(ZH.OpenCharger());

            Bench("30003-005C", "1.5", "absent");
            Assert.True(ZH.OpenCharger());
            Assert.True(ZH.charger.isValid);
            Assert.Equal("30003-005C", ZH.charger.product.version);
            // The remote is absent, so opening it fails and so does writing serial numbers to it.
            Assert.False(ZH.OpenRemote());
            Assert.False(ZH.WriteSerialNumbersToRemote(new double[] { 0x0fffff, 0x0fffff }));

            Bench("30003-005C", "1.5", "ready");
            Assert.True(ZH.OpenCharger());
            Assert.True(ZH.OpenRemote());
            haProduct aid = Products.PRIBELIO_ProductList[1];
            Assert.True(ZH.WriteSerialNumbersToRemote(new[] { "AB12CD", "XY34Z9" }, new[] { aid, aid }));

            // The remote keeps the second serial word of each side: characters 4 to 6
            int[] sn = ZH.charger.getChargerSerialNumbers();
            for (int side = 0; side < 2; side++)
            {
                // Four bytes per side are joined high byte first into one 32-bit word.
                int word = (sn[4 * side] << 24) | (sn[4 * side + 1] << 16) | (sn[4 * side + 2] << 8) | sn[4 * side + 3];
                // Three 6-bit fields at bits 13, 7 and 1 each add 48 to give a character. For
                // example, '2' (50) is stored as 2 and 'C' (67) as 19.
                string chars = new string(new[] { (char)(((word >> 13) & 0x3F) + 48), (char)(((word >> 7) & 0x3F) + 48), (char)(((word >> 1) & 0x3F) + 48) });
                Assert.Equal(side == 0 ? "2CD" : "4Z9", chars);
                // Bit 0 of the word is 1 for the left side and 0 for the right side.
                Assert.Equal(side == 0 ? 1 : 0, word & 1);
            }

            // An unknown charger is refused outside production test
            Bench("30003-009Z", "1.5", "ready");
            // A version the product list does not know throws, and the charger is left marked
            // invalid.
            Assert.Throws<ZHEx.UnsupportedProductException>(() => ZH.OpenCharger());
            Assert.False(ZH.charger.isValid);
        }

        [Fact]
        public void ChargerTestsReportEachPocketAndResetKeepsTheApplication()
        {
            Bench("30003-005C", "1.5", "ready");
            Assert.True(ZH.OpenCharger());
            string report = ZH.ChargerTest();
            Assert.Contains("Left pocket: PASS (1.25 V)", report);
            Assert.Contains("Remote: PASS", report);
            // The first entry of the bitmapped result is the code, and 0x00 goes with every check
            // passing.
            Assert.Equal("0x00", ZH.ChargerTestBitmapped()[0]);

            // A refresh reads back what the settings say: the left pocket holds a battery at 1.25
            // V and the right pocket is empty.
            ZH.charger.RefreshChargerData();
            Assert.True(ZH.charger.pocketIsOccupied((int)ValtarenUSBCharger.Pocket.LEFT));
            Assert.False(ZH.charger.pocketIsOccupied((int)ValtarenUSBCharger.Pocket.RIGHT));
            Assert.Equal(1.25, ZH.charger.getBatteryVoltage((int)ValtarenUSBCharger.Pocket.LEFT), 2);

            Bench("30003-005C", "1.5", "absent", "shorted");
            Assert.True(ZH.OpenCharger());
            string[] bits = ZH.ChargerTestBitmapped();
            // With the remote absent and the left pocket shorted, the code is 0x05 and the text
            // names the failed pocket.
            Assert.Equal("0x05", bits[0]);
            Assert.Contains("Left pocket: FAIL (shorted)", bits[1]);

            ZH.ChargerReset();
            Assert.True(ZH.OpenCharger());
            // After reset the charger opens again, and EEPROM byte 255 reads 255, the same value
            // seen after a good download.
            Assert.Equal(255, ZH.charger.getChargerEEPROMData(255));
        }

        private static string HexRecord(int type, int addr, byte[] data)
        {
            // This is an Intel HEX record: byte count, 16-bit address high byte first, record
            // type, then the data.
            List<byte> rec = new List<byte> { (byte)data.Length, (byte)(addr >> 8), (byte)addr, (byte)type };
            rec.AddRange(data);
            int sum = 0;
            foreach (byte b in rec) sum += b;
            // The checksum is the low byte of the negated sum, so all record bytes add up to 0
            // modulo 256. For the first record the bytes sum to 0x128, which gives checksum 0xD8.
            rec.Add((byte)(-sum));
            StringBuilder s = new StringBuilder(":");
            foreach (byte b in rec) s.Append(b.ToString("X2"));
            return s.ToString();
        }

        [Fact]
        public void ChargerFirmwareDownloadInstallsTheNewApplication()
        {
            // A "TEST" version with bootloader 1.0 is the starting point for the download.
            Bench("30003-TEST", "1.0", "ready");
            Assert.True(ZH.OpenCharger());
            Assert.Equal("30003-TEST", ZH.charger.product.version);

            byte[] version = new byte[16];
            // The new version string sits in a 16-byte, zero-padded field that is written at
            // 0x1F00.
            Encoding.ASCII.GetBytes("30003-005A").CopyTo(version, 0);
            // The last record, type 01, ends the image.
            string[] image = { HexRecord(0, 0x1000, new byte[] { 0x12, 0x34, 0x56, 0x78 }), HexRecord(0, 0x1F00, version), ":00000001FF" };
            ZH.ChargerDownloadFirmware(image);

            Assert.Equal("30003-005A", ZH.charger.product.version);
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, ZH.charger.getChargerFlashData(0x1000, 4));
            Assert.Equal(255, ZH.charger.getChargerEEPROMData(255));

            // A damaged image is refused and the charger stays in its bootloader
            image[0] = image[0].Substring(0, image[0].Length - 2) + "00";
            Exception e = Assert.Throws<Exception>(() => ZH.ChargerDownloadFirmware(image));
            Assert.Contains("checksum", e.Message);
            // EEPROM byte 255 reads 2 after the refused image, instead of the 255 seen after a
            // good download.
            Assert.Equal(2, ZH.charger.getChargerEEPROMData(255));
        }
    }
}
