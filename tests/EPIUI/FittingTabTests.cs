using System;
using System.Reflection;
using System.Windows.Forms;
using PRIBELIO;
using Xunit;

namespace EPI.Tests
{
    /// <summary>
    /// The Fitting tab of the View that EPI's start builds, after Read Data on the simulated bench
    /// (a TREZIO32 on the left unless a test puts another aid there).
    /// </summary>
    [Collection("ZH")]
    public class FittingTabTests : IDisposable
    {
        private static void StartAndRead(params string[] left)
        {
            AidBench.Write(true, false, left);
            Assert.Equal(-1, Program.Start(new string[0]));
            typeof(PRIBELIOView).GetMethod("readDataFromHearingAidsToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Program.View, new object[] { null, EventArgs.Empty });
        }

        public void Dispose()
        {
            EPICoreTests.DisposeView();
        }

        // The page shows the fitting read from the aid, not the prescription computed on the way.
        [Fact]
        public void ReadDataShowsTheAidsFitting()
        {
            StartAndRead();
            HearingAid read = Program.Doc.hearingAid[0];
            Assert.Equal(new HearingAidModel(read).Ort[0], Program.Doc.hearingAidModel[0].Ort[0]);
        }

        // In fitting mode the focus sits on the page's buttons; Up still raises the selected band.
        [Fact]
        public void FittingKeysReachThePageFromItsButtons()
        {
            StartAndRead();
            DrawablePage_Fitting left = LeftPage();
            left.SetFittingMode(true);
            double before = Program.Doc.hearingAidModel[0].Ort[0][0];
            Press(left, Keys.Up);
            Assert.Equal(before + 1, Program.Doc.hearingAidModel[0].Ort[0][0]);
        }

        // The AFC analysis brings every band of a 4-channel fitting within the gain limits
        [Fact]
        public void AfcAnalysisLimitsEveryBandOfAFourChannelProduct()
        {
            StartAndRead("left.hw = 10", "left.fw = 3120");
            HearingAid ha = Program.Doc.hearingAid[0];
            for (int b = 0; b < 16; b++)
                ha.fitData.Gain[b] = 100;
            ha.isAFCTrgCurrent = true;
            Program.View.CalculateGainMarginAndFigureOfMerit(0);
            for (int b = 0; b < 16; b++)
                Assert.True(ha.fitData.Gain[b] <= ha.maxGain[b] - ha.tipGainDeltaFromFoamTable[b], "band " + b);
        }

        // Shift+Up moves the selected channel's kneepoint, only with the Adjust Kneepoints preference
        [Fact]
        public void ShiftUpMovesTheKneepointWithTheAdjustKneepointsPreference()
        {
            StartAndRead();
            DrawablePage_Fitting left = LeftPage();
            left.SetFittingMode(true);
            WeldeTec.ValtarenFitting.FitData fit = Program.Doc.hearingAid[0].fitData;
            double irt = fit.IRT[0];
            Press(left, Keys.Shift | Keys.Up);
            Assert.Equal(irt, fit.IRT[0]);
            Program.View.UserPreferences.AdjustKneepoints = true;
            Press(left, Keys.Shift | Keys.Up);
            Assert.Equal(irt + 1, fit.IRT[0]);
        }

        // A RIAZO4 fits its 16 bands in 4 channels: a channel's step moves its 4 bands, and a
        // recalculation that keeps the fitting (another product of that kind) keeps the step.
        [Fact]
        public void AFourChannelProductIsAdjustedByChannel()
        {
            StartAndRead("left.hw = 10", "left.fw = 3120");
            DrawablePage_Fitting left = LeftPage();
            left.SetFittingMode(true);
            double[] before = (double[])Program.Doc.hearingAidModel[0].Ort[0].Clone();
            Press(left, Keys.Right, Keys.Right, Keys.Up);
            Program.Doc.CalculateFittingData(0, false);
            double[] after = Program.Doc.hearingAidModel[0].Ort[0];
            for (int b = 0; b < 16; b++)
                Assert.Equal(before[b] + (b / 4 == 2 ? 1 : 0), after[b], 6);
        }

        // The keys go to the page's Fitting Mode button, which holds the focus in fitting mode
        private static void Press(DrawablePage_Fitting page, params Keys[] keys)
        {
            Control button = (Control)typeof(DrawablePage_Fitting).GetField("fitButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            foreach (Keys key in keys)
            {
                Message keyDown = Message.Create(IntPtr.Zero, 0x100, (IntPtr)key, IntPtr.Zero);   // WM_KEYDOWN
                button.PreProcessMessage(ref keyDown);
            }
        }

        private static DrawablePage_Fitting LeftPage()
        {
            return (DrawablePage_Fitting)((DrawablePage_SplitContainer)Program.View.Controls.Find("fittingPanel", true)[0]).LeftPage;
        }
    }
}
