using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIBELIO
{
    /// <summary>
    /// One side's hearing aid settings (HearingAid.settings, as WeldeTec fills it) in a list. The
    /// Read button reads this side from its aid and raises ReadSettings, which the view wires to
    /// the sibling's readButton_Click; a read asked for by the sibling is not passed back.
    /// </summary>
    internal class DrawablePage_Settings : DrawablePage
    {
        /// <summary>
        /// Names of the settings words, by index (Wolverine get_ha_config layout).
        /// </summary>
        private static readonly string[] settingNames =
        {
            "Audio Conference Preferences", "Audio Conference Gain", "Reboot Tone Gain", "Confirmation Tone Gain",
            "T-Coil Gain", "Default Preset", "Magnetic Switch", "Current Preset", "Tinnitus Masker Enabled",
            "Tinnitus Masker Gain", "Tinnitus Masking Threshold", "Tinnitus Masker Modulation"
        };
        private const int TinnitusFilter = 12;
        private const int UserSwitch = 32;
        private const int NRRampThreshold = 52;

        private readonly ListView settingsList = new ListView();
        private readonly Button readButton = new Button();
        private double[] shown;

        internal event EventHandler ReadSettings;

        internal DrawablePage_Settings(int side) : base(side)
        {
            // The title strip stays the page's own surface, so a refresh of the tab repaints it.
            Padding = new Padding(0, 26, 0, 0);
            readButton.Text = "Read";
            readButton.Dock = DockStyle.Bottom;
            readButton.Click += new EventHandler(readButton_Click);
            settingsList.View = View.Details;
            settingsList.Dock = DockStyle.Fill;
            settingsList.FullRowSelect = true;
            settingsList.Columns.Add("Setting", 220);
            settingsList.Columns.Add("Value", 120);
            Controls.Add(settingsList);
            Controls.Add(readButton);
        }

        internal DrawablePage Sibling { get; set; }

        /// <summary>
        /// Reads this side; a click on this page's button also makes the sibling read.
        /// </summary>
        internal void readButton_Click(object sender, EventArgs e)
        {
            ReadAidSettings(side);
            UpdateGUI();
            if (sender != Sibling && ReadSettings != null)
            {
                ReadSettings(this, e);
            }
        }

        /// <summary>
        /// Opens the side's aid and reads its settings into the document; false if no settings
        /// could be read.
        /// </summary>
        internal static bool ReadAidSettings(int side)
        {
            HearingAid hearingAid = Program.Doc.hearingAid[side];
            string sideName = side == 0 ? "Left" : "Right";
            bool detectLockout;
            PRIBELIOView.DisplayStatus(StatusAction.Write, sideName + ": Reading Settings");
            HearingAid.OpenStatus status = hearingAid.OpenConnection(true, out detectLockout);
            if (status != HearingAid.OpenStatus.OK)
            {
                PRIBELIOView.DisplayStatus(StatusAction.Append, ": " + status.ToString() + ". ");
                return false;
            }
            if (!hearingAid.settingsEnabled || !hearingAid.GetSettings())
            {
                PRIBELIOView.DisplayStatus(StatusAction.Append, ": Not available. ");
                return false;
            }
            Program.Doc.hearingAidModel[side].Update(hearingAid);
            PRIBELIOView.DisplayStatus(StatusAction.Done, null);
            return true;
        }

        /// <summary>
        /// Shows the settings the document holds for this side.
        /// </summary>
        internal void UpdateGUI()
        {
            double[] settings = Program.Doc.hearingAid[side].settings;
            shown = settings == null ? null : (double[])settings.Clone();
            settingsList.BeginUpdate();
            settingsList.Items.Clear();
            if (settings != null)
            {
                for (int i = 0; i < Math.Min(settingNames.Length, settings.Length); i++)
                {
                    settingsList.Items.Add(new ListViewItem(new string[] { settingNames[i], settings[i].ToString() }));
                }
                if (settings.Length >= UserSwitch)
                {
                    string[] filter = new string[UserSwitch - TinnitusFilter];
                    for (int i = 0; i < filter.Length; i++)
                    {
                        filter[i] = settings[TinnitusFilter + i].ToString();
                    }
                    settingsList.Items.Add(new ListViewItem(new string[] { "Tinnitus Masking Filter", string.Join(" ", filter) }));
                }
                if (settings.Length > NRRampThreshold)
                {
                    settingsList.Items.Add(new ListViewItem(new string[] { "NR Ramp Threshold", settings[NRRampThreshold].ToString() }));
                }
            }
            settingsList.EndUpdate();
        }

        /// <summary>
        /// No update call reaches the page for reads done elsewhere, so a repaint picks up
        /// settings that changed since they were shown.
        /// </summary>
        protected override void PaintPage(Graphics g)
        {
            PaintTitle(g, "Hearing Aid Settings");
            double[] settings = Program.Doc.hearingAid[side].settings;
            if (shown == null ? settings != null : (settings == null || !System.Linq.Enumerable.SequenceEqual(shown, settings)))
            {
                UpdateGUI();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && Program.View != null)
            {
                UpdateGUI();
            }
        }
    }
}
