using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIBELIO
{
    /// <summary>
    /// A small modeless box showing the status of a running hearing aid or NOAHlink operation and
    /// a busy circle. The operations block the UI thread, so the circle moves one step each time
    /// the status changes and the box is repainted with Refresh, not by a timer.
    /// </summary>
    internal class Progress : Form
    {
        private readonly Label messageLabel = new Label();
        private readonly Panel circle = new Panel();
        private int step;
        private bool busy;

        internal Progress()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Program.AppName;
            ClientSize = new Size(380, 90);
            circle.SetBounds(12, 21, 48, 48);
            circle.Paint += new PaintEventHandler(circle_Paint);
            messageLabel.SetBounds(72, 12, 296, 66);
            messageLabel.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(circle);
            Controls.Add(messageLabel);
        }

        internal string Message { get { return messageLabel.Text; } }

        /// <summary>
        /// Writes, appends or clears the message; Done appends it (it may be null) and stops the
        /// circle. A box already closed ignores the call.
        /// </summary>
        internal void DisplayStatus(StatusAction action, string message)
        {
            if (IsDisposed)
            {
                return;
            }
            switch (action)
            {
                case StatusAction.Clear:
                    messageLabel.Text = "";
                    break;
                case StatusAction.Write:
                    messageLabel.Text = message ?? "";
                    break;
                case StatusAction.Append:
                    messageLabel.Text += message;
                    break;
                case StatusAction.Done:
                    messageLabel.Text += message;
                    busy = false;
                    break;
                default:
                    return;
            }
            step++;
            circle.Invalidate();
        }

        /// <summary>
        /// true shows the box with a turning circle over the main window; false closes it.
        /// </summary>
        internal void DisplayCircle(bool state)
        {
            if (IsDisposed)
            {
                return;
            }
            busy = state;
            if (state)
            {
                if (Program.View != null && Program.View.Visible)
                {
                    Show(Program.View);
                }
                else
                {
                    Show();
                }
                Refresh();
            }
            else
            {
                Close();
            }
        }

        private void circle_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Pen track = new Pen(Color.LightGray, 5f))
            using (Pen arc = new Pen(busy ? CommonUI.Colors.ZBlue : Color.Green, 5f))
            {
                e.Graphics.DrawEllipse(track, 4, 4, 38, 38);
                e.Graphics.DrawArc(arc, 4, 4, 38, 38, (step * 45) % 360, busy ? 90 : 360);
            }
        }
    }
}
