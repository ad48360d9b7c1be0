using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIBELIO
{
    /// <summary>
    /// Base of every page shown on a tab, alone or as one side of a DrawablePage_SplitContainer.
    /// Pages are built inside the PRIBELIOView constructor, before Program.View is assigned, so
    /// they read view state only at paint or event time. Data is not pushed to a page: the view
    /// refreshes the selected tab and the page paints the current Program.Doc data.
    /// </summary>
    internal class DrawablePage : UserControl
    {
        /// <summary>
        /// 0 is the left side and 1 the right side; pages that show both sides keep 0.
        /// </summary>
        protected int side;

        /// <summary>
        /// The page that gets focus when its split tab is clicked. At most one side is master.
        /// </summary>
        internal bool Master { get; set; }

        internal DrawablePage() : this(0)
        {
        }

        internal DrawablePage(int side)
        {
            this.side = side;
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            this.BackColor = Color.White;
        }

        internal Side PageSide { get { return side == 0 ? Side.Left : Side.Right; } }

        /// <summary>
        /// Rebuilds the page's curve graphics; called when the Fitting or Audiogram tab is
        /// selected.
        /// </summary>
        internal virtual void CreateCurveGraphics()
        {
            Invalidate();
        }

        /// <summary>
        /// Painting is skipped while the view has it disabled around hearing aid operations.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!PRIBELIOView.enablePainting || ClientSize.Width < 20 || ClientSize.Height < 20)
            {
                return;
            }
            PaintPage(e.Graphics);
        }

        /// <summary>
        /// Paints the page contents; pages made only of child controls leave it empty.
        /// </summary>
        protected virtual void PaintPage(Graphics g)
        {
        }

        /// <summary>
        /// Writes "Left ..." or "Right ..." in the side colour across the top strip.
        /// </summary>
        protected void PaintTitle(Graphics g, string title)
        {
            using (Font font = new Font(Font, FontStyle.Bold))
            using (Brush brush = new SolidBrush(side == 0 ? CommonUI.Colors.ZBlue : CommonUI.Colors.ZRed))
            {
                g.DrawString((side == 0 ? "Left " : "Right ") + title, font, brush, 4, 5);
            }
        }

        /// <summary>
        /// The chart area inside the page margins; one percent of its width scales the symbols.
        /// </summary>
        protected static RectangleF ChartArea(Rectangle client, int top, int bottom)
        {
            float left = 45f, right = 15f;
            return new RectangleF(client.Left + left, client.Top + top, Math.Max(1f, client.Width - left - right), Math.Max(1f, client.Height - top - bottom));
        }
    }
}
