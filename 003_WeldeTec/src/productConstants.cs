using System;

namespace WeldeTec
{
    /// <summary>
    /// Product data tables that Products.cs passes to the haProduct constructors. Hearing-level rows
    /// run severe, high, mild (as in fitRange); tips run open, foam, closed (HATip 0..2); gains are in
    /// dB and OSPL in dB SPL (2cc). The filter banks are uniform over 0..8 kHz. This class must not
    /// use Products: Products' static fields are built from these.
    /// </summary>
    internal static class productConstants
    {
        // Receiver limits per hearing level and channel: a peak near 2 kHz, falling off at both ends
        internal static int[][] zeroMaxReceiverOSPL = Ospl(0, 0);
        internal static int[][] std4MaxReceiverOSPL = Ospl(4, 112);
        internal static int[][] std8MaxReceiverOSPL = Ospl(8, 112);
        internal static int[][] std16MaxReceiverOSPL = Ospl(16, 112);
        internal static int[][] std20MaxReceiverOSPL = Ospl(20, 113);
        internal static int[][] std32MaxReceiverOSPL = Ospl(32, 114);
        internal static int[][] power8MaxReceiverOSPL = Ospl(8, 124);
        internal static int[][] power16MaxReceiverOSPL = Ospl(16, 124);
        internal static int[][] power20MaxReceiverOSPL = Ospl(20, 125);

        // Default AFC filters [experienced, inexperienced, ucl][front, rear, both][coefficient]
        internal static int[][][] DefaultAfcVoyClareza = Afc(40, 0.20);
        internal static int[][][] DefaultAfcVoyPotenz = Afc(40, 0.30);
        internal static int[][][] DefaultAfcVoyRiazo = Afc(40, 0.15);
        internal static int[][][] DefaultAfcWolImprezo = Afc(64, 0.25);

        // Maximum gain per band for [low input, high input]
        internal static int[][] zeroMaxGain = MaxGain(16, 0);
        internal static int[][] z1MaxGain = MaxGain(16, 40);
        internal static int[][] stdMaxGain = MaxGain(16, 45);
        internal static int[][] powerMaxGain = MaxGain(16, 60);
        internal static int[][] std20MaxGain = MaxGain(20, 46);
        internal static int[][] power20MaxGain = MaxGain(20, 61);
        internal static int[][] std32MaxGain = MaxGain(32, 48);
        internal static int[][] pwr32MaxGain = MaxGain(32, 62);

        // Fitting range at 1 kHz in dB HL: [min, max][severe, high, mild]
        internal static int[][] zeroFitRange = new int[][] { new int[] { 0, 0, 0 }, new int[] { 0, 0, 0 } };
        internal static int[][] stdFitRange = new int[][] { new int[] { 60, 35, 10 }, new int[] { 80, 60, 35 } };
        internal static int[][] powerFitRange = new int[][] { new int[] { 70, 50, 30 }, new int[] { 100, 75, 50 } };

        // Gain lost against a foam tip, per tip and band (an open tip vents the lows)
        internal static int[][] zeroTipGainDeltaFromFoam = TipDelta(16, 0);
        internal static int[][] z1TipGainDeltaFromFoam = TipDelta(16, 6);
        internal static int[][] stdTipGainDeltaFromFoam = TipDelta(16, 10);
        internal static int[][] powerTipGainDeltaFromFoam = TipDelta(16, 8);
        internal static int[][] std32TipGainDeltaFromFoam = TipDelta(32, 10);

        // Channels made of neighbouring bands; the IRT curve and the other curves share the grouping
        internal static BandToChannelMap C4_B16_Map = Map(4, 16);
        internal static BandToChannelMap C8_B16_Map = Map(8, 16);
        internal static BandToChannelMap C16_B16_Map = Map(16, 16);
        internal static BandToChannelMap C20_B20_Map = Map(20, 20);
        internal static BandToChannelMap C16_B32_Map = Map(16, 32);
        internal static BandToChannelMap C24_B32_Map = Map(24, 32);
        internal static BandToChannelMap C32_B32_Map = Map(32, 32);

        /// <summary>
        /// Centre of band k of a uniform bank of n bands over 0..8 kHz.
        /// </summary>
        internal static double BandCentre(int k, int n)
        {
            return (k + 0.5) * 8000.0 / n;
        }

        /// <summary>
        /// First band of channel c when nb bands are shared out evenly over nc channels.
        /// </summary>
        internal static int FirstBand(int c, int nc, int nb)
        {
            return c * nb / nc;
        }

        private static int[][] Ospl(int n, int peak)
        {
            int[][] t = new int[3][];
            for (int level = 0; level < 3; level++)
            {
                t[level] = new int[n];
                for (int k = 0; k < n; k++)
                {
                    double octFrom2k = Math.Abs(Math.Log(BandCentre(k, n) / 2000.0, 2));
                    t[level][k] = peak - 3 * level - (int)Math.Round(4 * octFrom2k);
                }
            }
            return t;
        }

        private static int[][][] Afc(int n, double amplitude)
        {
            int[][][] t = new int[3][][];
            for (int set = 0; set < 3; set++)
            {
                t[set] = new int[3][];
                for (int path = 0; path < 3; path++)
                {
                    t[set][path] = new int[n];
                    // A decaying ringing feedback path; steps of 2^12 keep each value exact in the
                    // 20-bit words the aid stores
                    double a = amplitude * (1.0 - 0.2 * set) * (path == 1 ? 0.8 : 1.0);
                    for (int k = 0; k < n; k++)
                        t[set][path][k] = (int)Math.Round(a * Math.Exp(-k / 8.0) * Math.Sin(0.9 * (k + 1)) * (1 << 19)) << 12;
                }
            }
            return t;
        }

        private static int[][] MaxGain(int n, int peak)
        {
            int[][] t = new int[n][];
            for (int k = 0; k < n; k++)
            {
                double f = BandCentre(k, n);
                int low = peak == 0 ? 0 : peak - (int)Math.Round(6 * Math.Max(0, Math.Log(1000.0 / f, 2)) + 3 * Math.Max(0, Math.Log(f / 4000.0, 2)));
                t[k] = new int[] { low, Math.Max(0, low - 10) };
            }
            return t;
        }

        private static int[][] TipDelta(int n, int openLoss)
        {
            int[][] t = new int[3][];
            for (int tip = 0; tip < 3; tip++)
            {
                t[tip] = new int[n];
                for (int k = 0; k < n; k++)
                {
                    double f = BandCentre(k, n);
                    if (tip == HATip.OPEN)
                        t[tip][k] = f < 750 ? openLoss : (f < 1500 ? openLoss / 2 : 0);
                    else if (tip == HATip.CLOSED)
                        t[tip][k] = f < 750 ? -openLoss / 5 : 0;
                }
            }
            return t;
        }

        private static BandToChannelMap Map(int nc, int nb)
        {
            int[][] fromTo = new int[][] { new int[nc], new int[nc] };
            for (int c = 0; c < nc; c++)
            {
                fromTo[0][c] = FirstBand(c, nc, nb);
                fromTo[1][c] = FirstBand(c + 1, nc, nb) - 1;
            }
            int[] centres = new int[nb];
            for (int k = 0; k < nb; k++)
                centres[k] = (int)BandCentre(k, nb);
            return new BandToChannelMap(nc, nb, fromTo, fromTo, centres);
        }
    }
}
