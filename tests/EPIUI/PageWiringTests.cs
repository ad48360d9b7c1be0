/*
 * Checks how the two DrawablePage_Fitting pages keep each other in step once their events are
 * cross-wired. When ganged, fitting mode spreads to the other page without echoing back, and
 * master status belongs to only one page at a time. WiredPages builds a fresh pair for each test
 * and adds counting handlers after the cross wiring.
 */
using PRIBELIO;
using Xunit;

namespace EPI.Tests
{
    public class PageWiringTests
    {
        /// <summary>
        /// Count the FittingModeChange events each page raises. They start at zero because xUnit
        /// builds a new instance for each test.
        /// </summary>
        private int leftModeEvents, rightModeEvents;

        /// <summary>
        /// The two fitting pages, wired to each other as PRIBELIOView wires them.
        /// </summary>
        private (DrawablePage_Fitting, DrawablePage_Fitting) WiredPages()
        {
            DrawablePage_Fitting leftFitting = new DrawablePage_Fitting(0);
            DrawablePage_Fitting rightFitting = new DrawablePage_Fitting(1);
            // Every event of one page goes to the matching handler of the other, in both
            // directions, so a change on either side reaches the opposite page.
            leftFitting.GangAdjust += new GangAdjustEventHandler(rightFitting.GangAdjustReceive);
            rightFitting.GangAdjust += new GangAdjustEventHandler(leftFitting.GangAdjustReceive);
            leftFitting.FittingModeChange += new FittingModeChangeEventHandler(rightFitting.FittingChanged);
            rightFitting.FittingModeChange += new FittingModeChangeEventHandler(leftFitting.FittingChanged);
            leftFitting.MasterChanged += new SideEventHandler(rightFitting.OnMasterChanged);
            rightFitting.MasterChanged += new SideEventHandler(leftFitting.OnMasterChanged);
            leftFitting.SendFitting += new System.EventHandler(rightFitting.OnSendFitting);
            rightFitting.SendFitting += new System.EventHandler(leftFitting.OnSendFitting);
            // Multicast handlers run in the order they were added, so these counters run after the
            // cross handlers.
            leftFitting.FittingModeChange += (s, e) => leftModeEvents++;
            rightFitting.FittingModeChange += (s, e) => rightModeEvents++;
            return (leftFitting, rightFitting);
        }

        [Fact]
        public void GangedSidesFollowFittingModeOnceWithoutEcho()
        {
            var (left, right) = WiredPages();
            left.Ganged = true;
            right.Ganged = true;
            // One call on the left switches both ganged pages. Each page raises its event exactly
            // once; the right page's event does not echo back into the left.
            left.SetFittingMode(true);
            Assert.True(left.SideFittingMode);
            Assert.True(right.SideFittingMode);
            Assert.Equal(1, leftModeEvents);                // each side tells the view once, so both product boxes lock
            Assert.Equal(1, rightModeEvents);

            right.Ganged = false;                           // an unganged side keeps its own mode
            left.SetFittingMode(false);
            Assert.True(right.SideFittingMode);
            right.SetFittingMode(false);
            Assert.False(left.SideFittingMode);
            // The second event on each side comes from that side's own SetFittingMode(false),
            // since they were no longer ganged.
            Assert.Equal(2, leftModeEvents);
            Assert.Equal(2, rightModeEvents);
        }

        [Fact]
        public void OnlyOneSideIsMaster()
        {
            var (left, right) = WiredPages();
            int masterEvents = 0;
            left.MasterChanged += (s, e) => masterEvents++;
            right.MasterChanged += (s, e) => masterEvents++;
            // A newly wired pair starts with the left page as master.
            Assert.True(left.Master);
            Assert.False(right.Master);
            right.TakeMaster();
            // The second TakeMaster, on a page that is already master, raises nothing. The left
            // page losing master through OnMasterChanged raises none of its own, so both pages
            // together count one event.
            right.TakeMaster();
            Assert.True(right.Master);
            Assert.False(left.Master);
            Assert.Equal(1, masterEvents);
        }
    }
}
