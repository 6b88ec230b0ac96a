/*
 * Exposes the offline-mode flags from the agent configuration store and keeps a separate saved
 * copy of the cache-if-online flag. UpdateSavedValues writes the current store value under the
 * AgentModeCacheIfOnline key, and ProcessSavedValues reads that same key back into
 * UseCacheEvenIfOnline. As a result, the public property reflects the saved value rather than the
 * live one.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class OfflineMode : BaseSettings<VUEMAgentConfigurationSetting>
    {
        private bool _useCacheEvenIfOnline;

        public bool OfflineModeEnabled
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentModeOffline]);
            }
        }

        /// <summary>
        /// Changes only through the setter or ProcessSavedValues. UseCacheEvenIfOnlineInternal
        /// holds the current store value for comparison.
        /// </summary>
        public bool UseCacheEvenIfOnline
        {
            get
            {
                return _useCacheEvenIfOnline;
            }
            set
            {
                _useCacheEvenIfOnline = value;
            }
        }

        public bool UseCacheEvenIfOnlineInternal
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentModeCacheIfOnline]);
            }
        }


        public bool UseCacheForActionsProcessing
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentModeCacheForActions]);
            }
        }

        
        public override void ProcessSavedValues()
        {
            UseCacheEvenIfOnline = SettingsHelper.GetAgentSavedBooleanRegistryValue(VuemConstants.AgentConfigurationSettings.AgentModeCacheIfOnline);
        }

        public override void UpdateSavedValues()
        {
            SettingsHelper.SetAgentSavedBooleanRegistryValue(VuemConstants.AgentConfigurationSettings.AgentModeCacheIfOnline, UseCacheEvenIfOnlineInternal);
        }
    }
}
