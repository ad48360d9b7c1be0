/*
 * Pairs a UserSwitchModePreset value with a display string for it. The constructor sets both, the
 * properties can replace either, and nothing here checks that they agree.
 */
using System;

namespace PRIBELIO
{
    public class PresetTranslator
    {
        private UserSwitchModePreset _preset;
        private String _presetDisplay;

        public PresetTranslator(UserSwitchModePreset preset, String presetDisplay)
        {
            _preset = preset;
            _presetDisplay = presetDisplay;
        }
        public UserSwitchModePreset Preset
        {
            get { return _preset; }
            set { _preset = value; }
        }

        public String Display
        {
            get { return _presetDisplay; }
            set { _presetDisplay = value; }
        }
    }
}
