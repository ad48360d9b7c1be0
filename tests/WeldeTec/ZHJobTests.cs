/*
 * Drives ZH's hearing-aid jobs end to end against the simulated bench. Each test writes a bench
 * file, opens an ear with zOpen to get a handle, and calls jobs on that handle. Tests that need
 * the product (fitting, AFC, settings) call zGetConfig first. ZH keeps its state in static fields
 * such as programmer, hearingAid, haProductList and callingProgram, so Bench resets the calling
 * program and product list at the start of each test, and Dispose closes after each test. Fitting
 * inputs come from FittingRuleTests.SlopingLoss.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SoundDesign.COMMIFNet;
using WeldeTec;
using Xunit;

namespace EPI.Tests
{
    /// <summary>
    /// The hearing-aid jobs of ZH, as a fitting program calls them, on the simulated bench: a DSP
    /// programmer box with a 32-band TREZIO32 (FW 3800) on the left and, where a test needs it, a
    /// 16-band CLAREZA16 (FW 3120) on the right.
    /// </summary>
    [Collection("ZH")]
    public class ZHJobTests : IDisposable
    {
        /// <summary>
        /// One two-entry array is shared by every zOpen call in these tests.
        /// </summary>
        private static readonly int[] key = { 0, 0 };

        /// <summary>
        /// Produces the bench lines for one side: presence, hardware, firmware, features, serial, a
        /// fixed calibration date and the battery voltage. The voltage is formatted with the
        /// invariant culture, so 1.3 is written as "1.3" even where the local culture uses a
        /// decimal comma.
        /// </summary>
        internal static string[] Aid(string side, int hw, int fw, int features, string serial, double battery = 1.3)
        {
            return new[]
            {
                side + " = yes", side + ".hw = " + hw, side + ".fw = " + fw, side + ".features = " + features,
                side + ".serial = " + serial, side + ".caldate = 0x26125", side + ".battery = " + battery.ToString(System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// The left ear always holds the 32-band aid, and the right ear gets the 16-band aid only
        /// when right is true. The extra lines come after the aid lines, and the four-channel test
        /// depends on a restated key such as left.fw taking effect there.
        /// </summary>
        internal static void Bench(bool right, params string[] extra)
        {
            List<string> lines = new List<string> { "programmer.dsp = yes" };
            lines.AddRange(Aid("left", 31, 3800, 131092, "AB12CD"));
            if (right)
                lines.AddRange(Aid("right", 14, 3120, 0, "CL16RT"));
            lines.AddRange(extra);
            ZHBench.Write(lines.ToArray());
            // These static fields survive from one test to the next. The list is reset to an empty
            // one rather than null, and zGetConfig later replaces it with the list for the calling
            // program.
            ZH.callingProgram = CallingProgram.PRIBELIO;
            ZH.haProductList = new List<haProduct>();
        }

        /// <summary>
        /// A programmer of −1 is passed through unchanged when the caller does not pick one.
        /// </summary>
        private int Open(int ear, int programmer = -1)
        {
            return ZH.zOpen(ear, key, programmer);
        }

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so this close
        /// runs even when a test fails partway.
        /// </summary>
        public void Dispose()
        {
            ZH.zClose(0);
        }

        [Fact]
        public void OpenGetConfigAndClose()
        {
            Bench(false);
            int h = Open(0);
            // The bench lists only a DSP programmer, so that is the one selected.
            Assert.Equal((int)ProgrammerType.COMM_DSP, ZH.programmer);
            Assert.True(ZH.zIsWolverine(h));
            ZH.zGetConfig(h);

            HearingAid ha = ZH.hearingAid[0];
            Assert.Equal("TREZIO32", ha.product.description);
            Assert.Equal(3800u, ha.product.fwVersion);
            Assert.Equal("AB12CD", ha.serialNumber);
            Assert.Equal(0, ha.side);
            Assert.True(ha.validConfig);

            int fw, hw, link, tip, side; string sn, cal; long chip;
            ZH.PT_GetConfig(h, out fw, out hw, out link, out tip, out side, out sn, out cal, out chip);
            Assert.Equal(3800, fw);
            Assert.Equal(31, hw);

            ZH.zClose(h);
            // Closing resets the static programmer to −1, and the closed handle no longer maps to
            // an ear.
            Assert.Equal(-1, ZH.programmer);
            Assert.Throws<Exception>(() => ZH.EarIndexFromHandle(h));

            // Ear 2 opens whichever side holds an aid
            ZHBench.Write("programmer.dsp = yes", "right = yes", "right.hw = 31", "right.fw = 3800", "right.features = 131092", "right.serial = ZZ99ZZ");
            // Only the right side holds an aid, so ear 2 resolves to ear index 1.
            h = Open(2);
            Assert.Equal(1, ZH.EarIndexFromHandle(h));
        }

        [Fact]
        public void AnEarWithoutAnAidIsNotDetected()
        {
            Bench(false);
            // Bench(false) puts no aid on the right, so opening ear 1 fails.
            Assert.Throws<ZHEx.HearingAidNotDetectedException>(() => Open(1));

            ZHBench.Write("left = yes");
            // The bench now has an aid but no programmer line, so explicitly asking for the DSP
            // programmer fails.
            Assert.Throws<ZHEx.ProgrammerBoxException>(() => Open(0, (int)ProgrammerType.COMM_DSP));
        }

        [Fact]
        public void ProductListsFollowTheCallingProgram()
        {
            Bench(false);
            int h = Open(0);
            ZH.callingProgram = CallingProgram.RENLEDEX;
            ZH.haProductList = new List<haProduct>();
            // TREZIO32 is not in the RENLEDEX list. Even though the call throws, the list has
            // already been swapped in and the product set to "NONE" by the time it fails.
            Assert.Throws<ZHEx.UnsupportedProductException>(() => ZH.zGetConfig(h));
            Assert.Same(Products.RENLEDEX_ProductList, ZH.haProductList);
            Assert.Equal("NONE", ZH.hearingAid[0].product.description);

            // Each of these three calling programs resolves to the main product list, which holds
            // TREZIO32.
            foreach (int program in new[] { CallingProgram.PRIBELIO, CallingProgram.PRODTEST, CallingProgram.ENGG })
            {
                ZH.callingProgram = program;
                ZH.haProductList = new List<haProduct>();
                ZH.zGetConfig(h);
                Assert.Equal("TREZIO32", ZH.hearingAid[0].product.description);
            }
            Assert.Same(Products.ProductList, ZH.haProductList);
        }

        [Fact]
        public void CalibrationReadsWhatWasStored()
        {
            Bench(false);
            int h = Open(0);
            // Only the first 16 of the 102 entries are filled, with values from −3 in steps of
            // 0.125 up to −1.125.
            double[] mic = new double[102], none = new double[102];
            for (int i = 0; i < 16; i++)
                mic[i] = -3 + i / 8.0;
            ZH.zCommand(h, "set_cal_mic", mic, none);

            double[] micSens = new double[16], rcvr = new double[16], retspl = new double[16], coupler = new double[16];
            ZH.zGetCalibration(h, micSens, rcvr, retspl, coupler);
            for (int i = 0; i < 16; i++)
                Assert.Equal(mic[i], micSens[i], 4);
            // RETSPL and coupler are never written here; their first entries come back as fixed
            // values.
            Assert.Equal(14.29, retspl[0]);
            Assert.Equal(5.7171, coupler[0]);
        }

        [Fact]
        public void AudiogramAndFitMapAreKept()
        {
            Bench(false);
            int h = Open(0);
            double[] audiogram = new double[16];
            // The values run from 10 to 62.5 dB in 3.5 dB steps, and they must come back exactly.
            for (int i = 0; i < 16; i++)
                audiogram[i] = 10 + 3.5 * i;
            ZH.zSetAudiogram(h, audiogram);
            double[] read = new double[16];
            ZH.zGetAudiogram(h, read);
            Assert.Equal(audiogram, read);

            double[] map = { 1, 0, 2, 3, 0, 1 };
            ZH.zSetFitMap(h, map);
            double[] readMap = new double[6];
            ZH.zGetFitMap(h, readMap);
            Assert.Equal(map, readMap);
        }

        [Fact]
        public void FittingIsComputedSetReadBackAndVerified()
        {
            // Both ears hold aids: the 32-band one on the left and the 16-band one on the right.
            Bench(true);
            foreach (int ear in new[] { 0, 1 })
            {
                int h = Open(ear);
                ZH.zGetConfig(h);
                HearingAid ha = ZH.hearingAid[ear];
                int bands = ha.product.numChannelsForFitting;

                ValtarenFitting.FitData fit = new ValtarenFitting.FitData();
                // The tip comes from the configuration just read, and the return value is the
                // number of firmware channels.
                int channels = ZH.zComputeFitting(FittingRuleTests.SlopingLoss(30, 65), bands, ha.tip, false, fit);
                Assert.Equal(bands == 32 ? 32 : 10, channels);
                ZH.zSetFitting(h, fit, 0, true);
                ZH.zVerifyFitting(h, fit, 0);

                ValtarenFitting.FitData read = new ValtarenFitting.FitData();
                // A fresh FitData is filled from the aid, and only the first channels entries are
                // compared.
                ZH.zGetFitting(h, read, 0);
                for (int c = 0; c < channels; c++)
                {
                    Assert.Equal(fit.FW_IRT[c], read.FW_IRT[c]);
                    Assert.Equal(fit.FW_ORT[c], read.FW_ORT[c]);
                }
                Assert.Equal(fit.ICLThreshold, read.ICLThreshold);
                // What was read back verifies as it is
                ZH.zVerifyFitting(h, read, 0);

                // Another prescription does not match the aid
                ValtarenFitting.FitData other = new ValtarenFitting.FitData();
                // A heavier loss gives a different prescription. Verifying it against the aid
                // throws a plain Exception whose message starts with ERR_VERIFY_FAILED.
                ZH.zComputeFitting(FittingRuleTests.SlopingLoss(50, 90), bands, ha.tip, false, other);
                Exception e = Assert.Throws<Exception>(() => ZH.zVerifyFitting(h, other, 0));
                Assert.StartsWith("ERR_VERIFY_FAILED", e.Message);
            }
        }

        [Fact]
        public void ProductSpecificFittingFollowsTheProductChannels()
        {
            Bench(false);
            haProduct potenz8 = Products.ProductList.Find(p => p.description == "POTENZ8" && p.fwVersion == 3120);
            // The aid object is built directly and no handle is opened, since the product-specific
            // calculation takes only the HearingAid.
            HearingAid ha = new HearingAid(potenz8, 0) { tip = HATip.OPEN, link = 1, chipType = ChipType.CHIP_WOLVERINE };
            ValtarenFitting.FitData fit = new ValtarenFitting.FitData();
            ZH.zCalculateProductSpecificFitting(ha, FittingRuleTests.SlopingLoss(40, 80), fit);

            Assert.Equal(16, fit.numBands);
            for (int b = 0; b < 16; b += 2)
            {
                // Two bands per channel share their values
                Assert.Equal(fit.Gain[b], fit.Gain[b + 1]);
                Assert.Equal(fit.CompRatio[b], fit.CompRatio[b + 1]);
                // Gain is capped at the product's default maximum in row 0, minus the open tip's
                // delta from foam.
                Assert.True(fit.Gain[b] <= potenz8.defaultMaxGain[b][0] - potenz8.tipGainDeltaFromFoam[HATip.OPEN][b]);
                Assert.Equal(potenz8.defaultExpRatio, fit.ExpRatio[b]);
                // Band b reads channel b / 2, so bands 2 and 3 share channel 1's limit. The 1/256
                // margin allows for rounding to the firmware grid.
                Assert.True(fit.FW_OSPL90[b] <= potenz8.maxReceiverOSPL[fit.hlLevel][b / 2] + 1.0 / 256);
            }
            Assert.Equal(fit.ICLThreshold, fit.adjustedICLThreshold);
        }

        // A 4-channel product groups the 16 bands of its band map into its channels. A Voyageur
        // holds no ORT: the gain read back follows from its OSPL50/90, IRT and IST (whole dB).
        [Theory]
        [InlineData("Wolverine", 10, 3120, 0, 0.01)]
        [InlineData("Voyageur", 1, 1496, 0x52000, 1)]
        public void AChangedFourChannelFittingIsWhatIsReadBack(string chip, int hw, int fw, int features, double within)
        {
            // The restated keys turn the left aid into a RIAZO4, either on a Wolverine or on a
            // Voyageur chip. The allowed error is 0.01 dB for the Wolverine and 1 dB for the
            // Voyageur.
            Bench(false, "left.chip = " + chip, "left.hw = " + hw, "left.fw = " + fw, "left.features = " + features);
            int h = Open(0);
            ZH.zGetConfig(h);
            Assert.Equal("RIAZO4", ZH.hearingAid[0].product.description);
            ValtarenFitting.FitData fit = new ValtarenFitting.FitData(), read = new ValtarenFitting.FitData();
            ZH.zCalculateProductSpecificFitting(ZH.hearingAid[0], FittingRuleTests.SlopingLoss(30, 65), fit);
            // Bands 4 to 7 are lowered by 5 dB after the calculation, so the aid must carry the
            // edited gain and not the computed one.
            for (int b = 4; b < 8; b++)
                fit.Gain[b] -= 5;
            ZH.zSetFitting(h, fit, 0, true);
            ZH.zGetFitting(h, read, 0);
            for (int b = 0; b < 16; b++)
                Assert.InRange(read.Gain[b] - fit.Gain[b], -within, within);
            ZH.zVerifyFitting(h, read, 0);
        }

        [Fact]
        public void AfcIsSetReadVerifiedAndTrained()
        {
            Bench(false);
            int h = Open(0);
            ZH.zGetConfig(h);
            int[][] defaults = ZH.hearingAid[0].product.defaultAFC[0];
            // The arrays are cloned so that the change made to both further down does not alter
            // the product's defaults.
            int[] front = (int[])defaults[0].Clone(), both = (int[])defaults[2].Clone();
            // The time of day is encoded as a number of the form HHMMSS, so 14:05:09 becomes
            // 140509.
            Func<double> clock = () => DateTime.Now.Hour * 10000 + DateTime.Now.Minute * 100 + DateTime.Now.Second;
            double before = clock();
            // No rear array is passed.
            ZH.zSetAFC(h, front, null, both);
            // The filter's time stamp goes out whole over I2C: its second word is the time of day
            double[] stamped = new double[128];
            ZH.zCommand(h, "get_gc_omni", new double[128], stamped);
            double after = clock();
            // If midnight falls between the two readings, after is smaller than before, and the
            // stamp only has to be at or after before, or at or before after.
            Assert.True(before <= after ? stamped[65] >= before && stamped[65] <= after : stamped[65] >= before || stamped[65] <= after);

            int[] f = new int[64], r = new int[64], b = new int[64];
            ZH.zGetAFC(h, f, r, b);
            Assert.Equal(front, f);
            Assert.Equal(both, b);
            // The rear array read back from the aid serves as its own expected value.
            ZH.zVerifyAFC(h, front, r, both);

            // Adding 4096 to a single coefficient is enough to make verification throw.
            both[5] += 1 << 12;
            Assert.Throws<Exception>(() => ZH.zVerifyAFC(h, front, r, both));

            // After training, the configuration must still read as valid.
            ZH.zTrainAFC(h);
            ZH.zGetConfig(h);
            Assert.True(ZH.hearingAid[0].validConfig);
        }

        [Fact]
        public void AVoyageurAidTellsItsConfigAndKeepsWhatIsWritten()
        {
            // A CLAREZA16 on firmware 1496 with the AFC, NL1 and tip options
            Bench(false, "left.chip = Voyageur", "left.fw = 1496", "left.hw = 5", "left.features = 0x52000", "left.caldate = 05/03/24", "left.battery = 1.1");
            int h = Open(0);
            Assert.False(ZH.zIsWolverine(h));
            // Writes a closed tip, which the configuration read below must return.
            ZH.zSetConfig(h, 0, 0, HATip.CLOSED, 0, "", "");
            ZH.zGetConfig(h);
            HearingAid ha = ZH.hearingAid[0];
            Assert.Equal("CLAREZA16", ha.product.description);
            Assert.Equal("AB12CD", ha.serialNumber);
            Assert.Equal(0, ha.side);
            // The bench gives a two-digit year, and the configuration returns it expanded to four
            // digits.
            Assert.Equal("05/03/2024", ha.calibrationDate);
            Assert.Equal(HATip.CLOSED, ha.tip);
            // A voltage of 1.1 fails the battery test, whereas the default 1.3 passes elsewhere.
            Assert.False(ZH.zTestBatteryVoltage(h));
            Assert.Equal(1.1, ha.batteryVoltage, 2);
            double[] micSens = new double[16], rcvr = new double[16], retspl = new double[16], coupler = new double[16];
            ZH.zGetCalibration(h, micSens, rcvr, retspl, coupler);
            Assert.All(rcvr, r => Assert.InRange(r, 90, 130));

            double[] audiogram = new double[16], read = new double[16];
            for (int i = 0; i < 16; i++)
                audiogram[i] = 10 + 3 * i;
            ZH.zSetAudiogram(h, audiogram);
            ZH.zGetAudiogram(h, read);
            Assert.Equal(audiogram, read);
            // A new session reads the audiogram before anything else
            ZH.zClose(h);
            // Replacing the cached aid object before reopening shows that the audiogram read next
            // comes from the aid, not from ZH's memory.
            ZH.hearingAid[0] = new HearingAid(Products.ProductList[0], 0);
            h = Open(0);
            read = new double[16];
            ZH.zGetAudiogram(h, read);
            Assert.Equal(audiogram, read);

            ValtarenFitting.FitData fit = new ValtarenFitting.FitData(), back = new ValtarenFitting.FitData();
            // A 16-band fit, matching the CLAREZA16.
            ZH.zComputeFitting(FittingRuleTests.SlopingLoss(30, 65), 16, ha.tip, false, fit);
            ZH.zSetFitting(h, fit, 0, true);
            ZH.zVerifyFitting(h, fit, 0);
            ZH.zGetFitting(h, back, 0);
            Assert.Equal(fit.FW_OSPL90, back.FW_OSPL90);
            Assert.Equal(fit.ICLThreshold, back.ICLThreshold);

            int[][] afc = ha.product.defaultAFC[0];
            ZH.zSetAFC(h, afc[0], afc[1], afc[2]);
            ZH.zVerifyAFC(h, afc[0], afc[1], afc[2]);
            // The aid is muted with a null settings array before AFC training.
            ZH.zSetSettings(h, "Mute", null);
            ZH.zTrainAFC(h);
            ZH.zGetConfig(h);
            Assert.Equal("AB12CD", ha.serialNumber);
        }

        [Fact]
        public void DataLogIsReadAndCleared()
        {
            Bench(false);
            int h = Open(0);
            // Each array is sized for its section of the data log.
            double[] preset = new double[6], acw = new double[3], btv = new double[27], sanity = new double[2], fl = new double[7], rl = new double[7],
                     usage = new double[17], charging = new double[9], boot = new double[5], runtime = new double[17];
            ZH.zGetDataLog(h, 0, preset, acw, btv, sanity, fl, rl, usage, charging, boot, runtime);
            // Clearing the log must leave every usage entry at zero when it is read again.
            ZH.zSetDataLog(h);
            double[] usage2 = new double[17];
            ZH.zGetDataLog(h, 0, preset, acw, btv, sanity, fl, rl, usage2, charging, boot, runtime);
            Assert.All(usage2, u => Assert.Equal(0, u));
        }

        [Fact]
        public void SettingsMuteAndUserSwitch()
        {
            Bench(false);
            int h = Open(0);
            ZH.zGetConfig(h);
            // The settings are exchanged as 53 values.
            double[] settings = new double[53];
            ZH.zSetSettings(h, "Mute", settings);
            ZH.zSetSettings(h, "Unmute", settings);

            ZH.zGetSettings(h, settings);
            // The preset name, the four btvtm entries and the prompt value pack into two values,
            // {34, 241} in this case.
            double[] mask = ZH.zCreateUserSwitchSetting("Party", new[] { 1, -1, 0, 0 }, 2);
            Assert.Equal(new double[] { 34, 241 }, mask);
            // The two packed values go into settings slots 32 and 33.
            settings[32] = mask[0];
            settings[33] = mask[1];
            ZH.zSetSettings(h, "userSwitchPreferences", settings);

            double[] read = new double[53];
            ZH.zGetSettings(h, read);
            string preset = null; int prompt = 0; int[] btvtm = new int[4];
            // Unpacking the two values read back must restore the same preset, prompt and btvtm
            // entries.
            ZH.zUmapUserSwitchSetting(new[] { read[32], read[33] }, ref preset, btvtm, ref prompt);
            Assert.Equal("Party", preset);
            Assert.Equal(2, prompt);
            Assert.Equal(new[] { 1, -1, 0, 0 }, btvtm);
        }

        [Fact]
        public void TheTinnitusMaskerEnableIsReadOnFirmware4200()
        {
            // The collection initializer adds the programmer line after the aid lines. This aid on
            // firmware 4200 is recognised as SENZA32.
            ZHBench.Write(new List<string>(Aid("left", 50, 4200, 131092, "SZ42AB")) { "programmer.dsp = yes" }.ToArray());
            int h = Open(0);
            ZH.zGetConfig(h);
            Assert.Equal("SENZA32", ZH.hearingAid[0].product.description);
            double[] settings = new double[53];
            ZH.zGetSettings(h, settings);
            // Settings slot 8 reads 0 until enableTinnitusMasking is written, and 1 afterwards.
            Assert.Equal(0, settings[8]);
            ZH.zSetSettings(h, "enableTinnitusMasking", settings);
            ZH.zGetSettings(h, settings);
            Assert.Equal(1, settings[8]);
        }

        [Fact]
        public void DiagnosticsAndBatteryTest()
        {
            Bench(false);
            int h = Open(0);
            ZH.zGetConfig(h);
            double[] diag = new double[3];
            ZH.zGetDiagnostics(h, diag);
            // The third diagnostics value is the battery voltage from the bench.
            Assert.Equal(1.3, diag[2], 2);
            Assert.True(ZH.zTestBatteryVoltage(h));
            ZH.zClose(h);

            // The same aid with a 1.1 V battery fails the battery test.
            ZHBench.Write(new List<string>(Aid("left", 31, 3800, 131092, "AB12CD", 1.1)) { "programmer.dsp = yes" }.ToArray());
            h = Open(0);
            ZH.zGetConfig(h);
            Assert.False(ZH.zTestBatteryVoltage(h));
            Assert.Equal(1.1, ZH.hearingAid[0].batteryVoltage, 2);
        }

        [Fact]
        public void RebootAndReset()
        {
            Bench(false);
            int h = Open(0);
            ZH.zSetFitMap(h, new double[] { 1, 1, 1, 1, 1, 1 });
            // The fit map written before the reboot must survive it.
            ZH.zReboot(h);
            double[] map = new double[6];
            ZH.zGetFitMap(h, map);
            Assert.Equal(new double[] { 1, 1, 1, 1, 1, 1 }, map);

            // After a reset the product is still recognised.
            ZH.zReset(h);
            ZH.zGetConfig(h);
            Assert.Equal("TREZIO32", ZH.hearingAid[0].product.description);
        }

        [Fact]
        public void NoahLinkIsFoundAndCarriesTheAid()
        {
            Bench(false, "noahlink = yes");
            // If the flag is not set yet, building a ZHCOMMIF is expected to set it. The NOAHlink
            // registry key already exists because ZHBench creates it before ZH starts.
            if (!ZH.NOAHLinkInstalled)
                new ZHCOMMIF();
            Assert.True(ZH.NOAHLinkInstalled);

            List<string> seen = new List<string>();
            EventHandler start = (s, e) => seen.Add("start"), end = (s, e) => seen.Add("end");
            ZHCOMMIF.ConnectionEventHandler changed = (s, e) => seen.Add("available " + e.Available);
            // These events are static, so the finally block removes the handlers to keep later
            // tests from adding to seen.
            ZHCOMMIF.NoahLinkSearchStart += start;
            ZHCOMMIF.NoahLinkSearchEnd += end;
            ZHCOMMIF.NoahLinkConnectionChanged += changed;
            try
            {
                ZH.zSearchForNoahLinkDevice(true);
                // A single search raises start, then the connection change with True, then end, in
                // that order.
                Assert.Equal(new[] { "start", "available True", "end" }, seen);
                Assert.False(ZH.zSearchingForNoahLinkDevice());
                Assert.True(ZH.zIsNoahLinkAlive());
                Assert.Equal("NOAHlink", ZH.NLP.friendlyName);

                int h = Open(0, (int)ProgrammerType.COMM_USB);
                Assert.Equal((int)ProgrammerType.COMM_USB, ZH.programmer);
                ZH.zGetConfig(h);
                Assert.Equal("AB12CD", ZH.hearingAid[0].serialNumber);

                // Only nbytes go out: the mode byte at the head of a longer buffer
                ZHCOMMIF link = (ZHCOMMIF)typeof(ZH).GetField("ZHComm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                byte[] mode = new byte[512];
                mode[0] = 0xA5;
                // The buffer holds 512 bytes, but a length of 1 is passed.
                link.WriteI2C(EarType.Left, mode, 1);
                // No aid answers on the right: the read fails once the wait is over
                Assert.Throws<ZHEx.NoahLinkException>(() => link.ReadI2C(EarType.Right, 10));
                ZH.zClose(h);

                // The aid check reads the bench again, so rewriting the bench file makes the link
                // appear gone.
                ZHBench.Write("noahlink = no");
                Assert.False(ZH.zIsNoahLinkAlive());
            }
            finally
            {
                ZHCOMMIF.NoahLinkSearchStart -= start;
                ZHCOMMIF.NoahLinkSearchEnd -= end;
                ZHCOMMIF.NoahLinkConnectionChanged -= changed;
            }
        }
    }
}
