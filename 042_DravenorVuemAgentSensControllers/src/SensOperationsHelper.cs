/*
 * Works on a user's loaded registry hive under HKEY_USERS\<SID> and decides whether a user falls
 * outside the configured launch groups. The Fix methods reset single policy values. The ACL
 * methods replace the DACLs of two policy keys with a fixed rule set. The initial-settings method
 * copies any missing per-user agent values from the agent configuration repository. The
 * authorization checks wrap a user token in a WindowsIdentity, test local admin rights, and
 * compare the user's translated group names with the include and exclude lists, all read from the
 * shared agent service settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Win32;
using Dravenor.Utilities.Common;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Policies.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    public class SensOperationsHelper
    {
        /// <summary>
        /// Receives every caught registry, ACL and group-translation failure, plus debug-mode
        /// progress events.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Shared source for the agent registry root, configured setting values, launch group
        /// options and the SID-to-name dictionary.
        /// </summary>
        private readonly IAgentServiceSettings _agentServiceSettings;

        public SensOperationsHelper(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;
        }

        #region Methods - Apply Policies

        /// <summary>
        /// Forces the value named by PoliciesHelper.NoRunName in the user's Explorer policies key
        /// to DWORD 0. A missing hive or key counts as success because there is nothing to reset.
        /// </summary>
        public bool FixDisableLocalMachineRun(string sidString)
        {
            var result = true;

            try
            {
                // HKU\SID, HKCU
                using (var policiesKey = Registry.Users.OpenSubKey(sidString, true))
                {
                    if (policiesKey == null)
                        return true;

                    using (var hkcuPoliciesEplorerKey = policiesKey.OpenSubKey(PoliciesHelper.PoliciesExplorerDsKey, true))
                    {
                        if (hkcuPoliciesEplorerKey == null)
                            return true;

                        // The value is read as text and parsed, so a stored 1 becomes 0 and a
                        // stored 0 is left alone. A non-integer string throws into the catch and
                        // makes the method return false.
                        if (hkcuPoliciesEplorerKey.GetValue(PoliciesHelper.NoRunName, null) != null && (int.Parse(hkcuPoliciesEplorerKey.GetValue(PoliciesHelper.NoRunName, null).ToString()) != 0))
                        {
                            hkcuPoliciesEplorerKey.SetValue(PoliciesHelper.NoRunName, 0, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and turned into a false result instead of propagating.
                _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Rewrites the DisableCmd-named value in the user's System policies key only when it
        /// equals 1, setting it to 2. An absent value, 0, 2 or any other number stays untouched,
        /// and a missing hive or key returns true.
        /// </summary>
        public bool FixDisableCmd(string sidString)
        {
            var result = true;

            try
            {
                //HKU\SID, HKCU
                using (var policiesKey = Registry.Users.OpenSubKey(sidString, true))
                {
                    if (policiesKey == null)
                        return true;

                    using (var hkcuPoliciesSystemKey = policiesKey.OpenSubKey(PoliciesHelper.PoliciesSystemDsKey, true))
                    {
                        if (hkcuPoliciesSystemKey == null)
                            return true;

                        // The value is read twice: once to test for null and once to parse it.
                        // Non-numeric text throws and yields false.
                        if (hkcuPoliciesSystemKey.GetValue(PoliciesHelper.DisableCmdName, null) != null && int.Parse(hkcuPoliciesSystemKey.GetValue(PoliciesHelper.DisableCmdName, null).ToString()) == 1)
                            hkcuPoliciesSystemKey.SetValue(PoliciesHelper.DisableCmdName, 2, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Unlike the other two fixes, this one also writes a value that is missing. An absent
        /// value or a stored 1 becomes "32". An existing "48" is kept, while "large" makes
        /// int.Parse throw and the method return false.
        /// </summary>
        public bool FixShellIconSize(string sidString)
        {
            var result = true;

            try
            {
                // HKU\SID, HKCU
                using (var policiesKey = Registry.Users.OpenSubKey(sidString, true))
                {
                    if (policiesKey == null)
                        return true;

                    using (var advancedKey = policiesKey.OpenSubKey(PoliciesHelper.ShellDsKey, true))
                    {
                        if (advancedKey == null)
                            return true;

                        if (advancedKey.GetValue(PoliciesHelper.ShellIconSizeName, null) == null || (int.Parse(advancedKey.GetValue(PoliciesHelper.ShellIconSizeName, null).ToString()) == 1))
                        {
                            // Stored as a REG_SZ string, not a DWORD, even though the test above
                            // parses it as an integer.
                            advancedKey.SetValue(PoliciesHelper.ShellIconSizeName, "32", RegistryValueKind.String);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Replaces the DACL of the System policies key, then the Explorer Advanced key, in the
        /// user hive with the same explicit rules. Restricted code and itemName get read,
        /// LocalSystem and Administrators get full control, and Windows 8 or later adds one extra
        /// entry. Each key has its own try block, so a failure on the first is logged and the
        /// second is still attempted, and the result is false if either failed. A missing hive or a
        /// missing System key returns false at once, and the latter skips the Advanced key
        /// entirely.
        /// </summary>
        public bool SetPoliciesRegistryAcl(string sidString, string itemName)
        {
            var result = true;

            // Opening the hive sits outside both try blocks, so an exception here reaches the
            // caller instead of being logged.
            using (var policiesKey = Registry.Users.OpenSubKey(sidString, true))
            {
                if (policiesKey == null)
                    return false;

                // -- HKU\SID, System, System
                try
                {
                    var securitySystem = new RegistrySecurity { };
                    // Protecting the DACL and discarding inherited rules leaves the key with only
                    // the rules added below and nothing taken from its parent.
                    securitySystem.SetAccessRuleProtection(true, false);

                    // Restricted
                    var currentWellKnownRestricted = new SecurityIdentifier(WellKnownSidType.RestrictedCodeSid, null);
                    // The account name comes from the runtime dictionary keyed by the SID string,
                    // because this RegistryAccessRule overload takes a name rather than a
                    // SecurityIdentifier.
                    var currentWellKnownRestrictedName = GetNameFromItemsNamesDictionary(currentWellKnownRestricted.ToString());
                    // ExecuteKey grants read-only access. ContainerInherit carries each rule down
                    // to subkeys.
                    securitySystem.AddAccessRule(new RegistryAccessRule(currentWellKnownRestrictedName, RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // System
                    var currentWellKnownAdmin = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                    var currentWellKnownAdminName = GetNameFromItemsNamesDictionary(currentWellKnownAdmin.ToString());
                    securitySystem.AddAccessRule(new RegistryAccessRule(currentWellKnownAdminName, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // Administrators
                    var currentWellKnownAdmins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    var currentWellKnownAdminsName = GetNameFromItemsNamesDictionary(currentWellKnownAdmins.ToString());
                    securitySystem.AddAccessRule(new RegistryAccessRule(currentWellKnownAdminsName, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // -- Values
                    // Dravenor access
                    securitySystem.AddAccessRule(new RegistryAccessRule(itemName, RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                    // FIX W8: S-1-15-3-1 is a universal SID that is added to the DACL for regsvr32. Its correct representation is S-1-15-3-2.
                    if (VersionInfo.IsWindows8OrGreater())
                    {
                        securitySystem.AddAccessRule(
                            new RegistryAccessRule(new SecurityIdentifier("S-1-15-3-2"), RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                    }

                    using (var policiesSystemKey = policiesKey.OpenSubKey(PoliciesHelper.PoliciesSystemDsKey, true))
                    {
                        if (policiesSystemKey == null)
                            return false;

                        // Writes the whole prepared DACL to the key in one call.
                        policiesSystemKey.SetAccessControl(securitySystem);
                    }
                }
                catch (Exception e)
                {
                    _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                    result = false;
                }

                // -- HKU\SID, Explorer, Advanced
                try
                {
                    var securityExplorerAdvanced = new RegistrySecurity { };
                    securityExplorerAdvanced.SetAccessRuleProtection(true, false);

                    // Restricted
                    var currentWellKnownRestricted = new SecurityIdentifier(WellKnownSidType.RestrictedCodeSid, null);
                    var currentWellKnownRestrictedName = GetNameFromItemsNamesDictionary(currentWellKnownRestricted.ToString());
                    securityExplorerAdvanced.AddAccessRule(new RegistryAccessRule(currentWellKnownRestrictedName, RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // System
                    var currentWellKnownAdmin = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                    var currentWellKnownAdminName = GetNameFromItemsNamesDictionary(currentWellKnownAdmin.ToString());
                    securityExplorerAdvanced.AddAccessRule(new RegistryAccessRule(currentWellKnownAdminName, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // Administrators
                    var currentWellKnownAdmins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    var currentWellKnownAdminsName = GetNameFromItemsNamesDictionary(currentWellKnownAdmins.ToString());
                    securityExplorerAdvanced.AddAccessRule(new RegistryAccessRule(currentWellKnownAdminsName, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // -- Values
                    // Dravenor access
                    securityExplorerAdvanced.AddAccessRule(new RegistryAccessRule(itemName, RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                    // FIX W8: S-1-15-3-1 is a universal SID that is added to the DACL for regsvr32. Its correct representation is S-1-15-3-2.
                    if (VersionInfo.IsWindows8OrGreater())
                    {
                        securityExplorerAdvanced.AddAccessRule(
                            new RegistryAccessRule(new SecurityIdentifier("S-1-15-3-2"), RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                    }

                    // Despite its name, this variable opens PoliciesHelper.AdvancedDsKey.
                    using (var policiesSystemKey = policiesKey.OpenSubKey(PoliciesHelper.AdvancedDsKey, true))
                    {
                        if (policiesSystemKey == null)
                            return false;

                        policiesSystemKey.SetAccessControl(securityExplorerAdvanced);
                    }
                }
                catch (Exception e)
                {
                    _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Rewrites the same two DACLs with the same protected rules as SetPoliciesRegistryAcl, but
        /// without the Windows 8 entry. Run after that method, it therefore removes only that
        /// entry. Early returns, per-key try blocks and the way the result is combined all match
        /// the set method.
        /// </summary>
        public bool RevertPoliciesRegistryAcl(string sidString, string itemName)
        {
            var result = true;

            using (var policiesKey = Registry.Users.OpenSubKey(sidString, true))
            {
                if (policiesKey == null)
                    return false;

                // -- HKU\SID, System, System
                try
                {
                    var securitySystem = new RegistrySecurity { };
                    securitySystem.SetAccessRuleProtection(true, false);

                    // Restricted
                    var currentWellKnownRestricted = new SecurityIdentifier(WellKnownSidType.RestrictedCodeSid, null);
                    var currentWellKnownRestrictedName = GetNameFromItemsNamesDictionary(currentWellKnownRestricted.ToString());
                    securitySystem.AddAccessRule(new RegistryAccessRule(currentWellKnownRestrictedName, RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // System
                    var currentWellKnownAdmin = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                    var currentWellKnownAdminName = GetNameFromItemsNamesDictionary(currentWellKnownAdmin.ToString());
                    securitySystem.AddAccessRule(new RegistryAccessRule(currentWellKnownAdminName, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // Administrators
                    var currentWellKnownAdmins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    var currentWellKnownAdminsName = GetNameFromItemsNamesDictionary(currentWellKnownAdmins.ToString());
                    securitySystem.AddAccessRule(new RegistryAccessRule(currentWellKnownAdminsName, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                 
                    // -- Values
                    // Dravenor access
                    securitySystem.AddAccessRule(new RegistryAccessRule(itemName, RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // A missing System key returns false before the Advanced key is touched, just
                    // as in the set method.
                    using (var policiesSystemKey = policiesKey.OpenSubKey(PoliciesHelper.PoliciesSystemDsKey, true))
                    {
                        if (policiesSystemKey == null)
                            return false;

                        policiesSystemKey.SetAccessControl(securitySystem);
                    }
                }
                catch (Exception e)
                {
                    _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                    result = false;
                }

                // -- HKU\SID, Explorer, Advanced
                try
                {
                    var securityExplorerAdvanced = new RegistrySecurity { };
                    securityExplorerAdvanced.SetAccessRuleProtection(true, false);

                    // Restricted
                    var currentWellKnownRestricted = new SecurityIdentifier(WellKnownSidType.RestrictedCodeSid, null);
                    var currentWellKnownRestrictedName = GetNameFromItemsNamesDictionary(currentWellKnownRestricted.ToString());
                    securityExplorerAdvanced.AddAccessRule(new RegistryAccessRule(currentWellKnownRestrictedName, RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // System
                    var currentWellKnownAdmin = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                    var currentWellKnownAdminName = GetNameFromItemsNamesDictionary(currentWellKnownAdmin.ToString());
                    securityExplorerAdvanced.AddAccessRule(new RegistryAccessRule(currentWellKnownAdminName, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // Administrators
                    var currentWellKnownAdmins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    var currentWellKnownAdminsName = GetNameFromItemsNamesDictionary(currentWellKnownAdmins.ToString());
                    securityExplorerAdvanced.AddAccessRule(new RegistryAccessRule(currentWellKnownAdminsName, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // -- Values
                    // Dravenor access
                    securityExplorerAdvanced.AddAccessRule(new RegistryAccessRule(itemName, RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // Opens the Explorer Advanced key, not the System key the variable name
                    // suggests.
                    using (var policiesSystemKey = policiesKey.OpenSubKey(PoliciesHelper.AdvancedDsKey, true))
                    {
                        if (policiesSystemKey == null)
                            return false;

                        policiesSystemKey.SetAccessControl(securityExplorerAdvanced);
                    }
                }
                catch (Exception e)
                {
                    _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                    result = false;
                }

                return result;
            }
        }
        /// <summary>
        /// Copies agent settings into the agent's registry root in the user hive. Each value is
        /// written only when absent, so values the user already has are kept. Unlike the Fix
        /// methods, a missing hive or a missing agent root returns false. A single try covers every
        /// write, so the first failing setting stops the rest and leaves the earlier ones already
        /// written.
        /// </summary>
        public bool CreateUiAgentInitialRegistrySettings(string sidString)
        {
            var result = true;

            using (var policiesHkcuKey = Registry.Users.OpenSubKey(sidString, true))
            {
                if (policiesHkcuKey == null)
                    return false;

                using (var keyHkcu = policiesHkcuKey.OpenSubKey(_agentServiceSettings.AgentValues.RegistrySettingsRootLocation, true))
                {
                    if (keyHkcu == null)
                        return false;

                    try
                    {
                        // UI Preferences
                        ProcessBooleanAgentSettingInitialCreation(keyHkcu, AgentUiSettingsProperties.AgentUiShowSearchSetting);
                        ProcessBooleanAgentSettingInitialCreation(keyHkcu, AgentUiSettingsProperties.AgentUiShowNotificationsSetting);
                        ProcessBooleanAgentSettingInitialCreation(keyHkcu, AgentUiSettingsProperties.AgentUiShowFavoritesSetting);
                        ProcessBooleanAgentSettingInitialCreation(keyHkcu, AgentUiSettingsProperties.AgentUiUseHandCursorSetting);

                        // Global use settings - placeholders (registry resolver)
                        ProcessStringAgentSettingInitialCreation(keyHkcu, RegItemProperties.RegisteredOrganizationProp);
                        ProcessStringAgentSettingInitialCreation(keyHkcu, RegItemProperties.RegisteredOwnerProp);
                        ProcessStringAgentSettingInitialCreation(keyHkcu, RegItemProperties.DefaultPrinterComboValueProp);

                        // Logon UI Migration
                        ProcessBooleanAgentSettingInitialCreation(keyHkcu, AgentUiSettingsProperties.AgentUiOnlyLogonStandardPasswordMigration);

                        // Custom Scripts
                        ProcessStringAgentSettingInitialCreation(keyHkcu, AgentUiSettingsProperties.AgentLogonInitScript);
                        ProcessStringAgentSettingInitialCreation(keyHkcu, AgentUiSettingsProperties.AgentLogonExitScript);
                        ProcessStringAgentSettingInitialCreation(keyHkcu, AgentUiSettingsProperties.AgentLogoffInitScript);
                    }
                    catch (Exception e)
                    {
                        _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tests only whether the value exists. An existing value, even an empty string, is never
        /// overwritten.
        /// </summary>
        public void ProcessStringAgentSettingInitialCreation(RegistryKey sKey, string settingName)
        {
            if (sKey.GetValue(settingName, null) == null)
            {
                sKey.SetValue(settingName, GetAgentSettingStringValue(settingName), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// For example, a configured text of "1" is written as DWORD 1. Non-integer configured text
        /// throws to the caller.
        /// </summary>
        public void ProcessBooleanAgentSettingInitialCreation(RegistryKey sKey, string settingName)
        {
            if (sKey.GetValue(settingName, null) == null)
            {
                sKey.SetValue(settingName, GetAgentSettingIntValue(settingName), RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Takes the first configuration entry whose Name equals settingName and returns its Value
        /// with no handling for a missing match, so the setting is expected to exist in the
        /// repository.
        /// </summary>
        public string GetAgentSettingStringValue(string settingName)
        {
            // remove the checking part, because called from inside an agent
            return _agentServiceSettings.DataRepository.AgentConfigurationSettings.FirstOrDefault(x => x.Name == settingName).Value;
        }

        /// <summary>
        /// Parses the configured text with int.Parse, so text that is not an integer throws.
        /// </summary>
        public int GetAgentSettingIntValue(string settingName)
        {
            return int.Parse(GetAgentSettingStringValue(settingName));
        }

        #endregion

        /// <summary>
        /// Convenience overload that discards the user SID.
        /// </summary>
        public void CheckUserAuthorizations(IntPtr remoteUsrToken, out bool isUsrAdmin, out bool isUsrExcluded)
        {
            SecurityIdentifier usrSid;
            CheckUserAuthorizations(remoteUsrToken, out isUsrAdmin, out isUsrExcluded, out usrSid);
        }

        /// <summary>
        /// Returns the token user's SID. It uses the identity-based admin check before Vista and
        /// the token-based check from Vista on, then evaluates group-based exclusion.
        /// </summary>
        public void CheckUserAuthorizations(IntPtr remoteUsrToken, out bool isUsrAdmin, out bool isUsrExcluded, out SecurityIdentifier usrSid)
        {
            var user = new WindowsIdentity(remoteUsrToken);
            usrSid = user.User;
            isUsrAdmin = !VersionInfo.IsWindowsVistaOrGreater() ? UserRightsHelper.IsLocalAdmin(user) : UserRightsHelper.IsLocalAdmin(remoteUsrToken);
            isUsrExcluded = IsUserExcludedDueSecurityGroup(user);
        }

        /// <summary>
        /// Excludes a user who is in any excluded group, or, when inclusion is on, who is in none
        /// of the included groups. For example, with inclusion on for ["CORP\Sales"], a user whose
        /// groups are ["CORP\Sales", "BUILTIN\Users"] is not excluded, while one with only
        /// ["BUILTIN\Users"] is.
        /// </summary>
        private bool IsUserExcludedDueSecurityGroup(WindowsIdentity user)
        {
            var excludeGroups = _agentServiceSettings.ServiceAdvancedOptions.AgentLaunchExcludeGroups;
            var includeGroups = _agentServiceSettings.ServiceAdvancedOptions.AgentLaunchIncludeGroups;

            // With both switches off, no group lookup happens and nobody is excluded.
            if (!excludeGroups && !includeGroups)
                return false;

            // Null lists are treated as empty so the Any calls below never see null.
            var excludedGroups = _agentServiceSettings.ServiceAdvancedOptions.AgentLaunchExcludedGroups ?? new List<string>();
            var includedGroups = _agentServiceSettings.ServiceAdvancedOptions.AgentLaunchIncludedGroups ?? new List<string>();

            // Only need user groups if exclusion or inclusion is configured
            var userNeedsGroups = false;
            // Group translation can be slow, so it only runs when an enabled switch has a
            // non-empty list.
            if (excludeGroups && excludedGroups.HasItems())
                userNeedsGroups = true;
            if (includeGroups && includedGroups.HasItems())
                userNeedsGroups = true;

            var userGroups = new List<string>();
            if (userNeedsGroups)
            {
                // Get the user groups will include local and remote tokenized group
                userGroups = GetAllUserGroups(user, true);
            }

            // Names are compared with List.Contains, so an excluded entry must match a translated
            // account name exactly.
            if (excludeGroups && excludedGroups.Any(userGroups.Contains))
                return true;
            // If inclusion is on but its list is empty, userGroups stays empty, Any returns false
            // and the user is excluded.
            if (includeGroups && !includedGroups.Any(userGroups.Contains))
                return true;

            return false;
        }

        /// <summary>
        /// Translates the user's group SIDs to account names on two long-running tasks, waits for
        /// both, and returns the distinct non-empty names in no particular order.
        /// </summary>
        public List<string> GetAllUserGroups(WindowsIdentity user, bool skipNetworkCheck)
        {
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), "Launching Extended user groups membership retrieval for user " + user.Name + " ...");

            // A ConcurrentBag is used because both tasks add to it at the same time.
            var groups = new ConcurrentBag<string>();

            var localGroupsTask = Task.Factory.StartNew(() =>
            {
                if (user.Groups == null)
                    return;

                // A group whose SID can't be translated is logged and skipped, so one bad entry
                // doesn't drop the rest.
                foreach (var sid in user.Groups)
                {
                    try
                    {
                        var ntAccount = (NTAccount)sid.Translate(typeof(NTAccount));
                        groups.Add(ntAccount != null ? ntAccount.Value : "");
                    }
                    catch (Exception e)
                    {
                        _logger.AddException(e.StackTrace, e.Message);
                        continue;
                    }
                }
            }, TaskCreationOptions.LongRunning);

            var networkGroupsTask = Task.Factory.StartNew(() =>
            {
                // If the system is installed locally then the check should be skipped (much faster)
                // since the computer cannot reside in a remote domian
                // On the other hand, skipping the check of locally installed systems will result in much faster load time
                if (skipNetworkCheck && !user.IsAuthenticated)
                    return;

                // Without a user SID or an account domain SID there is no domain to resolve
                // against, so the pass ends.
                if (user.User == null || user.User.AccountDomainSid == null)
                    return;

                // This pass translates the same user.Groups as the local task, so names arrive
                // twice and are de-duplicated below.
                foreach (var sid in user.Groups)
                {
                    try
                    {
                        var ntAccount = (NTAccount) sid.Translate(typeof (NTAccount));
                        groups.Add(ntAccount != null ? ntAccount.Value : "");
                    }
                    // Retrieve the network groups by end user
                    // Protected group tokens can generate exceptions that need to be ignored
                    catch (Exception e)
                    {
                        _logger.AddException(e.StackTrace, e.Message);                            
                        continue;
                    }
                }
            }, TaskCreationOptions.LongRunning);

            // Blocks until both passes finish; an exception escaping either task surfaces here as
            // an AggregateException.
            Task.WaitAll(localGroupsTask, networkGroupsTask);

            // The HashSet removes the duplicate names from the two passes, and the filter drops
            // the empty strings added for null translations.
            var set = new HashSet<string>(groups.ToList().Where(x => !string.IsNullOrEmpty(x)));

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), 
                                 string.Format("Completed Extended user groups membership enumeration. ActiveDirId={0} TOTAL groups={1}", user.Name, set.Count));

            return set.ToList();
        }

        /// <summary>
        /// Returns true only when exclusion is on, the excluded list is non-empty, and the
        /// principal is in a role matching one of the trimmed names.
        /// </summary>
        private bool IsGroupInTheList(WindowsPrincipal user)
        {
            if (!_agentServiceSettings.ServiceAdvancedOptions.AgentLaunchExcludeGroups)
                return false;

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentLaunchExcludedGroups.Count <= 0)
                return false;

            return _agentServiceSettings.ServiceAdvancedOptions.AgentLaunchExcludedGroups.Any(x => user.IsInRole(x.Trim()));
        }

        /// <summary>
        /// Returns true whenever inclusion is off. With inclusion on, an empty list returns false;
        /// otherwise it tests each trimmed name with IsInRole.
        /// </summary>
        private bool IsGroupInIncludedTheList(WindowsPrincipal user)
        {
            // No computers are excluded (default)
            if (!_agentServiceSettings.ServiceAdvancedOptions.AgentLaunchIncludeGroups)
                return true;

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentLaunchIncludedGroups.Count <= 0)
                return false;

            return _agentServiceSettings.ServiceAdvancedOptions.AgentLaunchIncludedGroups.Any(x => user.IsInRole(x.Trim()));
        }

        /// <summary>
        /// Resolves a SID string such as one from SecurityIdentifier.ToString() to the account name
        /// used when building access rules.
        /// </summary>
        private string GetNameFromItemsNamesDictionary(string securityIdentifier)
        {
            return _agentServiceSettings.RuntimeValues.GetNameFromItemsNamesDictionary(securityIdentifier);
        }
    }
}
