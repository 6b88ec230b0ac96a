/*
 * Exposes advanced agent-service options, mixing values from the agent configuration store with
 * machine-level saved values read through SettingsHelper. Debug mode combines both sources: a
 * machine override is OR'd with the store flag. That override is cached after its first read until
 * RefreshAgentServiceDebugModeLocalOverride reloads it. Numeric delays fall back to fixed defaults
 * when missing or invalid. Group lists are split on semicolons into a new list on each call.
 */
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;

namespace Dravenor.Agents.Configuration.Settings
{
    public class ServiceAdvancedOptions : BaseSettings<VUEMAgentConfigurationSetting>
    {
        /// <summary>
        /// Null means the override has not been read yet. The first get of
        /// AgentServiceDebugModeLocalOverride fills it, and later gets reuse it.
        /// </summary>
        private bool? _agentServiceDebugModeLocalOverride;
        
       

		public bool AgentServiceDebugMode
        {
            get
            {
                // The override is checked first and short-circuits: when it is true, the store
                // value is not read at all, so a store value of false cannot switch debug mode
                // off.
                return AgentServiceDebugModeLocalOverride || GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentServiceDebugMode]);
            }
        }

        public bool AgentServiceDebugModeLocalOverride
        {
            get
            {
                return _agentServiceDebugModeLocalOverride ?? (_agentServiceDebugModeLocalOverride = SettingsHelper.GetMachineSavedBooleanRegistryValue(VuemConstants.AgentConfigurationSettings.AgentServiceDebugModeLocalOverride)).Value;
            }
        }

        /// <summary>
        /// The only way to pick up a changed machine value after the first read; without calling
        /// it, the cached value stays for the object's lifetime.
        /// </summary>
        public void RefreshAgentServiceDebugModeLocalOverride()
        {
            _agentServiceDebugModeLocalOverride = SettingsHelper.GetMachineSavedBooleanRegistryValue(VuemConstants.AgentConfigurationSettings.AgentServiceDebugModeLocalOverride);
        }

        public bool ByPassie4UinitCheck
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.ByPassIE4UinitCheck]);
            }
        }

        public bool UseCacheEvenIfOnline
        {
            get
            {
                // Read from the machine saved values on every call, not from the store, and not
                // cached like the debug override.
                return SettingsHelper.GetMachineSavedBooleanRegistryValue(VuemConstants.AgentConfigurationSettings.AgentModeCacheIfOnline);
            }
        }


        public int AgentDesktopsExtraLaunchDelay
        {
            get
            {
                var val = this[VuemConstants.AgentConfigurationSettings.AgentModeDesktiopsLaunchExtraDelay];
                if (String.IsNullOrEmpty(val))
                    return 0;
                // A missing or empty value gives 0. Any other text goes to Int32.Parse, so "abc"
                // throws FormatException instead of falling back.
                return Int32.Parse(val);
            }
        }

        public int AgentCacheRefreshDelay
        {
            get
            {
                string val = this[VuemConstants.AgentConfigurationSettings.AgentModeCacheManualRefreshDelayKey];
                int delay;
                // Blank, non-numeric, zero or negative text gives the default of 30. A positive
                // value is kept, except on a cloud agent, where it is raised to at least 15. For
                // example, "10" gives 10 otherwise but 15 on a cloud agent, and "40" gives 40 on
                // both.
                if (!string.IsNullOrWhiteSpace(val) && int.TryParse(val, out delay) && delay > 0)
                {
                    return VuemValues.IsCloudAgent
                        ? Math.Max(15, delay) : delay;
                }
                    
                return 30;
            }
        }

        public int AgentSqlSettingsRefreshDelay
        {
            get
            {
                string val = this[VuemConstants.AgentConfigurationSettings.SqlSettingRefreshDelay];
                int delay;
                // Same rule as AgentCacheRefreshDelay but with a default of 15. "5" gives 5, or 15
                // on a cloud agent, while "0" or "x" gives 15.
                if (!string.IsNullOrWhiteSpace(val) && int.TryParse(val, out delay) && delay > 0)
                {
                    return VuemValues.IsCloudAgent
                        ? Math.Max(15, delay) : delay;
                }

                return 15;
            }
        }

        public bool AgentLaunchExcludeGroups
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentLauchExcludeGroups]);
            }
        }

        public List<string> AgentLaunchExcludedGroups
        {
            get
            {
                var val = this[VuemConstants.AgentConfigurationSettings.AgentLaunchExcludedGroups];
                var retVal = new List<string>();

                if (!String.IsNullOrEmpty(val))
                {
                    // Split keeps empty entries, so a trailing ';' adds an empty group name. The
                    // list is new on each call, so changing it does not affect the store.
                    retVal.AddRange(val.Split(';'));
                }

                return retVal;
            }
        }
        public bool AgentLaunchIncludeGroups
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentLauchIncludeGroups]);
            }
        }

        public List<string> AgentLaunchIncludedGroups
        {
            get
            {
                var val = this[VuemConstants.AgentConfigurationSettings.AgentLaunchIncludedGroups];
                var retVal = new List<string>();

                if (!String.IsNullOrEmpty(val))
                {
                    // Same splitting as the excluded list: "g1;g2" gives two names, and null or
                    // empty gives an empty list.
                    retVal.AddRange(val.Split(';'));
                }

                return retVal;
            }
        }
    }
}
