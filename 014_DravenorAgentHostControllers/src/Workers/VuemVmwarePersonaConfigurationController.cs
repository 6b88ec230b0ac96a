/*
 * Applies Persona management settings on a timer while PersonaManagementEnabled is on, and on
 * demand through a reset that first clears the task history. Both paths create a new
 * VuemVmwarePersonaConfigurationController under one lock. A false result is only logged, so
 * callers learn of a failure only through exceptions.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost;
using System;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    public interface IVmwarePersonaConfigurationController : IBaseWorker
    {
        bool ResetVmwareSettings(out string message);
    }

    public class VmwarePersonaConfigurationController : BaseScheduledWorker, IVmwarePersonaConfigurationController
    {

        #region Fields

        private readonly IAgentServiceSettings agentServiceSettings;

        /// <summary>
        /// Keeps a timer tick and a reset from running the controller at the same time within this
        /// instance.
        /// </summary>
        private readonly object vmwarePersonaControllerLock = new object();
        #endregion
        #region Constructors

        public VmwarePersonaConfigurationController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            this.agentServiceSettings = agentServiceSettings;
        }

        #endregion

        #region Override method

        protected override void InternalRun()
        {
            try
            {
                // When the switch is off the tick returns at once, and no settings are reverted.
                if (!agentServiceSettings.VmwarePersona.PersonaManagementEnabled) return;
                if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The Vmware Persona settings controller runtime has started...");
                ProcessVmwarePersonaSettings();
                if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "The Vmware Persona settings controller runtime has ended succesfully.");
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
               Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), ex.Message);
            }
        }

        public bool ResetVmwareSettings(out string message)
        {
            try
            {
                // Skips the PersonaManagementEnabled check, so a reset applies the settings even
                // when the timer path would not.
                new VuemAgentServiceHistoryController(Logger, agentServiceSettings).ClearTaskHistory(VuemAgentTaskType.VmwareSettings);
                ProcessVmwarePersonaSettings();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
            // The success text here is "Reset done", not the "Update done." used by the other
            // workers' resets.
            message = "Reset done";
            return true;
        }
        protected override int TimerPeriod()
        {
            // Converts the refresh delay from minutes to milliseconds; 15 gives 900000.
            return  agentServiceSettings.ServiceAdvancedOptions.AgentSqlSettingsRefreshDelay * 60 * 1000;
        }

        #endregion

        #region  Private method

        private void ProcessVmwarePersonaSettings()
        {
            bool result;
            lock (vmwarePersonaControllerLock)
            {
                result = new VuemVmwarePersonaConfigurationController(Logger, agentServiceSettings).ProcessEntitySettings();
            }

            // Only a false result is logged here; exceptions from the controller propagate to
            // InternalRun or the reset.
            if (!result) Logger.AddException(Dravenor.Utilities.Utils.MiscUtils.GetCodePath(), "An exception has occurred while processing Vmware Persona settings.");
        }

        #endregion
    }
}
