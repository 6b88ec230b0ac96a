/*
 * Exposes twelve boolean switches, one per kind of agent item such as apps, printers, drives or
 * file associations. Each switch is read from the agent configuration settings through the
 * inherited indexer and converted by GetBooleanValue. The properties have no fields of their own;
 * each read calls the indexer again.
 */
namespace Dravenor.Agents.Configuration.Settings
{
    using Dravenor.Vuem.Common.Libraries;

    public class ASyncProcessing : BaseSettings<VUEMAgentConfigurationSetting>
    {
        #region Public Constructors

        public ASyncProcessing() { }

        #endregion

        /// <summary>
        /// Each key is the property name with "Enabled" added, for example ASyncVuemAppsProcessing
        /// reads "ASyncVuemAppsProcessingEnabled"; renaming a property does not change the key it
        /// reads.
        /// </summary>
        public bool ASyncVuemAppsProcessing => GetBooleanValue(this["ASyncVuemAppsProcessingEnabled"]);

        public bool ASyncVuemPrintersProcessing => GetBooleanValue(this["ASyncVuemPrintersProcessingEnabled"]);

        public bool ASyncVuemNetDrivesProcessing => GetBooleanValue(this["ASyncVuemNetDrivesProcessingEnabled"]);

        public bool ASyncVuemVirtualDrivesProcessing => GetBooleanValue(this["ASyncVuemVirtualDrivesProcessingEnabled"]);

        public bool ASyncVuemRegValuesProcessing => GetBooleanValue(this["ASyncVuemRegValuesProcessingEnabled"]);

        public bool ASyncVuemEnvVariablesProcessing => GetBooleanValue(this["ASyncVuemEnvVariablesProcessingEnabled"]);

        public bool ASyncVuemPortsProcessing => GetBooleanValue(this["ASyncVuemPortsProcessingEnabled"]);

        public bool ASyncVuemIniFilesOpsProcessing => GetBooleanValue(this["ASyncVuemIniFilesOpsProcessingEnabled"]);

        public bool ASyncVuemExtTasksProcessing => GetBooleanValue(this["ASyncVuemExtTasksProcessingEnabled"]);

        public bool ASyncVuemFileSystemOpsProcessing => GetBooleanValue(this["ASyncVuemFileSystemOpsProcessingEnabled"]);

        public bool ASyncVuemUserDsNsProcessing => GetBooleanValue(this["ASyncVuemUserDsNsProcessingEnabled"]);

        public bool ASyncVuemFileAssocsProcessing => GetBooleanValue(this["ASyncVuemFileAssocsProcessingEnabled"]);
    }
}
