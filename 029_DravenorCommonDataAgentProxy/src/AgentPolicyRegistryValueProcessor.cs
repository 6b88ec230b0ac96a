/*
 * Writes or deletes one user-assigned registry value under the target user's key in HKEY_USERS,
 * after checking the request against the settings the processor already holds.
 * ProcessEntitySetting stores the incoming setting in CurrentSetting. It then runs three checks.
 * The setting's IdRegValue must appear in CurrentSettings or in the registry task history. Its
 * TargetPath must start with UserDevicesFullPath or PoliciesFullPath. Its TargetName must equal
 * the known copy's name. After the checks it dispatches to Apply or Remove, which open the user's
 * SID key and pass it to helpers that create the path, set the value, or delete it. Every helper
 * reads CurrentSetting instead of taking a parameter, so it must be assigned before any of them
 * runs.
 */
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent.Proxy;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;

namespace Dravenor.Common.Data.Agent.Proxy
{
    /// <summary>
    /// Definition of class AgentPolicyRegistryValueProcessor
    /// </summary>
    public class AgentPolicyRegistryValueProcessor : BaseAgentPrivilegedActionProcessor<VUEMUserAssignedRegValue>
    {
        #region Fields

        /// <summary>
        /// Backing field shared by all the private helpers through CurrentSetting; each call to
        /// ProcessEntitySetting replaces it with the setting of that call.
        /// </summary>
        private VUEMUserAssignedRegValue _setting;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a AgentPolicyRegistryValueProcessor with specified attributes.
        /// </summary>
        public AgentPolicyRegistryValueProcessor(ILogger logger, IAgentServiceSettings agentServiceSettings, WindowsIdentity userIdentity)
            : base(logger, agentServiceSettings, userIdentity)
        {

        }

        #endregion

        #region Properties

        private VUEMUserAssignedRegValue CurrentSetting { get { return _setting; } set { _setting = value; } }

        #endregion

        /// <summary>
        /// Applies the specified privileged Registry setting. 
        /// </summary>
        /// <param name="setting">The registry setting.</param>
        /// <param name="action">The action.</param>
        /// <param name="assignedUserId"> Assigned User Id</param>
        /// <returns>True if OK, false otherwise.</returns>
        public override bool ProcessEntitySetting(VUEMUserAssignedRegValue setting, string assignedUserId, PrivilegedRegistryAction action)
        {
            // Assigned before anything else because the checks below and every helper reached from
            // Apply or Remove read the setting through CurrentSetting.
            CurrentSetting = setting;

            List<VUEMUserAssignedRegValue> taskSettings;
            // The registry value history the agent keeps for this user and assignment;
            // on failure the check below relies on CurrentSettings alone.
            if (!HistoryController.GetActionTaskHistory(VuemAgentTaskType.RegistryData, UserStringSid, assignedUserId, out taskSettings))
            {
                // A failed lookup is only logged as a warning; processing does not stop here.
                Logger.AddWarning(MiscUtils.GetCodePath(TypeName), "Cannot get user registry value task history. Processing but without CSE.");
            }

            //check if value exits between current and the history
            if (CurrentSettings.All(s => s.IdRegValue != CurrentSetting.IdRegValue) && taskSettings.All(s => s.IdRegValue != CurrentSetting.IdRegValue))
            {
                // The request is refused when its Id is in neither list. For example, IdRegValue 7
                // with CurrentSettings Ids {3, 5} and history Ids {4} throws, while history Ids
                // {4, 7} lets it pass.
                throw CreateAccessDeniedFault("The setting is missing from both the ad-hoc and history sets!");
            }

            //security check - to only deploy non admin settings
            if (!CurrentSetting.TargetPath.StartsWith(UserDevicesFullPath, true, CultureInfo.InvariantCulture)
                && !CurrentSetting.TargetPath.StartsWith(PoliciesFullPath, true, CultureInfo.InvariantCulture))
            {
                // Both prefix tests are case-insensitive under the invariant culture, so a
                // TargetPath that differs from a root only in letter case still passes. A path
                // outside both roots is refused before the registry is opened.
                throw CreateAccessDeniedFault("Only user-device and non system policies are allowed to be applied!!");
            }

            //security check - the name of the value must not be changed
            VUEMUserAssignedRegValue settingOrigin = CurrentSettings.Any(s => s.IdRegValue == CurrentSetting.IdRegValue)
                                                               ? CurrentSettings.FirstOrDefault(s => s.IdRegValue == CurrentSetting.IdRegValue)
                                                               : taskSettings.FirstOrDefault(s => s.IdRegValue == CurrentSetting.IdRegValue);
            // The reference copy is the ad-hoc one when CurrentSettings holds the Id, and the
            // history copy otherwise. The comparison is ordinal and case-sensitive, so renaming
            // "Foo" to "foo" is refused too.
            if (!string.Equals(settingOrigin.TargetName, CurrentSetting.TargetName))
            {
                throw CreateAccessDeniedFault("Changing the name of a user setting is not allowed!!");
            }

            // Apply and Remove return false on registry failures, but any other action value
            // throws ArgumentOutOfRangeException instead of returning false.
            switch (action)
            {
                case PrivilegedRegistryAction.Apply:
                    return Apply();
                case PrivilegedRegistryAction.Remove:
                    return Remove();
                default:
                    throw new ArgumentOutOfRangeException("action", action, null);
            }
        }


        /// <summary>
        /// Applies the registry setting.
        /// </summary>
        /// <returns>True if OK, false otherwise.</returns>
        private bool Apply()
        {
            if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Processing user-assigned registry setting: \"{0}\".[ID:\"{1}\"] Action: \"{2}\"", CurrentSetting.Name, CurrentSetting.IdRegValue, CurrentSetting.ActionType));

            try
            {
                // Opens HKEY_USERS\<user SID> for writing and returns false when no key exists for
                // that SID. The target path is created first so that SetAssignedRegisterValue
                // finds an existing subkey to write into.
                using (var key = Registry.Users.OpenSubKey(UserStringSid, true))
                {
                    if (key == null) return false;
                    CreateUserRegistryKeyIfNotExists(key);
                    return SetAssignedRegisterValue(key);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false, including a DWord text that does
                // not parse and a registry access error.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Removes the registry setting.
        /// </summary>
        /// <returns>True if OK, false otherwise.</returns>
        private bool Remove()
        {
            try
            {
                using (var key = Registry.Users.OpenSubKey(UserStringSid, true))
                {
                    // Short-circuits: when the SID key is missing, nothing is deleted and false is
                    // returned.
                    return key != null && UnSetAssignedRegisterValue(key);
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets the registry value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>True if OK, false otherwise.</returns>
        private bool SetAssignedRegisterValue(RegistryKey key)
        {
            if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Deploying user-assigned registry setting: \"{0}\".[ID:\"{1}\"]", CurrentSetting.Name, CurrentSetting.IdRegValue));

            // TargetPath is opened relative to the user's SID key; if it still does not exist
            // after the create step, nothing is written and the method returns false.
            using (var assignedUserSettingKey = key.OpenSubKey(CurrentSetting.TargetPath, true))
            {
                if (assignedUserSettingKey == null)
                    return false;

                if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Assigned User registry setting key  found: \"{0}\".[ID:\"{1}\"]", CurrentSetting.Name, CurrentSetting.IdRegValue));

                // A TargetType outside the five cases below writes nothing, but the method still
                // returns true.
                switch (CurrentSetting.TargetType)
                {
                    case SettingTargetType.DWord:
                        var dwValueKind = RegistryValueKind.DWord;
                        // TargetValue is parsed as an unsigned decimal and its bits are
                        // reinterpreted as an Int32, because the DWord kind is written from an
                        // int. For example, "4294967295" becomes -1 and is stored as 0xFFFFFFFF. A
                        // negative or non-numeric text throws, and Apply then returns false.
                        var dwValue = BitConverter.ToInt32(BitConverter.GetBytes(uint.Parse(CurrentSetting.TargetValue)), 0);
                        assignedUserSettingKey.SetValue(CurrentSetting.TargetName, dwValue, dwValueKind);
                        break;
                    case SettingTargetType.String:
                        var sValueKind = RegistryValueKind.String;
                        var sValue = CurrentSetting.TargetValue;
                        assignedUserSettingKey.SetValue(CurrentSetting.TargetName, sValue, sValueKind);
                        break;
                    case SettingTargetType.ExpandString:
                        var exValueKind = RegistryValueKind.ExpandString;
                        var exValue = CurrentSetting.TargetValue;
                        assignedUserSettingKey.SetValue(CurrentSetting.TargetName, exValue, exValueKind);
                        break;
                    case SettingTargetType.MultiString:
                        var dValueKind = RegistryValueKind.MultiString;
                        var dValue = CurrentSetting.TargetValue;
                        // Semicolons separate the strings: "a;b;c" is stored as three entries, and
                        // an empty TargetValue becomes a single empty string.
                        assignedUserSettingKey.SetValue(CurrentSetting.TargetName, dValue.Split(';'), dValueKind);
                        break;
                    case SettingTargetType.Binary:
                        var bValueKind = RegistryValueKind.Binary;
                        var bValue = MiscUtils.StrToByteArray(CurrentSetting.TargetValue);
                        assignedUserSettingKey.SetValue(CurrentSetting.TargetName, bValue, bValueKind);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the user registry key if not exists.
        /// </summary>
        /// <param name="key">The key.</param>
        private void CreateUserRegistryKeyIfNotExists(RegistryKey key)
        {
            // When TargetPath already opens, nothing is created. Otherwise only the part below the
            // matching allowed root is created.
            if (key.OpenSubKey(CurrentSetting.TargetPath, true) != null) return;
            if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Creating user registry setting key: \"{0}\".[ID:\"{1}\"]", CurrentSetting.Name, CurrentSetting.IdRegValue));
            CreateRegisterUserSubKeyIfNotExists(key);
        }



        /// <summary>
        /// Creates the Register user sub key.
        /// </summary>
        /// <param name="key">The key.</param>
        private void CreateRegisterUserSubKeyIfNotExists(RegistryKey key)
        {
            string groupPath = null;

            // Picks the allowed root that TargetPath lies under. If both prefixes match, the
            // Policies check runs second and wins. With no match, nothing is created.
            if (CurrentSetting.TargetPath.StartsWith(UserDevicesFullPath, true, CultureInfo.InvariantCulture))
                groupPath = UserDevicesFullPath;
            if (CurrentSetting.TargetPath.StartsWith(PoliciesFullPath, true, CultureInfo.InvariantCulture))
                groupPath = PoliciesFullPath;
            if (groupPath == null)
                return;

            string subkeyPath = null;
            if (!CurrentSetting.TargetPath.Equals(groupPath, StringComparison.CurrentCultureIgnoreCase))
                subkeyPath = CurrentSetting.TargetPath.Remove(0, groupPath.Length + 1);

            if (subkeyPath == null)
                return;

            using (var gKey = key.OpenSubKey(groupPath, true))
            {
                // CreateSubKey creates every missing level of subkeyPath. If the root key itself
                // is absent, nothing is created, and SetAssignedRegisterValue then finds no key
                // and returns false.
                if (gKey != null) gKey.CreateSubKey(subkeyPath);
            }
        }

        /// <summary>
        /// Deletes the registry value and removes its sub key when it is left empty.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>True if OK, false otherwise.</returns> 
        private bool UnSetAssignedRegisterValue(RegistryKey key)
        {
            // Records whether the key should go; the deletion itself happens only after the
            // handles opened below have been disposed.
            var removeSubKey = false;

            using (var assignedUserSubKey = key.OpenSubKey(CurrentSetting.TargetPath, true))
            {
                if (assignedUserSubKey == null)
                {
                    // A missing path is logged only in debug mode, but false is returned either
                    // way.
                    if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        Logger.AddException(MiscUtils.GetCodePath(), string.Format("Assigned User registry setting key NOT found: \"{0}\".[ID:\"{1}\"]", CurrentSetting.Name, CurrentSetting.IdRegValue));
                    return false;
                }

                if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("The sub-key of \"{0}\" setting was found.[ID:\"{1}\"]", CurrentSetting.Name, CurrentSetting.IdRegValue));

                using (var regKey = key.OpenSubKey(CurrentSetting.TargetPath, true))
                {
                    if (regKey == null)
                        return false;
                    if (Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Delete assigned User registry value: \"{0}\".[ID:\"{1}\"]", CurrentSetting.Name, CurrentSetting.IdRegValue));

                    // With throwOnMissingValue set to true, an absent TargetName raises
                    // ArgumentException, which Remove logs before returning false.
                    regKey.DeleteValue(CurrentSetting.TargetName, true);

                    // Only the key at TargetPath is deleted, and only when this deletion left it
                    // with no values and no subkeys; its parent keys stay in place.
                    if (regKey.ValueCount == 0 && regKey.SubKeyCount == 0)
                        removeSubKey = true;
                }
            }

            if (removeSubKey)
                key.DeleteSubKey(CurrentSetting.TargetPath, true);

            return true;
        }
    }
}
