using System;
using System.Windows.Forms;

namespace PRIBELIO
{
    /// <summary>
    /// Shows a left and a right page side by side. The splitter position is kept in percent, so
    /// it survives resizing; it may be set before the container is parented or sized.
    /// </summary>
    internal class DrawablePage_SplitContainer : SplitContainer
    {
        private DrawablePage leftPage;
        private DrawablePage rightPage;
        private double splitterPercent = 50.0;
        private bool movingSplitter;
        /// <summary>
        /// 0 or 1 while one page is expanded over the whole tab, -1 otherwise.
        /// </summary>
        private int expandedSide = -1;

        /// <summary>
        /// Raised when the user drags the splitter, once PreferencesSliderPositionSave is set.
        /// </summary>
        internal event EditPreferencesEventHandler EditPreferences;

        internal DrawablePage_SplitContainer()
        {
            Panel1MinSize = 0;
            Panel2MinSize = 0;
            SplitterWidth = 6;
            SplitterMoved += new SplitterEventHandler(splitter_Moved);
        }

        /// <summary>
        /// The position, in percent, that the splitter returns to when an expanded page is
        /// restored.
        /// </summary>
        internal double ExpandSplitterPercentPosition { get; set; } = 50.0;

        internal bool PreferencesSliderPositionSave { get; set; }

        internal DrawablePage LeftPage
        {
            get { return leftPage; }
            set { leftPage = SetPage(Panel1, value); }
        }

        internal DrawablePage RightPage
        {
            get { return rightPage; }
            set { rightPage = SetPage(Panel2, value); }
        }

        internal DrawablePage[] AllPages
        {
            get { return Array.FindAll(new DrawablePage[] { leftPage, rightPage }, p => p != null); }
        }

        private static DrawablePage SetPage(SplitterPanel panel, DrawablePage page)
        {
            panel.Controls.Clear();
            if (page != null)
            {
                page.Dock = DockStyle.Fill;
                panel.Controls.Add(page);
            }
            return page;
        }

        /// <summary>
        /// Puts the splitter at the given percent of the width, 0 to 100.
        /// </summary>
        internal void MoveSplitter(double percent)
        {
            splitterPercent = Math.Max(0.0, Math.Min(100.0, percent));
            ApplySplitter();
        }

        /// <summary>
        /// A page asks to be expanded: it gets the whole tab, and a second request restores the
        /// ExpandSplitterPercentPosition.
        /// </summary>
        internal void MoveSplitter(object sender, SideEventArgs e)
        {
            if (expandedSide == e.Side)
            {
                expandedSide = -1;
                MoveSplitter(ExpandSplitterPercentPosition);
            }
            else
            {
                expandedSide = e.Side;
                MoveSplitter(e.Side == 0 ? 100.0 : 0.0);
            }
        }

        /// <summary>
        /// Gives focus to the page on the other side of the one that asked.
        /// </summary>
        internal void ChangeFocus(object sender, SideEventArgs e)
        {
            DrawablePage other = (e.Side == 0) ? rightPage : leftPage;
            if (other != null)
            {
                other.Focus();
            }
        }

        private void ApplySplitter()
        {
            int room = Width - SplitterWidth;
            if (room <= 0)
            {
                return;
            }
            movingSplitter = true;
            try
            {
                SplitterDistance = Math.Max(0, Math.Min(room, (int)Math.Round(room * splitterPercent / 100.0)));
            }
            finally
            {
                movingSplitter = false;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ApplySplitter();
        }

        /// <summary>
        /// A splitter dragged by the user becomes the new restore position and, when enabled, is
        /// handed to the preferences.
        /// </summary>
        private void splitter_Moved(object sender, SplitterEventArgs e)
        {
            int room = Width - SplitterWidth;
            if (movingSplitter || room <= 0)
            {
                return;
            }
            splitterPercent = 100.0 * SplitterDistance / room;
            expandedSide = -1;
            ExpandSplitterPercentPosition = splitterPercent;
            if (PreferencesSliderPositionSave && EditPreferences != null)
            {
                EditPreferences(this, new EditPreferencesEventArgs(splitterPercent));
            }
        }
    }
}
