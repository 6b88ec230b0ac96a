/*
 * Exposes twelve flags from the agent configuration store, each backed by an Unassign…OnSessionEnd
 * key. There is one flag per kind of configured item, such as apps, printers, drives, registry
 * values and ports. Each property reads its key and converts it with GetBooleanValue on every
 * call, with no caching. The kinds match the reconnect flags in ReconnectionActions but use a
 * separate set of keys. Reverting at session end is therefore configured independently of
 * reprocessing on reconnect.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class RevertProcessing : BaseSettings<VUEMAgentConfigurationSetting>
    {
        public bool RevertUnassignedVuemApps
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignAppsOnSessionEnd]);
            }
        }

        public bool RevertUnassignedVuemPrinters
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignPrnsOnSessionEnd]);
            }
        }

        /// <summary>
        /// Network and virtual drives are read from separate keys, so each can be reverted without
        /// the other.
        /// </summary>
        public bool RevertUnassignedVuemNetDrives
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignDrvsOnSessionEnd]);
            }
        }


        public bool RevertUnassignedVuemVirtualDrives
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignVrtlDrvsOnSessionEnd]);
            }
        }

        /// <summary>
        /// Registry values and environment variables are controlled by separate keys here too.
        /// </summary>
        public bool RevertUnassignedVuemRegValues
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignVueRegValuesOnSessionEnd]);
            }
        }

        public bool RevertUnassignedVuemEnvVariables
        {
            get
            {
                return
                    GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignVueEnvVarsValuesOnSessionEnd]);
            }
        }

        public bool RevertUnassignedVuemPorts
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignVuePortsOnSessionEnd]);
            }
        }

        public bool RevertUnassignedVuemIniFilesOps
        {
            get
            {
                return
                    GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignVueIniFilesOpsOnSessionEnd]);
            }
        }

        /// <summary>
        /// External tasks have their own key, independent of the INI file and file system operation
        /// flags beside it.
        /// </summary>
        public bool RevertUnassignedVuemExtTasks
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignVueExtTskOnSessionEnd]);
            }
        }

        public bool RevertUnassignedVuemFileSystemOps
        {
            get
            {
                return
                    GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignVueFileSystemOpsOnSessionEnd]);
            }
        }

        public bool RevertUnassignedVuemUserDsNs
        {
            get
            {
                return
                    GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignVueUserDsNsOnSessionEnd]);
            }
        }

        public bool RevertUnassignedVuemFileAssocs
        {
            get
            {
                return
                    GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.UnassignVueFileAssocsOnSessionEnd]);
            }
        }
    }
}
