using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Microsoft.Windows.Hooks;

namespace Dravenor.Vuem.UiAgent
{
    /// <summary>
    /// Owns the low-level keyboard hook that locks the Windows key, Ctrl+Esc and optionally
    /// Alt+Tab while the user input is locked.
    /// </summary>
    public class KeyboardHelper
    {
        private readonly IAgentSettings _agentSettings;
        private readonly KeyboardHook _keyboardHook = new KeyboardHook();
        private bool _lockAltTab;

        public KeyboardHelper(IAgentSettings agentSettings)
        {
            _agentSettings = agentSettings;
        }

        public void Set(bool lockAltTab)
        {
            _lockAltTab = lockAltTab;
            _keyboardHook.Set(lockAltTab);
        }

        public void Release()
        {
            _keyboardHook.Release();
        }

        /// <summary>
        /// Sets or releases the hook to match the input lock of the settings; reinstall first
        /// releases a hook that is set, so that it is installed again.
        /// </summary>
        public void EnsureState(bool reinstall)
        {
            if (!_agentSettings.RuntimeValues.InputLocked || reinstall)
            {
                Release();
            }

            if (_agentSettings.RuntimeValues.InputLocked)
            {
                Set(_lockAltTab);
            }
        }
    }
}
