using System;

namespace PRIBELIO
{
    /// <summary>
    /// Analysis of the trained AFC (adaptive feedback cancellation) filter: its feedback path
    /// spectrum, the gain the aid can give before it whistles (gain margin), how well the training
    /// converged, and a figure of merit. All levels are in dB; the aid samples at 16 kHz.
    /// </summary>
    public static class AFCAnalyze
    {
        /// <summary>
        /// Sample rate of the aid's signal path (Hz).
        /// </summary>
        public const double SampleRate = 16000.0;

        /// <summary>
        /// Floor of the magnitude, so an all-zero path gives -200 dB rather than -infinity.
        /// </summary>
        private const double MinMagnitude = 1e-10;

        /// <summary>
        /// Full convolution: y[n] = sum over k of h[k] * x[n - k], for n = 0 .. x + h - 2.
        /// </summary>
        public static void AFCConvCalc(double[] x, double[] h, double[] y)
        {
            Array.Clear(y, 0, y.Length);
            for (int n = 0; n < x.Length; n++)
            {
                for (int k = 0; k < h.Length && n + k < y.Length; k++)
                {
                    y[n + k] += x[n] * h[k];
                }
            }
        }

        /// <summary>
        /// Magnitude spectrum of x in dB (20 log10 |X|), zero padded to twice the spectrum length.
        /// Bin k lies at k * SampleRate / (2 * spectrum.Length) Hz. Example: 256 bins cover 0 to
        /// 7968.75 Hz in steps of 31.25 Hz.
        /// </summary>
        public static void AFCFFTCalc(double[] x, double[] spectrum, double[] freqs)
        {
            int n = 2 * spectrum.Length;
            double[] re = new double[n];
            double[] im = new double[n];
            Array.Copy(x, re, Math.Min(x.Length, n));
            FFT(re, im);

            for (int k = 0; k < spectrum.Length; k++)
            {
                double magnitude = Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
                spectrum[k] = 20.0 * Math.Log10(Math.Max(magnitude, MinMagnitude));
                freqs[k] = k * SampleRate / n;
            }
        }

        /// <summary>
        /// Element-wise maximum.
        /// </summary>
        public static void AFCMaxArray(double[] a, double[] b, double[] max)
        {
            for (int i = 0; i < max.Length; i++)
            {
                max[i] = Math.Max(a[i], b[i]);
            }
        }

        /// <summary>
        /// Microphone sensitivity (dB) at each analysis frequency, linear between the calibration
        /// frequencies and held flat beyond the first and last.
        /// </summary>
        public static void AFCMicInter(double[] sens, double[] sensFreqs, double[] f, double[] response)
        {
            for (int i = 0; i < f.Length; i++)
            {
                response[i] = Interpolate(sensFreqs, sens, f[i]);
            }
        }

        /// <summary>
        /// Receiver response (dB) at each analysis frequency: the 2cc coupler sensitivity moved to
        /// the ear simulator (+ 2cc-to-711 correction) and referred to hearing level (- RETSPL),
        /// then interpolated as in AFCMicInter.
        /// </summary>
        public static void AFCRcvrInter(double[] rcvrSens, double[] retspl, double[] coupler, double[] rcvrFreqs, double[] f, double[] response)
        {
            double[] ear = new double[rcvrSens.Length];
            for (int i = 0; i < ear.Length; i++)
            {
                ear[i] = rcvrSens[i] + coupler[i] - retspl[i];
            }
            for (int i = 0; i < f.Length; i++)
            {
                response[i] = Interpolate(rcvrFreqs, ear, f[i]);
            }
        }

        /// <summary>
        /// Gain margin: the largest acoustic gain that keeps the loop gain below 0 dB. The loop
        /// closes through the feedback path, so the digital gain may reach -feedback; microphone
        /// and receiver turn it into acoustic gain. Example: feedback -30, mic -5 and receiver 10
        /// give 35 dB.
        /// </summary>
        public static void AFCGMCalc(double[] feedback, double[] mic, double[] rcvr, double[] gainMargin)
        {
            for (int i = 0; i < gainMargin.Length; i++)
            {
                gainMargin[i] = mic[i] + rcvr[i] - feedback[i];
            }
        }

        /// <summary>
        /// Convergence of the training, 0 (not trained) to 1 (converged). A converged feedback path
        /// decays, so little energy may remain in its last quarter (tailLimit, a fraction of the
        /// energy); two trained paths model the same acoustics, so they may differ by at most
        /// misalignLimit (|p1 - p2|^2 over the larger energy). Each limit exceeded scales the
        /// factor by limit / value. An all-zero path is not trained and takes no part; no trained
        /// result at all gives 0.
        /// convergence: [0] [1] tail fractions, [2] misalignment, [3] [4] energies, [5] trained
        /// paths, [6] tail factor, [7] misalignment factor.
        /// </summary>
        public static double AFCChkConv(double misalignLimit, double tailLimit, double[] trainingResults, double[] path1, double[] path2, double[] convergence)
        {
            Array.Clear(convergence, 0, convergence.Length);
            foreach (double result in trainingResults)
            {
                if (result > 0.0)
                {
                    convergence[5]++;
                }
            }

            double e1 = Energy(path1, 0), e2 = Energy(path2, 0);
            convergence[3] = e1;
            convergence[4] = e2;
            convergence[0] = (e1 > 0.0) ? Energy(path1, 3 * path1.Length / 4) / e1 : 0.0;
            convergence[1] = (e2 > 0.0) ? Energy(path2, 3 * path2.Length / 4) / e2 : 0.0;

            if (e1 > 0.0 && e2 > 0.0)
            {
                double difference = 0.0;
                for (int i = 0; i < Math.Min(path1.Length, path2.Length); i++)
                {
                    difference += (path1[i] - path2[i]) * (path1[i] - path2[i]);
                }
                convergence[2] = difference / Math.Max(e1, e2);
            }

            double tail = Math.Max(convergence[0], convergence[1]);
            convergence[6] = (tail > tailLimit) ? tailLimit / tail : 1.0;
            convergence[7] = (convergence[2] > misalignLimit) ? misalignLimit / convergence[2] : 1.0;

            if (convergence[5] == 0 || (e1 == 0.0 && e2 == 0.0))
            {
                return 0.0;
            }
            return convergence[6] * convergence[7];
        }

        /// <summary>
        /// Figure of merit over the frequencies with a positive maximum gain: the headroom of the
        /// gain margin over the maximum gain plus a safety margin (dB). merits: [0] average, [1]
        /// maximum, [2] minimum, [3] frequency of the minimum. Example: margins 40 and 30 over a
        /// maximum gain of 20 with safety 6 give 14 and 4: average 9, maximum 14.
        /// </summary>
        public static void AFCMeritCalc(double safety, double[] gainMargin, double[] maxGain, double[] freqs, double[] merits)
        {
            double sum = 0.0, max = double.MinValue, min = double.MaxValue, minFreq = 0.0;
            int count = 0;
            for (int i = 0; i < gainMargin.Length; i++)
            {
                if (maxGain[i] <= 0.0)
                {
                    continue;
                }
                double headroom = gainMargin[i] - maxGain[i] - safety;
                sum += headroom;
                count++;
                max = Math.Max(max, headroom);
                if (headroom < min)
                {
                    min = headroom;
                    minFreq = freqs[i];
                }
            }

            merits[0] = (count > 0) ? sum / count : 0.0;
            merits[1] = (count > 0) ? max : 0.0;
            merits[2] = (count > 0) ? min : 0.0;
            merits[3] = minFreq;
        }

        #region Helpers

        private static double Energy(double[] x, int from)
        {
            double energy = 0.0;
            for (int i = from; i < x.Length; i++)
            {
                energy += x[i] * x[i];
            }
            return energy;
        }

        private static double Interpolate(double[] xs, double[] ys, double x)
        {
            if (x <= xs[0])
            {
                return ys[0];
            }
            for (int i = 1; i < xs.Length; i++)
            {
                if (x <= xs[i])
                {
                    return ys[i - 1] + (ys[i] - ys[i - 1]) * (x - xs[i - 1]) / (xs[i] - xs[i - 1]);
                }
            }
            return ys[ys.Length - 1];
        }

        /// <summary>
        /// In-place radix-2 FFT; the length must be a power of two.
        /// </summary>
        private static void FFT(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -2.0 * Math.PI / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                        int a = i + k, b = i + k + len / 2;
                        double br = re[b] * wr - im[b] * wi, bi = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - br; im[b] = im[a] - bi;
                        re[a] += br; im[a] += bi;
                    }
                }
            }
        }

        #endregion Helpers
    }
}
