using PRIBELIO;
using Xunit;

namespace EPI.Tests
{
    /// <summary>
    /// The AFC analysis on figures worked out by hand.
    /// </summary>
    public class AFCAnalyzeTests
    {
        [Fact]
        public void ConvolutionIsFull()
        {
            double[] y = new double[4];
            AFCAnalyze.AFCConvCalc(new double[] { 1, 2, 3 }, new double[] { 1, 1 }, y);
            Assert.Equal(new double[] { 1, 3, 5, 3 }, y);
        }

        [Fact]
        public void SpectrumOfKnownSignals()
        {
            double[] spectrum = new double[256], freqs = new double[256];
            // A half-size impulse: flat at 20 log10(0.5) = -6.02 dB; bins 31.25 Hz apart at 16 kHz
            AFCAnalyze.AFCFFTCalc(new double[] { 0.5 }, spectrum, freqs);
            Assert.All(spectrum, s => Assert.Equal(-6.0206, s, 4));
            Assert.Equal(0.0, freqs[0]);
            Assert.Equal(4000.0, freqs[128]);
            Assert.Equal(7968.75, freqs[255]);

            // Two unit taps: |1 + e^-jw| = 2 cos(w/2): 6.02 dB at 0 Hz, 3.01 dB at 4 kHz (w = pi/2)
            AFCAnalyze.AFCFFTCalc(new double[] { 1, 1 }, spectrum, freqs);
            Assert.Equal(6.0206, spectrum[0], 4);
            Assert.Equal(3.0103, spectrum[128], 4);

            // All zero: the floor, not minus infinity
            AFCAnalyze.AFCFFTCalc(new double[68], spectrum, freqs);
            Assert.Equal(-200.0, spectrum[10]);
        }

        [Fact]
        public void GainMarginFromFeedbackMicAndReceiver()
        {
            double[] f = { 500, 1500, 3000 };
            double[] feedback = new double[3], mic = new double[3], rcvr = new double[3], margin = new double[3];
            AFCAnalyze.AFCMaxArray(new double[] { -40, -20, -35 }, new double[] { -30, -25, -50 }, feedback);
            Assert.Equal(new double[] { -30, -20, -35 }, feedback);

            // Mic 0 dB at 1 kHz and 10 dB at 2 kHz: held below and above, halfway at 1.5 kHz
            AFCAnalyze.AFCMicInter(new double[] { 0, 10 }, new double[] { 1000, 2000 }, f, mic);
            Assert.Equal(new double[] { 0, 5, 10 }, mic);
            // Receiver 100 dB + coupler 5 - RETSPL 10 = 95 dB at 1 kHz, 110 + 5 - 5 = 110 at 2 kHz
            AFCAnalyze.AFCRcvrInter(new double[] { 100, 110 }, new double[] { 10, 5 }, new double[] { 5, 5 }, new double[] { 1000, 2000 }, f, rcvr);
            Assert.Equal(new double[] { 95, 102.5, 110 }, rcvr);

            AFCAnalyze.AFCGMCalc(feedback, mic, rcvr, margin);
            Assert.Equal(new double[] { 125, 127.5, 155 }, margin);
        }

        [Fact]
        public void ConvergenceAndFigureOfMerit()
        {
            double[] converged = new double[64], ringing = new double[64], conv = new double[8];
            converged[0] = 1.0;
            ringing[0] = 1.0;
            ringing[60] = 0.5;                      // a quarter of the energy left in the tail: 0.25 / 1.25 = 0.2

            Assert.Equal(1.0, AFCAnalyze.AFCChkConv(0.5, 0.06, new double[] { 1, 0, 1 }, converged, new double[64], conv));
            Assert.Equal(0.3, AFCAnalyze.AFCChkConv(0.5, 0.06, new double[] { 1, 0, 1 }, ringing, new double[64], conv), 10);   // 0.06 / 0.2
            Assert.Equal(0.2, conv[0], 10);
            // Paths that disagree: |p1 - p2|^2 / max energy = 0.25 / 1.25 = 0.2, within 0.5; tail 0.2 as above
            Assert.Equal(0.3, AFCAnalyze.AFCChkConv(0.5, 0.06, new double[] { 1, 1, 1 }, converged, ringing, conv), 10);
            Assert.Equal(0.2, conv[2], 10);
            Assert.Equal(0.0, AFCAnalyze.AFCChkConv(0.5, 0.06, new double[3], converged, converged, conv));   // never trained

            // Headroom over the maximum gain plus 6 dB: 40-20-6 = 14 and 30-20-6 = 4; no gain at 8 kHz
            double[] merits = new double[4];
            AFCAnalyze.AFCMeritCalc(6.0, new double[] { 40, 30, 99 }, new double[] { 20, 20, 0 }, new double[] { 1000, 2000, 8000 }, merits);
            Assert.Equal(new double[] { 9, 14, 4, 2000 }, merits);
        }
    }
}
