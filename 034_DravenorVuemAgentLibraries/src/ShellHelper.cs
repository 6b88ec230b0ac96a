using System;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Libraries
{
    /// <summary>
    /// Applies the shell state the agent settings ask for (kiosk mode taskbar) and restores the
    /// default shell
    /// </summary>
    public class ShellHelper
    {
        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;

        public ShellHelper(ILogger logger, IAgentSettings agentSettings)
        {
            _logger = logger;
            _agentSettings = agentSettings;
        }

        /// <summary>
        /// Hides the taskbar and Start button when kiosk mode hides the taskbar, shows them otherwise
        /// </summary>
        public void EnsureState()
        {
            try
            {
                if (_agentSettings.Kiosk.Enabled && _agentSettings.Kiosk.Advanced.HideTaskbar)
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(), "Hiding taskbar");
                    TaskbarNative.HideTaskbar();
                    TaskbarNative.HideStartMenu();
                }
                else
                {
                    RestoreDefaults();
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Shows the taskbar and Start button again
        /// </summary>
        public void RestoreDefaults()
        {
            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(), "Restoring taskbar");
                TaskbarNative.ShowTaskbar();
                TaskbarNative.ShowStartMenu();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }
    }
}
