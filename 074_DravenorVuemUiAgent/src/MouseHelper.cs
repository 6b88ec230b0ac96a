using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Microsoft.Windows.Hooks;

namespace Dravenor.Vuem.UiAgent
{
    /// <summary>
    /// Owns the low-level mouse hook that swallows mouse input while the user input is locked.
    /// </summary>
    public class MouseHelper
    {
        private readonly IAgentSettings _agentSettings;
        private readonly MouseHook _mouseHook = new MouseHook();

        public MouseHelper(IAgentSettings agentSettings)
        {
            _agentSettings = agentSettings;
        }

        public void Set()
        {
            _mouseHook.Set();
        }

        public void Release()
        {
            _mouseHook.Release();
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
                Set();
            }
        }
    }
}
