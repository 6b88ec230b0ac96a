/*
 * Carries one environmental setting row (state, type, parent item, site, revision, name and value)
 * and keeps, as constants, the setting names and the registry keys and value names used with them.
 * Only the [DataMember] properties are serialized. The constants are compile-time strings, so each
 * calling assembly holds its own copy of a value and must be rebuilt when one changes. Clone boxes
 * a field-by-field copy.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Configuration Setting Options
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    public struct VUEMEnvironmentalSetting : ICloneable
    {
        /// <summary>
        /// State and Type are Int32 codes that this struct doesn't interpret; a default instance
        /// has both at 0.
        /// </summary>
        [DataMember]
        public Int32 State { get; set; }

        [DataMember]
        public Int32 Type { get; set; }

        [DataMember]
        public long IdItem { get; set; }

        /// <summary>
        /// Site Identifier
        /// </summary>
        [DataMember]
        public long IdSite { get; set; }

        /// <summary>
        /// Revision Identifier
        /// </summary>
        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Value is always a string, so a setting whose content is a number or a list must be
        /// parsed by the reader.
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }

        #region Setting names and registry locations

        // Setting names (the Name column), as the resultant actions view lists them.
        public const string VUEM_ENV_SET_DESKTOP_BACKGROUND_COLOR = "SetDesktopBackGroundColor";
        /// <summary>
        /// This differs from SetDesktopBackGroundColor only by the Set prefix. The two are separate
        /// names, so swapping them reads a different row.
        /// </summary>
        public const string VUEM_ENV_SET_DESKTOP_BACKGROUND_COLOR_COLOR = "DesktopBackGroundColor";
        public const string VUEM_ENV_HIDE_ADMIN_TOOLS = "HideAdministrativeTools";
        public const string VUEM_ENV_HIDE_DEVICES_AND_PRINTERS = "HideDevicesandPrinters";
        public const string VUEM_ENV_HIDE_COMMON_PROGRAMS = "HideCommonPrograms";
        public const string VUEM_ENV_HIDE_CONTROL_PANEL = "HideControlPanel";
        public const string VUEM_ENV_HIDE_CPL_RUN = "RemoveRunFromStartMenu";
        public const string VUEM_ENV_HIDE_NETWORK_ICON = "HideNetworkIcon";
        public const string VUEM_ENV_HIDE_NETWORK_CONNECTIONS = "HideNetworkConnections";
        public const string VUEM_ENV_HIDE_HELP = "HideHelp";
        public const string VUEM_ENV_HIDE_FIND = "HideFind";
        public const string VUEM_ENV_HIDE_WINDOWS_UPDATE = "HideWindowsUpdate";
        public const string VUEM_ENV_HIDE_TURN_OFF = "HideTurnOff";
        /// <summary>
        /// The value is "ForceLogoff" with a lower-case o, so a case-sensitive match against
        /// "ForceLogOff" would not find it.
        /// </summary>
        public const string VUEM_ENV_Force_LogOff = "ForceLogoff";
        public const string VUEM_ENV_REMOVE_CONTEXT_MENU_MANAGE_ITEM = "RemoveContextMenuManageItem";
        /// <summary>Paired with KEYNAME_DISABLE_SCRIPT: the command prompt on/off setting.</summary>
        public const string VUEM_ENV_SLOW_WINLOGON = KEYNAME_DISABLE_CMD;
        public const string VUEM_ENV_DISABLE_REGISTRY_EDITING = "DisableRegistryEditing";
        public const string VUEM_ENV_REMOVE_ALL_NETWORK_DRIVE = "NoNetConnectDisconnect";
        public const string VUEM_ENV_REMOVE_ADD_REMOVE_PROGRAMS = "NoProgramsCPL";
        public const string VUEM_ENV_REMOVE_PROPERTIES_MY_COMPUTER = "NoPropertiesMyComputer";
        public const string VUEM_ENV_REMOVE_PROPERTIES_RECYCLE_BIN = "NoPropertiesRecycleBin";
        public const string VUEM_ENV_REMOVE_PROPERTIES_MY_DOCUMENT = "NoPropertiesMyDocuments";
        public const string VUEM_ENV_HIDE_SYSTEM_CLOCK = "HideSystemClock";
        public const string VUEM_ENV_REMOVE_SECURITY_SCREEN = "NoNtSecurity";
        public const string VUEM_ENV_DISABLE_TASK_MGR = "DisableTaskMgr";
        public const string VUEM_ENV_NO_VIEWCONTEXTMENU = "NoViewContextMenu";
        public const string VUEM_ENV_NO_TRAYCONTEXTMENU = "NoTrayContextMenu";
        /// <summary>The *_OpCode setting turns the policy on; the other one holds the ';' list.</summary>
        public const string VUEM_ENV_RESTRICT_CPL = "RestrictCplList";
        /// <summary>
        /// "RestrictCpl" differs from SUBKEY_POLICY_RESTRICTCPL ("RestrictCPL") only in case, and
        /// the Disallow pair differs the same way. Registry names ignore case, but an ordinal
        /// string comparison between the two fails.
        /// </summary>
        public const string VUEM_ENV_RESTRICT_CPL_OpCode = "RestrictCpl";
        public const string VUEM_ENV_DISALLOW_CPL = "DisallowCplList";
        public const string VUEM_ENV_DISALLOW_CPL_OpCode = "DisallowCpl";
        public const string VUEM_ENV_DISABLE_TL_CORNER = "DisableTLcorner";
        public const string VUEM_ENV_DISABLE_CHARMS_HINT = "DisableCharmsHint";

        // Keys under the user's hive root.
        public const string REGISTRYPATH_USER_EXPLORER_SETTING = @"Software\Policies\Microsoft\Windows";
        /// <summary>
        /// Joined with a backslash to SUBKEY_EXPLORER_POLICIES, this gives
        /// Software\Microsoft\Windows\CurrentVersion\Policies\Explorer; joined to
        /// SUBKEY_POLICY_SYSTEM_CTRL_ALT_DEL_OPTIONS, it gives ...\CurrentVersion\Policies\System.
        /// </summary>
        public const string REGISTRYPATH_USER_EXPLORER_POLICY_SETTING = @"Software\Microsoft\Windows\CurrentVersion\Policies";
        public const string SUBKEY_POLICY_EXPLORER = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        public const string SUBKEY_WINDOWS_THEMEPOLICIES = @"Software\Policies\Microsoft\Windows\EdgeUI";
        public const string SUBKEY_WINDOWS_ACTIVEDESKTOP = @"Control Panel\Colors";

        // Subkeys of REGISTRYPATH_USER_EXPLORER_POLICY_SETTING (SUBKEY_WINDOWS_SYSTEM: of
        // REGISTRYPATH_USER_EXPLORER_SETTING).
        public const string SUBKEY_POLICY_SYSTEM = "Explorer";
        /// <summary>
        /// Two constants hold "Explorer" and two hold "System", so the root a subkey is joined to
        /// decides the key. For example, "System" under REGISTRYPATH_USER_EXPLORER_SETTING gives
        /// Software\Policies\Microsoft\Windows\System.
        /// </summary>
        public const string SUBKEY_EXPLORER_POLICIES = "Explorer";
        public const string SUBKEY_POLICY_SYSTEM_CTRL_ALT_DEL_OPTIONS = "System";
        public const string SUBKEY_WINDOWS_UNINSTALL = "Programs";
        public const string SUBKEY_WINDOWS_SYSTEM = "System";
        // Both a value and a subkey of SUBKEY_EXPLORER_POLICIES.
        public const string SUBKEY_POLICY_DISALLOWCPL = "DisallowCPL";
        /// <summary>
        /// Appended to the Explorer policy path, this gives the key
        /// Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\RestrictCPL.
        /// </summary>
        public const string SUBKEY_POLICY_RESTRICTCPL = "RestrictCPL";

        // Registry value names.
        public const string KEYNAME_NO_TRAYCONTEXTMENU = "NoTrayContextMenu";
        /// <summary>
        /// Value names and setting names are separate sets. Some match letter for letter
        /// (NoNtSecurity, DisableTaskMgr) and others don't: VUEM_ENV_HIDE_SYSTEM_CLOCK is
        /// "HideSystemClock" but KEYNAME_HIDE_SYSTEM_CLOCK is "HideClock". Look values up by their
        /// KEYNAME_ constant.
        /// </summary>
        public const string KEYNAME_NO_VIEWCONTEXTMENU = "NoViewContextMenu";
        public const string KEYNAME_DISABLE_CHARMS_HINT = "DisableCharmsHint";
        public const string KEYNAME_DISABLE_TL_CORNER = "DisableTLcorner";
        public const string KEYNAME_DISABLE_TASK_MGR = "DisableTaskMgr";
        public const string KEYNAME_NO_NT_SECURITY_SCREEN = "NoNtSecurity";
        public const string KEYNAME_HIDE_SYSTEM_CLOCK = "HideClock";
        public const string KEYNAME_NO_PROPERTIES_MY_DOCUMENTS = "NoPropertiesMyDocuments";
        public const string KEYNAME_NO_PROPERTIES_RECYCLE_BIN = "NoPropertiesRecycleBin";
        public const string KEYNAME_NO_PROPERTIES_MY_COMPUTER = "NoPropertiesMyComputer";
        public const string KEYNAME_NO_PROGRAMS_CPL = "NoProgramsCPL";
        public const string KEYNAME_NO_NET_CONNECT_DISCONNECT = "NoNetConnectDisconnect";
        public const string KEYNAME_DISABLE_REGISTRY_TOOLS = "DisableRegistryTools";
        public const string KEYNAME_REMOVE_CONTEXT_MENU_MANAGE_ITEM = "NoManageMyComputerVerb";
        public const string KEYNAME_FORCE_LOGOFF = "ForceStartMenuLogOff";
        public const string KEYNAME_HIDE_TURNOFF = "NoClose";
        public const string KEYNAME_HIDE_WINDOWS_UPDATE = "NoWindowsUpdate";
        public const string KEYNAME_HIDE_FIND = "NoFind";
        public const string KEYNAME_HIDE_HELP = "NoSMHelp";
        public const string KEYNAME_HIDE_NETWORK_CONNECTIONS = "NoNetworkConnections";
        public const string KEYNAME_HIDE_NETWORK_ICONS = "HideSCANetwork";
        public const string KEYNAME_REMOVE_RUN = "NoRun";
        public const string KEYNAME_DISABLE_CONTROL_PANEL = "NoControlPanel";
        public const string KEYNAME_DISABLE_COMMON_PROGRAM = "NoCommonGroups";
        public const string KEYNAME_SHOW_SUPERHIDDEN = "Start_ShowPrinters";
        public const string KEYNAME_HIDE_ADMIN_TOOLS = "StartMenuAdminTools";
        public const string KEYNAME_COLORS_BACKGROUND = "Background";
        // Also read as setting names: the value name is matched without regard to case.
        public const string KEYNAME_DISABLE_CMD = "DisableCmd";
        /// <summary>
        /// "DisableCmdScripts" starts with "DisableCmd", so a prefix match on KEYNAME_DISABLE_CMD
        /// would also catch this name; compare whole names.
        /// </summary>
        public const string KEYNAME_DISABLE_SCRIPT = "DisableCmdScripts";
        public const string KEYNAME_DISABLE_REGISTRY_EDITOR = "DisableSilentRegedit";

        #endregion

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone boxes the struct. The constants belong to the type, not to an instance,
        /// so they are neither part of the copy nor of the serialized data.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
