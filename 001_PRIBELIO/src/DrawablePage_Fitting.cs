using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using CommonUI;

namespace PRIBELIO
{
    /// <summary>
    /// One side's fitting: the output curves of Program.Doc.hearingAidModel[side] (Ort rows and
    /// Ost) over the display points, with a marker per display channel; the Fitting preferences
    /// add the gain curve, the audiogram and the product's fit range in dB SPL, and the
    /// compression and expansion ratios. In fitting mode the Up and
    /// Down keys move the selected channel's ORT by 1 dB, with the Adjust Kneepoints preference
    /// Shift+Up and Shift+Down its compression kneepoint (IRT), Left and Right select a channel
    /// and Tab hands the focus to the other side. The view wires the events of the two sides to each
    /// other; a handler never raises the event it answers, so nothing echoes back and forth.
    /// </summary>
    internal class DrawablePage_Fitting : DrawablePage
    {
        private readonly CheckBox fitButton = new CheckBox();
        private readonly CheckBox gangButton = new CheckBox();
        private readonly Button expandButton = new Button();
        private readonly Button sendButton = new Button();
        private int selectedChannel;

        internal event SideEventHandler Expand;
        internal event SideEventHandler SwitchFocus;
        internal event SideEventHandler MasterChanged;
        internal event GangAdjustEventHandler GangAdjust;
        internal event FittingModeChangeEventHandler FittingModeChange;
        internal event EventHandler SendFitting;

        internal DrawablePage_Fitting(int side) : base(side)
        {
            Master = (side == 0);
            FlowLayoutPanel bar = new FlowLayoutPanel() { Dock = DockStyle.Top, Height = 32, FlowDirection = side == 0 ? FlowDirection.LeftToRight : FlowDirection.RightToLeft };
            fitButton.Appearance = Appearance.Button;
            fitButton.Text = "Fitting Mode";
            fitButton.AutoSize = true;
            fitButton.Click += (s, e) => fitButton_Click();
            gangButton.Appearance = Appearance.Button;
            gangButton.Text = "Gang";
            gangButton.AutoSize = true;
            expandButton.Text = side == 0 ? "Expand >>" : "<< Expand";
            expandButton.AutoSize = true;
            expandButton.Click += (s, e) => { if (Expand != null) Expand(this, new SideEventArgs(this.side)); };
            sendButton.Text = "Send Fitting";
            sendButton.AutoSize = true;
            sendButton.Enabled = false;
            sendButton.Click += (s, e) => sendButton_Click();
            bar.Controls.AddRange(new Control[] { fitButton, gangButton, sendButton, expandButton });
            Controls.Add(bar);
            TabStop = true;
        }

        internal bool SideFittingMode { get; private set; }

        /// <summary>
        /// Adjustments and sends made on this side are repeated on the other side.
        /// </summary>
        internal bool Ganged
        {
            get { return gangButton.Checked; }
            set { gangButton.Checked = value; }
        }

        internal int SelectedChannel { get { return selectedChannel; } }

        /// <summary>
        /// Enters or leaves fitting mode and tells the listeners. Setting the mode it already has
        /// does nothing, which ends any echo between the sides.
        /// </summary>
        internal void SetFittingMode(bool inFittingMode)
        {
            if (SideFittingMode == inFittingMode)
            {
                return;
            }
            SideFittingMode = inFittingMode;
            fitButton.Checked = inFittingMode;
            sendButton.Enabled = inFittingMode;
            Invalidate();
            if (FittingModeChange != null)
            {
                FittingModeChange(this, new FittingModeChangeEventArgs(inFittingMode));
            }
        }

        /// <summary>
        /// The other side changed fitting mode; a ganged side follows it.
        /// </summary>
        internal void FittingChanged(object sender, FittingModeChangeEventArgs e)
        {
            if (Ganged)
            {
                SetFittingMode(e.InFittingMode);
            }
            Invalidate();
        }

        /// <summary>
        /// The other side became master, so this side no longer is.
        /// </summary>
        internal void OnMasterChanged(object sender, SideEventArgs e)
        {
            if (e.Side != side && Master)
            {
                Master = false;
                Invalidate();
            }
        }

        /// <summary>
        /// Repeats an adjustment made on the other, ganged side; it is not passed on again.
        /// </summary>
        internal void GangAdjustReceive(object sender, GangAdjustEventArgs e)
        {
            if (SideFittingMode)
            {
                ApplyAdjustment(e.Channel, e.Delta, e.Kneepoint);
            }
        }

        /// <summary>
        /// The other, ganged side sent its fitting; this side sends too when in fitting mode.
        /// </summary>
        internal void OnSendFitting(object sender, EventArgs e)
        {
            if (SideFittingMode)
            {
                Send();
            }
        }

        /// <summary>
        /// Moves the selected channel's ORT (or its kneepoint) in fitting mode and passes it to the
        /// other side when ganged.
        /// </summary>
        internal void Adjust(int delta, bool kneepoint)
        {
            if (SideFittingMode && ApplyAdjustment(selectedChannel, delta, kneepoint) && Ganged && GangAdjust != null)
            {
                GangAdjust(this, new GangAdjustEventArgs(selectedChannel, delta, kneepoint));
            }
        }

        private bool ApplyAdjustment(int channel, int delta, bool kneepoint)
        {
            HearingAid hearingAid = Program.Doc.hearingAid[side];
            HearingAidModel model = Program.Doc.hearingAidModel[side];
            if (channel < 0 || channel >= model.DisplayPointChannels || hearingAid.Product == WeldeTec.ZH.NoProduct)
            {
                return false;
            }
            // Every fitting band the display channel covers moves by the same step.
            foreach (int band in model.DisplayPtsToAdjRange(channel))
            {
                if (kneepoint)
                {
                    Program.Doc.SetIRT(side, band, delta);
                }
                else
                {
                    Program.Doc.SetORT(side, band, (int)hearingAid.ort[0][band] + delta, 0, true);
                }
            }
            model.Update(hearingAid);
            Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
            Invalidate();
            if (Preferences.Current.AutomaticSendFit)
            {
                Send();
            }
            return true;
        }

        private void fitButton_Click()
        {
            bool entering = fitButton.Checked;
            // A fitting started without AFC training gets a warning, unless the user turned it off.
            if (entering && !Preferences.Current.AfcWarning && !Program.Doc.bIsAFCDone(side))
            {
                MessageBox.Show("AFC training has not been done for the " + (side == 0 ? "left" : "right") + " hearing aid.",
                    Program.AppName + " - Fitting", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            SetFittingMode(entering);
            Focus();
        }

        private void sendButton_Click()
        {
            if (Send() && Ganged && SendFitting != null)
            {
                SendFitting(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes this side's fitting to its hearing aid.
        /// </summary>
        private bool Send()
        {
            HearingAid hearingAid = Program.Doc.hearingAid[side];
            bool detectLockout;
            string sideName = side == 0 ? "Left" : "Right";
            Cursor = Cursors.WaitCursor;
            PRIBELIOView.DisplayStatus(StatusAction.Write, sideName + ": Sending Fitting");
            HearingAid.OpenStatus status = hearingAid.OpenConnection(false, out detectLockout);
            bool sent = status == HearingAid.OpenStatus.OK && hearingAid.SendDataToHearingAid(false, true, false, false, 0);
            Cursor = Cursors.Default;
            if (!sent)
            {
                PRIBELIOView.DisplayStatus(StatusAction.Append, ": Failed. ");
                MessageBox.Show("Could not send the fitting to the " + sideName.ToLower() + " hearing aid\n\nError:\t" + status.ToString(),
                    Program.AppName + " - Send Fitting", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            PRIBELIOView.DisplayStatus(StatusAction.Done, null);
            Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
            return true;
        }

        /// <summary>
        /// Brings the buttons and the selected channel in line with the current aid and model.
        /// </summary>
        internal void UpdateGUI()
        {
            int channels = Program.Doc.hearingAidModel[side].DisplayPointChannels;
            selectedChannel = Math.Max(0, Math.Min(selectedChannel, channels - 1));
            fitButton.Checked = SideFittingMode;
            sendButton.Enabled = SideFittingMode;
            Invalidate();
        }

        /// <summary>
        /// Up, Down (with Shift too), Left, Right and Tab adjust, select and switch sides (OnKeyDown).
        /// </summary>
        private static bool IsFittingKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Shift | Keys.Up:
                case Keys.Shift | Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.Tab:
                    return true;
            }
            return false;
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return IsFittingKey(keyData) || base.IsInputKey(keyData);
        }

        /// <summary>
        /// In fitting mode the page's keys reach it also while one of its buttons holds the focus
        /// (the page hands its focus on to them), before they move the focus or switch the tab.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (SideFittingMode && IsFittingKey(keyData))
            {
                OnKeyDown(new KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                    // With Shift the kneepoint moves, and only with the Adjust Kneepoints preference
                    if (!e.Shift || Preferences.Current.AdjustKneepoints)
                    {
                        Adjust(e.KeyCode == Keys.Up ? 1 : -1, e.Shift);
                    }
                    break;
                case Keys.Left:
                case Keys.Right:
                    int channels = Program.Doc.hearingAidModel[side].DisplayPointChannels;
                    selectedChannel = Math.Max(0, Math.Min(channels - 1, selectedChannel + (e.KeyCode == Keys.Left ? -1 : 1)));
                    Invalidate();
                    break;
                case Keys.Tab:
                    if (SwitchFocus != null)
                    {
                        SwitchFocus(this, new SideEventArgs(side));
                    }
                    break;
            }
        }

        /// <summary>
        /// The page that gets the focus becomes master and tells the other side.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            TakeMaster();
        }

        internal void TakeMaster()
        {
            if (!Master)
            {
                Master = true;
                Invalidate();
                if (MasterChanged != null)
                {
                    MasterChanged(this, new SideEventArgs(side));
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            HearingAidModel model = Program.Doc.hearingAidModel[side];
            RectangleF chart = Chart;
            if (model.Ort == null || model.Ort[0] == null || model.Ort[0].Length < 2 || e.X < chart.Left || e.X > chart.Right)
            {
                return;
            }
            int point = 0;
            for (int i = 1; i < model.Ort[0].Length; i++)
            {
                if (Math.Abs(PointX(chart, model, i) - e.X) < Math.Abs(PointX(chart, model, point) - e.X))
                {
                    point = i;
                }
            }
            for (int channel = 0; channel < model.DisplayPointChannels; channel++)
            {
                if (Array.IndexOf(model.DisplayPtsToAdjRange(channel), point) >= 0)
                {
                    selectedChannel = channel;
                    Invalidate();
                    break;
                }
            }
        }

        /// <summary>
        /// Display points sit at their frequencies on a log axis, or evenly spaced when the model
        /// has no rising frequencies.
        /// </summary>
        private static float PointX(RectangleF chart, HearingAidModel model, int i)
        {
            double[] f = model.DisplayFreqs;
            int last = model.Ort[0].Length - 1;
            if (f != null && f.Length > last && f[0] > 0 && f[last] > f[0])
            {
                return chart.Left + (float)(chart.Width * Math.Log(Math.Max(f[i], f[0]) / f[0]) / Math.Log(f[last] / f[0]));
            }
            return chart.Left + chart.Width * i / last;
        }

        /// <summary>
        /// Rows of compression and expansion ratios go below the frequency axis.
        /// </summary>
        private RectangleF Chart
        {
            get { return ChartArea(ClientRectangle, 70, 30 + (Preferences.Current.ShowCompressionRatio ? 14 : 0) + (Preferences.Current.ShowExpansionRatio ? 14 : 0)); }
        }

        protected override void PaintPage(Graphics g)
        {
            HearingAid hearingAid = Program.Doc.hearingAid[side];
            HearingAidModel model = Program.Doc.hearingAidModel[side];
            Preferences prefs = Preferences.Current;
            RectangleF chart = Chart;
            Color sideColor = side == 0 ? Colors.ZBlue : Colors.ZRed;
            // Gain curves (dB) take the axis down to 0.
            int minLevel = prefs.Gain ? 0 : 20, maxLevel = 140;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            using (Font font = new Font(Font.FontFamily, 8f))
            using (Font titleFont = new Font(Font.FontFamily, 10f, FontStyle.Bold))
            using (Brush sideBrush = new SolidBrush(sideColor))
            {
                string title = (side == 0 ? "Left" : "Right") + ": " + hearingAid.Product.description + (SideFittingMode ? "  (Fitting Mode)" : "");
                g.DrawString(title, titleFont, sideBrush, chart.Left, 40);
                if (Master)
                {
                    using (Pen focus = new Pen(sideColor, 3f))
                    {
                        g.DrawRectangle(focus, 1, 1, ClientSize.Width - 3, ClientSize.Height - 3);
                    }
                }
                for (int level = minLevel; level <= maxLevel; level += 20)
                {
                    float y = chart.Bottom - chart.Height * (level - minLevel) / (maxLevel - minLevel);
                    g.DrawLine(Pens.LightGray, chart.Left, y, chart.Right, y);
                    g.DrawString(level.ToString(), font, Brushes.Black, chart.Left - 30, y - 6);
                }
                g.DrawRectangle(Pens.Black, chart.X, chart.Y, chart.Width, chart.Height);
                g.DrawString("dB SPL", font, Brushes.Black, chart.Left - 42, chart.Top - 16);

                if (model.Ort == null || model.Ort.Length == 0 || model.Ort[0] == null || model.Ort[0].Length < 2)
                {
                    g.DrawString("No fitting data", font, Brushes.Gray, chart.Left + 10, chart.Top + 10);
                    return;
                }

                int points = model.Ort[0].Length;
                double[] f = model.DisplayFreqs;
                bool frequencyAxis = f != null && f.Length >= points && f[0] > 0 && f[points - 1] > f[0];
                Func<double, float> freqX = freq => chart.Left + (float)(chart.Width * Math.Log(freq / f[0]) / Math.Log(f[points - 1] / f[0]));
                if (frequencyAxis)
                {
                    foreach (int tick in new int[] { 250, 500, 1000, 2000, 4000, 8000 })
                    {
                        if (tick >= f[0] && tick <= f[points - 1])
                        {
                            float x = freqX(tick);
                            g.DrawLine(Pens.LightGray, x, chart.Top, x, chart.Bottom);
                            g.DrawString(tick < 1000 ? tick.ToString() : (tick / 1000) + "k", font, Brushes.Black, x - 10, chart.Bottom + 4);
                        }
                    }
                }
                Func<double, float> levelY = level => chart.Bottom - chart.Height * (float)((Math.Max(minLevel, Math.Min(maxLevel, level)) - minLevel) / (maxLevel - minLevel));
                Func<int, double, PointF> at = (i, level) => new PointF(PointX(chart, model, i), levelY(level));

                // ORT rows in the side colour, lighter for the higher rows; OST dashed in grey.
                for (int row = 0; row < model.Ort.Length; row++)
                {
                    DrawCurve(g, new Pen(Color.FromArgb(Math.Max(80, 255 - 60 * row), sideColor), row == 0 ? 2f : 1f), model.Ort[row], at);
                }
                if (model.Ost != null && model.Ost.Length > 0 && model.Ost[0] != null)
                {
                    using (Pen ost = new Pen(Color.Gray, 1.5f) { DashStyle = DashStyle.Dash })
                    {
                        DrawCurve(g, ost, model.Ost[0], at);
                    }
                }
                WeldeTec.ValtarenFitting.FitData fit = hearingAid.fitData;
                if (prefs.Gain)
                {
                    DrawCurve(g, new Pen(sideColor, 1.5f) { DashStyle = DashStyle.Dot }, fit.Gain.Take(points).ToArray(), at);
                }

                // Audiogram and fit range in dB SPL: dB HL plus the RETSPL of the aid's calibration.
                if (prefs.Audiogram && frequencyAxis)
                {
                    PRIBELIODoc.MedRxData medRx = Program.Doc.medRx[side];
                    DrawablePage_Audiogram.DrawRow(g, side, false, medRx.naAirConductionData_11s125, medRx.saAirConductionDataType_11s125, chart.Width / 100f, (i, level) =>
                    {
                        double freq = PRIBELIODoc.medRxFreqs[i];
                        int cal = Array.IndexOf(PRIBELIODoc.ptaFreqs, freq);
                        return (cal < 0 || freq < f[0] || freq > f[points - 1]) ? (PointF?)null : new PointF(freqX(freq), levelY(level + hearingAid.retspl[cal]));
                    });
                }
                int[][] fitRange = hearingAid.Product.fitRange;
                if (prefs.FitRange && frequencyAxis && fitRange != null && fitRange[1].Max() > fitRange[0].Min() && 1000 >= f[0] && 1000 <= f[points - 1])
                {
                    // The product's fitting range at 1 kHz over all its hearing levels
                    double retspl = hearingAid.retspl[Array.IndexOf(PRIBELIODoc.ptaFreqs, 1000.0)];
                    float top = levelY(fitRange[1].Max() + retspl);
                    using (Brush shade = new SolidBrush(Color.FromArgb(60, sideColor)))
                    {
                        g.FillRectangle(shade, freqX(1000) - 6, top, 12, levelY(fitRange[0].Min() + retspl) - top);
                    }
                }

                // One marker per display channel, at the middle of its adjustment range.
                float onePercentXSize = chart.Width / 100f;
                float crY = chart.Bottom + 18, erY = crY + (prefs.ShowCompressionRatio ? 14 : 0), ratioX = float.MinValue;
                Color[] curveColors = { sideColor, ControlPaint.Light(sideColor), ControlPaint.LightLight(sideColor), Color.White, Color.White };
                for (int channel = 0; channel < model.DisplayPointChannels; channel++)
                {
                    int[] range = model.DisplayPtsToAdjRange(channel);
                    if (range == null || range.Length == 0 || range[range.Length / 2] >= points)
                    {
                        continue;
                    }
                    int point = range[range.Length / 2];
                    PointF center = at(point, model.Ort[0][point]);
                    // Channels closer than a value's width leave theirs out.
                    if (center.X - ratioX >= 26)
                    {
                        ratioX = center.X;
                        if (prefs.ShowCompressionRatio)
                        {
                            g.DrawString(fit.CompRatio[point].ToString("0.##"), font, Brushes.Black, center.X - 10, crY);
                        }
                        if (prefs.ShowExpansionRatio)
                        {
                            g.DrawString(fit.ExpRatio[point].ToString("0.##"), font, Brushes.Gray, center.X - 10, erY);
                        }
                    }
                    if (channel == selectedChannel)
                    {
                        DrawSymbol.Marker(g, center, prefs.SelectedMarkerShape, prefs.SelectedMarkerColors, curveColors, prefs.SelectedMarkerSize, true, onePercentXSize);
                        if (prefs.Values)
                        {
                            g.DrawString(Convert.ToInt32(model.Ort[0][point]).ToString(), font, Brushes.Black, center.X + 6, center.Y - 20);
                        }
                    }
                    else if (prefs.DisplayUnselectedMarker)
                    {
                        DrawSymbol.Marker(g, center, prefs.SelectedMarkerShape, MarkerGradientSet.Grayshine, null, MarkerSize.Smallest, true, onePercentXSize);
                    }
                }

                if (prefs.ShowCompressionRatio)
                {
                    g.DrawString("CR", font, Brushes.Black, chart.Left - 42, crY);
                }
                if (prefs.ShowExpansionRatio)
                {
                    g.DrawString("ER", font, Brushes.Gray, chart.Left - 42, erY);
                }
                if (prefs.Legend)
                {
                    g.DrawString("ORT", font, sideBrush, chart.Right - 60, chart.Top + 4);
                    g.DrawString("OST", font, Brushes.Gray, chart.Right - 60, chart.Top + 16);
                    if (prefs.Gain)
                    {
                        g.DrawString("Gain", font, sideBrush, chart.Right - 60, chart.Top + 28);
                    }
                }
            }
        }

        private static void DrawCurve<T>(Graphics g, Pen pen, T[] values, Func<int, double, PointF> at)
        {
            using (pen)
            {
                PointF[] line = new PointF[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    line[i] = at(i, Convert.ToDouble(values[i]));
                }
                g.DrawLines(pen, line);
            }
        }
    }
}
