/*
 * Holds one row of user switch mode settings: index, preset, volume, bass, treble, tinnitus masker
 * level and prompt. One constructor takes the enum values directly. The other finds the preset
 * from its name and the prompt from its integer code. After construction, every field can be
 * changed through its property.
 */
using System;
using PRIBELIO;

namespace PRIBELIO
{
    public class UserSwitchModeRow
    {
        private int _index;
        private UserSwitchModePreset _preset;
        private int _volume;
        private int _bass;
        private int _treble;
        private int _tinnitusMasker;
        private UserSwitchModePrompt _prompt;
        public UserSwitchModeRow(int index, UserSwitchModePreset preset, int volume, int bass, int treble, int tinnitusMasker, UserSwitchModePrompt prompt)
        {
            _index = index;
            _preset = preset;
            _volume = volume;
            _bass = bass;
            _treble = treble;
            _tinnitusMasker = tinnitusMasker;
            _prompt = prompt;
        }

        /// <summary>
        /// If no preset name matches, _preset keeps the enum default, the value whose underlying
        /// number is 0. The same holds for _prompt when no member equals prompt.
        /// </summary>
        public UserSwitchModeRow(int index, String preset, int volume, int bass, int treble, int tinnitusMasker, int prompt)
        {
            _index = index;
            foreach (UserSwitchModePreset p in Enum.GetValues(typeof(UserSwitchModePreset)))
            {
                // This is an exact, case-sensitive match against each member's ToString name, so a
                // name that differs only in letter case finds nothing.
                if (preset == p.ToString())
                {
                    _preset = p;
                    break;
                }
            }
            _volume = volume;
            _bass = bass;
            _treble = treble;
            _tinnitusMasker = tinnitusMasker;
            foreach (UserSwitchModePrompt p in Enum.GetValues(typeof(UserSwitchModePrompt)))
            {
                // The match is on the member's numeric value, and the break keeps the first member
                // found with that value.
                if (prompt == (int)p)
                {
                    _prompt = p;
                    break;
                }
            }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public UserSwitchModePreset Preset
        {
            get { return _preset; }
            set { _preset = value; }
        }

        public int Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        public int Bass
        {
            get { return _bass; }
            set { _bass = value; }
        }

        public int Treble
        {
            get { return _treble; }
            set { _treble = value; }
        }

        public int TinnitusMasker
        {
            get { return _tinnitusMasker; }
            set { _tinnitusMasker = value; }
        }

        public UserSwitchModePrompt Prompt
        {
            get { return _prompt; }
            set { _prompt = value; }
        }
    }
}
