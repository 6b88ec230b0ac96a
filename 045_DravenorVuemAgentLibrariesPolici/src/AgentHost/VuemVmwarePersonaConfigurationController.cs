/*
 * Converts the persona configuration settings in the agent's data repository into registry values
 * and subkeys under the Microsoft and Obrotro policy branches. ExecuteEntityPolicySettings keeps
 * only the settings not already in PreviousSettings. For each one it opens or creates the target
 * keys and dispatches on the setting's name to a private Set method. Each Set method looks up the
 * values it needs by name in CurrentSettings, so a group's companion values must be present in the
 * same pass. A write that throws is logged, removed from AppliedSettings and makes the whole call
 * return false, while the loop goes on with the other settings. SetArrayRegistryKey is the shared
 * helper that rebuilds a subkey from a semicolon-separated list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.DirectoryServices.Controller;
using Dravenor.Vuem.Agent.Libraries;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    /// <summary>
    /// Applies the user profile policies from PersonaConfigurationSettings under
    /// HKLM\SOFTWARE\Policies, under both the Microsoft branch and the Obrotro branch. Each
    /// setting is handled at most once across passes: anything already in PreviousSettings is
    /// skipped. Each related group of settings is written once per pass.
    /// </summary>
    public class VuemVmwarePersonaConfigurationController : VuemMachinePoliciesController<VUEMPersonaConfigurationSetting>
    {
        /// <summary>
        /// Fixes the entity and task type for this controller; nothing else in this class changes
        /// them after construction.
        /// </summary>
        public VuemVmwarePersonaConfigurationController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger, agentServiceSettings)
        {
            Entity = VuemEntityType.VmwareHorizonViewUserProfileVirtualization;
            TaskType = VuemAgentTaskType.VmwareSettings;
        }

        /// <summary>
        /// Runs one pass over the repository's persona settings. Returns false if any write threw,
        /// or if the SOFTWARE key could not be opened. The mem flags below live only for this call,
        /// so a group written in one pass can be written again in a later pass when one of its
        /// settings is new then.
        /// </summary>
        protected override bool ExecuteEntityPolicySettings()
        {
            // Overall result for the pass. It turns false on the first failed setting and never
            // goes back to true, while the loop keeps processing the remaining settings.
            bool isSuccessCommandExecution = true;
            // One flag per group that several setting names can trigger. Whichever name of a group
            // comes first in CurrentSettings calls the group's setter, which reads all of the
            // group's values itself. Later names of that group see the flag set and skip. Example:
            // if both names of the SetEnableFolderRedirection branch are present, the first writes
            // both DWORDs and the second does nothing.
            bool memOptionalDWordPolicy = false;
            bool memValueUserStoreIntegration = false;
            bool memEnableFolderRedirection = false;
            bool memDoNotKillProcessesInunattendedMode = false;
            bool memRegistryList07 = false;
            bool memDoNotKillRTHProcesses = false;
            bool memRegistryList06 = false;
            bool memMoveOpenFilesUsingReplicationAgent = false;
            bool memRegistryList05 = false;
            bool memCopyUsingLongFileNames = false;
            bool memRegistryList04 = false;
            bool memRegistryList03 = false;
            bool memValueRedirectedDownloadsFolder = false;
            bool memStringPolicy23 = false;
            bool memLogoffRoamedProfileWhenProfileLoadingTimeExceeds = false;
            bool memSubKeyPolicy02 = false;
            bool memSubKeyPolicy01 = false;
            bool memStringPolicy22 = false;
            bool memStringPolicy21 = false;
            bool memStringPolicy20 = false;
            bool memStringPolicy19 = false;
            bool memStringPolicy18 = false;
            bool memStringPolicy17 = false;
            bool memStringPolicy16 = false;
            bool memStringPolicy15 = false;
            bool memStringPolicy14 = false;
            bool memStringPolicy13 = false;
            bool memStringPolicy12 = false;
            bool memStringPolicy11 = false;
            bool memStringPolicy10 = false;
            bool memStringPolicy09 = false;
            bool memStringPolicy08 = false;
            bool memStringPolicy07 = false;
            bool memStringPolicy06 = false;
            bool memStringPolicy05 = false;
            bool memStringPolicy04 = false;
            bool memStringPolicy03 = false;
            bool memStringPolicy02 = false;
            bool memStringPolicy01 = false;
            bool memRegistryList02 = false;
            bool memRegistryList01 = false;

            // Settings not already in PreviousSettings, compared with Contains and so with the
            // setting type's own equality. The setters below read their values only from this
            // list, so a companion value that is not in it makes FirstOrDefault return null and
            // the following Value access throw.
            CurrentSettings = AgentServiceSettings.DataRepository.PersonaConfigurationSettings
                .Where(x => PreviousSettings.Contains(x) == false).ToList();

            // Starts with the same settings in the same order as CurrentSettings, but as a
            // separate list. Removing a failed setting from it therefore leaves CurrentSettings
            // intact for the setters still to run in this pass.
            AppliedSettings = AgentServiceSettings.DataRepository.PersonaConfigurationSettings
                .Where(x => CurrentSettings.Contains(x)).ToList();

            foreach (VUEMPersonaConfigurationSetting setting in CurrentSettings)
            {
                if (PreviousSettings.Contains(setting))
                    continue;

                // Per-setting result; only this flag decides whether the current setting is
                // removed from AppliedSettings after the write.
                bool memIsSuccessCommandExecution = true;
                // Raised for every setting that reaches this point, including settings whose name
                // no branch handles and settings whose write fails.
                SettingUpdated = true;

                if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), "Settings Detected: " + setting.Name);
                }

                // The named keys opened below are closed in the finally block at the end of each
                // iteration, so every setting works on freshly opened handles.
                RegistryKey registryKeyLocalMachine = Registry.LocalMachine;
                // Without a writable SOFTWARE key the method returns false at once. This setting
                // and every later one in CurrentSettings are left unprocessed for this pass.
                if (registryKeyLocalMachine.OpenSubKey(@"SOFTWARE\", true) == null)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Unable to Find SOFTWARE Subkey");
                    return false;
                }

                RegistryKey registryKeySoftware = registryKeyLocalMachine.OpenSubKey(@"SOFTWARE\", true);

                // Each level is created only if it is missing and is then reopened with write
                // access. CreateSubKey's return value is not used; the OpenSubKey call that
                // follows supplies the key that is written to.
                if (registryKeySoftware.OpenSubKey("Policies") == null)
                {
                    registryKeySoftware.CreateSubKey("Policies");
                }

                RegistryKey registryKeyPolicies = registryKeySoftware.OpenSubKey("Policies", true);

                if (registryKeyPolicies.OpenSubKey("Microsoft") == null)
                {
                    registryKeyPolicies.CreateSubKey("Microsoft");
                }

                if (registryKeyPolicies.OpenSubKey("Obrotro") == null)
                {
                    registryKeyPolicies.CreateSubKey("Obrotro");
                }

                // Both vendor branches are opened writable because several setters write straight
                // into them rather than into a child key.
                RegistryKey registryKeyMicrosoft = registryKeyPolicies.OpenSubKey("Microsoft", true);
                RegistryKey registryKeyObrotro = registryKeyPolicies.OpenSubKey("Obrotro", true);

                // Microsoft\Windows, Obrotro\CtxProfile, Obrotro\Wem and
                // Obrotro\UserProfileManager all exist after these checks, so no setter has to
                // create its parent key.
                if (registryKeyMicrosoft.OpenSubKey("Windows") == null)
                {
                    registryKeyMicrosoft.CreateSubKey("Windows");
                }

                if (registryKeyObrotro.OpenSubKey(@"CtxProfile\") == null)
                {
                    registryKeyObrotro.CreateSubKey(@"CtxProfile\");
                }

                if (registryKeyObrotro.OpenSubKey("Wem") == null)
                {
                    registryKeyObrotro.CreateSubKey("Wem");
                }

                if (registryKeyObrotro.OpenSubKey("UserProfileManager") == null)
                {
                    registryKeyObrotro.CreateSubKey("UserProfileManager");
                }

                RegistryKey registryKeyMicrosoftWindows = registryKeyMicrosoft.OpenSubKey("Windows", true);
                RegistryKey registryKeyObrotroWem = registryKeyObrotro.OpenSubKey("Wem", true);
                RegistryKey registryKeyObrotroCtxProfile = registryKeyObrotro.OpenSubKey(@"CtxProfile\", true);
                RegistryKey registryKeyObrotroUserProfileManager = registryKeyObrotro.OpenSubKey("UserProfileManager", true);

                // Every setter runs inside this try. A parse error, a missing companion setting or
                // a registry error is therefore caught, logged and recorded as a failure of this
                // one setting instead of ending the pass.
                try
                {
                    // Names are compared with ==, so matching here is case-sensitive, while most
                    // setters look up their values after ToLower. A name listed in a branch is
                    // often a group's flag or list, not necessarily the value its setter writes.
                    if (setting.Name == StringLookup.Get(-240194251) || setting.Name == StringLookup.Get(-240194107))
                    {
                        if (memOptionalDWordPolicy == false)
                        {
                            SetOptionalDWordPolicy(registryKeyObrotro);
                            memOptionalDWordPolicy = true;
                        }
                    }
                    else if (setting.Name == "userstoreintegration" || setting.Name == "UserStoreUserTitle" || setting.Name == "UserStoreHomeDrive")
                    {
                        if (memValueUserStoreIntegration == false)
                        {
                            SetUserStoreIntegration(registryKeyObrotro);
                            memValueUserStoreIntegration = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194388) || setting.Name == StringLookup.Get(-240194237))
                    {
                        if (memEnableFolderRedirection == false)
                        {
                            SetEnableFolderRedirection(registryKeyObrotroCtxProfile);
                            memEnableFolderRedirection = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194412))
                    {
                        SetRedirectAppData(registryKeyMicrosoftWindows, registryKeyObrotroCtxProfile);
                    }
                    else if (setting.Name == "disablevmwaremultisessionoptimizations")
                    {
                        SetDisableVmwareMultiSessionOptimizations(registryKeyObrotroWem);
                    }
                    else if (setting.Name == "enableperformanceoptimizations")
                    {
                        SetPerformanceOptimizations(registryKeyObrotroCtxProfile);
                    }
                    else if (setting.Name == "donotkillprocessesinunattendedmode" || setting.Name == StringLookup.Get(-240194364))
                    {
                        if (memDoNotKillProcessesInunattendedMode == false)
                        {
                            SetDoNotKillProcessesInunattendedMode(registryKeyMicrosoft, registryKeyMicrosoftWindows, registryKeyObrotroCtxProfile);
                            memDoNotKillProcessesInunattendedMode = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194468) || setting.Name == StringLookup.Get(-240194555))
                    {
                        if (memRegistryList07 == false)
                        {
                            SetRegistryList07(registryKeyMicrosoft);
                            memRegistryList07 = true;
                        }
                    }
                    else if (setting.Name == "donotkillrthprocesses" || setting.Name == StringLookup.Get(-240194492))
                    {
                        if (memDoNotKillRTHProcesses == false)
                        {
                            SetDoNotKillRTHProcesses(registryKeyMicrosoft, registryKeyMicrosoftWindows, registryKeyObrotroCtxProfile);
                            memDoNotKillRTHProcesses = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240193562) || setting.Name == StringLookup.Get(-240193663))
                    {
                        if (memRegistryList06 == false)
                        {
                            SetRegistryList06(registryKeyMicrosoft);
                            memRegistryList06 = true;
                        }
                    }
                    else if (setting.Name == "moveopenfilesusingreplicationagent" || setting.Name == StringLookup.Get(-240193590))
                    {
                        if (memMoveOpenFilesUsingReplicationAgent == false)
                        {
                            SetMoveOpenFilesUsingReplicationAgent(registryKeyMicrosoft, registryKeyMicrosoftWindows, registryKeyObrotroCtxProfile);
                            memMoveOpenFilesUsingReplicationAgent = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240193680) || setting.Name == StringLookup.Get(-240193761))
                    {
                        if (memRegistryList05 == false)
                        {
                            SetRegistryList05(registryKeyMicrosoft);
                            memRegistryList05 = true;
                        }
                    }
                    else if (setting.Name == "copyusinglongfilenames" || setting.Name == StringLookup.Get(-240193700))
                    {
                        if (memCopyUsingLongFileNames == false)
                        {
                            SetCopyUsingLongFileNames(registryKeyMicrosoft, registryKeyMicrosoftWindows, registryKeyObrotroCtxProfile);
                            memCopyUsingLongFileNames = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240193814) || setting.Name == StringLookup.Get(-240193903))
                    {
                        if (memRegistryList04 == false)
                        {
                            SetRegistryList04(registryKeyMicrosoft);
                            memRegistryList04 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240193987) || setting.Name == StringLookup.Get(-240193838))
                    {
                        if (memRegistryList03 == false)
                        {
                            SetRegistryList03(registryKeyMicrosoft);
                            memRegistryList03 = true;
                        }
                    }
                    else if (setting.Name == "maintainingfilecswinterval")
                    {
                        SetMaintainingFileCSWInterval(registryKeyMicrosoftWindows);
                    }
                    else if (setting.Name == "redirectionenablevmwaredownloads" || setting.Name == "Downloads")
                    {
                        if (memValueRedirectedDownloadsFolder == false)
                        {
                            SetRedirectionEnableVmwareDownloads(registryKeyObrotroWem, registryKeyObrotro);
                            memValueRedirectedDownloadsFolder = true;
                        }
                    }
                    else if (setting.Name == "redirectiondownloaddestination")
                    {
                        SetRedirectionDownloadDestination(registryKeyObrotroWem);
                    }
                    else if (setting.Name == StringLookup.Get(-240195149) || setting.Name == StringLookup.Get(-240193982))
                    {
                        if (memStringPolicy23 == false)
                        {
                            SetStringPolicy23(registryKeyObrotro);
                            memStringPolicy23 = true;
                        }
                    }
                    else if (setting.Name == "logoffroamedprofilewhenprofileloadingtimeexceeds" || setting.Name == StringLookup.Get(-240195192) || setting.Name == StringLookup.Get(-240195176))
                    {
                        if (memLogoffRoamedProfileWhenProfileLoadingTimeExceeds == false)
                        {
                            SetLogoffRoamedProfileWhenProfileLoadingTimeExceeds(registryKeyMicrosoft);
                            memLogoffRoamedProfileWhenProfileLoadingTimeExceeds = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240195283) || setting.Name == StringLookup.Get(-240195129) || setting.Name == StringLookup.Get(-240195128) || setting.Name == StringLookup.Get(-240195101))
                    {
                        if (memSubKeyPolicy02 == false)
                        {
                            SetSubKeyPolicy02(registryKeyObrotro);
                            memSubKeyPolicy02 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240195238) || setting.Name == StringLookup.Get(-240195210) || setting.Name == StringLookup.Get(-240195323) || setting.Name == StringLookup.Get(-240195298))
                    {
                        if (memSubKeyPolicy01 == false)
                        {
                            SetSubKeyPolicy01(registryKeyMicrosoft);
                            memSubKeyPolicy01 = true;
                        }
                    }
                    else if (setting.Name == "outlooksearchroamingmode")
                    {
                        SetOutlookSearchRoamingMode(registryKeyObrotroCtxProfile);
                    }
                    else if (setting.Name == StringLookup.Get(-240195341) || setting.Name == StringLookup.Get(-240195435))
                    {
                        if (memStringPolicy22 == false)
                        {
                            SetStringPolicy22(registryKeyObrotroUserProfileManager);
                            memStringPolicy22 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240195366) || setting.Name == StringLookup.Get(-240205326))
                    {
                        if (memStringPolicy21 == false)
                        {
                            SetStringPolicy21(registryKeyObrotroUserProfileManager);
                            memStringPolicy21 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240195540) || setting.Name == StringLookup.Get(-240195386))
                    {
                        if (memStringPolicy20 == false)
                        {
                            SetStringPolicy20(registryKeyObrotroUserProfileManager);
                            memStringPolicy20 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240195566) || setting.Name == StringLookup.Get(-240205004))
                    {
                        if (memStringPolicy19 == false)
                        {
                            SetStringPolicy19(registryKeyObrotroUserProfileManager);
                            memStringPolicy19 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240195462) || setting.Name == StringLookup.Get(-240205389))
                    {
                        if (memStringPolicy18 == false)
                        {
                            SetStringPolicy18(registryKeyObrotroUserProfileManager);
                            memStringPolicy18 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240195486) || setting.Name == StringLookup.Get(-240205623))
                    {
                        if (memStringPolicy17 == false)
                        {
                            SetStringPolicy17(registryKeyObrotroUserProfileManager);
                            memStringPolicy17 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194636) || setting.Name == StringLookup.Get(-240195506))
                    {
                        if (memStringPolicy16 == false)
                        {
                            SetStringPolicy16(registryKeyObrotroUserProfileManager);
                            memStringPolicy16 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194664) || setting.Name == StringLookup.Get(-240204169))
                    {
                        if (memStringPolicy15 == false)
                        {
                            SetStringPolicy15(registryKeyObrotroUserProfileManager);
                            memStringPolicy15 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194590) || setting.Name == StringLookup.Get(-240194568))
                    {
                        if (memStringPolicy14 == false)
                        {
                            SetStringPolicy14(registryKeyObrotroUserProfileManager);
                            memStringPolicy14 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194764) || setting.Name == StringLookup.Get(-240194610))
                    {
                        if (memStringPolicy13 == false)
                        {
                            SetStringPolicy13(registryKeyObrotroUserProfileManager);
                            memStringPolicy13 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194692) || setting.Name == StringLookup.Get(-240194797))
                    {
                        if (memStringPolicy12 == false)
                        {
                            SetStringPolicy12(registryKeyObrotroUserProfileManager);
                            memStringPolicy12 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194752) || setting.Name == StringLookup.Get(-240194727))
                    {
                        if (memStringPolicy11 == false)
                        {
                            SetStringPolicy11(registryKeyObrotroUserProfileManager);
                            memStringPolicy11 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194822) || setting.Name == StringLookup.Get(-240194920))
                    {
                        if (memStringPolicy10 == false)
                        {
                            SetStringPolicy10(registryKeyObrotroUserProfileManager);
                            memStringPolicy10 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240195020) || setting.Name == StringLookup.Get(-240194862))
                    {
                        if (memStringPolicy09 == false)
                        {
                            SetStringPolicy09(registryKeyObrotroUserProfileManager);
                            memStringPolicy09 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240194946) || setting.Name == StringLookup.Get(-240195052))
                    {
                        if (memStringPolicy08 == false)
                        {
                            SetStringPolicy08(registryKeyObrotroUserProfileManager);
                            memStringPolicy08 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240195002) || setting.Name == StringLookup.Get(-240194979))
                    {
                        if (memStringPolicy07 == false)
                        {
                            SetStringPolicy07(registryKeyObrotroUserProfileManager);
                            memStringPolicy07 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240196179) || setting.Name == StringLookup.Get(-240204244))
                    {
                        if (memStringPolicy06 == false)
                        {
                            SetStringPolicy06(registryKeyObrotroUserProfileManager);
                            memStringPolicy06 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240196099) || setting.Name == StringLookup.Get(-240196216))
                    {
                        if (memStringPolicy05 == false)
                        {
                            SetStringPolicy05(registryKeyObrotroUserProfileManager);
                            memStringPolicy05 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240196123) || setting.Name == StringLookup.Get(-240204810))
                    {
                        if (memStringPolicy04 == false)
                        {
                            SetStringPolicy04(registryKeyObrotroUserProfileManager);
                            memStringPolicy04 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240196319) || setting.Name == StringLookup.Get(-240196154))
                    {
                        if (memStringPolicy03 == false)
                        {
                            SetStringPolicy03(registryKeyObrotroUserProfileManager);
                            memStringPolicy03 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240196233) || setting.Name == StringLookup.Get(-240196337))
                    {
                        if (memStringPolicy02 == false)
                        {
                            SetStringPolicy02(registryKeyObrotroUserProfileManager);
                            memStringPolicy02 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240196441) || setting.Name == StringLookup.Get(-240196286))
                    {
                        if (memStringPolicy01 == false)
                        {
                            SetStringPolicy01(registryKeyObrotroUserProfileManager);
                            memStringPolicy01 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240196368) || setting.Name == StringLookup.Get(-240196470))
                    {
                        if (memRegistryList02 == false)
                        {
                            SetRegistryList02(registryKeyMicrosoft);
                            memRegistryList02 = true;
                        }
                    }
                    else if (setting.Name == StringLookup.Get(-240196547) || setting.Name == StringLookup.Get(-240196387))
                    {
                        if (memRegistryList01 == false)
                        {
                            SetRegistryList01(registryKeyMicrosoft);
                            memRegistryList01 = true;
                        }
                    }
                    else
                    {
                        if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Setting Not Implemented Yet: " + setting.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    memIsSuccessCommandExecution = false;
                    isSuccessCommandExecution = false;
                }
                finally
                {
                    // Children are closed before their parents. This runs after both success and
                    // failure of the try.
                    registryKeyObrotroCtxProfile.Close();
                    registryKeyObrotroWem.Close();
                    registryKeyObrotroUserProfileManager.Close();
                    registryKeyMicrosoftWindows.Close();
                    registryKeyMicrosoft.Close();
                    registryKeyObrotro.Close();
                    registryKeyPolicies.Close();
                    registryKeySoftware.Close();
                    registryKeyLocalMachine.Close();
                }

                // Only the setting whose own iteration failed leaves AppliedSettings. Example: the
                // first name of a pair throws and is removed; the second retries the group,
                // succeeds and stays.
                if (memIsSuccessCommandExecution == false)
                {
                    AppliedSettings.Remove(setting);
                }
            }

            // True only if no setter threw during this pass.
            return isSuccessCommandExecution;
        }

        /// <summary>
        /// The value is found case-insensitively through ToLower and written with no mapping.
        /// uint.Parse makes a negative or non-numeric string throw, which fails the setting.
        /// </summary>
        private void SetMaintainingFileCSWInterval(RegistryKey q)
        {
            string cswInterval = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "maintainingfilecswinterval").Value;
            q.SetValue("MaintainingFileCSWInterval", uint.Parse(cswInterval), RegistryValueKind.DWord);
        }

        /// <summary>
        /// Reads the separate value setting, not the one that triggered the branch. When IntToBool
        /// reports true for the number, the DWORD is the fixed 1073741824; otherwise the parsed
        /// number itself is written. On that path the string must parse as both int and uint, so
        /// "-1" would throw there.
        /// </summary>
        private void SetOutlookSearchRoamingMode(RegistryKey q)
        {
            string oSRM = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "outlooksearchroamingmodevalue").Value;
            q.SetValue("OutlookSearchRoamingMode", (uint)(MiscUtils.IntToBool(int.Parse(oSRM)) == true ? 1073741824 : uint.Parse(oSRM)), RegistryValueKind.DWord);
        }

        /// <summary>
        /// Reads three values: the on/off flag, the logoff value and the threshold. All three
        /// lookups run before the flag is tested, so each must be in CurrentSettings even when the
        /// flag is off.
        /// </summary>
        private void SetLogoffRoamedProfileWhenProfileLoadingTimeExceeds(RegistryKey q)
        {
            string lRPW = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "logoffroamedprofilewhenprofileloadingtimeexceedsvalue").Value;
            string lRPV = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195192)).Value;
            string lRPT = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "profileloadingtimethresholdvalue").Value;
            // With the flag on, the subkey is created if needed and both DWORDs are written. With
            // it off, the whole ProcessExclusionList subkey is removed, along with any other
            // values under it.
            if (MiscUtils.IntToBool(int.Parse(lRPW)))
            {
                if (q.OpenSubKey(@"ProcessExclusionList\", true) == null)
                    q.CreateSubKey(@"ProcessExclusionList\");

                // If the reopen yields no key, the method returns without writing and without an
                // error, so the setting still counts as applied.
                using (RegistryKey pEL = q.OpenSubKey(@"ProcessExclusionList\", true))
                {
                    if (pEL == null)
                        return;

                    // A logoff value that IntToBool reports as true becomes 2; otherwise its
                    // parsed number is written. The threshold is written unchanged, so "60" gives
                    // 60.
                    pEL.SetValue("LogoffRoamedProfileWhenProfileLoadingTimeExceeds", (uint)(MiscUtils.IntToBool(int.Parse(lRPV)) == true ? 2 : uint.Parse(lRPV)), RegistryValueKind.DWord);
                    pEL.SetValue("ProfileLoadingTimeThreshold", uint.Parse(lRPT), RegistryValueKind.DWord);
                }
            }
            else
                DeleteRegistrySubKeyIfExists(q, @"ProcessExclusionList\");
        }

        /// <summary>
        /// Writes the same DWORD under both the Obrotro CtxProfile key and the Microsoft Windows
        /// key, then rebuilds the list subkey under Microsoft. All three writes follow the one
        /// toggle in conf.
        /// </summary>
        private void SetCopyUsingLongFileNames(RegistryKey m, RegistryKey w, RegistryKey q)
        {
            // conf is looked up by its lower-case value name. list uses the same lookup name as
            // the dispatch branch, matched exactly.
            string conf = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "copyusinglongfilenamesvalue").Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193700)).Value;
            // When IntToBool reports true for conf, both keys receive 67108864; otherwise both
            // receive the parsed conf. Each write parses conf again, so a bad string fails on the
            // first write before anything else is changed.
            q.SetValue("CopyUsingLongFileNames", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 67108864 : uint.Parse(conf)), RegistryValueKind.DWord);
            w.SetValue("CopyUsingLongFileNames", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 67108864 : uint.Parse(conf)), RegistryValueKind.DWord);
            // conf doubles as the enable flag for the list, so turning the DWORD off also deletes
            // the list subkey.
            SetArrayRegistryKey(m, conf, StringLookup.Get(-240216545), list);
        }

        /// <summary>
        /// Same pattern as SetCopyUsingLongFileNames, with 2097152 as the true value. Here the list
        /// subkey is named by the same lookup that names the list setting.
        /// </summary>
        private void SetMoveOpenFilesUsingReplicationAgent(RegistryKey m, RegistryKey w, RegistryKey q)
        {
            string conf = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "moveopenfilesusingreplicationagentvalue").Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193590)).Value;
            q.SetValue("MoveOpenFilesUsingReplicationAgent", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 2097152 : uint.Parse(conf)), RegistryValueKind.DWord);
            w.SetValue("MoveOpenFilesUsingReplicationAgent", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 2097152 : uint.Parse(conf)), RegistryValueKind.DWord);
            SetArrayRegistryKey(m, conf, StringLookup.Get(-240193590), list);
        }

        /// <summary>
        /// Same pattern, with 262144 for a true conf. The list subkey name comes from its own
        /// lookup, separate from the list setting's name.
        /// </summary>
        private void SetDoNotKillRTHProcesses(RegistryKey m, RegistryKey w, RegistryKey q)
        {
            string conf = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "donotkillrthprocessesvalue").Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194492)).Value;

            q.SetValue("DoNotKillRTHProcesses", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 262144 : uint.Parse(conf)), RegistryValueKind.DWord);
            w.SetValue("DoNotKillRTHProcesses", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 262144 : uint.Parse(conf)), RegistryValueKind.DWord);
            SetArrayRegistryKey(m, conf, StringLookup.Get(-240216413), list);
        }

        /// <summary>
        /// Same pattern, with 524288 for a true conf. The value name written has a capital U in
        /// Unattended, unlike the method name.
        /// </summary>
        private void SetDoNotKillProcessesInunattendedMode(RegistryKey m, RegistryKey w, RegistryKey q)
        {
            string conf = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "donotkillprocessesinunattendedmodevalue").Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194364)).Value;

            q.SetValue("DoNotKillProcessesInUnattendedMode", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 524288 : uint.Parse(conf)), RegistryValueKind.DWord);
            w.SetValue("DoNotKillProcessesInUnattendedMode", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 524288 : uint.Parse(conf)), RegistryValueKind.DWord);
            SetArrayRegistryKey(m, conf, StringLookup.Get(-240216196), list);
        }

        /// <summary>
        /// Single DWORD under CtxProfile: 131072 when IntToBool reports true, otherwise the parsed
        /// value.
        /// </summary>
        private void SetPerformanceOptimizations(RegistryKey q)
        {
            string conf = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "enableperformanceoptimizationsvalue").Value;

            q.SetValue("EnablePerformanceOptimizations", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 131072 : uint.Parse(conf)), RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes MultiSess under Wem: 16384 when IntToBool reports true, otherwise the parsed
        /// value.
        /// </summary>
        private void SetDisableVmwareMultiSessionOptimizations(RegistryKey q)
        {
            string conf = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "disablevmwaremultisessionoptimizationsvalue").Value;

            q.SetValue("MultiSess", (uint)(MiscUtils.IntToBool(int.Parse(conf)) == true ? 16384 : uint.Parse(conf)), RegistryValueKind.DWord);
        }

        /// <summary>
        /// The enabled flag maps the other way round to the others: true writes 0 and false writes
        /// 8. The Downloads value under the Obrotro key follows the same flag. It is set from the
        /// companion value when the flag is true, and removed when it is false.
        /// </summary>
        private void SetRedirectionEnableVmwareDownloads(RegistryKey w, RegistryKey u)
        {
            // Both values are looked up before any write. The companion value must therefore be
            // present even when downloads are disabled and it goes unused.
            string downloadsEnabled = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "redirectionenablevmwaredownloadsenabled").Value;
            string downloadsValue = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "redirectionenablevmwaredownloadsvalue").Value;

            w.SetValue("RedirectionEnableVmwareDownloads", (uint)(MiscUtils.IntToBool(int.Parse(downloadsEnabled)) == true ? (uint)0 : 8), RegistryValueKind.DWord);

            if (MiscUtils.IntToBool(int.Parse(downloadsEnabled)))
            {
                // The companion value is parsed as uint only on this path.
                u.SetValue("Downloads", uint.Parse(downloadsValue), RegistryValueKind.DWord);
            }
            else
                DeleteRegistryValueIfExists(u, "Downloads");
        }

        /// <summary>
        /// Writes the destination number unchanged, with no enable flag; a missing value throws
        /// inside the caller's try.
        /// </summary>
        private void SetRedirectionDownloadDestination(RegistryKey w)
        {
            string downloadDestinationValue = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "redirectiondownloaddestinationvalue").Value;
            w.SetValue("RedirectionDownloadDestination", uint.Parse(downloadDestinationValue), RegistryValueKind.DWord);
        }

        /// <summary>
        /// The caller passes Microsoft\Windows as w and Obrotro\CtxProfile as m, so m here is not
        /// the Microsoft key. Both keys receive 16384 when IntToBool reports true, otherwise the
        /// parsed value.
        /// </summary>
        private void SetRedirectAppData(RegistryKey w, RegistryKey m)
        {
            string appDataValue = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "redirectappdatavalue").Value;

            m.SetValue("RedirectAppData", (uint)(MiscUtils.IntToBool(int.Parse(appDataValue)) == true ? 16384 : uint.Parse(appDataValue)), RegistryValueKind.DWord);

            w.SetValue("RedirectAppData", (uint)(MiscUtils.IntToBool(int.Parse(appDataValue)) == true ? 16384 : uint.Parse(appDataValue)), RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes two independent DWORDs on the key passed in, which the caller supplies as
        /// Obrotro\CtxProfile. The first becomes 2 when IntToBool reports true for
        /// redirectionValue; otherwise the parsed number is written.
        /// </summary>
        private void SetEnableFolderRedirection(RegistryKey w)
        {
            string redirectionValue = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "redirectionenablevalue").Value;
            string cachingValue = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "redirectioncachingenableunsupportedplatformsvalue").Value;

            w.SetValue("RedirectionEnableForUnsupportedPlatforms", (uint)(MiscUtils.IntToBool(int.Parse(redirectionValue)) == true ? 2 : uint.Parse(redirectionValue)), RegistryValueKind.DWord);
            // When cachingValue is true, caching is written as 4096 (0x1000). Otherwise the
            // parsed cachingValue is written.
            w.SetValue("RedirectionCachingEnableForUnsupportedPlatforms", (uint)(MiscUtils.IntToBool(int.Parse(cachingValue)) == true ? 4096 : uint.Parse(cachingValue)), RegistryValueKind.DWord);
        }

        /// <summary>
        /// userstoreusertitle is the on/off flag. When it is on, userstorehomefolder is written as
        /// the UserStoreUserTitle string and userstoremsvc, parsed as uint, as the
        /// UserStoreHomeDrive DWORD. When it is off, both values are deleted if present. The key
        /// passed in is the Obrotro branch itself.
        /// </summary>
        private void SetUserStoreIntegration(RegistryKey w)
        {
            string userStoreUserTitle = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "userstoreusertitle").Value;
            string userStoreHomeFolder = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "userstorehomefolder").Value;
            string userStoreMSVC = CurrentSettings.FirstOrDefault(x => x.Name.ToLower() == "userstoremsvc").Value;

            if (MiscUtils.IntToBool(int.Parse(userStoreUserTitle)))
            {
                w.SetValue("UserStoreUserTitle", userStoreHomeFolder, RegistryValueKind.String);
                w.SetValue("UserStoreHomeDrive", uint.Parse(userStoreMSVC), RegistryValueKind.DWord);
            }
            else
            {
                DeleteRegistryValueIfExists(w, "UserStoreUserTitle");
                DeleteRegistryValueIfExists(w, "UserStoreHomeDrive");
            }
        }

        /// <summary>
        /// Rebuilds a list subkey under the Microsoft branch. Here the subkey takes the same lookup
        /// name as the list setting.
        /// </summary>
        private void SetRegistryList01(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196547)).Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196387)).Value;
            SetArrayRegistryKey(q, enabled, StringLookup.Get(-240196387), list);
        }

        /// <summary>
        /// Same as SetRegistryList01 with its own flag and list names; the subkey is again named
        /// after the list setting.
        /// </summary>
        private void SetRegistryList02(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196368)).Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196470)).Value;
            SetArrayRegistryKey(q, enabled, StringLookup.Get(-240196470), list);
        }

        /// <summary>
        /// Third list of this kind: the flag and the list come from their own pair of names, and
        /// the subkey shares the list setting's name.
        /// </summary>
        private void SetRegistryList03(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193987)).Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193838)).Value;
            SetArrayRegistryKey(q, enabled, StringLookup.Get(-240193838), list);
        }

        /// <summary>
        /// Unlike lists 01 to 03, the subkey name comes from a separate lookup, not from the list
        /// setting's name.
        /// </summary>
        private void SetRegistryList04(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193814)).Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193903)).Value;
            SetArrayRegistryKey(q, enabled, StringLookup.Get(-240216502), list);
        }

        /// <summary>
        /// Same shape as SetRegistryList04: its own flag and list, and a subkey named by a separate
        /// lookup.
        /// </summary>
        private void SetRegistryList05(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193680)).Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193761)).Value;
            SetArrayRegistryKey(q, enabled, StringLookup.Get(-240216521), list);
        }

        /// <summary>
        /// Another list whose subkey name differs from its list setting's name. With the flag off,
        /// the subkey is deleted.
        /// </summary>
        private void SetRegistryList06(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193562)).Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193663)).Value;
            SetArrayRegistryKey(q, enabled, StringLookup.Get(-240216348), list);
        }

        /// <summary>
        /// Last list of this kind. Its flag and list names are also the names that trigger the
        /// RegistryList07 branch.
        /// </summary>
        private void SetRegistryList07(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194468)).Value;
            string list = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194555)).Value;
            SetArrayRegistryKey(q, enabled, StringLookup.Get(-240216399), list);
        }

        /// <summary>
        /// With the flag on, the value setting is written as a REG_SZ under UserProfileManager
        /// exactly as stored. With it off, that value is deleted if present. A null value string
        /// with the flag on makes SetValue throw, which the caller counts as a failure.
        /// </summary>
        private void SetStringPolicy01(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196441)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196286)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217373), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217373));
        }

        /// <summary>
        /// Same flag-and-string shape as SetStringPolicy01, with its own pair of setting names and
        /// its own value name.
        /// </summary>
        private void SetStringPolicy02(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196233)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196337)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217353), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217353));
        }

        /// <summary>
        /// Only the flag is parsed as a number; the value string is written without checks.
        /// </summary>
        private void SetStringPolicy03(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196319)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196154)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217465), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217465));
        }

        /// <summary>
        /// Both lookups are exact-name matches, so a setting whose name differs only in case is not
        /// found and makes Value throw.
        /// </summary>
        private void SetStringPolicy04(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196123)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240204810)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240200556), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240200556));
        }

        /// <summary>
        /// Same shape: on writes the string, off deletes the value, and nothing else under
        /// UserProfileManager is touched.
        /// </summary>
        private void SetStringPolicy05(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196099)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196216)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217463), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217463));
        }

        /// <summary>
        /// Same shape. Both names must be present in CurrentSettings even when only the delete path
        /// runs.
        /// </summary>
        private void SetStringPolicy06(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240196179)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240204244)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217444), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217444));
        }

        /// <summary>
        /// Same shape, with its own flag, value and registry value name.
        /// </summary>
        private void SetStringPolicy07(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195002)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194979)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217265), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217265));
        }

        /// <summary>
        /// Same shape. A non-numeric flag fails in int.Parse before any write or delete.
        /// </summary>
        private void SetStringPolicy08(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194946)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195052)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217230), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217230));
        }

        /// <summary>
        /// Same shape; deleting a value that is not there is handled by
        /// DeleteRegistryValueIfExists.
        /// </summary>
        private void SetStringPolicy09(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195020)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194862)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217339), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217339));
        }

        /// <summary>
        /// Same shape, writing a REG_SZ under UserProfileManager or removing it.
        /// </summary>
        private void SetStringPolicy10(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194822)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194920)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217323), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217323));
        }

        /// <summary>
        /// Same shape. An empty value string with the flag on is written as an empty REG_SZ.
        /// </summary>
        private void SetStringPolicy11(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194752)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194727)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217305), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217305));
        }

        /// <summary>
        /// Same shape, with its own pair of setting names.
        /// </summary>
        private void SetStringPolicy12(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194692)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194797)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217304), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217304));
        }

        /// <summary>
        /// Same shape; the registry value name comes from a lookup separate from both setting
        /// names.
        /// </summary>
        private void SetStringPolicy13(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194764)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194610)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217146), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217146));
        }

        /// <summary>
        /// Same shape, writing under UserProfileManager.
        /// </summary>
        private void SetStringPolicy14(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194590)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194568)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240200461), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240200461));
        }

        /// <summary>
        /// Same shape. Each flag is parsed afresh on every call, so a later pass reflects a changed
        /// flag.
        /// </summary>
        private void SetStringPolicy15(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194664)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240204169)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217129), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217129));
        }

        /// <summary>
        /// Same shape, with its own flag, value and target name.
        /// </summary>
        private void SetStringPolicy16(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194636)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195506)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217094), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217094));
        }

        /// <summary>
        /// Same shape; the off path deletes only this one value.
        /// </summary>
        private void SetStringPolicy17(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195486)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240205623)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240200572), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240200572));
        }

        /// <summary>
        /// Same shape, writing one string value or deleting it.
        /// </summary>
        private void SetStringPolicy18(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195462)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240205389)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217204), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217204));
        }

        /// <summary>
        /// Same shape, with its own lookups for the flag, the value and the registry name.
        /// </summary>
        private void SetStringPolicy19(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195566)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240205004)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240200368), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240200368));
        }

        /// <summary>
        /// Same shape. The on path writes the value's text exactly as stored.
        /// </summary>
        private void SetStringPolicy20(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195540)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195386)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217153), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217153));
        }

        /// <summary>
        /// Same shape, under UserProfileManager.
        /// </summary>
        private void SetStringPolicy21(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195366)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240205326)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240218047), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240218047));
        }

        /// <summary>
        /// Same shape; this is the first StringPolicy group the dispatch chain tests.
        /// </summary>
        private void SetStringPolicy22(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195341)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195435)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240200350), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240200350));
        }

        /// <summary>
        /// Unlike the other string policies, this one writes directly under the Obrotro key and
        /// not under UserProfileManager.
        /// </summary>
        private void SetStringPolicy23(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195149)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240193982)).Value;
            // The flag is parsed as int only; the value string is never parsed, so any text is
            // accepted.
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240217663), value, RegistryValueKind.String);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240217663));
        }

        /// <summary>
        /// With the flag on, creates the subkey under the Microsoft branch if needed and writes
        /// three DWORDs. The first is written as parsed; the second becomes 512 and the third 4
        /// when IntToBool reports true for them, otherwise their parsed numbers. With the flag off,
        /// the whole subkey is deleted.
        /// </summary>
        private void SetSubKeyPolicy01(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195238)).Value;
            string firstValue = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195210)).Value;
            string secondValue = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195323)).Value;
            string thirdValue = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195298)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
            {
                if (q.OpenSubKey(StringLookup.Get(-240218093), true) == null)
                    q.CreateSubKey(StringLookup.Get(-240218093));

                using (RegistryKey subKey = q.OpenSubKey(StringLookup.Get(-240218093), true))
                {
                    // A subkey that still cannot be opened ends the method quietly, so the setting
                    // is not counted as failed.
                    if (subKey == null)
                        return;

                    subKey.SetValue(StringLookup.Get(-240218078), uint.Parse(firstValue), RegistryValueKind.DWord);
                    subKey.SetValue(StringLookup.Get(-240217916), (uint)(MiscUtils.IntToBool(int.Parse(secondValue)) == true ? 512 : uint.Parse(secondValue)), RegistryValueKind.DWord);
                    subKey.SetValue(StringLookup.Get(-240217888), (uint)(MiscUtils.IntToBool(int.Parse(thirdValue)) == true ? 4 : uint.Parse(thirdValue)), RegistryValueKind.DWord);
                }
            }
            else
                DeleteRegistrySubKeyIfExists(q, StringLookup.Get(-240218093));
        }

        /// <summary>
        /// This has the same shape as SetSubKeyPolicy01, but writes under the Obrotro key. The
        /// second value becomes 2 when true and the third becomes 4 when true.
        /// </summary>
        private void SetSubKeyPolicy02(RegistryKey q)
        {
            // All four values are read before the flag test, so each must be in CurrentSettings
            // even when the subkey is only to be deleted.
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195283)).Value;
            string firstValue = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195129)).Value;
            string secondValue = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195128)).Value;
            string thirdValue = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240195101)).Value;
            if (MiscUtils.IntToBool(int.Parse(enabled)))
            {
                if (q.OpenSubKey(StringLookup.Get(-240217982), true) == null)
                    q.CreateSubKey(StringLookup.Get(-240217982));

                using (RegistryKey subKey = q.OpenSubKey(StringLookup.Get(-240217982), true))
                {
                    if (subKey == null)
                        return;

                    subKey.SetValue(StringLookup.Get(-240217967), uint.Parse(firstValue), RegistryValueKind.DWord);
                    subKey.SetValue(StringLookup.Get(-240217931), (uint)(MiscUtils.IntToBool(int.Parse(secondValue)) == true ? 2 : uint.Parse(secondValue)), RegistryValueKind.DWord);
                    subKey.SetValue(StringLookup.Get(-240217773), (uint)(MiscUtils.IntToBool(int.Parse(thirdValue)) == true ? 4 : uint.Parse(thirdValue)), RegistryValueKind.DWord);
                }
            }
            else
                DeleteRegistrySubKeyIfExists(q, StringLookup.Get(-240217982));
        }

        /// <summary>
        /// The enabled setting is itself stored as a DWORD under the Obrotro key, with a value name
        /// from the same lookup as its setting name, and it is written in both states. The
        /// companion DWORD is written only when IntToBool reports true for the flag and is deleted
        /// otherwise. Example: "1" is stored as 1 and then decides the companion.
        /// </summary>
        private void SetOptionalDWordPolicy(RegistryKey q)
        {
            string enabled = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194251)).Value;
            string value = CurrentSettings.FirstOrDefault(x => x.Name == StringLookup.Get(-240194107)).Value;
            q.SetValue(StringLookup.Get(-240194251), uint.Parse(enabled), RegistryValueKind.DWord);
            if (MiscUtils.IntToBool(int.Parse(enabled)))
                q.SetValue(StringLookup.Get(-240194107), uint.Parse(value), RegistryValueKind.DWord);
            else
                DeleteRegistryValueIfExists(q, StringLookup.Get(-240194107));
        }

        /// <summary>
        /// With the flag on, the subkey is deleted and created again, so entries left from an
        /// earlier list do not survive; with it off, the subkey is only deleted. Each
        /// semicolon-separated item becomes a string value whose name and data are the same text,
        /// so "a.exe;b.exe" gives a.exe = a.exe and b.exe = b.exe.
        /// </summary>
        private void SetArrayRegistryKey(RegistryKey u, string enabled, string key, string value)
        {
            if (MiscUtils.IntToBool(int.Parse(enabled)))
            {
                DeleteRegistrySubKeyIfExists(u, key);

                // If CreateSubKey yields no key, the method returns with the old subkey already
                // removed and nothing written.
                RegistryKey rf = u.CreateSubKey(key);

                if (rf == null) return;

                // Split keeps empty items, so a trailing semicolon or an empty list adds an item
                // with an empty name, which sets the key's default value. A repeated item rewrites
                // the same value. A null list throws after the old subkey has already been
                // deleted.
                foreach (string s in value.Split(';'))
                {
                    rf.SetValue(s, s, RegistryValueKind.String);
                }
            }
            else
            {
                DeleteRegistrySubKeyIfExists(u, key);
            }
        }
    }
}
