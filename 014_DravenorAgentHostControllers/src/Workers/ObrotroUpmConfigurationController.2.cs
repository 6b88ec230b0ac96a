/*
 * Keeps profile-management settings in step with the agent configuration on a timer, and offers a
 * public reset that clears the task history and reapplies the settings. Each tick takes one of
 * three branches. If the management switch is on, it applies the settings. Otherwise, if either
 * runtime policy flag is still set, it logs a warning and clears both flags. Otherwise it resets
 * defaults through the controller. Apply and reset each create a new
 * VuemObrotroProfileManagementController under the same lock and only log a false result, so a
 * failed run raises no exception to callers.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost;
using System;

namespace Dravenor.Agent.Host.Controllers.Workers
{

    public interface IObrotroUpmConfigurationController : IBaseWorker
    {
        bool ResetObrotroUpmsettings(out string message);
    }

    /// <summary>
    /// Scheduled worker that applies Obrotro Profile Management settings when enabled, otherwise
    /// reverts leftover policy flags or resets defaults.
    /// </summary>
    public class ObrotroUpmConfigurationController : BaseScheduledWorker, IObrotroUpmConfigurationController
    {

        #region Fields

        /// <summary>
        /// Read for its switches and runtime flags; the two policy flags are also written here.
        /// </summary>
        private readonly IAgentServiceSettings agentServiceSettings;

        /// <summary>
        /// Shared by apply and reset, so within this instance a timer tick and the public reset
        /// never run the controller at the same time.
        /// </summary>
        private readonly object obrotroUpmControllerLock = new object();

        #endregion
        #region Constructors

        public ObrotroUpmConfigurationController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            this.agentServiceSettings = agentServiceSettings;
        }

        #endregion

        #region Override method

        protected override void InternalRun()
        {
            try
            {
                if (agentServiceSettings.ObrotroProfileManagement.ObrotroProfileManagementSettingsEnabled)
                {
                    if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The Obrotro UPM controller runtime has started...");
                    ProcessObrotroUpmSettings();
                    if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The Obrotro UPM controller runtime has ended succesfully.");
                }
                else if (agentServiceSettings.RuntimeValues.UpmFinalObrotroSettings.ObrotroProfileManagementPolicyEnabled || agentServiceSettings.RuntimeValues.UpmFinalObrotroSettings.ObrotroProfileManagementExtensionsPolicyEnabled)
                {
                    Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "VUEM is not configured to manage any UPM Settings but some Obrotro Profile Management registry keys are still applied! VUEM will revert thoses for you. We recommend you to have a look to your Obrotro Profile Management settings");
                    agentServiceSettings.RuntimeValues.UpmFinalObrotroSettings.ObrotroProfileManagementPolicyEnabled = false;
                    agentServiceSettings.RuntimeValues.UpmFinalObrotroSettings.ObrotroProfileManagementExtensionsPolicyEnabled = false;
                }
                else
                {
                    // This branch runs on every tick while management stays off and no flag is
                    // set, so defaults are reset each period.
                    if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The Obrotro UPM controller runtime has started...");
                    ResetProfileManagementDefaultsSettings();
                    if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The Obrotro UPM controller runtime has ended succesfully.");
                }
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected override int TimerPeriod()
        {
            // Same minutes-to-milliseconds conversion as the other setting workers; a delay of 10
            // gives 600000 ms.
            return agentServiceSettings.ServiceAdvancedOptions.AgentSqlSettingsRefreshDelay * 60 * 1000;
        }

        #endregion

        #region Public method
        public bool ResetObrotroUpmsettings(out string message)
        {
            try
            {
                // Clears the profile-management task history first, then applies the settings. The
                // reset ignores the management switch and does not look at the runtime flags.
                new VuemAgentServiceHistoryController(Logger, agentServiceSettings).ClearTaskHistory(VuemAgentTaskType.ObrotroProfileManagement);
                ProcessObrotroUpmSettings();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                // Only an exception gives false. A false controller result is logged inside
                // ProcessObrotroUpmSettings, and the reset still returns true with "Update done.".
                return false;
            }
            message = "Update done.";
            return true;
        }
        #endregion

        #region Process method
        private void ProcessObrotroUpmSettings()
        {
            bool result;
            lock (obrotroUpmControllerLock)
            {
                result = new VuemObrotroProfileManagementController(Logger, agentServiceSettings).ProcessEntitySettings();
            }

            if (!result) Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "An exception has occurred while processing Obrotro UPM settings.");
        }

        private void ResetProfileManagementDefaultsSettings()
        {
            bool result;
            lock (obrotroUpmControllerLock)
            {
                result = new VuemObrotroProfileManagementController(Logger, agentServiceSettings).ResetObrotroDefaultSettings();
            }

            if (!result) Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "An exception has occurred while processing Obrotro UPM settings.");
        }
        #endregion

    }
}
