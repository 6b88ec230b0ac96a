/*
 * Applies process white-list and black-list policy for a user by writing values under the Policies
 * key of the user's root registry key. ProcessEntitySetting opens that key, routes the setting
 * name to the matching handler, and closes the keys in its finally block. Each handler reads its
 * switch, exemption flags and lists from CurrentSettings, then decides whether the user is exempt
 * as a local admin or as a listed group member. If the user is not exempt, the handler writes
 * numbered process entries into a subkey under Windows. Otherwise it sets the switch to 0 and
 * deletes that subkey. For local accounts, group matching uses only LocalUserAssociateGroups; when
 * that property is null, no local user is ever matched.
 */
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent.Proxy;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;

namespace Dravenor.Common.Data.Agent.Proxy
{
    /// <summary>
    /// Class AgentSystemUtilitiesProcessor provides concrete CSE behavior for applying system utilities settings.
    /// </summary>
    public class AgentSystemUtilitiesProcessor : BaseAgentPrivilegedActionProcessor<VUEMSystemUtilitiesSetting>
    {
        #region Fields

        private List<string> _localUserAssociateGroups;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a AgentSystemUtilitiesProcessor with specified attributes.
        /// </summary>
        public AgentSystemUtilitiesProcessor(ILogger logger, IAgentServiceSettings agentServiceSettings, WindowsIdentity userIdentity)
            : base(logger, agentServiceSettings, userIdentity) { }

        #endregion

        #region Properties

        /// <summary>
        /// Group names compared by exact, case-sensitive text with the exclusion list when the user
        /// is a local account; other accounts are checked through IsMember.
        /// </summary>
        public List<string> LocalUserAssociateGroups { get { return _localUserAssociateGroups; } set { _localUserAssociateGroups = value; } }

        #endregion

        /// <summary>
        /// Returns false in four cases: the user root key is missing, its Policies key is missing,
        /// the name matches none of the four rules, or a handler throws.
        /// </summary>
        public override bool ProcessEntitySetting(string settingName)
        {
            try
            {
                var userRootKey = UserRootRegistryKey;
                if (userRootKey == null) return false;

                // Checked first so that a missing Policies key is reported with its own message;
                // the key used below is then opened again inside the using block.
                if (userRootKey.OpenSubKey(PoliciesFullPath, true) == null)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Failed to apply system utilities HKCU setting, 'Software Policies' not found.");
                    return false;
                }
                using (var pKey = userRootKey.OpenSubKey(PoliciesFullPath, true))
                {
                    try
                    {
                        // Exact names are compared before prefixes. The Enabled switch and any
                        // name starting with a processes-list prefix both go to the same handler,
                        // and that handler rebuilds the whole policy from CurrentSettings.
                        if (settingName == VuemConstants.SystemUtilitiesSettings.ProcessManagementBlackListingEnabled)
                            return ProcessEnableProcessesBlackListing(pKey);
                        if (settingName == VuemConstants.SystemUtilitiesSettings.ProcessManagementWhiteListingEnabled)
                            return ProcessEnableProcessesWhiteListing(pKey);
                        if (settingName.StartsWith(VuemConstants.SystemUtilitiesSettings.ProcessManagementBlackListedProcesses))
                            return ProcessEnableProcessesBlackListing(pKey);
                        if (settingName.StartsWith(VuemConstants.SystemUtilitiesSettings.ProcessManagementWhiteListedProcesses))
                            return ProcessEnableProcessesWhiteListing(pKey);
                        if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            Logger.AddWarning(MiscUtils.GetCodePath(), "Unknown setting is processed: " + settingName);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                        return false;
                    }
                    finally
                    {
                        // Runs on every return path, including the early returns above, so the
                        // user root key is closed after each call.
                        if (pKey != null) 
                            pKey.Close(); 
                        userRootKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Processes the enable processes white listing.
        /// </summary>
        /// <param name="pKey">The policy key.</param>
        protected bool ProcessEnableProcessesWhiteListing(RegistryKey pKey)
        {
            // Every lookup expects its entry under the name 091's ProcessManagement reads; FirstOrDefault returns
            // null when one is missing, and reading Value then throws, which ProcessEntitySetting
            // catches and turns into false.
            var enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementWhiteListingEnabled);
            // Each Value is text: the switches are parsed with int.Parse below, and the lists are
            // split on semicolons.
            var enabledTaskMgr = enableTaskManagerSetting.Value;
            enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementWhiteListedProcessesExLocalAdmins);
            var excludeAdmins = enableTaskManagerSetting.Value;

            enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementWhiteListedProcessesExSpecifiedGroups);
            var useExclusions = enableTaskManagerSetting.Value;

            enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementWhiteListedProcessesSpecifiedGroupsList);
            var exclusionList = enableTaskManagerSetting.Value;

            enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementWhiteListedProcesses);
            var allowedProcesses = enableTaskManagerSetting.Value;

            // Admins are exempt only when the user is an admin and the ExLocalAdmins flag is non-zero;
            // int.Parse throws on text that is not a number.
            var iAmAdmin = IsUserAdmin && MiscUtils.IntToBool(int.Parse(excludeAdmins));
            if (iAmAdmin)
                if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), "User is Admin or exempt settings.");

            var userIsInBlackList = false;
            // Exclusions are considered only when MiscUtils.IntToBool of the ExSpecifiedGroups
            // flag is true. Empty entries are dropped, so "G1;;G2;" yields G1 and G2.
            if (MiscUtils.IntToBool(int.Parse(useExclusions)))
            {
                var listString = exclusionList.Split(';').Where(n => !string.IsNullOrEmpty(n)).ToList();

                // A local account matches when any of its associated groups appears exactly in the
                // list. For any other account, each list entry is passed to IsWhiteListMember.
                if (UserSidHelper.IsLocalUser(UserIdentity))
                {
                    if (LocalUserAssociateGroups != null && LocalUserAssociateGroups.Any(g => listString.Contains(g)))
                        userIsInBlackList = true;
                }
                else if (listString.Any(IsWhiteListMember))
                    userIsInBlackList = true;
            }

            if (userIsInBlackList)
                if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), "User is in white list group/user!");

            // Windows is created under Policies if it is absent, so the writable open below
            // normally succeeds.
            CreateRegistrySubKeyIfNotExists(pKey, @"Windows");

            var windowsKey = pKey.OpenSubKey(@"Windows", true);
            if (windowsKey == null)
                return false;

            // The policy is enforced only when the switch is on and the user is neither an exempt
            // admin nor listed. Otherwise the switch is written as 0 and the list subkey is
            // removed.
            if (MiscUtils.IntToBool(int.Parse(enabledTaskMgr)) && !iAmAdmin && !userIsInBlackList)
            {
                windowsKey.SetValue("EnableSystemLogon", uint.Parse(enabledTaskMgr), RegistryValueKind.DWord);

                // The subkey is deleted and recreated so entries from an earlier, longer list do
                // not survive. For example, a previous list written as "1" to "12" followed by one
                // written as "1" to "9" leaves no "10" to "12".
                DeleteRegistrySubKeyIfExists(windowsKey, "EnableSystemLogon");
                windowsKey.CreateSubKey("EnableSystemLogon");

                // From here windowsKey refers to the list subkey, which is the key the Close at
                // the end releases.
                windowsKey = windowsKey.OpenSubKey("EnableSystemLogon", true);
                if (windowsKey == null)
                    return false;
                // Value names are consecutive decimals starting at "1". The seven fixed entries
                // take "1" to "7", and allowed processes start at "8", so "a.exe;b.exe" adds "8"
                // and "9". Split keeps empty pieces, so "a.exe;" also writes an empty "9".
                var svcCount = 1;
                var svcList = new List<string>
                {
                    @"WmiApSrv",
                    @"Winmgmt",
                    @"wuauserv",
                    @"CryptSvc",
                    @"swprv",
                    @"VSS",
                    @"EventSystem"
                };
                foreach (var s in svcList)
                {
                    windowsKey.SetValue(svcCount.ToString(CultureInfo.InvariantCulture), s, RegistryValueKind.String);
                    svcCount++;
                }
                foreach (var s in allowedProcesses.Split(';'))
                {
                    windowsKey.SetValue(svcCount.ToString(CultureInfo.InvariantCulture), s, RegistryValueKind.String);
                    svcCount++;
                }
            }
            else
            {
                windowsKey.SetValue("EnableSystemLogon", 0, RegistryValueKind.DWord);
                DeleteRegistrySubKeyIfExists(windowsKey, "EnableSystemLogon");
            }
            windowsKey.Close();
            return true;
        }

        /// <summary>
        /// Processes the enable processes black listing.
        /// </summary>
        /// <param name="pKey">The policy key.</param>
        protected bool ProcessEnableProcessesBlackListing(RegistryKey pKey)
        {
            // Reads the same five kinds of entries as the white-list handler, but from the
            // black-list names.
            var enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementBlackListingEnabled);
            var enabledTaskMgr = enableTaskManagerSetting.Value;
            enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementBlackListedProcessesExLocalAdmins);
            var excludeAdmins = enableTaskManagerSetting.Value;
            enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementBlackListedProcessesExSpecifiedGroups);
            var useExclusions = enableTaskManagerSetting.Value;
            enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementBlackListedProcessesSpecifiedGroupsList);
            var exclusionList = enableTaskManagerSetting.Value;
            enableTaskManagerSetting = CurrentSettings.FirstOrDefault(s => s.Name == VuemConstants.SystemUtilitiesSettings.ProcessManagementBlackListedProcesses);
            var blockedProcesses = enableTaskManagerSetting.Value;

            // In this variant the admin exemption comes from the black list's ExLocalAdmins entry and the exclusion
            // switch from its ExSpecifiedGroups entry.
            var iAmAdmin = IsUserAdmin && MiscUtils.IntToBool(int.Parse(excludeAdmins));
            if (iAmAdmin)
                if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), "User is Admin or exempt settings.");

            var userIsInBlackList = false;
            // With the exclusion flag off, userIsInBlackList stays false, and only the admin
            // exemption can prevent enforcement.
            if (MiscUtils.IntToBool(int.Parse(useExclusions)))
            {
                var listString = exclusionList.Split(';').Where(n => !string.IsNullOrEmpty(n)).ToList();

                if (UserSidHelper.IsLocalUser(UserIdentity))
                {
                    if (LocalUserAssociateGroups != null && LocalUserAssociateGroups.Any(g => listString.Contains(g)))
                        userIsInBlackList = true;
                }
                else if (listString.Any(IsBlackListMember))
                    userIsInBlackList = true;
            }

            if (userIsInBlackList)
                if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), "User is in black list group/user!");


            CreateRegistrySubKeyIfNotExists(pKey, @"Windows");

            var windowsKey = pKey.OpenSubKey(@"Windows", true);
            if (windowsKey == null)
                return false;

            // When enforced, DisableTaskMgr receives the parsed switch and its subkey is rebuilt
            // from scratch. Otherwise the switch is set to 0 and the subkey is deleted.
            if (MiscUtils.IntToBool(int.Parse(enabledTaskMgr)) && !iAmAdmin && !userIsInBlackList)
            {
                windowsKey.SetValue("DisableTaskMgr", uint.Parse(enabledTaskMgr), RegistryValueKind.DWord);

                DeleteRegistrySubKeyIfExists(windowsKey, "DisableTaskMgr");
                windowsKey.CreateSubKey("DisableTaskMgr");

                windowsKey = windowsKey.OpenSubKey("DisableTaskMgr", true);
                var svcCount = 1;
                if (windowsKey == null)
                    return false;
                // Blocked processes are numbered from "1" with no fixed entries: "x.exe;y.exe"
                // writes "1" = x.exe and "2" = y.exe.
                foreach (var s in blockedProcesses.Split(';'))
                {
                    windowsKey.SetValue(svcCount.ToString(CultureInfo.InvariantCulture), s, RegistryValueKind.String);
                    svcCount++;
                }
            }
            else
            {
                windowsKey.SetValue("DisableTaskMgr", 0, RegistryValueKind.DWord);
                DeleteRegistrySubKeyIfExists(windowsKey, "DisableTaskMgr");
            }
            windowsKey.Close();
            return true;
        }

        /// <summary>
        /// Both wrappers pass the entry straight to IsMember, so white-list and black-list
        /// membership are decided the same way.
        /// </summary>
        private bool IsWhiteListMember(string p)
        {
            return IsMember(p);
        }

        private bool IsBlackListMember(string p)
        {
            return IsMember(p);
        }
    }
}
