using System;
using SoundDesign.COMMIFNet;

namespace WeldeTec
{
    /// <summary>
    /// Fitting math: a prescription from the hearing loss (a NAL-NL1-like rule), its conversion to
    /// the firmware fit values and back, and the limits taken from the product.
    /// Each band holds a compression channel with this input/output curve: below the knee IRT (dB
    /// SPL in the band) the output falls with ExpRatio; from IRT the output starts at IRT + Gain and
    /// rises 1/CompRatio dB per dB up to IST; above IST it is limited. Gains are insertion gains in
    /// dB; the tip correction is added when they go to the firmware.
    /// </summary>
    public class ValtarenFitting
    {
        /// <summary>
        /// Hearing loss: thresholds HL (dB HL) at the audiometric frequencies Freqs (Hz, rising),
        /// and bone conduction thresholds BC at BCFreqs (none when empty).
        /// </summary>
        public class HLData
        {
            public double[] Freqs = new double[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
            public double[] HL = new double[10];
            public double[] BCFreqs = new double[0];
            public double[] BC = new double[0];

            public HLData() { }

            public HLData(double[] freqs, double[] hl)
            {
                Freqs = (double[])freqs.Clone();
                HL = (double[])hl.Clone();
            }
        }

        public class FitData
        {
            public int numBands;
            // Band centres in Hz; one more entry (8 kHz) closes the last band
            public double[] Freqs = new double[33];
            public int hlLevel;                  // 0 severe, 1 high, 2 mild (rows of the product tables)

            // Prescription per band
            public double[] IRT = new double[32];
            public double[] IST = new double[32];
            public double[] Gain = new double[32];
            public double[] CompRatio = new double[32];
            public double[] ExpRatio = new double[32];

            // Firmware values per firmware channel
            public double[] FW_IRT = new double[32];
            public double[] FW_IST = new double[32];
            public double[] FW_ORT = new double[32];
            public double[] FW_CompRatioRecip = new double[32];
            public double[] FW_ExpRatio = new double[32];
            public double[] FW_EQ = new double[10];
            public double[] FW_OSPL50 = new double[32];
            public double[] FW_OSPL90 = new double[32];

            public double ICLThreshold;
            public double adjustedICLThreshold;
            public bool useAdjustedICLThreshold;

            /// <summary>
            /// Starts as a 16-band fit with no gain: knee 50 dB SPL, linear above it.
            /// </summary>
            public FitData()
            {
                SetBands(16);
                for (int b = 0; b < 32; b++)
                {
                    IRT[b] = 50;
                    IST[b] = 100;
                    CompRatio[b] = 1;
                    ExpRatio[b] = 1;
                }
                ICLThreshold = adjustedICLThreshold = 80;
            }

            internal void SetBands(int n)
            {
                numBands = n;
                Array.Clear(Freqs, 0, Freqs.Length);
                for (int k = 0; k < n; k++)
                    Freqs[k] = productConstants.BandCentre(k, n);
                Freqs[n] = 8000;
            }
        }

        // NAL-R frequency constants (dB)
        private static readonly double[] nalFreqs = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        private static readonly double[] nalK = { -17, -8, -3, 1, 1, -1, -2, -2, -2, -2 };

        /// <summary>
        /// Prescribes for numChan fitting channels, on as many bands (fewer than 16 channels group
        /// the 16 bands, see Bands), from the hearing loss. Gain for a 65 dB SPL input follows NAL-R
        /// (0.05 x the sum of the 0.5/1/2 kHz losses + 0.31 x the loss + a frequency constant, plus
        /// a quarter of the air-bone gap where bone conduction thresholds are given); the
        /// compression ratio grows with the loss, the knee sits at the band level of 50 dB SPL speech,
        /// and the output is limited at 95 dB + 0.3 x the loss.
        /// </summary>
        public static void ZNL1P2Fit(HLData dataIn, int numChan, FitData dataOut)
        {
            if (numChan < 1 || numChan > 32)
                throw new ArgumentException("The number of fitting bands must be 1 to 32");
            double sum3 = Interp(dataIn.Freqs, dataIn.HL, 500) + Interp(dataIn.Freqs, dataIn.HL, 1000) + Interp(dataIn.Freqs, dataIn.HL, 2000);
            double x = 0.05 * Math.Min(Math.Max(sum3, 0), 180);

            dataOut.SetBands(Bands(numChan));
            dataOut.hlLevel = sum3 / 3 >= 70 ? 0 : (sum3 / 3 >= 40 ? 1 : 2);
            for (int b = 0; b < dataOut.numBands; b++)
            {
                double f = dataOut.Freqs[b];
                double hl = Math.Max(0, Interp(dataIn.Freqs, dataIn.HL, f));
                double cr = Math.Min(3, 1 + 0.015 * hl);
                double gap = dataIn.BC.Length == 0 ? 0 : Math.Max(0, hl - Interp(dataIn.BCFreqs, dataIn.BC, f));
                double gain65 = Math.Max(0, x + 0.31 * hl + Interp(nalFreqs, nalK, f) + 0.25 * gap);
                // Band level of speech relative to its overall level
                double speech = -4 * Math.Max(0, Math.Log(f / 500, 2)) - 10 * Math.Log10(dataOut.numBands / 4.0);
                double mpo = 95 + 0.3 * hl;

                dataOut.IRT[b] = 50 + speech;
                dataOut.Gain[b] = gain65 + 15 * (1 - 1 / cr);
                dataOut.CompRatio[b] = cr;
                dataOut.ExpRatio[b] = 1.0526;
                dataOut.IST[b] = Math.Min(110, Math.Max(dataOut.IRT[b], dataOut.IRT[b] + (mpo - dataOut.IRT[b] - dataOut.Gain[b]) * cr));
            }
        }

        /// <summary>
        /// Turns the prescription into firmware values and returns the number of firmware channels:
        /// 32 for the 32-band layout, 16 for Voyageur and at most 10 for the older Wolverine layout,
        /// where bands are averaged into channels and the tip correction goes into EQ. With fewer
        /// bands than channels, neighbouring channels repeat a band.
        /// </summary>
        public static int Compute_FW_Fit(FitData fitData, int numChan, int tip, ChipType chip)
        {
            int nfw = FWChannels(numChan, fitData.numBands, chip);
            bool tipInEQ = chip != ChipType.cipv2 && numChan != 32;

            Array.Clear(fitData.FW_EQ, 0, fitData.FW_EQ.Length);
            Array.Clear(fitData.FW_OSPL50, 0, fitData.FW_OSPL50.Length);
            Array.Clear(fitData.FW_OSPL90, 0, fitData.FW_OSPL90.Length);
            for (int c = 0; c < nfw; c++)
            {
                int b0 = productConstants.FirstBand(c, nfw, fitData.numBands), b1 = Math.Max(b0 + 1, productConstants.FirstBand(c + 1, nfw, fitData.numBands));
                double irt = 0, ist = 0, ort = 0, recip = 0, er = 0;
                for (int b = b0; b < b1; b++)
                {
                    irt += fitData.IRT[b];
                    ist += fitData.IST[b];
                    ort += fitData.IRT[b] + fitData.Gain[b];
                    recip += 1 / fitData.CompRatio[b];
                    er += fitData.ExpRatio[b];
                }
                int n = b1 - b0;
                double t = TipCorrection(tip, (fitData.Freqs[b0] + fitData.Freqs[b1 - 1]) / 2);

                fitData.FW_IRT[c] = Q(irt / n, chip, 256);
                fitData.FW_IST[c] = Q(ist / n, chip, 256);
                fitData.FW_ORT[c] = Q(ort / n + (tipInEQ ? 0 : t), chip, 256);
                fitData.FW_CompRatioRecip[c] = Q(recip / n, chip, 65536, false);
                fitData.FW_ExpRatio[c] = Q(er / n, chip, 65536, false);
                if (tipInEQ)
                    fitData.FW_EQ[c] = t;
                fitData.FW_OSPL90[c] = Q(Output(90, fitData.FW_IRT[c], fitData.FW_IST[c], fitData.FW_ORT[c], fitData.FW_CompRatioRecip[c], fitData.FW_ExpRatio[c]), chip, 256);
                fitData.FW_OSPL50[c] = Q(Output(50, fitData.FW_IRT[c], fitData.FW_IST[c], fitData.FW_ORT[c], fitData.FW_CompRatioRecip[c], fitData.FW_ExpRatio[c]), chip, 256);
            }
            return nfw;
        }

        /// <summary>
        /// The inverse of Compute_FW_Fit: spreads the firmware channels read from the aid back over
        /// the bands of numChan fitting channels, so that Compute_FW_Fit gives the same firmware
        /// values again. A Voyageur (cipv2) holds no ORT and no compression ratio: they follow from
        /// its OSPL50 and OSPL90 on its IRT, IST and expansion ratio (FW_ExpRatio, 1:1 when 0).
        /// </summary>
        public static void Compute_FW_Fit_Inv(FitData fitData, int numChan, int tip, ChipType chip)
        {
            int nb = Bands(numChan), nfw = FWChannels(numChan, nb, chip);
            bool tipInEQ = chip != ChipType.cipv2 && numChan != 32;

            fitData.SetBands(nb);
            for (int c = 0; c < nfw; c++)
            {
                int b0 = productConstants.FirstBand(c, nfw, nb), b1 = Math.Max(b0 + 1, productConstants.FirstBand(c + 1, nfw, nb));
                double t = tipInEQ ? 0 : TipCorrection(tip, (fitData.Freqs[b0] + fitData.Freqs[b1 - 1]) / 2);
                if (chip == ChipType.cipv2)
                {
                    // Inputs of 50 and 90 dB SPL lie s50 and s90 dB above the knee (below when negative)
                    double irt = fitData.FW_IRT[c], er = fitData.FW_ExpRatio[c] > 0 ? fitData.FW_ExpRatio[c] : 1;
                    double s50 = Math.Min(50, fitData.FW_IST[c]) - irt, s90 = Math.Min(90, fitData.FW_IST[c]) - irt;
                    double y50 = fitData.FW_OSPL50[c], y90 = fitData.FW_OSPL90[c];
                    double est = s50 < 0 ? (s90 < 0 ? y90 - s90 * er : y50 - s50 * er) : y50 - s50 * (s90 > s50 ? (y90 - y50) / (s90 - s50) : 1);
                    // The ORT is whole dB: the one near the estimate for which a ratio (1/CR, 0 to 1)
                    // gives both outputs within half a dB; the ratio is the middle of those
                    double lo = 1, hi = 0;
                    for (int k = 0; k < 3 && lo > hi; k++)
                    {
                        double o = fitData.FW_ORT[c] = Math.Round(est) + (k == 2 ? -1 : k);
                        lo = 0;
                        hi = 1;
                        Ratios(o, s50, y50, er, ref lo, ref hi);
                        Ratios(o, s90, y90, er, ref lo, ref hi);
                    }
                    fitData.FW_CompRatioRecip[c] = (lo + hi) / 2;
                }
                double recip = fitData.FW_CompRatioRecip[c];
                for (int b = b0; b < b1; b++)
                {
                    fitData.IRT[b] = fitData.FW_IRT[c];
                    fitData.IST[b] = fitData.FW_IST[c];
                    fitData.Gain[b] = fitData.FW_ORT[c] - fitData.FW_IRT[c] - t;
                    fitData.CompRatio[b] = recip > 0 ? 1 / recip : 1;
                    // The older layouts do not carry the expansion ratio; such channels expand 1:1
                    fitData.ExpRatio[b] = fitData.FW_ExpRatio[c] > 0 ? fitData.FW_ExpRatio[c] : 1;
                }
            }
        }

        /// <summary>
        /// Sets ICLThreshold, the input level (dB SPL) where the input limiter starts: the lowest
        /// firmware OSPL90 less 20 dB (15 dB for power aids, 3 dB more for an open tip), within 60 to
        /// 100 dB. Channels without an OSPL90 (0) are skipped; with none, 80 dB. The adjusted
        /// threshold follows unless the caller uses its own.
        /// </summary>
        public static void ICLThreshCalc(double[] FW_OSPL90, bool isPower, FitData fitData, int tip, ChipType chip)
        {
            double min = double.MaxValue;
            foreach (double o in FW_OSPL90)
                if (o > 0 && o < min)
                    min = o;

            double icl = 80;
            if (min != double.MaxValue)
                icl = Math.Min(100, Math.Max(60, min - (isPower ? 15 : 20) - (tip == HATip.OPEN ? 3 : 0)));
            fitData.ICLThreshold = Q(icl, chip, 256);
            if (!fitData.useAdjustedICLThreshold)
                fitData.adjustedICLThreshold = fitData.ICLThreshold;
        }

        /// <summary>
        /// Makes the bands of each product channel share one value (the channel mean; the IRT curve
        /// through its own grouping), takes the product's expansion ratio, and keeps gain within the
        /// product's maximum gain for the tip and output within the receiver limit for the loss.
        /// </summary>
        public static void AdjustFittingFromBandsToChannels(HearingAid ha, FitData fitData)
        {
            haProduct p = ha.product;
            BandToChannelMap map = p.bandToChannelMapping;
            if (map == null || map.numBands != fitData.numBands)
                throw new ArgumentException("The fit has " + fitData.numBands + " bands, the product's band map " + (map == null ? 0 : map.numBands));

            int tip = (ha.tip >= 0 && ha.tip <= 2) ? ha.tip : HATip.FOAM;
            for (int c = 0; c < map.numChannels; c++)
            {
                Share(fitData.IRT, map.IRTBandsFromTo[0][c], map.IRTBandsFromTo[1][c]);
                int b0 = map.AllExceptIRTBandsFromTo[0][c], b1 = map.AllExceptIRTBandsFromTo[1][c];
                Share(fitData.Gain, b0, b1);
                Share(fitData.CompRatio, b0, b1);
                Share(fitData.IST, b0, b1);

                int[] ospl = p.maxReceiverOSPL[fitData.hlLevel];
                for (int b = b0; b <= b1; b++)
                {
                    fitData.ExpRatio[b] = p.defaultExpRatio;
                    if (b < p.defaultMaxGain.Length)
                    {
                        int delta = b < p.tipGainDeltaFromFoam[tip].Length ? p.tipGainDeltaFromFoam[tip][b] : 0;
                        fitData.Gain[b] = Math.Min(fitData.Gain[b], p.defaultMaxGain[b][0] - delta);
                    }
                    if (c < ospl.Length)
                    {
                        // The knee output and the largest input whose output stays at the receiver limit
                        fitData.Gain[b] = Math.Min(fitData.Gain[b], ospl[c] - fitData.IRT[b]);
                        double limit = fitData.IRT[b] + (ospl[c] - fitData.IRT[b] - fitData.Gain[b]) * fitData.CompRatio[b];
                        fitData.IST[b] = Math.Max(fitData.IRT[b], Math.Min(fitData.IST[b], limit));
                    }
                }
            }
        }

        /// <summary>
        /// Output SPL per band for a 50 and a 90 dB SPL input, from the prescription.
        /// </summary>
        public static void Compute_OSPL50_90(FitData fitData, ChipType chip)
        {
            Array.Clear(fitData.FW_OSPL50, 0, fitData.FW_OSPL50.Length);
            Array.Clear(fitData.FW_OSPL90, 0, fitData.FW_OSPL90.Length);
            for (int b = 0; b < fitData.numBands; b++)
            {
                double ort = fitData.IRT[b] + fitData.Gain[b], recip = 1 / fitData.CompRatio[b];
                fitData.FW_OSPL50[b] = Q(Output(50, fitData.IRT[b], fitData.IST[b], ort, recip, fitData.ExpRatio[b]), chip, 256);
                fitData.FW_OSPL90[b] = Q(Output(90, fitData.IRT[b], fitData.IST[b], ort, recip, fitData.ExpRatio[b]), chip, 256);
            }
        }

        /// <summary>
        /// Narrows lo..hi to the ratios (1/CR) with which a knee output o gives output y within half
        /// a dB for an input s dB above the knee; below the knee (s negative) o must give it alone.
        /// </summary>
        private static void Ratios(double o, double s, double y, double er, ref double lo, ref double hi)
        {
            if (s >= 0)
            {
                lo = Math.Max(lo, (y - 0.5 - o) / s);
                hi = Math.Min(hi, (y + 0.5 - o) / s);
            }
            else if (Math.Abs(o + s * er - y) > 0.5)
                lo = hi + 1;
        }

        /// <summary>
        /// Bands of a fitting of numChan fitting channels: one a channel, and the 16 bands that
        /// fewer channels group (the products' C4_B16 maps).
        /// </summary>
        private static int Bands(int numChan)
        {
            return Math.Max(16, numChan);
        }

        private static int FWChannels(int numChan, int numBands, ChipType chip)
        {
            if (chip == ChipType.cipv2)
                return 16;
            return numChan == 32 ? 32 : Math.Min(10, numBands);
        }

        /// <summary>
        /// Output SPL of one channel for an input level.
        /// </summary>
        private static double Output(double input, double irt, double ist, double ort, double recip, double er)
        {
            if (input < irt)
                return ort - (irt - input) * er;
            return ort + (Math.Min(input, ist) - irt) * recip;
        }

        /// <summary>
        /// Coupler gain to add to insertion gain for a tip: an open tip gets less low-frequency gain,
        /// a closed one slightly more. An unknown tip counts as foam.
        /// </summary>
        private static double TipCorrection(int tip, double f)
        {
            if (tip == HATip.OPEN || tip == HATip.OPEN_BUGFIX)
                return f < 750 ? -8 : (f < 1500 ? -4 : 0);
            if (tip == HATip.CLOSED)
                return f < 750 ? 2 : 0;
            return 0;
        }

        /// <summary>
        /// Rounds to the firmware grid: steps of 1/scale for Wolverine, whole dB (or, for ratios,
        /// the same fine grid) for Voyageur.
        /// </summary>
        private static double Q(double v, ChipType chip, double scale, bool dB = true)
        {
            if (chip == ChipType.cipv2 && dB)
                return Math.Round(v);
            return Math.Round(v * scale) / scale;
        }

        private static void Share(double[] v, int b0, int b1)
        {
            double sum = 0;
            for (int b = b0; b <= b1; b++)
                sum += v[b];
            for (int b = b0; b <= b1; b++)
                v[b] = sum / (b1 - b0 + 1);
        }

        /// <summary>
        /// Linear interpolation over log frequency, held flat beyond the ends.
        /// </summary>
        private static double Interp(double[] fs, double[] vs, double f)
        {
            if (f <= fs[0])
                return vs[0];
            for (int i = 1; i < fs.Length; i++)
                if (f <= fs[i])
                    return vs[i - 1] + (vs[i] - vs[i - 1]) * Math.Log(f / fs[i - 1]) / Math.Log(fs[i] / fs[i - 1]);
            return vs[fs.Length - 1];
        }
    }
}
