using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeldeTec;

namespace PRIBELIO
{
    /// <summary>
    /// The sound presets a user switch mode selects; the names are those ZH packs and unpacks.
    /// None marks an unused mode.
    /// </summary>
    public enum UserSwitchModePreset { None, Quiet, Party, Music, Dining, TCoil_Override }

    /// <summary>
    /// The prompt played when a mode is selected, by the number ZH packs (0 to 2; Quiet always
    /// uses 1). An unused mode reads back as Off.
    /// </summary>
    public enum UserSwitchModePrompt { Off = 0, Tone = 1, Voice = 2 }

    /// <summary>
    /// One side's user switch modes, kept in HearingAid.settings as two packed words per mode, in
    /// a grid. Read reads the aid's settings (and the sibling's, as on the Settings page); Send
    /// writes the edited modes to the aid.
    /// </summary>
    internal class DrawablePage_Switch : DrawablePage
    {
        /// <summary>
        /// First settings word of the user switch modes, and the number of modes.
        /// </summary>
        internal const int FirstSetting = 32;
        internal const int Modes = 10;

        private readonly DataGridView grid = new DataGridView();
        private readonly Button readButton = new Button();
        private readonly Button sendButton = new Button();
        private BindingList<UserSwitchModeRow> rows = new BindingList<UserSwitchModeRow>();
        private double[] shown;

        internal event EventHandler ReadSettings;

        internal DrawablePage_Switch(int side) : base(side)
        {
            Padding = new Padding(0, 26, 0, 0);
            List<PresetTranslator> presets = new List<PresetTranslator>();
            foreach (UserSwitchModePreset preset in Enum.GetValues(typeof(UserSwitchModePreset)))
            {
                presets.Add(new PresetTranslator(preset, preset == UserSwitchModePreset.None ? "(unused)" : preset == UserSwitchModePreset.TCoil_Override ? "T-Coil Override" : preset.ToString()));
            }
            List<PromptTranslator> prompts = new List<PromptTranslator>();
            foreach (UserSwitchModePrompt prompt in Enum.GetValues(typeof(UserSwitchModePrompt)))
            {
                prompts.Add(new PromptTranslator(prompt, prompt.ToString()));
            }
            List<VolumeTranslator> steps = new List<VolumeTranslator>();
            for (int step = -4; step <= 4; step++)
            {
                steps.Add(new VolumeTranslator(step, step > 0 ? "+" + step : step.ToString()));
            }

            grid.AutoGenerateColumns = false;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.Dock = DockStyle.Fill;
            grid.EditMode = DataGridViewEditMode.EditOnEnter;
            grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Mode", DataPropertyName = "Index", ReadOnly = true, Width = 45 });
            grid.Columns.Add(ComboColumn("Preset", "Preset", presets, "Preset", 110));
            grid.Columns.Add(ComboColumn("Volume", "Volume", steps, "Db", 60));
            grid.Columns.Add(ComboColumn("Bass", "Bass", steps, "Db", 60));
            grid.Columns.Add(ComboColumn("Treble", "Treble", steps, "Db", 60));
            grid.Columns.Add(ComboColumn("Tinnitus Masker", "TinnitusMasker", steps, "Db", 70));
            grid.Columns.Add(ComboColumn("Prompt", "Prompt", prompts, "Prompt", 70));
            grid.DataSource = rows;

            readButton.Text = "Read";
            readButton.Click += new EventHandler(readButton_Click);
            sendButton.Text = "Send";
            sendButton.Click += (s, e) => Send();
            FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.AddRange(new Control[] { readButton, sendButton });
            Controls.Add(grid);
            Controls.Add(buttons);
        }

        private static DataGridViewComboBoxColumn ComboColumn(string header, string property, object list, string valueMember, int width)
        {
            return new DataGridViewComboBoxColumn()
            {
                HeaderText = header, DataPropertyName = property, DataSource = list,
                ValueMember = valueMember, DisplayMember = "Display", Width = width
            };
        }

        internal DrawablePage Sibling { get; set; }

        /// <summary>
        /// Reads this side's settings; a click on this page's button also makes the sibling read.
        /// </summary>
        internal void readButton_Click(object sender, EventArgs e)
        {
            DrawablePage_Settings.ReadAidSettings(side);
            LoadRows();
            if (sender != Sibling && ReadSettings != null)
            {
                ReadSettings(this, e);
            }
        }

        /// <summary>
        /// Unpacks the modes from the settings words. A word pair of -1, or one with no valid
        /// preset code, is an unused mode.
        /// </summary>
        internal static List<UserSwitchModeRow> RowsFromSettings(double[] settings)
        {
            List<UserSwitchModeRow> result = new List<UserSwitchModeRow>();
            for (int mode = 0; mode < Modes; mode++)
            {
                double[] setting = { settings[FirstSetting + 2 * mode], settings[FirstSetting + 2 * mode + 1] };
                string preset = null;
                int[] btvtm = new int[4];
                int prompt = -1;
                // ZH indexes its preset list by the high nibble, which must be 1 to 4.
                int code = ((int)setting[0] >> 4) & 0x0f;
                if (setting[0] >= 0 && code >= 1 && code <= 4)
                {
                    ZH.zUmapUserSwitchSetting(setting, ref preset, btvtm, ref prompt);
                }
                // btvtm is bass, treble, volume, tinnitus masker; the row takes volume first.
                result.Add(new UserSwitchModeRow(mode + 1, preset, btvtm[2], btvtm[0], btvtm[1], btvtm[3], prompt));
            }
            return result;
        }

        /// <summary>
        /// Packs the modes back into the settings words; an unused mode becomes -1, -1.
        /// </summary>
        internal static void RowsToSettings(IList<UserSwitchModeRow> modes, double[] settings)
        {
            for (int mode = 0; mode < Math.Min(Modes, modes.Count); mode++)
            {
                UserSwitchModeRow row = modes[mode];
                double[] mask = { -1, -1 };
                if (row.Preset != UserSwitchModePreset.None)
                {
                    mask = ZH.zCreateUserSwitchSetting(row.Preset.ToString(), new int[] { row.Bass, row.Treble, row.Volume, row.TinnitusMasker }, (int)row.Prompt);
                }
                settings[FirstSetting + 2 * mode] = mask[0];
                settings[FirstSetting + 2 * mode + 1] = mask[1];
            }
        }

        private void LoadRows()
        {
            double[] settings = Program.Doc.hearingAid[side].settings;
            shown = settings == null ? null : (double[])settings.Clone();
            rows = new BindingList<UserSwitchModeRow>(settings != null && settings.Length >= FirstSetting + 2 * Modes ? RowsFromSettings(settings) : new List<UserSwitchModeRow>());
            grid.DataSource = rows;
            sendButton.Enabled = rows.Count > 0;
        }

        /// <summary>
        /// Writes the edited modes into the document and to the aid.
        /// </summary>
        private void Send()
        {
            grid.EndEdit();
            HearingAid hearingAid = Program.Doc.hearingAid[side];
            RowsToSettings(rows, hearingAid.settings);
            shown = (double[])hearingAid.settings.Clone();
            bool detectLockout;
            string sideName = side == 0 ? "Left" : "Right";
            PRIBELIOView.DisplayStatus(StatusAction.Write, sideName + ": Sending User Switch Settings");
            HearingAid.OpenStatus status = hearingAid.OpenConnection(true, out detectLockout);
            if (status != HearingAid.OpenStatus.OK || !hearingAid.settingsEnabled || !hearingAid.SetSettings("userSwitchPreferences", hearingAid.settings))
            {
                PRIBELIOView.DisplayStatus(StatusAction.Append, ": Failed. ");
                MessageBox.Show("Could not send the user switch settings to the " + sideName.ToLower() + " hearing aid.",
                    Program.AppName + " - User Switch", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
            PRIBELIOView.DisplayStatus(StatusAction.Done, null);
        }

        /// <summary>
        /// Settings read or loaded elsewhere are picked up when the page repaints.
        /// </summary>
        protected override void PaintPage(Graphics g)
        {
            PaintTitle(g, "User Switch Modes");
            double[] settings = Program.Doc.hearingAid[side].settings;
            if (grid.IsCurrentCellInEditMode)
            {
                return;
            }
            if (shown == null ? settings != null : (settings == null || !System.Linq.Enumerable.SequenceEqual(shown, settings)))
            {
                LoadRows();
            }
        }
    }
}
