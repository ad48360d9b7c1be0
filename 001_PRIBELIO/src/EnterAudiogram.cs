/*
 * Lets the user pick an ear and a test, air or bone conduction with optional masking, and hands
 * that choice to the Audiogram page's manual entry. Start is disabled while Program.View reports a
 * manual entry still running, so entries never overlap. Start switches to the Audiogram tab,
 * begins the entry there and closes the dialog with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIBELIO
{
    /// <summary>
    /// Chooses the ear and the test for a manual audiogram entry, then starts it on the Audiogram
    /// tab, where the thresholds are clicked in and accepted or discarded.
    /// </summary>
    internal class EnterAudiogram : Form
    {
        /// <summary>
        /// Right ear and air conduction start checked, so Start always sends one ear and one test
        /// even if the user changes nothing.
        /// </summary>
        private readonly RadioButton rightEar = new RadioButton() { Text = "Right ear", Checked = true, AutoSize = true };
        private readonly RadioButton leftEar = new RadioButton() { Text = "Left ear", AutoSize = true };
        private readonly RadioButton airConduction = new RadioButton() { Text = "Air conduction", Checked = true, AutoSize = true };
        private readonly RadioButton boneConduction = new RadioButton() { Text = "Bone conduction", AutoSize = true };
        private readonly CheckBox masked = new CheckBox() { Text = "Masked", AutoSize = true };

        internal EnterAudiogram()
        {
            Text = Program.AppName + " - Enter Audiogram";
            Icon = Program.AppIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 190);

            // Ear and test buttons sit in separate group boxes because radio buttons are exclusive
            // per container; sharing one would let only one of the four be checked.
            GroupBox ear = new GroupBox() { Text = "Ear", Bounds = new Rectangle(12, 10, 130, 80) };
            rightEar.Location = new Point(12, 22);
            leftEar.Location = new Point(12, 48);
            ear.Controls.AddRange(new Control[] { rightEar, leftEar });
            GroupBox test = new GroupBox() { Text = "Test", Bounds = new Rectangle(154, 10, 134, 104) };
            airConduction.Location = new Point(12, 22);
            boneConduction.Location = new Point(12, 48);
            masked.Location = new Point(12, 74);
            test.Controls.AddRange(new Control[] { airConduction, boneConduction, masked });
            Label hint = new Label() { Text = "Click the thresholds on the Audiogram tab, then right click to Accept or Discard.", Bounds = new Rectangle(12, 118, 276, 30) };
            Button start = new Button() { Text = "Start", Bounds = new Rectangle(132, 154, 75, 26) };
            // Its DialogResult closes a modal dialog as Cancel without a handler, and CancelButton
            // also maps Escape to it.
            Button cancel = new Button() { Text = "Cancel", Bounds = new Rectangle(213, 154, 75, 26), DialogResult = DialogResult.Cancel };
            start.Click += new EventHandler(startButton_Click);
            Controls.AddRange(new Control[] { ear, test, hint, start, cancel });
            AcceptButton = start;
            CancelButton = cancel;

            // A running entry must be accepted or discarded before another starts.
            if (Program.View.manualEntryMode)
            {
                hint.Text = "A manual entry is in progress. Right click the audiogram to Accept or Discard it first.";
                start.Enabled = false;
            }
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            Program.View.SelectTab(TabType.Audiogram);
            // The page is found as the first control of the Audiogram tab, after that tab has been
            // selected.
            DrawablePage_Audiogram page = Program.View.GetTab(TabType.Audiogram).Controls[0] as DrawablePage_Audiogram;
            // Side 0 is left and 1 is right, as HearingAid numbers them; Masked applies to either
            // conduction test.
            page.BeginManualEntry(leftEar.Checked ? 0 : 1, boneConduction.Checked, masked.Checked);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
