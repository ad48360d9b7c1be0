/*
 * Pairs a UserSwitchModePrompt value with a display string for it. The constructor sets both, the
 * properties can replace either, and nothing here checks that they agree.
 */
using System;

namespace PRIBELIO
{
    public class PromptTranslator
    {
        private UserSwitchModePrompt _prompt;
        private String _promptDisplay;

        public PromptTranslator(UserSwitchModePrompt prompt, String promptDisplay)
        {
            _prompt = prompt;
            _promptDisplay = promptDisplay;
        }

        public UserSwitchModePrompt Prompt
        {
            get { return _prompt; }
            set { _prompt = value; }
        }

        public String Display
        {
            get { return _promptDisplay; }
            set { _promptDisplay = value; }
        }
    }
}
