/*
 * Draws the audiogram on a log-frequency, dB HL grid and lets the user enter thresholds with the
 * mouse. BeginManualEntry clones one document row into entryValues and entryTypes. OnMouseClick
 * maps a click to the nearest frequency and a 5 dB level and passes it to EnterPoint, and
 * PaintPage draws the working copy in place of that row. EndManualEntry then copies the row back
 * or drops it. The static DrawRow is shared with the fitting page, which passes its own mapping
 * from index and level to a point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;

namespace PRIBELIO
{
    /// <summary>
    /// Shows both ears' audiograms from Program.Doc.medRx, air conduction joined by lines and bone
    /// conduction as single symbols. Manual entry, started from EnterAudiogram, edits one row (one
    /// ear, air or bone) in a working copy: a left click sets the threshold at the nearest
    /// frequency, a second click on the same point marks it as no response and a third clears it.
    /// The right-click menu accepts the copy into the document or discards it.
    /// </summary>
    internal class DrawablePage_Audiogram : DrawablePage
    {
        /// <summary>
        /// A row index is used directly as an index into this array; at in PaintPage returns null
        /// past its end, so longer rows are not drawn beyond 8 kHz.
        /// </summary>
        internal static readonly int[] Frequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        /// <summary>
        /// The chart runs from -10 dB HL at the top to 120 at the bottom, and clicks and drawn
        /// points are clamped to this range.
        /// </summary>
        private const int MinLevel = -10;
        private const int MaxLevel = 120;

        private readonly ContextMenuStrip entryMenu = new ContextMenuStrip();
        private int entrySide;
        private bool entryBone;
        private bool entryMasked;
        /// <summary>
        /// These are null outside manual entry. A row keeps its values and type codes in parallel,
        /// and a value of Int32.MinValue or an empty code means there is no point.
        /// </summary>
        private int[] entryValues;
        private string[] entryTypes;

        internal DrawablePage_Audiogram()
        {
            // The menu is attached only while an entry is in progress, so a right click does
            // nothing at other times.
            entryMenu.Items.Add("Accept", null, (s, e) => EndManualEntry(true));
            entryMenu.Items.Add("Discard", null, (s, e) => EndManualEntry(false));
        }

        internal bool InManualEntry { get { return entryValues != null; } }

        /// <summary>
        /// Starts editing one row of one ear; new points get the masked or unmasked code.
        /// </summary>
        internal void BeginManualEntry(int side, bool bone, bool masked)
        {
            PRIBELIODoc.MedRxData medRx = Program.Doc.medRx[side];
            entrySide = side;
            entryBone = bone;
            entryMasked = masked;
            // Because the rows are cloned, Discard only has to drop the arrays, and the document
            // row stays untouched until Accept.
            entryValues = (int[])(bone ? medRx.nBoneCondData_11inc125 : medRx.naAirConductionData_11s125).Clone();
            entryTypes = (string[])(bone ? medRx.sBoneCondDataType_11inc125 : medRx.saAirConductionDataType_11s125).Clone();
            ContextMenuStrip = entryMenu;
            // The view flag is set here and cleared in EndManualEntry, so the two must stay
            // paired.
            Program.View.manualEntryMode = true;
            Focus();
            Invalidate();
        }

        /// <summary>
        /// Sets the point at a frequency index: a new level is stored with the entry code, the
        /// same level again turns the code into its no-response form, and once more clears it.
        /// </summary>
        internal void EnterPoint(int index, int level)
        {
            string code = entryMasked ? "M" : "U";
            // Example: an empty point clicked at 40 becomes 40 with code "U" (or "M"). Clicked at
            // 40 again it becomes "UN", and a third time it is cleared. A click at another level
            // at any step starts over with the plain code.
            if (entryValues[index] != level || string.IsNullOrEmpty(entryTypes[index]))
            {
                entryValues[index] = level;
                entryTypes[index] = code;
            }
            else if (!entryTypes[index].EndsWith("N"))
            {
                entryTypes[index] = entryTypes[index] + "N";
            }
            else
            {
                // Int32.MinValue is the empty marker that DrawRow skips.
                entryValues[index] = Int32.MinValue;
                entryTypes[index] = "";
            }
            Invalidate();
        }

        private void EndManualEntry(bool accept)
        {
            if (accept)
            {
                PRIBELIODoc.MedRxData medRx = Program.Doc.medRx[entrySide];
                // The copy goes into the document's existing arrays in place rather than replacing
                // them; the audiogram date is then stamped in the current culture's short date
                // form.
                Array.Copy(entryValues, entryBone ? medRx.nBoneCondData_11inc125 : medRx.naAirConductionData_11s125, entryValues.Length);
                Array.Copy(entryTypes, entryBone ? medRx.sBoneCondDataType_11inc125 : medRx.saAirConductionDataType_11s125, entryTypes.Length);
                Program.Doc.fileData.sAudiogramDate = DateTime.Now.ToString("d");
                Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
                // The prescription follows the new thresholds.
                Program.Doc.CalculateFittingData(entrySide, true);
            }
            // Clearing entryValues ends InManualEntry, so painting returns to the document rows
            // and clicks are ignored again.
            entryValues = null;
            entryTypes = null;
            ContextMenuStrip = null;
            Program.View.manualEntryMode = false;
            Invalidate();
        }

        private RectangleF Chart
        {
            get { return ChartArea(ClientRectangle, 50, 40); }
        }

        private static float FrequencyX(RectangleF chart, int index)
        {
            // The axis is a log scale from 125 Hz to 8 kHz. For example, 1 kHz gives
            // log(8)/log(64) = 0.5, so it sits at the middle of the chart width.
            double span = Math.Log(Frequencies[Frequencies.Length - 1] / (double)Frequencies[0]);
            return chart.Left + (float)(chart.Width * Math.Log(Frequencies[index] / (double)Frequencies[0]) / span);
        }

        private static float LevelY(RectangleF chart, int level)
        {
            // The level axis is linear with -10 at the top: level 55 gives 65/130 = 0.5, which is
            // the middle of the height.
            return chart.Top + chart.Height * (level - MinLevel) / (MaxLevel - MinLevel);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            RectangleF chart = Chart;
            // Clicks up to 5 px above or below the chart still count. The horizontal position is
            // never rejected; it only picks the nearest frequency.
            if (!InManualEntry || e.Button != MouseButtons.Left || e.Y < chart.Top - 5 || e.Y > chart.Bottom + 5)
            {
                return;
            }
            int nearest = 0;
            for (int i = 1; i < Frequencies.Length; i++)
            {
                if (Math.Abs(FrequencyX(chart, i) - e.X) < Math.Abs(FrequencyX(chart, nearest) - e.X))
                {
                    nearest = i;
                }
            }
            // This is the inverse of LevelY, rounded to 5 dB steps. A click at 0.52 of the height
            // gives -10 + 67.6 = 57.6, and 57.6/5 = 11.52 rounds to 12, which gives 60.
            int level = (int)Math.Round((MinLevel + (e.Y - chart.Top) * (MaxLevel - MinLevel) / chart.Height) / 5.0) * 5;
            EnterPoint(nearest, Math.Max(MinLevel, Math.Min(MaxLevel, level)));
        }

        protected override void PaintPage(Graphics g)
        {
            RectangleF chart = Chart;
            float onePercentXSize = chart.Width / 100f;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            using (Pen grid = new Pen(Color.LightGray))
            using (Font font = new Font(Font.FontFamily, 8f))
            {
                // Grid lines are drawn every 10 dB, fourteen in all from -10 to 120.
                for (int level = MinLevel; level <= MaxLevel; level += 10)
                {
                    float y = LevelY(chart, level);
                    g.DrawLine(grid, chart.Left, y, chart.Right, y);
                    g.DrawString(level.ToString(), font, Brushes.Black, chart.Left - 30, y - 6);
                }
                for (int i = 0; i < Frequencies.Length; i++)
                {
                    float x = FrequencyX(chart, i);
                    g.DrawLine(grid, x, chart.Top, x, chart.Bottom);
                    // Frequencies of 1000 Hz and above are labelled in kHz, so 1500 shows as 1.5k.
                    g.DrawString(Frequencies[i] < 1000 ? Frequencies[i].ToString() : (Frequencies[i] / 1000.0) + "k", font, Brushes.Black, x - 10, chart.Bottom + 4);
                }
                g.DrawRectangle(Pens.Black, chart.X, chart.Y, chart.Width, chart.Height);
                g.DrawString("Frequency (Hz)", font, Brushes.Black, chart.Left + chart.Width / 2 - 35, chart.Bottom + 18);
                g.DrawString("dB HL", font, Brushes.Black, chart.Left - 40, chart.Top - 18);

                string title = "Audiogram";
                if (InManualEntry)
                {
                    title = "Manual entry: " + (entrySide == 0 ? "Left" : "Right") + " ear, " + (entryBone ? "bone" : "air") +
                        " conduction. Click to set a threshold; right click to Accept or Discard changes.";
                }
                using (Font titleFont = new Font(Font.FontFamily, 10f, FontStyle.Bold))
                {
                    g.DrawString(title, titleFont, Brushes.Black, chart.Left, 10);
                }
            }

            for (int side = 0; side < 2; side++)
            {
                PRIBELIODoc.MedRxData medRx = Program.Doc.medRx[side];
                bool editAir = InManualEntry && entrySide == side && !entryBone;
                bool editBone = InManualEntry && entrySide == side && entryBone;
                // Returns null for an index past the frequency table, and clamps levels to the
                // chart so that out-of-range thresholds sit on its edge.
                Func<int, int, PointF?> at = (i, level) => i < Frequencies.Length ? new PointF(FrequencyX(chart, i), LevelY(chart, Math.Max(MinLevel, Math.Min(MaxLevel, level)))) : (PointF?)null;
                // During entry only the edited row comes from the working copy; the other three
                // rows still come from the document.
                DrawRow(g, side, false, editAir ? entryValues : medRx.naAirConductionData_11s125, editAir ? entryTypes : medRx.saAirConductionDataType_11s125, onePercentXSize, at);
                DrawRow(g, side, true, editBone ? entryValues : medRx.nBoneCondData_11inc125, editBone ? entryTypes : medRx.sBoneCondDataType_11inc125, onePercentXSize, at);
            }
        }

        /// <summary>
        /// Draws one row of thresholds at the points that at gives for index and level (none: not
        /// drawn); air conduction points that both respond are joined. Values of Int32.MinValue
        /// are empty.
        /// </summary>
        internal static void DrawRow(Graphics g, int side, bool bone, int[] values, string[] types, float onePercentXSize, Func<int, int, PointF?> at)
        {
            if (values == null || types == null)
            {
                return;
            }
            Side ear = side == 0 ? Side.Left : Side.Right;
            PointF? previous = null;
            using (Pen line = new Pen(side == 0 ? Colors.ZBlue : Colors.ZRed, 1.5f))
            {
                // The loop walks the shorter of the two arrays, so a length mismatch drops the
                // extra entries.
                for (int i = 0; i < Math.Min(values.Length, types.Length); i++)
                {
                    PointF? located = (values[i] == Int32.MinValue || string.IsNullOrEmpty(types[i])) ? null : at(i, values[i]);
                    if (!located.HasValue)
                    {
                        // An empty or unplaced point breaks the air line, so no segment bridges a
                        // gap.
                        previous = null;
                        continue;
                    }
                    PointF point = located.Value;
                    if (bone)
                    {
                        DrawSymbol.BoneConduction(g, point, types[i], ear, onePercentXSize);
                        continue;
                    }
                    // A no-response point (a code ending in N) gets no line leading to it and
                    // clears previous, so it is not joined to the next point either. Example:
                    // codes U, UN, U draw three symbols and no lines.
                    if (previous.HasValue && !types[i].EndsWith("N"))
                    {
                        g.DrawLine(line, previous.Value, point);
                    }
                    DrawSymbol.AirConduction(g, point, types[i], ear, onePercentXSize);
                    previous = types[i].EndsWith("N") ? (PointF?)null : point;
                }
            }
        }
    }
}
