using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    /// <summary>
    /// Host-side base of the machine and user policy controllers. A pass reads the settings applied
    /// by the last pass from the execution history, lets the controller write what changed, and
    /// records the settings applied now when the pass changed anything.
    /// </summary>
    public abstract class VuemServicePoliciesController<T>
    {
        protected VuemServicePoliciesController(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            Logger = logger;
            AgentServiceSettings = agentServiceSettings;
            HistoryController = new VuemAgentServiceHistoryController(logger, agentServiceSettings);
        }

        protected ILogger Logger { get; }

        protected IAgentServiceSettings AgentServiceSettings { get; }

        protected VuemAgentServiceHistoryController HistoryController { get; }

        protected VuemEntityType Entity { get; set; }

        /// <summary>
        /// The task type the execution history is kept under.
        /// </summary>
        protected VuemAgentTaskType TaskType { get; set; }

        protected List<T> CurrentSettings { get; set; } = new List<T>();

        protected List<T> AppliedSettings { get; set; } = new List<T>();

        protected List<T> PreviousSettings { get; set; } = new List<T>();

        protected bool SettingUpdated { get; set; }

        /// <summary>
        /// The repository holds only the settings assigned to this agent, so every one of them is
        /// current, and the applied list starts as a copy of them.
        /// </summary>
        protected virtual bool CurrentSettingsFilter(T setting) => true;

        protected virtual bool AppliedSettingsFilter(T setting) => true;

        protected abstract bool ExecuteEntityPolicySettings();

        protected abstract List<T> ReadExecutionHistory();

        protected abstract void WriteExecutionHistory(List<T> settings);

        public bool ProcessEntitySettings()
        {
            try
            {
                PreviousSettings = ReadExecutionHistory() ?? new List<T>();

                var result = ExecuteEntityPolicySettings();

                if (SettingUpdated)
                    WriteExecutionHistory(PolicyHistory.Merge(PreviousSettings, CurrentSettings, AppliedSettings));

                return result;
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                return false;
            }
        }

        protected static void CreateRegistrySubKeyIfNotExists(RegistryKey key, string subKeyName)
        {
            using (var subKey = key.OpenSubKey(subKeyName))
            {
                if (subKey != null) return;
            }
            key.CreateSubKey(subKeyName)?.Close();
        }

        protected static void DeleteRegistryValueIfExists(RegistryKey key, string valueName)
        {
            if (key.GetValue(valueName) != null)
                key.DeleteValue(valueName, false);
        }

        protected static void DeleteRegistrySubKeyIfExists(RegistryKey key, string subKeyName)
        {
            using (var subKey = key.OpenSubKey(subKeyName))
            {
                if (subKey == null) return;
            }
            key.DeleteSubKeyTree(subKeyName);
        }
    }
}
