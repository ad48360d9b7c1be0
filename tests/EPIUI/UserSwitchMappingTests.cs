/*
 * Checks that DrawablePage_Switch converts between a settings array of doubles, where words 32 to
 * 51 hold ten user switch modes as pairs of words, and a list of editable rows, in both
 * directions.
 */
using System.Collections.Generic;
using PRIBELIO;
using Xunit;

namespace EPI.Tests
{
    public class UserSwitchMappingTests
    {
        [Fact]
        public void ModesUnpackIntoRowsAndPackBack()
        {
            // There are 53 words. Setting words 32 to 51 to -1 marks every mode as unused before
            // three of them are filled in.
            double[] settings = new double[53];
            for (int i = 32; i < 52; i++) settings[i] = -1;
            settings[32] = 34; settings[33] = 241;          // Party, prompt 2, bass +1, treble -1
            settings[34] = 17; settings[35] = 0xC300;       // Quiet, prompt 1, volume +3, tinnitus masker -4 (0xC)
            // A pair of zeros, not -1, must also decode as no preset.
            settings[36] = 0; settings[37] = 0;             // never written: no preset code

            List<UserSwitchModeRow> rows = DrawablePage_Switch.RowsFromSettings(settings);
            // RowsFromSettings always returns ten rows, numbered from 1.
            Assert.Equal(10, rows.Count);
            Assert.Equal(1, rows[0].Index);
            Assert.Equal(UserSwitchModePreset.Party, rows[0].Preset);
            Assert.Equal(UserSwitchModePrompt.Voice, rows[0].Prompt);
            Assert.Equal(new[] { 1, -1, 0, 0 }, new[] { rows[0].Bass, rows[0].Treble, rows[0].Volume, rows[0].TinnitusMasker });
            Assert.Equal(UserSwitchModePreset.Quiet, rows[1].Preset);
            Assert.Equal(new[] { 0, 0, 3, -4 }, new[] { rows[1].Bass, rows[1].Treble, rows[1].Volume, rows[1].TinnitusMasker });
            Assert.Equal(UserSwitchModePreset.None, rows[2].Preset);
            Assert.Equal(UserSwitchModePreset.None, rows[9].Preset);

            double[] packed = new double[53];
            DrawablePage_Switch.RowsToSettings(rows, packed);
            // The two filled modes must repack to exactly the words they were read from.
            for (int i = 32; i < 36; i++) Assert.Equal(settings[i], packed[i]);
            // This includes mode 3, which was read from zeros and is now written as -1.
            Assert.Equal(-1, packed[36]);                   // unused modes are written as -1, -1
            Assert.Equal(-1, packed[51]);
            Assert.Equal(0, packed[31]);                    // words outside the modes stay untouched

            rows[0].Preset = UserSwitchModePreset.None;     // a mode the user cleared
            rows[1].Prompt = UserSwitchModePrompt.Voice;    // Quiet always keeps prompt 1
            DrawablePage_Switch.RowsToSettings(rows, packed);
            // A cleared mode is packed as -1, -1. The Quiet mode still packs to 17 even though its
            // prompt was changed to Voice.
            Assert.Equal(new double[] { -1, -1, 17 }, new[] { packed[32], packed[33], packed[34] });
        }
    }
}
