/*
 * Tests the fitting rules on their own, without the simulated bench. SlopingLoss supplies an
 * audiogram, ZNL1P2Fit turns it into a per-band prescription, and Compute_FW_Fit converts that
 * into firmware arrays. Each call fills the FitData passed to it, so the rule has to run before
 * the conversion. The tests check that the inverse recovers the same firmware fit, that each
 * product's band map matches its channel counts, how gain and compression respond to loss and tip,
 * and how the input limiter threshold is derived.
 */
using System;
using SoundDesign.COMMIFNet;
using WeldeTec;
using Xunit;

namespace EPI.Tests
{
    public class FittingRuleTests
    {
        /// <summary>
        /// Builds a ten-point audiogram from 250 to 8000 Hz that rises in a straight line from low
        /// to high. Other test classes also use it as their stock prescription input.
        /// </summary>
        internal static ValtarenFitting.HLData SlopingLoss(double low, double high)
        {
            double[] f = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
            double[] hl = new double[f.Length];
            for (int i = 0; i < f.Length; i++)
                hl[i] = low + (high - low) * i / (f.Length - 1);
            return new ValtarenFitting.HLData(f, hl);
        }

        /// <summary>
        /// The expected channel count is what Compute_FW_Fit returns. 32 bands with an open tip
        /// give 32 channels, and 16 bands with a closed tip give 10.
        /// </summary>
        [Theory]
        [InlineData(32, HATip.OPEN, 32)]
        [InlineData(16, HATip.CLOSED, 10)]
        public void FirmwareFitReadBackGivesTheSameFirmwareFit(int bands, int tip, int channels)
        {
            ValtarenFitting.FitData fit = new ValtarenFitting.FitData();
            // The band prescription must be in fit before Compute_FW_Fit can derive the firmware
            // arrays from it.
            ValtarenFitting.ZNL1P2Fit(SlopingLoss(20, 70), bands, fit);
            Assert.Equal(channels, ValtarenFitting.Compute_FW_Fit(fit, bands, tip, ChipType.CHIP_WOLVERINE));

            // What the aid gives back: only the firmware arrays
            ValtarenFitting.FitData read = new ValtarenFitting.FitData();
            // FW_OSPL90 and FW_EQ are not copied into read. The inverse followed by a new forward
            // pass must therefore rebuild them from these five arrays alone.
            foreach (string name in new[] { "FW_IRT", "FW_IST", "FW_ORT", "FW_CompRatioRecip", "FW_ExpRatio" })
            {
                // Public fields are looked up by name. Exactly 32 entries are copied whatever the
                // channel count, so source and destination arrays must both hold at least 32.
                double[] src = (double[])typeof(ValtarenFitting.FitData).GetField(name).GetValue(fit);
                Array.Copy(src, (double[])typeof(ValtarenFitting.FitData).GetField(name).GetValue(read), 32);
                // On the firmware grid, so the fixed-point words the aid keeps give the same values
                double scale = name.StartsWith("FW_Comp") || name == "FW_ExpRatio" ? 65536 : 256;
                // Only the first channels entries must sit on the grid; entries past the channel
                // count are not checked. As an example, a ratio of 0.5 scales to 32768, a whole
                // number.
                for (int c = 0; c < channels; c++)
                    Assert.Equal(Math.Round(src[c] * scale), src[c] * scale);
            }
            // The inverse rebuilds the band-level fit in read from the firmware arrays, and it
            // must also set numBands back to the band count.
            ValtarenFitting.Compute_FW_Fit_Inv(read, bands, tip, ChipType.CHIP_WOLVERINE);
            Assert.Equal(bands, read.numBands);
            // The forward pass runs again on the rebuilt fit. The checks below use exact equality
            // on doubles, so the round trip has to reproduce every value bit for bit.
            Assert.Equal(channels, ValtarenFitting.Compute_FW_Fit(read, bands, tip, ChipType.CHIP_WOLVERINE));

            for (int c = 0; c < channels; c++)
            {
                Assert.Equal(fit.FW_IRT[c], read.FW_IRT[c]);
                Assert.Equal(fit.FW_IST[c], read.FW_IST[c]);
                Assert.Equal(fit.FW_ORT[c], read.FW_ORT[c]);
                Assert.Equal(fit.FW_CompRatioRecip[c], read.FW_CompRatioRecip[c]);
                Assert.Equal(fit.FW_OSPL90[c], read.FW_OSPL90[c]);
            }
            // The whole FW_EQ array is compared, not just the first channels entries.
            Assert.Equal(fit.FW_EQ, read.FW_EQ);
        }

        // A product's band map has its channels, as on the product's other firmware
        [Theory]
        [InlineData("RIAZO8", 3120u)]
        [InlineData("RIAZO16", 2800u)]
        [InlineData("RIAZO16", 3120u)]
        [InlineData("POTENZ16", 3120u)]
        public void AProductsBandMapHasItsChannels(string name, uint fw)
        {
            // A description can appear with more than one firmware version (RIAZO16 on 2800 and on
            // 3120), so the lookup matches on both.
            haProduct p = Products.ProductList.Find(x => x.description == name && x.fwVersion == fw);
            // The product's channel count must equal the channel count of its map, and its fitting
            // band count must equal the map's band count.
            Assert.Equal(p.numChannels, p.bandToChannelMapping.numChannels);
            Assert.Equal(p.numChannelsForFitting, p.bandToChannelMapping.numBands);
        }

        [Fact]
        public void MoreLossGetsMoreGainMoreCompressionAndTheOpenTipLessLowGain()
        {
            // Both fits use 16 bands: the mild loss runs 20 to 40 dB, the severe one 70 to 90 dB.
            ValtarenFitting.FitData mild = new ValtarenFitting.FitData(), severe = new ValtarenFitting.FitData();
            ValtarenFitting.ZNL1P2Fit(SlopingLoss(20, 40), 16, mild);
            ValtarenFitting.ZNL1P2Fit(SlopingLoss(70, 90), 16, severe);

            // The level index falls as loss grows: 2 for the mild loss and 0 for the severe one.
            Assert.Equal(2, mild.hlLevel);
            Assert.Equal(0, severe.hlLevel);
            for (int b = 0; b < 16; b++)
            {
                // Checked in every one of the 16 bands.
                Assert.True(severe.Gain[b] > mild.Gain[b]);
                Assert.True(severe.CompRatio[b] > mild.CompRatio[b]);
                Assert.True(mild.IST[b] >= mild.IRT[b]);
            }
            // A sloping loss gets more gain in the highs than in the lows
            Assert.True(mild.Gain[12] > mild.Gain[0]);
            // Freqs[16] exists for a 16-band fit, so Freqs holds at least 17 entries and spans the
            // full audiogram range from 250 to 8000 Hz.
            Assert.Equal(250.0, mild.Freqs[0]);
            Assert.Equal(8000.0, mild.Freqs[16]);

            // The old layout carries the tip in EQ: open loses low gain, foam nothing
            ValtarenFitting.Compute_FW_Fit(mild, 16, HATip.OPEN, ChipType.CHIP_WOLVERINE);
            // With the open tip the first EQ entry is negative, while entry 9 stays at zero.
            Assert.True(mild.FW_EQ[0] < 0);
            Assert.Equal(0, mild.FW_EQ[9]);
            // The same fit is converted again with a foam tip. Every FW_EQ entry comes back zero,
            // so each call rewrites EQ rather than adding to what is already there.
            ValtarenFitting.Compute_FW_Fit(mild, 16, HATip.FOAM, ChipType.CHIP_WOLVERINE);
            Assert.All(mild.FW_EQ, eq => Assert.Equal(0, eq));
        }

        [Fact]
        public void InputLimiterSitsBelowTheLowestOutputLimitAndFollowsAnOwnAdjustment()
        {
            ValtarenFitting.FitData fit = new ValtarenFitting.FitData();
            // Only the first three entries are non-zero, and the lowest of them is 104.
            double[] ospl90 = new double[32];
            ospl90[0] = 112; ospl90[1] = 104; ospl90[2] = 108;

            // Zero entries do not count as limits. The threshold comes out 20 dB under the lowest
            // non-zero limit: 104 − 20 = 84.
            ValtarenFitting.ICLThreshCalc(ospl90, false, fit, HATip.FOAM, ChipType.CHIP_WOLVERINE);
            Assert.Equal(84, fit.ICLThreshold);
            // Without the adjustment flag, the adjusted threshold simply takes the computed value.
            Assert.Equal(84, fit.adjustedICLThreshold);

            fit.useAdjustedICLThreshold = true;
            fit.adjustedICLThreshold = 70;
            // This call passes true and an open tip, and the computed threshold becomes 86.
            // Because useAdjustedICLThreshold is set, the adjusted value of 70 is kept instead of
            // being overwritten.
            ValtarenFitting.ICLThreshCalc(ospl90, true, fit, HATip.OPEN, ChipType.CHIP_WOLVERINE);
            Assert.Equal(86, fit.ICLThreshold);
            Assert.Equal(70, fit.adjustedICLThreshold);

            // No output limit at all: the default threshold
            ValtarenFitting.ICLThreshCalc(new double[32], false, fit, HATip.FOAM, ChipType.cipv2);
            // With no non-zero limit at all, the threshold falls back to 80 on this chip type.
            Assert.Equal(80, fit.ICLThreshold);
        }
    }
}
