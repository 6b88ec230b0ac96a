/*
 * Writes the machine-wide roaming profile and remote desktop profile policies from the agent's USV
 * configuration into two HKLM policy keys. Only settings missing from the previous history count
 * as changed. When any setting changed, every policy value is rewritten from the typed
 * MicrosoftUsv object, and a switch that is off deletes its value. A registry failure leaves
 * nothing recorded as applied.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    /// <summary>
    /// Applies the machine-wide roaming profile policies of the user state virtualization settings
    /// under HKLM\SOFTWARE\Policies: a policy whose switch is off is removed again.
    /// </summary>
    public class VuemMachineUsvSettingsController : VuemMachinePoliciesController<VUEMUSVConfigurationSetting>
    {
        private const string SystemPoliciesKey = @"SOFTWARE\Policies\Microsoft\Windows\System";
        private const string TerminalServicesPoliciesKey = @"SOFTWARE\Policies\Microsoft\Windows NT\Terminal Services";

        public VuemMachineUsvSettingsController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger, agentServiceSettings)
        {
            Entity = VuemEntityType.UsvConfigurationSetting;
            TaskType = VuemAgentTaskType.UsvSettings;
        }

        protected override bool ExecuteEntityPolicySettings()
        {
            // The policies are written from the typed settings in one pass whenever any USV
            // setting changed since the last pass.
            CurrentSettings = AgentServiceSettings.DataRepository.UsvConfigurationSettings
                .Where(x => PreviousSettings.Contains(x) == false).ToList();
            // This is a copy, so clearing AppliedSettings on failure does not also empty
            // CurrentSettings.
            AppliedSettings = CurrentSettings.ToList();

            // If the history holds A and B and the repository holds A, B and C, CurrentSettings is
            // [C] and the write goes ahead; with no new setting the registry is left untouched and
            // SettingUpdated stays false.
            if (CurrentSettings.Count == 0)
                return true;

            SettingUpdated = true;

            try
            {
                var usv = AgentServiceSettings.MicrosoftUsv;
                // CreateSubKey opens each key for writing and creates it if it is missing, which
                // needs write access to HKLM.
                using (var systemKey = Registry.LocalMachine.CreateSubKey(SystemPoliciesKey))
                using (var terminalServicesKey = Registry.LocalMachine.CreateSubKey(TerminalServicesPoliciesKey))
                {
                    SetOrDeleteValue(systemKey, "MachineProfilePath", usv.SetWindowsRoamingProfilesPath, usv.WindowsRoamingProfilesPath);
                    SetOrDeleteValue(systemKey, "DeleteRoamingCache", usv.DeleteRoamingCachedProfiles, 1);
                    SetOrDeleteValue(systemKey, "AddAdminGroupToRUP", usv.AddAdminGroupToRup, 1);
                    SetOrDeleteValue(systemKey, "CompatibleRUPSecurity", usv.CompatibleRupSecurity, 1);
                    // The switch and the value are inverted here: turning the disable switch on
                    // writes 0.
                    SetOrDeleteValue(systemKey, "SlowLinkDetectEnabled", usv.DisableSlowLinkDetect, 0);
                    SetOrDeleteValue(systemKey, "SlowLinkProfileDefault", usv.SlowLinkProfileDefault, 0);
                    SetOrDeleteValue(terminalServicesKey, "WFProfilePath", usv.SetRdsRoamingProfilesPath, usv.RdsRoamingProfilesPath);
                    SetOrDeleteValue(terminalServicesKey, "WFHomeDir", usv.SetRdsHomeDrivePath, usv.RdsHomeDrivePath);
                    // The drive letter shares its switch with the home drive path, so the two are
                    // written together or removed together.
                    SetOrDeleteValue(terminalServicesKey, "WFHomeDirDrive", usv.SetRdsHomeDrivePath, usv.RdsHomeDriveLetter);
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                // Nothing counts as applied, so the next pass tries again.
                AppliedSettings.Clear();
                return false;
            }

            return true;
        }

        private static void SetOrDeleteValue(RegistryKey key, string valueName, bool enabled, object value)
        {
            // An int value is stored as a DWORD and anything else as a string. A null value
            // deletes the entry even when the switch is on, and the existence check keeps
            // DeleteValue from throwing when the value is already gone.
            if (enabled && value != null)
                key.SetValue(valueName, value, value is int ? RegistryValueKind.DWord : RegistryValueKind.String);
            else if (key.GetValue(valueName) != null)
                key.DeleteValue(valueName);
        }
    }
}
