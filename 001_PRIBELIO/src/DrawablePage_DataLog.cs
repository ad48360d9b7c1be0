/*
 * Paints each aid's data log in its own half of the page. Blocks gathers the nine log arrays in
 * the order of titles, PaintPage lays them out three by three, and DrawBlock draws each one as
 * bars with its maximum written underneath. An aid whose log is disabled, or whose every value is
 * zero, gets a No data log note instead.
 */
using System;
using System.Drawing;

namespace PRIBELIO
{
    /// <summary>
    /// Both aids' data logs as read by HearingAid.GetDataLog, the left aid in the left half and the
    /// right aid in the right half, each block of the log as a small bar chart scaled to its own
    /// largest value.
    /// </summary>
    internal class DrawablePage_DataLog : DrawablePage
    {
        /// <summary>
        /// These titles are paired by index with Blocks, so both lists must keep the same nine
        /// entries in the same order.
        /// </summary>
        private static readonly string[] titles =
        {
            "Preset Use", "ANF / CGA / WNR", "Bass, Treble, Volume", "Front Level", "Rear Level",
            "Usage", "Runtime", "Charging", "Boot Voltage"
        };

        private static double[][] Blocks(HearingAid a)
        {
            return new double[][]
            {
                a.dataLogPreset, a.dataLogAnfCgaWnr, a.dataLogBtv, a.dataLogFLevel, a.dataLogRLevel,
                a.dataLogUsage, a.dataLogRuntime, a.dataLogCharging, a.dataLogBootVoltage
            };
        }

        protected override void PaintPage(Graphics g)
        {
            float half = ClientSize.Width / 2f;
            for (int side = 0; side < 2; side++)
            {
                HearingAid hearingAid = Program.Doc.hearingAid[side];
                // Each half keeps a 10 px margin on both sides and starts 30 px down, below the
                // title line.
                RectangleF area = new RectangleF(side * half + 10, 30, half - 20, ClientSize.Height - 40);
                Color color = side == 0 ? CommonUI.Colors.ZBlue : CommonUI.Colors.ZRed;
                using (Font titleFont = new Font(Font, FontStyle.Bold))
                using (Brush brush = new SolidBrush(color))
                {
                    g.DrawString((side == 0 ? "Left: " : "Right: ") + hearingAid.Product.description, titleFont, brush, area.Left, 8);
                }
                double[][] blocks = Blocks(hearingAid);
                if (!hearingAid.dataLogEnabled || Array.TrueForAll(blocks, b => Array.TrueForAll(b, v => v == 0)))
                {
                    g.DrawString("No data log", Font, Brushes.Gray, area.Left, area.Top + 4);
                    continue;
                }
                float cellWidth = area.Width / 3f, cellHeight = area.Height / 3f;
                for (int i = 0; i < blocks.Length; i++)
                {
                    // There are three cells per row: block i goes to column i % 3 and row i / 3,
                    // so block 5 (Usage) lands in column 2 of the middle row.
                    RectangleF cell = new RectangleF(area.Left + (i % 3) * cellWidth, area.Top + (i / 3) * cellHeight, cellWidth - 8, cellHeight - 8);
                    DrawBlock(g, cell, titles[i], blocks[i], color);
                }
            }
        }

        private void DrawBlock(Graphics g, RectangleF cell, string title, double[] values, Color color)
        {
            g.DrawString(title, Font, Brushes.Black, cell.Left, cell.Top);
            RectangleF plot = new RectangleF(cell.Left, cell.Top + 16, cell.Width, cell.Height - 30);
            g.DrawRectangle(Pens.LightGray, plot.X, plot.Y, plot.Width, plot.Height);
            // Starting at zero keeps negative values from setting the scale, and such values are
            // also drawn with zero height.
            double max = 0;
            foreach (double v in values)
            {
                max = Math.Max(max, v);
            }
            float barWidth = plot.Width / values.Length;
            using (Pen pen = new Pen(color))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Each bar is scaled to the block's largest value. With values 2, 4 and 8 on a
                    // 60 px plot, the heights are 15, 30 and 60.
                    float height = max > 0 ? (float)(plot.Height * Math.Max(0, values[i]) / max) : 0f;
                    // Bars under one pixel high are not drawn, which includes every bar of a block
                    // whose values are all zero.
                    if (height >= 1f)
                    {
                        DrawSymbol.Bar(g, pen, new RectangleF(plot.Left + i * barWidth + 1, plot.Bottom - height, Math.Max(1f, barWidth - 2), height), 2);
                    }
                }
            }
            g.DrawString("max " + max.ToString("0.##"), Font, Brushes.Gray, cell.Left, plot.Bottom + 1);
        }
    }
}
