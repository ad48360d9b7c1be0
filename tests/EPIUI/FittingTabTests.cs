using System;
using System.Reflection;
using System.Windows.Forms;
using PRIBELIO;
using Xunit;

namespace EPI.Tests
{
    /// <summary>
    /// The Fitting tab of the View that EPI's start builds, after Read Data on the simulated bench
    /// (a TREZIO32 on the left).
    /// </summary>
    [Collection("ZH")]
    public class FittingTabTests : IDisposable
    {
        public FittingTabTests()
        {
            AidBench.Write(true, false);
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
            HearingAid read = Program.Doc.hearingAid[0];
            Assert.Equal(new HearingAidModel(read).Ort[0], Program.Doc.hearingAidModel[0].Ort[0]);
        }

        // In fitting mode the focus sits on the page's buttons; Up still raises the selected band.
        [Fact]
        public void FittingKeysReachThePageFromItsButtons()
        {
            DrawablePage_Fitting left = (DrawablePage_Fitting)((DrawablePage_SplitContainer)Program.View.Controls.Find("fittingPanel", true)[0]).LeftPage;
            left.SetFittingMode(true);
            double before = Program.Doc.hearingAidModel[0].Ort[0][0];
            Control button = (Control)typeof(DrawablePage_Fitting).GetField("fitButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(left);
            Message keyDown = Message.Create(IntPtr.Zero, 0x100, (IntPtr)Keys.Up, IntPtr.Zero);   // WM_KEYDOWN
            button.PreProcessMessage(ref keyDown);
            Assert.Equal(before + 1, Program.Doc.hearingAidModel[0].Ort[0][0]);
        }
    }
}
