/*
 * Applies per-user profile settings from the agent's data repository to the user's registry hive
 * under HKEY_USERS, addressed by the controller's SID. ExecuteEntityPolicySettings filters the
 * current and applied settings and skips entries already in PreviousSettings. For each remaining
 * entry it opens the user's environment settings key, and if the entry is one of three profile
 * names it calls ProcessUsvSettings once per run. ProcessUsvSettings writes or deletes a single
 * cache value in a local-settings subkey, depending on the roaming-enabled entry. A setting whose
 * processing throws is dropped from AppliedSettings and the method returns false.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    public class VuemUserUsvSettingsController : VuemUserPoliciesController<VUEMUSVConfigurationSetting>
    {        

        
        /// <summary>
        /// The base constructor runs first with the SID and item name; this body then tags the
        /// controller with the USV entity and list-by-user task type.
        /// </summary>
        public VuemUserUsvSettingsController(string sidString, string itemName, ILogger logger, IAgentServiceSettings agentServiceSettings) : base(sidString, itemName, logger, agentServiceSettings)
        {
            Entity = VuemEntityType.UsvActions;
            TaskType = VuemAgentTaskType.UsvListPoliciesByUser;
        }

        /// <summary>
        /// Asks the agent controller to execute settings for this entity
        /// </summary>
        protected override bool ExecuteEntityPolicySettings()
        {
            var isSuccess = true;

            // CurrentSettings and AppliedSettings start from the same filtered entries; failures
            // are removed from AppliedSettings below.
            CurrentSettings = AgentServiceSettings.DataRepository.UsvConfigurationSettings.Where(CurrentSettingsFilter).ToList();
            AppliedSettings = AgentServiceSettings.DataRepository.UsvConfigurationSettings.Where(AppliedSettingsFilter).ToList();

            try
            {
                // Guards ProcessUsvSettings so it runs at most once per call, even when several of
                // the three profile names are new, because it reads every value it needs from
                // CurrentSettings itself.
                var isApplicationSettingsSet = false;
                foreach (var setting in CurrentSettings)
                {
                    // SettingUpdated becomes true only when at least one current entry is absent
                    // from PreviousSettings.
                    if (PreviousSettings.Contains(setting)) continue;

                    var isApplicationProcessed = true;
                    SettingUpdated = true;

                    if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        Logger.AddWarning(MiscUtils.GetCodePath(), "Updating setting: " + setting.Name);

                    // If the SID has no key under HKEY_USERS, the whole method returns false at
                    // once and the remaining settings are not visited.
                    var userClassesKeyRoot = Registry.Users.OpenSubKey(SidString, true);

                    if (userClassesKeyRoot == null)
                        return false;

                    if (userClassesKeyRoot.OpenSubKey(VuemRegUtils.PathUserEnvironmentSettings, true) == null)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), "Could not get or create UserEnvironmentSettings reg key.");
                        return false;
                    }

                    // This second, writable handle is the one passed to ProcessUsvSettings and
                    // closed in the finally block.
                    var userLogonSettingsRegKey = userClassesKeyRoot.OpenSubKey(VuemRegUtils.PathUserEnvironmentSettings, true);
                    
                    if (userLogonSettingsRegKey == null)
                       return false;

                    try
                    {
                        // Any other name is logged only in debug mode and still counts as applied.
                        switch (setting.Name)
                        {
                            case "ProfileRoamingEnabled":
                            case "ProfileLocalCacheEnabled":
                            case "ProfileLocalCacheDirectory":

                                if (!isApplicationSettingsSet)
                                {
                                    ProcessUsvSettings(userLogonSettingsRegKey);
                                    isApplicationSettingsSet = true;
                                }

                                break;
                            default:

                                if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                                    Logger.AddWarning(MiscUtils.GetCodePath(), "Setting is not supported: " + setting.Name);
                                break;
                        }
                    }
                    catch (Exception exc)
                    {
                        // The failure affects only this setting and the overall result; the loop
                        // continues with the next entry.
                        Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                        isSuccess = false;
                        isApplicationProcessed = false;
                    }
                    finally
                    {
                        // Both keys are closed whether processing succeeded or threw.
                        userLogonSettingsRegKey.Close();
                        userClassesKeyRoot.Close();
                    }

                    // Only entries that threw are removed, so unsupported names remain in
                    // AppliedSettings.
                    if (!isApplicationProcessed)
                        AppliedSettings.Remove(setting);
                }
            }
            catch (Exception exc)
            {
                // Catches failures outside the per-setting try, such as opening registry keys,
                // which end the loop early.
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Processes the USV settings.
        /// </summary>
        /// <param name="userEnvSettingsRegKey">The user env settings reg key.</param>
        void ProcessUsvSettings(RegistryKey userEnvSettingsRegKey)
        {
            // Creates the local-settings subkey when it is missing, so the writable open below can
            // find it.
            if (userEnvSettingsRegKey.OpenSubKey(VuemRegUtils.PathUserLocalSettings, true) == null)
                userEnvSettingsRegKey.CreateSubKey(VuemRegUtils.PathUserLocalSettings);

            var userLocalSettingsRegKey = userEnvSettingsRegKey.OpenSubKey(VuemRegUtils.PathUserLocalSettings, true);

            if (userLocalSettingsRegKey == null) return;

            // Both this entry and the directory entry must exist in CurrentSettings; a missing one
            // gives a null dereference here, which the caller's per-setting catch records.
            var enabledValue = CurrentSettings.FirstOrDefault(s => s.Name == "ProfileRoamingEnabled").Value;

            var directoryValue = CurrentSettings.FirstOrDefault(s => s.Name == "ProfileLocalCacheDirectory").Value;

            // Int32.Parse throws on a non-integer string such as "true", and the caller's catch
            // handles it.
            if (MiscUtils.IntToBool(Int32.Parse(enabledValue)))
            {
                // ExpandEnvironmentVariables uses the agent process's environment, so a variable
                // such as %TEMP% resolves for that process rather than for the target user.
                userLocalSettingsRegKey.SetValue(VuemRegUtils.RegValueVueLocalCacheType, System.Environment.ExpandEnvironmentVariables(directoryValue), RegistryValueKind.String);
            }
            else
            {
                // When roaming is disabled, any previously written cache value is removed rather
                // than left behind.
                DeleteRegistryValueIfExists(userLocalSettingsRegKey, VuemRegUtils.RegValueVueLocalCacheType);
            }

            userLocalSettingsRegKey.Close();
        }
    }
}
