/*
 * Holds only string constants: the names environmental settings are stored under, and the registry
 * key paths and value names those settings are written to. No code runs here; callers compare
 * setting names with these values and open keys with these paths, so the value, not the constant's
 * name, is what matters at run time. As public const fields, the values are copied into each
 * assembly that uses them when it compiles, so a changed value reaches only callers rebuilt
 * against it.
 */
using System;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Names of the environmental settings the agent host writes into a user's hive (045
    /// VuemEnvironmentalSettingsController), and the registry keys and values they go to. The
    /// key paths are relative to the key each one is opened from (the user's hive root or the
    /// RegistryBasePath key).
    /// </summary>
    public static class VuemEnvironmentalSetting
    {
        // Setting names (the Name column of the environmental settings).
        public const string SETTING_ANTIVIRUS_SCANNER_CONFIDENTIAL = "AntivirusScannerConfidential";
        /// <summary>
        /// Most values are the constant's words in PascalCase with the SETTING_ prefix and the
        /// underscores dropped, e.g. SETTING_CLASSIC_CONTROLS gives ClassicControls; the exceptions
        /// are the ones whose values leave out XENAPP or ON_XENAPP.
        /// </summary>
        public const string SETTING_CLASSIC_CONTROLS = "ClassicControls";
        public const string SETTING_COPYRESULT_GENERAL = "CopyresultGeneral";
        public const string SETTING_CREATE_VOLUME_DISK_CACHE = "CreateVolumeDiskCache";
        public const string SETTING_CTPDETECTION_MARK = "CtpdetectionMark";
        public const string SETTING_CUSTOM_DISCONNECT = "CustomDisconnect";
        public const string SETTING_DEFAULT_APPLICATION_FOLDER = "DefaultApplicationFolder";
        public const string SETTING_DEFAULT_TEXT = "DefaultText";
        public const string SETTING_DISABLED_BALLOON_POPUP = "DisabledBalloonPopup";
        public const string SETTING_DISABLE_DEBUG_LOG = "DisableDebugLog";
        public const string SETTING_DISABLE_FLASH_TAN_HOOK = "DisableFlashTanHook";
        public const string SETTING_DISPLAY_WARNINGS_IF_CLEANUP_ON_RESTART_FAILS = "DisplayWarningsIfCleanupOnRestartFails";
        public const string SETTING_DISPOSE_TIMEOUT = "DisposeTimeout";
        /// <summary>
        /// The value stops at EmulateClientOs, so a search of stored names for the constant's
        /// XenApp part finds nothing.
        /// </summary>
        public const string SETTING_EMULATE_CLIENT_OS_ON_XENAPP = "EmulateClientOs";
        public const string SETTING_ENABLE_CLASSIC_START_MENU = "EnableClassicStartMenu";
        public const string SETTING_ENABLE_NOROAMING_APPDATA = "EnableNoroamingAppdata";
        public const string SETTING_ENABLE_PRECREATINGAPPLICATION = "EnablePrecreatingapplication";
        public const string SETTING_ENABLE_PRECSTARTBTN_ON_CLICK = "EnablePrecstartbtnOnClick";
        public const string SETTING_ENABLE_RUNONCE_HKCU = "EnableRunonceHkcu";
        public const string SETTING_ENABLE_RUN_HKCU = "EnableRunHkcu";
        public const string SETTING_ENABLE_RUN_SERVICE_HKLM = "EnableRunServiceHklm";
        public const string SETTING_ENABLE_WINNT1032_SILENT_PATH = "EnableWinnt1032SilentPath";
        public const string SETTING_EXTENDED_FILL_VALUE = "ExtendedFillValue";
        public const string SETTING_EXTENDED_STYLE_VALUE = "ExtendedStyleValue";
        public const string SETTING_EXT_CODE_ORG_TASKBAR = "ExtCodeOrgTaskbar";
        public const string SETTING_GENERIC_FOLDER = "GenericFolder";
        public const string SETTING_HOTKEY_APP_URL_PATH = "HotkeyAppUrlPath";
        public const string SETTING_IDLE_DISCONNECT = "IdleDisconnect";
        public const string SETTING_IMPROVED_FOLDER_LOAD_TIMES = "ImprovedFolderLoadTimes";
        public const string SETTING_LAUNCH_CONNECT_START = "LaunchConnectStart";
        public const string SETTING_LEGACY_FILL_VALUE = "LegacyFillValue";
        public const string SETTING_LEGACY_STYLE_VALUE = "LegacyStyleValue";
        /// <summary>
        /// This has the same text as RegistryLegalNoticeCaptionValueName further down, but this one
        /// is a setting name and that one is a registry value name; they are separate constants, so
        /// changing one leaves the other as it is.
        /// </summary>
        public const string SETTING_LEGAL_NOTICE_CAPTION = "LegalNoticeCaption";
        public const string SETTING_LEGAL_NOTICE_STYLE = "LegalNoticeStyle";
        public const string SETTING_LEGAL_NOTICE_TEXT = "LegalNoticeText";
        public const string SETTING_LOGOFF_WARNING = "LogoffWarning";
        public const string SETTING_LOG_APPLICATION_LAUNCH = "LogApplicationLaunch";
        public const string SETTING_LOOP_FILE_LOOKUP_HEURISTICAL = "LoopFileLookupHeuristical";
        public const string SETTING_MOVEFILE_DELAY_UNTIL_REBOOT = "MovefileDelayUntilReboot";
        public const string SETTING_NO_ACTIVESETUP = "NoActivesetup";
        public const string SETTING_NO_ACTIVESETUP_LIST = "NoActivesetupList";
        public const string SETTING_NO_CIREGISTER = "NoCiregister";
        public const string SETTING_NO_CIREGISTER_LIST = "NoCiregisterList";
        public const string SETTING_PREFERABLE_COMMON_PROGRAM_FILE = "PreferableCommonProgramFile";
        public const string SETTING_PROCESS_ROOT = "ProcessRoot";
        public const string SETTING_REG_ADD_SCRIPT = "RegAddScript";
        public const string SETTING_RUNONCE_HKCU = "RunonceHkcu";
        public const string SETTING_RUNONCE_HKLM = "RunonceHklm";
        public const string SETTING_RUN_AUTOEXEC = "RunAutoexec";
        public const string SETTING_RUN_AUTOEXECBAT = "RunAutoexecbat";
        public const string SETTING_RUN_HKCU = "RunHkcu";
        public const string SETTING_RUN_HKLM = "RunHklm";
        public const string SETTING_RUN_SERVICE_HKCU = "RunServiceHkcu";
        public const string SETTING_RUN_SERVICE_HKCU_VALUE = "RunServiceHkcuValue";
        public const string SETTING_SHOW_LEGAL_NOTICE = "ShowLegalNotice";
        public const string SETTING_START_MENU_REPLACEMENT = "StartMenuReplacement";
        public const string SETTING_STATUS_BAR_DISCONNECT = "StatusBarDisconnect";
        public const string SETTING_STATUS_BIT_DETECTFILE = "StatusBitDetectfile";
        public const string SETTING_SVC_HOST_RULE = "SvcHostRule";
        public const string SETTING_TIMEOUT_VALUE = "TimeoutValue";
        public const string SETTING_USERNAME_ENVIROMENT_LOCKING = "UsernameEnviromentLocking";
        public const string SETTING_USER_SPECIFIC_NAMING_EVENT = "UserSpecificNamingEvent";
        public const string SETTING_VISTA_BASED_APPLICATION = "VistaBasedApplication";
        public const string SETTING_WINDOW_TITLE_TEXT = "WindowTitleText";
        public const string SETTING_WORKING_DIRECTORY = "WorkingDirectory";
        public const string SETTING_WORKING_DIRECTORY_FALLBACK = "WorkingDirectoryFallback";
        /// <summary>
        /// This constant and the next two keep only the words after XENAPP_ in their values, e.g.
        /// PrinterDriverNamingConvention.
        /// </summary>
        public const string SETTING_XENAPP_PRINTER_DRIVER_NAMING_CONVENTION = "PrinterDriverNamingConvention";
        public const string SETTING_XENAPP_PRINTER_NAMING_CONVENTION = "PrinterNamingConvention";
        public const string SETTING_XENAPP_WINDOW_TITLE_BAR_SETTINGS = "WindowTitleBarSettings";
        public const string SETTING_XML_PAGE_RELATED = "XmlPageRelated";
        public const string SETTING_X_LOCAL_SHELL_FOLDERS = "XLocalShellFolders";
        public const string SETTING_X_LOGON_DOMAIN = "XLogonDomain";
        public const string SETTING_X_LOGON_NOTIFICATION = "XLogonNotification";
        public const string SETTING_X_LOGON_NOTIFICATION_ICONBAR = "XLogonNotificationIconbar";
        public const string SETTING_X_LOGON_SHOW_LEGAL_NOTICE = "XLogonShowLegalNotice";
        public const string SETTING_X_LOGON_USERNAME = "XLogonUsername";

        // Registry keys and value names.
        public const string ACTIVELOGONDOMAIN = "ActiveLogonDomain";
        public const string DEFAULT_ACTIVELOGONDOMAIN = "";
        /// <summary>
        /// It has no leading Software, so it is relative to the RegistryBasePath key: opened there,
        /// it reaches Software\Microsoft\Windows\CurrentVersion\Explorer.
        /// </summary>
        public const string ExplorerRegistryPath = @"Microsoft\Windows\CurrentVersion\Explorer";
        /// <summary>
        /// This is relative in the same way; under RegistryBasePath it becomes
        /// Software\Obrotro\Environment.
        /// </summary>
        public const string ObrotroRegistryPath = @"Obrotro\Environment";
        public const string RegDontLogAppLaunchName = "DontLogAppLaunch";
        public const string RegLogonAsCmdName = "LogonAsCmd";
        public const string RegistryActiveSetupValueName = "ActiveSetup";
        public const string RegistryApplicationLaunchProhibitedName = "ApplicationLaunchProhibited";
        /// <summary>
        /// This is one key name directly under a hive root; relative paths such as
        /// ExplorerRegistryPath and ObrotroRegistryPath are opened below it.
        /// </summary>
        public const string RegistryBasePath = "Software";
        /// <summary>
        /// Control Panel sits at the root of a user hive beside Software, so this path is opened
        /// from the hive root, not from RegistryBasePath.
        /// </summary>
        public const string RegistryClassicsSubPath = @"Control Panel\Desktop";
        public const string RegistryDelayedApplicationsName = "DelayedApplications";
        public const string RegistryDisableShutdownDisplayIfAutomaticShutdownFailsName = "DisableShutdownDisplayIfAutomaticShutdownFails";
        /// <summary>
        /// This is a single key name, not a path; it locates a key only once it is joined to a
        /// parent.
        /// </summary>
        public const string RegistryExplorerPoliciesSubPath = "Explorer";
        public const string RegistryFolderDescriptionSilentlyProcessName = "FolderDescriptionSilentlyProcess";
        public const string RegistryFolderTypeSilentlyProcessName = "FolderTypeSilentlyProcess";
        public const string RegistryFolderTypeSilentlyProcessTextName = "FolderTypeSilentlyProcessText";
        public const string RegistryFriendlyTypeSilentlyProcessName = "FriendlyTypeSilentlyProcess";
        public const string RegistryFriendlyTypeSilentlyProcessTextName = "FriendlyTypeSilentlyProcessText";
        public const string RegistryIgnoreRemovableLinkRestrictionsName = "IgnoreRemovableLinkRestrictions";
        public const string RegistryLegalNoticeCaptionValueName = "LegalNoticeCaption";
        public const string RegistryLegalNoticeValueName = "LegalNotice";
        public const string RegistryLogOffDisplayNameName = "LogOffDisplayName";
        public const string RegistryLogOffDisplayTimerName = "LogOffDisplayTimer";
        public const string RegistryLogOffRebootTimerOnCancelName = "LogOffRebootTimerOnCancel";
        public const string RegistryLogonPromptTimeoutName = "LogonPromptTimeout";
        /// <summary>
        /// The constant's name and its value differ: the registry value is called Sessions.
        /// </summary>
        public const string RegistryMorfileName = "Sessions";
        public const string RegistryObrotroAgentVersionName = "ObrotroAgentVersion";
        /// <summary>
        /// This already begins with Software, so it is opened from the hive root; joining it under
        /// RegistryBasePath would give Software\Software\Policies\Microsoft\Windows instead.
        /// </summary>
        public const string RegistryPoliciesPath = @"Software\Policies\Microsoft\Windows";
        public const string RegistryPrinterDriverNameFormatValueName = "PrinterDriverNameFormat";
        public const string RegistryPrinterNameFormatValueName = "PrinterNameFormat";
        /// <summary>
        /// Despite RunHklm in the name, the value is the Explorer key under Policies, not a Run
        /// key.
        /// </summary>
        public const string RegistryRunHklmSubPath = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";
        /// <summary>
        /// This is the Run key whose values name programs Windows starts at logon; opened from HKLM
        /// or from a user hive, it gives the machine list or the user list.
        /// </summary>
        public const string RegistryRunSubPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public const string RegistryShutdownDialogDisabledName = "ShutdownDialogDisabled";
        /// <summary>
        /// This is a sibling of RegistryRunHklmSubPath under the same Policies key, with System in
        /// place of Explorer.
        /// </summary>
        public const string RegistryShutdownSubPath = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
        public const string RegistryUserInitMprLogonScriptValueName = "UserInitMprLogonScript";
        /// <summary>
        /// This is relative like ExplorerRegistryPath: under RegistryBasePath it gives
        /// Software\Microsoft\Windows NT\CurrentVersion\Winlogon, the key
        /// RegistryLocations.LogonRegistryPath spells out in full with SOFTWARE in capitals, which
        /// the registry treats as the same name.
        /// </summary>
        public const string RegistryWinlogonShhellPath = @"Microsoft\Windows NT\CurrentVersion\Winlogon";
        public const string RegistryXpShellValueName = "XpShell";
        /// <summary>
        /// These are three separate value names, one each for the HKCU, HKLM and HKLM services
        /// entries, so any one of them can be written without touching the other two.
        /// </summary>
        public const string RegitryDisableHkcuRunValue = "DisableHkcuRun";
        public const string RegitryDisableHklmRunValue = "DisableHklmRun";
        public const string RegitryDisableServicesHklmRunValue = "DisableServicesHklmRun";
        /// <summary>
        /// This is a plain value called Name; nothing in this class ties it to a key, so its
        /// meaning comes from the key the caller opens.
        /// </summary>
        public const string RegitryNameValue = "Name";
        public const string RegixtryStartOnlyFirstProfileName = "StartOnlyFirstProfile";
    }
}
