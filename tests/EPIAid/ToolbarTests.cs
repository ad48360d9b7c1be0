using System;
using System.Linq;
using System.Windows.Forms;
using PRIBELIO;
using WeldeTec;
using Xunit;
using HearingAid = PRIBELIO.HearingAid;

namespace EPI.Tests
{
    /// <summary>
    /// The Diagnostics and Write Serial Numbers to Remote buttons after a detect, against the bench.
    /// </summary>
    [Collection("ZH")]
    public class ToolbarTests : IDisposable
    {
        public void Dispose()
        {
            ZH.zClose(0);
            Program.Programmer = -1;
        }

        [Fact]
        public void DiagnosticsShowsTheBatteryReadFromEachAid()
        {
            AidBench.Write(true, true, "right.battery = 1.05");
            bool lockout;
            Program.Doc.hearingAid[0].OpenConnection(true, out lockout);
            Program.Doc.hearingAid[1].OpenConnection(true, out lockout);

            using (DiagnosticsForm form = new DiagnosticsForm())
            {
                ListViewItem battery = ((ListView)form.Controls[0]).Items.Cast<ListViewItem>().Single(i => i.Text == "Battery");
                Assert.Equal("1.30 V", battery.SubItems[1].Text);
                Assert.Equal("1.05 V (low)", battery.SubItems[2].Text);
            }
        }
    }
}
