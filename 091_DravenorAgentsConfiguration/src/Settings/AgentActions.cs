/*
 * Gives the agent's twelve processing switches as booleans read from the agent configuration
 * settings: apps, printers, network and virtual drives, registry values, environment variables,
 * ports, ini files, external tasks, file system operations, user DSNs and file associations. These
 * are the same categories as the async switches, but the keys take the form
 * ProcessVuem<Category>Enabled.
 */
namespace Dravenor.Agents.Configuration.Settings
{
    using Dravenor.Vuem.Common.Libraries;

    public class AgentActions : BaseSettings<VUEMAgentConfigurationSetting>
    {
        #region Public Constructors

        public AgentActions() { }

        #endregion

        /// <summary>
        /// Key is the property name plus "Enabled"; each read goes through the indexer again.
        /// </summary>
        public bool ProcessVuemApps => GetBooleanValue(this["ProcessVuemAppsEnabled"]);

        public bool ProcessVuemPrinters => GetBooleanValue(this["ProcessVuemPrintersEnabled"]);

        public bool ProcessVuemNetDrives => GetBooleanValue(this["ProcessVuemNetDrivesEnabled"]);

        public bool ProcessVuemVirtualDrives => GetBooleanValue(this["ProcessVuemVirtualDrivesEnabled"]);

        public bool ProcessVuemRegValues => GetBooleanValue(this["ProcessVuemRegValuesEnabled"]);

        public bool ProcessVuemEnvVariables => GetBooleanValue(this["ProcessVuemEnvVariablesEnabled"]);

        public bool ProcessVuemPorts => GetBooleanValue(this["ProcessVuemPortsEnabled"]);

        public bool ProcessVuemIniFilesOps => GetBooleanValue(this["ProcessVuemIniFilesOpsEnabled"]);

        public bool ProcessVuemExtTasks => GetBooleanValue(this["ProcessVuemExtTasksEnabled"]);

        public bool ProcessVuemFileSystemOps => GetBooleanValue(this["ProcessVuemFileSystemOpsEnabled"]);

        public bool ProcessVuemUserDsns => GetBooleanValue(this["ProcessVuemUserDsnsEnabled"]);

        public bool ProcessVuemFileAssocs => GetBooleanValue(this["ProcessVuemFileAssocsEnabled"]);
    }
}
