/*
 * Drives PRIBELIO.HearingAid through the calls the View makes, against the simulated aids AidBench
 * writes. OpenConnection detects an aid and reports lockout, a missing aid or a missing box.
 * ReadDataFromHearingAid, SendDataToHearingAid and VerifyHearingAidData each handle the data group
 * chosen by one flag position. SetSettings mutes and unmutes, and ChangeConfig changes product.
 * Each test starts with AidBench.Write, which replaces Program.Doc and selects the DSP box.
 * Dispose calls ZH.zClose(0) and sets Program.Programmer to -1.
 */
using System;
using System.Linq;
using PRIBELIO;
using WeldeTec;
using Xunit;
using HearingAid = PRIBELIO.HearingAid;

namespace EPI.Tests
{
    /// <summary>
    /// PRIBELIO.HearingAid as the View drives it (detect, read, send, mute, configuration
    /// change), against the simulated aids of the bench.
    /// </summary>
    [Collection("ZH")]
    public class HearingAidTests : IDisposable
    {
        public void Dispose()
        {
            ZH.zClose(0);
            // Undoes the DSP choice AidBench.Write makes, so the next test's programmer comes only
            // from its own setup.
            Program.Programmer = -1;
        }

        [Fact]
        public void DetectFindsBothAidsAndTellsWhatIsMissing()
        {
            AidBench.Write(true, true);
            bool lockout;
            HearingAid left = Program.Doc.hearingAid[0], right = Program.Doc.hearingAid[1];

            Assert.Equal(HearingAid.OpenStatus.OK, left.OpenConnection(true, out lockout));
            Assert.True(lockout);                                   // another aid than the empty document's
            Assert.Equal("TZ0001", left.serialNumber);
            Assert.NotEqual(ZH.NoProduct, left.Product);
            Assert.True(left.isValid && left.dataLogEnabled && left.settingsEnabled);
            // maxGain is sized from the detected product's default table plus one entry.
            Assert.Equal(left.Product.defaultMaxGain.Length + 1, left.maxGain.Length);
            Assert.Equal(HearingAid.OpenStatus.OK, right.OpenConnection(true, out lockout));
            Assert.Equal("AZ0002", right.serialNumber);
            Assert.Equal(HearingAid.OpenStatus.OK, left.OpenConnection(true, out lockout));
            Assert.False(lockout);                                  // the same aid again

            // No aid on the right: NoAid, and the document keeps what it had
            AidBench.Write(true, false);
            // Fetched again because AidBench.Write made a new document, and the earlier reference
            // still points at the old document's aid.
            right = Program.Doc.hearingAid[1];
            Assert.Equal(HearingAid.OpenStatus.NoAid, right.OpenConnection(true, out lockout));
            Assert.False(lockout);
            // The new document's right aid had NoProduct, so this shows that a failed detect
            // leaves it unchanged.
            Assert.Equal(ZH.NoProduct, right.Product);

            // The chosen programmer box is not attached
            AidBench.Write(true, true, "programmer.hipro = no");
            // Set after AidBench.Write, which selects the DSP box, so this value is the one
            // OpenConnection sees.
            Program.Programmer = 1;
            Assert.Equal(HearingAid.OpenStatus.ProgrammerBoxError, Program.Doc.hearingAid[0].OpenConnection(true, out lockout));
            Assert.Equal(ZH.NoProduct, Program.Doc.hearingAid[0].Product);
        }

        [Fact]
        public void SentDataIsVerifiedAndReadBackByAnotherSession()
        {
            AidBench.Write(true, false, "left.chipid = " + Environment.TickCount);   // a new aid, never trained
            bool lockout;
            HearingAid sent = Program.Doc.hearingAid[0];
            Assert.Equal(HearingAid.OpenStatus.OK, sent.OpenConnection(true, out lockout));
            Assert.True(sent.ReadDataFromHearingAid(false, false, true, false, 0));
            // False because this chip id has no training stored yet; the second session below
            // expects true once AFC has been sent.
            Assert.False(sent.isAFCTrgCurrent);
            for (int i = 0; i < 16; i++)
            {
                // Indices 4, 9 and 14 get Int32.MinValue as a marker, and the rest rise 10, 15, 20
                // and so on; the read-back compares the whole array, markers included.
                sent.ptaAudiogram[i] = (i % 5 == 4) ? Int32.MinValue : 10 + 5 * i;
            }
            Program.Doc.CalculateFittingData(0, true);
            sent.afcCoefficients[0][3] += 1 << 20;                  // a trained front path

            // Each call sets one of the first three flags, one group at a time, and the verifies
            // below follow the same order.
            Assert.True(sent.SendDataToHearingAid(true, false, false, false, 0));
            Assert.True(sent.SendDataToHearingAid(false, true, false, false, 0));
            Assert.True(sent.SendDataToHearingAid(false, false, true, false, 0));
            // Sending marks the visit changed, replacing the NO_CHANGE value AidBench.Write set.
            Assert.Equal(ReturnCode.PRIBELIO_DATA_TO_SAVE, Program.m_exitValue);
            Assert.True(sent.VerifyHearingAidData(true, false, false, 0));
            Assert.True(sent.VerifyHearingAidData(false, true, false, 0));
            Assert.True(sent.VerifyHearingAidData(false, false, true, 0));

            // A new session on the same aid reads it all back
            HearingAid read = new HearingAid(ZH.NoProduct, 0);
            Assert.Equal(HearingAid.OpenStatus.OK, read.OpenConnection(true, out lockout));
            Assert.True(read.ReadDataFromHearingAid(true, false, false, false, 0));
            Assert.Equal(sent.ptaAudiogram, read.ptaAudiogram);
            Assert.True(read.ReadDataFromHearingAid(false, true, false, false, 0));
            Assert.Equal(sent.fitData.FW_ORT, read.fitData.FW_ORT);
            Assert.Equal(sent.fitData.FW_IST, read.fitData.FW_IST);
            Assert.True(read.ReadDataFromHearingAid(false, false, true, false, 0));
            Assert.Equal(sent.afcCoefficients[0], read.afcCoefficients[0]);
            // Current here, unlike on sent before its send, because the altered coefficients were
            // written to the aid.
            Assert.True(read.isAFCTrgCurrent);
            Assert.True(read.afcTrainingResults[0] > 0);
            Assert.True(read.GetDataLog());
            Assert.True(read.GetSettings());

            // The first session's AFC no longer matches the aid: verify fails
            read.afcCoefficients[0][3] += 1 << 20;
            Assert.True(read.SendDataToHearingAid(false, false, true, false, 0));
            // Reopened before verifying; lockout stays false because it is the same aid.
            Assert.Equal(HearingAid.OpenStatus.OK, sent.OpenConnection(false, out lockout));
            Assert.False(lockout);
            // Verify compares sent's coefficients with the aid's, which now carry read's extra 1
            // << 20 on top.
            Assert.False(sent.VerifyHearingAidData(false, false, true, 0));

            // Sending the product's defaults: the training is no longer current
            for (int path = 0; path < 3; path++)
            {
                sent.defaultAFCCoefficients[path].CopyTo(sent.afcCoefficients[path], 0);
            }
            // Set true first, so the assertion after the send shows that sending the defaults is
            // what clears it.
            sent.isAFCTrgCurrent = true;
            Assert.True(sent.SendDataToHearingAid(false, false, true, false, 0));
            Assert.False(sent.isAFCTrgCurrent);
        }

        [Fact]
        public void MuteAndUnmuteReachTheAid()
        {
            AidBench.Write(true, true);
            bool lockout;
            HearingAid right = Program.Doc.hearingAid[1];
            Assert.False(right.SetSettings("Mute", right.settings));   // not opened yet

            Assert.Equal(HearingAid.OpenStatus.OK, right.OpenConnection(true, out lockout));
            Assert.True(right.SetSettings("Mute", right.settings));
            // Measured through a separate session, so the level comes from the aid rather than
            // from this object's state.
            double muted = InputLevel(1);
            // Reopened before the unmute, after InputLevel opened a session of its own on this
            // side.
            Assert.Equal(HearingAid.OpenStatus.OK, right.OpenConnection(true, out lockout));
            Assert.True(right.SetSettings("Unmute", right.settings));
            Assert.True(InputLevel(1) > muted);
        }

        [Fact]
        public void TipLinkAndProductChange()
        {
            // Tip values map 1 to FOAM, 0 and 3 both to OPEN, 2 to CLOSED and -1 to NONE; by name
            // OPEN returns 0 only, so the tip mapping is not one to one.
            Assert.Equal(new[] { "NONE", "FOAM", "OPEN", "CLOSED", "OPEN" }, new[] { -1, 1, 0, 2, 3 }.Select(HearingAid.GetTipByValue));
            Assert.Equal(new[] { "NONE", "STD", "PWR" }, new[] { -1, 0, 1 }.Select(HearingAid.GetLinkByValue));
            Assert.Equal(new[] { -1, 1, 0, 2 }, new[] { "NONE", "FOAM", "OPEN", "CLOSED" }.Select(HearingAid.GetTipByName));
            Assert.Equal(new[] { -1, 0, 1 }, new[] { "NONE", "STD", "PWR" }.Select(HearingAid.GetLinkByName));

            AidBench.Write(false, false);
            HearingAid aid = Program.Doc.hearingAid[0];
            // The first supported product with 32 fitting channels, so the fit data and the View
            // model can both be checked for 32 bands.
            haProduct product = Products.PRIBELIO_ProductList.First(p => p != ZH.NoProduct && p.isSupported && p.numChannelsForFitting == 32);
            // Runs with no aid on the bench: the configuration change alone sets product, tip,
            // link, tip gain table and AFC defaults.
            aid.ChangeConfig(product, HALink.PWR, HATip.OPEN, true);

            Assert.Equal(product, aid.Product);
            Assert.Equal(HATip.OPEN, aid.tip);
            Assert.Equal(HALink.PWR, aid.link);
            Assert.Equal(product.tipGainDeltaFromFoam[HATip.OPEN][0], aid.tipGainDeltaFromFoamTable[0]);
            // Only the first 64 of the product's path-0 defaults are compared, and the sequences
            // must match in length, so the aid holds 64 for that path.
            Assert.Equal(product.defaultAFC[0][0].Take(64), aid.afcCoefficients[0]);
            Assert.Equal(32, aid.fitData.numBands);                  // fitted for the product
            Assert.Equal(32, Program.Doc.hearingAidModel[0].DisplayFreqs.Length);
        }

        /// <summary>
        /// The input level the aid's diagnostics report (lower while muted), through a session of
        /// its own.
        /// </summary>
        private static double InputLevel(int side)
        {
            // The session is opened on the DSP box that AidBench selects.
            int handle = ZH.zOpen(side, new int[2], AidBench.DSP);
            double[] diag = new double[3];
            ZH.zGetDiagnostics(handle, diag);
            // Only the first entry is compared before and after the unmute; the other two are not
            // read.
            return diag[0];
        }
    }
}
