using System;
using WeldeTec;

namespace PRIBELIO
{
    /// <summary>
    /// Display model of one aid's fitting curves. The display points are the fitting bands (at
    /// DisplayFreqs); the adjustment channels are the product's channels, each covering a range
    /// of bands. Per point the input/output curve has its knee at (IRT, Ort) and saturates at
    /// (IST, Ost): Ost = Ort + (IST - IRT) / compression ratio. Curves have one row per fitting;
    /// EPI holds one, row 0.
    /// </summary>
    public class HearingAidModel
    {
        public double[] DisplayFreqs { get; private set; }
        public int DisplayPointChannels { get; private set; }

        public double[][] Ort { get; private set; }
        public double[][] Ost { get; private set; }

        private int[][] channelPoints;

        public HearingAidModel(HearingAid hearingAid)
        {
            Update(hearingAid);
        }

        /// <summary>
        /// Rebuilds the curves from the aid's fitting and product.
        /// </summary>
        public void Update(HearingAid hearingAid)
        {
            ValtarenFitting.FitData fit = hearingAid.fitData;
            BandToChannelMap map = hearingAid.Product.bandToChannelMapping;
            int points = fit.numBands;

            DisplayFreqs = new double[points];
            Array.Copy(fit.Freqs, DisplayFreqs, points);
            Ort = new double[][] { new double[points] };
            Ost = new double[][] { new double[points] };

            for (int p = 0; p < points; p++)
            {
                double ratio = (fit.CompRatio[p] > 0.0) ? fit.CompRatio[p] : 1.0;
                Ort[0][p] = fit.IRT[p] + fit.Gain[p];
                Ost[0][p] = Ort[0][p] + (fit.IST[p] - fit.IRT[p]) / ratio;
            }

            // Without a band map that matches the fitting, each point is its own channel
            if (map != null && map.numBands == points)
            {
                DisplayPointChannels = map.numChannels;
                channelPoints = new int[map.numChannels][];
                for (int c = 0; c < map.numChannels; c++)
                {
                    int first = map.AllExceptIRTBandsFromTo[0][c];
                    int last = map.AllExceptIRTBandsFromTo[1][c];
                    channelPoints[c] = new int[Math.Max(0, last - first + 1)];
                    for (int p = first; p <= last; p++)
                    {
                        channelPoints[c][p - first] = p;
                    }
                }
            }
            else
            {
                DisplayPointChannels = points;
                channelPoints = new int[points][];
                for (int p = 0; p < points; p++)
                {
                    channelPoints[p] = new int[] { p };
                }
            }
        }

        /// <summary>
        /// The display points that one adjustment channel covers.
        /// </summary>
        public int[] DisplayPtsToAdjRange(int channel)
        {
            return channelPoints[channel];
        }
    }
}
