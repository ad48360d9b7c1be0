/*
 * Holds a channel count, a band count, two two-row band index tables and a list of band center
 * frequencies. The constructor copies every array, so later edits to the caller's arrays do not
 * change the map.
 */
using System;

namespace WeldeTec
{
    public class BandToChannelMap
    {
        public int numChannels;
        public int numBands;
        public int[][] IRTBandsFromTo;
        public int[][] AllExceptIRTBandsFromTo;
        public int[] bandCenterFreqs;
        
        public BandToChannelMap(int numC,
                                int numB,
                                int[][] bIRTInd,
                                int[][] bAllExceptIRTInd,
                                int[] centerFreqs)
        {
            numChannels = numC;
            numBands = numB;

            IRTBandsFromTo = new int[2][];
            // Only rows 0 and 1 of each index table are read. A source with fewer than two rows
            // throws, and any rows after the second are dropped.
            for (int i = 0; i < 2; ++i)
            {
                IRTBandsFromTo[i] = new int[bIRTInd[i].Length];
                Array.Copy(bIRTInd[i], IRTBandsFromTo[i], bIRTInd[i].Length);
            }

            AllExceptIRTBandsFromTo = new int[2][];
            for (int i = 0; i < 2; ++i)
            {
                AllExceptIRTBandsFromTo[i] = new int[bAllExceptIRTInd[i].Length];
                Array.Copy(bAllExceptIRTInd[i], AllExceptIRTBandsFromTo[i], bAllExceptIRTInd[i].Length);
            }

            bandCenterFreqs = new int[centerFreqs.Length];
            Array.Copy(centerFreqs, bandCenterFreqs, centerFreqs.Length);
        }
    }
}
