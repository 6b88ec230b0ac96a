/*
 * Exposes one enforcement flag per action category named in its property. Each flag is read from
 * the agent-configuration entry whose key matches the property name, and is converted with
 * GetBooleanValue on every access, with nothing cached.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class FiltersProcessing: BaseSettings<VUEMAgentConfigurationSetting>
    {
        public FiltersProcessing()
        {

        }

        public bool EnforceAppsFiltersProcessing => GetBooleanValue(this["EnforceAppsFiltersProcessing"]);

        public bool EnforcePrintersFiltersProcessing => GetBooleanValue(this["EnforcePrintersFiltersProcessing"]);

        public bool EnforceNetDrivesFiltersProcessing => GetBooleanValue(this["EnforceNetDrivesFiltersProcessing"]);

        public bool EnforceVirtualDrivesFiltersProcessing => GetBooleanValue(this["EnforceVirtualDrivesFiltersProcessing"]);

        public bool EnforceRegValuesFiltersProcessing => GetBooleanValue(this["EnforceRegValuesFiltersProcessing"]);

        public bool EnforceEnvVariablesFiltersProcessing => GetBooleanValue(this["EnforceEnvVariablesFiltersProcessing"]);

        public bool EnforcePortsFiltersProcessing => GetBooleanValue(this["EnforcePortsFiltersProcessing"]);

        /// <summary>
        /// The key is spelled "IniFilesOps", while the ExtraFeatures keys for the same category use
        /// "IniFileOps"; each lookup uses its literal as written.
        /// </summary>
        public bool EnforceIniFilesOpsFiltersProcessing => GetBooleanValue(this["EnforceIniFilesOpsFiltersProcessing"]);

        public bool EnforceExtTasksFiltersProcessing => GetBooleanValue(this["EnforceExtTasksFiltersProcessing"]);

        public bool EnforceFileSystemOpsFiltersProcessing => GetBooleanValue(this["EnforceFileSystemOpsFiltersProcessing"]);

        /// <summary>
        /// The key uses "DsNs" casing, unlike the "UserDSNs" keys read in ExtraFeatures.
        /// </summary>
        public bool EnforceUserDsNsFiltersProcessing => GetBooleanValue(this["EnforceUserDsNsFiltersProcessing"]);

        public bool EnforceFileAssocsFiltersProcessing => GetBooleanValue(this["EnforceFileAssocsFiltersProcessing"]);

    }
}
