/*
 * Exercises three View toolbar actions after a detect on the bench. The diagnostics test builds
 * DiagnosticsForm and reads its Battery row, one column per side, formatted with two decimals and
 * a low mark for the right aid's 1.05. The mute test builds the View with Program.Start and
 * reaches its private click handler and button through reflection. It checks isMuted and a masker
 * enable read through a separate ZH session. The remote test opens the charger and remote, writes
 * each side's serial and product, and unpacks the words the charger returns.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRIBELIO;
using WeldeTec;
using Xunit;
using HearingAid = PRIBELIO.HearingAid;

namespace EPI.Tests
{
    /// <summary>
    /// The Diagnostics, Write Serial Numbers to Remote and mute buttons after a detect, against the bench.
    /// </summary>
    [Collection("ZH")]
    public class ToolbarTests : IDisposable
    {
        public void Dispose()
        {
            // DisposeView also unhooks the View's static NOAHlink handlers before disposing it, so
            // a later test cannot call into a disposed View.
            EPICoreTests.DisposeView();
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
                // The left aid's 1.3 from AidBench shows as 1.30 V without a mark; of the two,
                // only the right's 1.05 carries (low).
                Assert.Equal("1.30 V", battery.SubItems[1].Text);
                Assert.Equal("1.05 V (low)", battery.SubItems[2].Text);
            }
        }

        // Mute on the right aid, as on the left, turns its tinnitus masker off, and unmute on again
        [Fact]
        public void MuteRightTurnsTheTinnitusMaskerOffAndOn()
        {
            AidBench.Write(false, true);
            // With no arguments Program.Start builds the View that the reflected click below runs
            // on, and returns -1.
            Assert.Equal(-1, Program.Start(new string[0]));
            bool lockout;
            HearingAid right = Program.Doc.hearingAid[1];
            Assert.Equal(HearingAid.OpenStatus.OK, right.OpenConnection(true, out lockout));
            Assert.True(right.isTinnitusMaskerFeatured);
            // Masking is switched on first, so the mute can be seen turning it off.
            right.SetSettings("enableTinnitusMasking", right.settings);
            Func<double> masker = () =>
            {
                double[] enables = new double[128];
                // Each probe opens its own session on side 1 with the DSP box and reads 128
                // enables, of which index 14 is compared.
                ZH.zCommand(ZH.zOpen(1, new int[2], AidBench.DSP), "get_zaps_enables", new double[128], enables);
                return enables[14];
            };
            Assert.Equal(1, masker());
            // Handler and button are both private, hence reflection; the right button is passed as
            // sender and the right aid is expected to change.
            MethodInfo click = typeof(PRIBELIOView).GetMethod("muteHAToolStripButton_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            object button = typeof(PRIBELIOView).GetField("muteRightHAToolStripButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Program.View);

            click.Invoke(Program.View, new[] { button, EventArgs.Empty });
            Assert.True(right.isMuted);
            Assert.Equal(0, masker());
            // The same click again toggles back: the aid is unmuted and the masker enable returns
            // to 1.
            click.Invoke(Program.View, new[] { button, EventArgs.Empty });
            Assert.False(right.isMuted);
            Assert.Equal(1, masker());
        }

        [Fact]
        public void RemoteGetsTheOneAidsSerialAndAnEmptyOtherSide()
        {
            AidBench.Write(true, false, "charger = yes", "charger.remote = ready");
            bool lockout;
            Program.Doc.hearingAid[0].OpenConnection(true, out lockout);
            // The bench lists the charger and a ready remote; both opens must succeed before the
            // write.
            Assert.True(ZH.OpenCharger() && ZH.OpenRemote());

            // Each side's serial number and product, as the View passes them
            HearingAid[] aids = Program.Doc.hearingAid;
            Assert.True(ZH.WriteSerialNumbersToRemote(aids.Select(a => a.serialNumber).ToArray(), aids.Select(a => a.Product).ToArray()));
            int[] sn = ZH.charger.getChargerSerialNumbers();
            // Four values per side, most significant first: sn[0] to sn[3] build the left word and
            // sn[4] to sn[7] the right.
            int left = (sn[0] << 24) | (sn[1] << 16) | (sn[2] << 8) | sn[3], right = (sn[4] << 24) | (sn[5] << 16) | (sn[6] << 8) | sn[7];
            // Three 6-bit fields at bits 13, 7 and 1, each plus 48, give three characters; a field
            // of 0 becomes '0' and 1 becomes '1', so the left reads 001.
            Assert.Equal("001", new string(new[] { (char)(((left >> 13) & 0x3F) + 48), (char)(((left >> 7) & 0x3F) + 48), (char)(((left >> 1) & 0x3F) + 48) }));
            // The right side had no aid, and its word is expected to be 0x0fffff.
            Assert.Equal(0x0fffff, right);
        }
    }
}
