/*
 * Shows a read-only table comparing the two hearing aids. The constructor fills a three-column
 * ListView from Rows, which formats each property of Program.Doc.hearingAid entries 0 and 1
 * through a matching list of lambdas. The Close button carries DialogResult.OK and is both the
 * accept and the cancel button, so Enter and Esc close the dialog too.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIBELIO
{
    /// <summary>
    /// Lists what was detected about each hearing aid, left and right side by side.
    /// </summary>
    internal class DiagnosticsForm : Form
    {
        internal DiagnosticsForm()
        {
            Text = Program.AppName + " - Diagnostics";
            Icon = Program.AppIcon;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(480, 360);

            ListView list = new ListView() { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true, GridLines = true };
            list.Columns.Add("", 160);
            list.Columns.Add("Left", 150);
            list.Columns.Add("Right", 150);
            foreach (string[] row in Rows())
            {
                list.Items.Add(new ListViewItem(row));
            }
            Button close = new Button() { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // The list is added before the button because docking starts from the last-added
            // control: the button takes the bottom strip first and the list fills what is left.
            Controls.Add(list);
            Controls.Add(close);
            AcceptButton = close;
            CancelButton = close;
        }

        /// <summary>
        /// One row per property: its name and the left and right values. The battery is read from
        /// each aid that is open.
        /// </summary>
        private static string[][] Rows()
        {
            // The test runs before any value below is formatted, so the Battery row is read after
            // it; an aid whose handle is zero or below is left as it was.
            foreach (HearingAid a in Program.Doc.hearingAid)
            {
                if (a.handle > 0)
                {
                    WeldeTec.ZH.zTestBatteryVoltage(a.handle);
                }
            }
            // Each lambda pairs by index with the names array below, and both must keep the same
            // order and length, since the loop walks names and calls values[i].
            Func<HearingAid, string>[] values =
            {
                a => a.isValid ? "Yes" : "No",
                a => a.Product.description,
                a => a.serialNumber,
                a => a.calibrationDate,
                a => a.chipType.ToString(),
                a => a.chipID.ToString("X"),
                a => a.batteryVoltage.ToString("0.00") + " V" + (a.batteryVoltageSafe ? "" : " (low)"),
                a => HearingAid.GetTipByValue(a.tip),
                a => HearingAid.GetLinkByValue(a.link),
                a => a.dataLogEnabled ? "Yes" : "No",
                a => a.settingsEnabled ? "Yes" : "No"
            };
            string[] names = { "Detected", "Product", "Serial Number", "Calibration Date", "Chip Type", "Chip ID", "Battery", "Tip", "Link", "Data Log", "Settings" };
            string[][] rows = new string[names.Length][];
            for (int i = 0; i < names.Length; i++)
            {
                // Columns are the name, then the left aid at index 0 and the right aid at index 1,
                // matching the headers.
                rows[i] = new string[] { names[i], values[i](Program.Doc.hearingAid[0]), values[i](Program.Doc.hearingAid[1]) };
            }
            return rows;
        }
    }
}
