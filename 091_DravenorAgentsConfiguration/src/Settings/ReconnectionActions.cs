/*
 * Exposes twelve flags from the agent configuration store, one per kind of configured item, such
 * as apps, printers, drives, registry values, ports and file associations. Each flag decides
 * whether that kind is processed again on reconnect. Each property reads its own key on every call
 * and converts it with GetBooleanValue. Nothing is cached here, so a changed store value shows up
 * at the next read. No flag depends on another: each kind can be turned on or off on its own.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class ReconnectionActions : BaseSettings<VUEMAgentConfigurationSetting>
    {


        public bool ProcessVuemAppsOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemAppsOnRecon]);
            }
        }

        public bool ProcessVuemPrintersOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemPrintersOnRecon]);
            }
        }

        /// <summary>
        /// Network drives and virtual drives use separate keys, so enabling one leaves the other as
        /// stored.
        /// </summary>
        public bool ProcessVuemNetDrivesOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemDrivesOnRecon]);
            }
        }


        public bool ProcessVuemVirtualDrivesOnReconnect
        {
            get
            {
                return
                    GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemVirtualDrivesOnRecon]);
            }
        }

        /// <summary>
        /// Registry values and environment variables likewise have independent keys, even though
        /// both are environment-style items.
        /// </summary>
        public bool ProcessVuemRegValuesOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemRegValuesOnRecon]);
            }
        }

        public bool ProcessVuemEnvVariablesOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemEnvVariablesOnRecon]);
            }
        }


        public bool ProcessVuemPortsOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemPortsOnRecon]);
            }
        }

        /// <summary>
        /// INI file operations, external tasks and file system operations each have their own key;
        /// turning on one does not imply the others.
        /// </summary>
        public bool ProcessVuemIniFilesOpsOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemIniFilesOpsOnRecon]);
            }
        }

        public bool ProcessVuemExtTasksOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemExtTasksOnRecon]);
            }
        }

        public bool ProcessVuemFileSystemOpsOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemFileSytemOpsOnRecon]);
            }
        }

        /// <summary>
        /// UserDsNs items are read from their own key, separate from the file system operations
        /// flag above.
        /// </summary>
        public bool ProcessVuemUserDsNsOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemUserDsNsOnRecon]);
            }
        }

        public bool ProcessVuemFileAssocsOnReconnect
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ProcessConfiguredVuemFileAssocsOnRecon]);
            }
        }


    }
}
