/*
 * Holds the names that raw kiosk setting records are matched against, as compile-time string
 * constants. Each value is the stored name verbatim, case included. Most values begin with their
 * group's name (General, Advanced, Administration, Power or ProcessLauncher), and the SUFFIX_
 * constants at the end spell these group names out. Because these are public const fields, C#
 * copies their values into each calling assembly at build time, so a changed value takes effect
 * only after those callers are rebuilt.
 */
namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// Names of the raw kiosk settings (VUEMKioskSettings.Name) that the kiosk settings classes
    /// pick out one at a time.
    /// </summary>
    public static class KioskModeRawConstants
    {
        public const string ADMIN_DISPLAY_SETTINGS = "AdministrationAdminDisplaySettings";
        public const string ADMIN_HIDE_PRINTER_SETTINGS = "AdministrationAdminHidePrinterSettings";
        public const string ADMIN_KEYBOARD_SETTINGS = "AdministrationAdminKeyboardSettings";
        public const string ADMIN_LOGOUT = "AdministrationAdminLogout";
        public const string ADMIN_MOUSE_SETTINGS = "AdministrationAdminMouseSettings";
        public const string ADMIN_RESTART_COMPUTER = "AdministrationAdminRestartComputer";
        public const string ADMIN_SHOW_CLIENT_DETAILS = "AdministrationAdminShowClientDetails";
        public const string ADMIN_SHOW_HOME = "AdministrationAdminShowHome";
        public const string ADMIN_SHOW_VOLUME_SETTINGS = "AdministrationAdminShowVolumeSettings";
        public const string ADMIN_SHOW_WINDOWS_VERSION = "AdministrationAdminShowWindowsVersion";
        public const string ADMIN_SHUTDOWN_COMPUTER = "AdministrationAdminShutdownComputer";
        public const string ALWAYS_SHOW_ADMIN_MENU = "AdvancedAlwaysShowAdminMenu";
        public const string AUTO_HIDE_APP_PANEL = "GeneralAutoHideAppPanel";
        public const string BASE_SITE = "GeneralBaseSite";
        public const string CLEAR_LOGOFF_ON_REDIRECT = "AdvancedClearLogoffOnRedirect";
        public const string CLOCK_ENABLED = "GeneralClockEnabled";
        /// <summary>
        /// The value ends in a lowercase "12hours" while the constant name says 12HOURS, so a
        /// case-sensitive match needs the value exactly as written.
        /// </summary>
        public const string CLOCK_USE12HOURS = "GeneralClockUse12hours";
        public const string DISABLE_UNLOCK = "AdministrationDisableUnlock";
        public const string ENABLE_APP_PANEL = "GeneralEnableAppPanel";
        public const string FIX_BROWSER_RENDER = "AdvancedFixBrowserRender";
        public const string FIX_SSL_SITES = "AdvancedFixSslSites";
        public const string HIDE_KIOSK_WHILE_APP_RUNNING = "AdvancedHideKioskWhileAppRunning";
        public const string IGNORE_LAST_LANG = "AdministrationIgnoreLastLang";
        public const string IS_DISABLE_PROGRESS_BAR = "AdministrationIsDisableProgressBar";
        public const string IS_PASSWORD_ENCRYPT = "GeneralIsPasswordEncrypt";
        public const string KIOSK_PASSWORD = "GeneralKioskPassword";
        public const string LANG_ENABLED = "GeneralLangEnabled";
        /// <summary>
        /// Both Power names repeat the prefix: "PowerPowerDontCheckBattery" begins with
        /// SUFFIX_POWER, and what follows it, "PowerDontCheckBattery", begins with Power again.
        /// </summary>
        public const string POWER_DONT_CHECK_BATTERY = "PowerPowerDontCheckBattery";
        public const string POWER_SUSPEND_INSTEAD_OF_SHUTDOWN = "PowerPowerSuspendInsteadOfShutdown";
        public const string PRELAUNCH_APP = "ProcessLauncherPrelaunchApp";
        public const string PRELAUNCH_ARGS = "ProcessLauncherPrelaunchArgs";
        public const string PRELAUNCH_ENABLED = "ProcessLauncherPrelaunchEnabled";
        public const string PRELAUNCH_OBROTRO_MODE = "ProcessLauncherPrelaunchObrotroMode";
        public const string PRELAUNCH_RDS_MODE = "ProcessLauncherPrelaunchRdsMode";
        /// <summary>
        /// It sits among the PRELAUNCH_ names, but its value begins with Administration, so a match
        /// on the prefix constants groups it with the Administration settings, not with
        /// ProcessLauncher.
        /// </summary>
        public const string PRELAUNCH_RECEIVER = "AdministrationPrelaunchReceiver";
        public const string PRELAUNCH_VMWARE_CLEAN_USERNAME = "ProcessLauncherPrelaunchVmwareCleanUsername";
        public const string PRELAUNCH_VMWARE_MODE = "ProcessLauncherPrelaunchVmwareMode";
        public const string SHOW_WIFI_SETTINGS = "AdvancedShowWifiSettings";
        public const string SHUTDOWN_AFTER_IDLE_TIME = "PowerShutdownAfterIdleTime";
        public const string SHUTDOWN_AFTER_IDLE_TIME_ENABLED = "PowerShutdownAfterIdleTimeEnabled";
        public const string START_OBROTRO_RECEIVER_FSO = "AdvancedStartObrotroReceiverFso";
        public const string SUPPRESS_SCRIPT_ERRORS = "AdvancedSuppressScriptErrors";
        public const string TITLE = "GeneralTitle";
        public const string USE_NAV_BUTTONS = "GeneralUseNavButtons";
        public const string WIN10_HIDE_TASKBAR = "AdvancedWin10HideTaskbar";
        public const string WIN10_KEYBOARD_LOCK_ALTTAB = "AdvancedWin10KeyboardLockAlttab";
        public const string WIN10_ZORDER_FIX = "AdvancedWin10ZorderFix";
        public const string WINDOW_MODE = "GeneralWindowMode";
        // Prefixes that route each raw setting to its group, and the kiosk switch itself.
        public const string SUFFIX_GENERAL = "General";
        public const string SUFFIX_PROCESSLAUNCHER = "ProcessLauncher";
        /// <summary>
        /// No name in this class starts with SiteList or AllowedApplications; these two prefixes
        /// match the four names in KioskModeConst, for example "SiteListListOfWebsites" and
        /// "AllowedApplicationsToolsParameters".
        /// </summary>
        public const string SUFFIX_SITELIST = "SiteList";
        public const string SUFFIX_ALLOWEDAPPLICATIONS = "AllowedApplications";
        public const string SUFFIX_ADVANCED = "Advanced";
        public const string SUFFIX_ADMINISTRATION = "Administration";
        public const string SUFFIX_POWER = "Power";
        /// <summary>
        /// Neither this prefix nor DesktopMode begins any name in this class or in KioskModeConst.
        /// </summary>
        public const string SUFFIX_AUTOLOGON = "Autologon";
        public const string SUFFIX_DESKTOP_MODE = "DesktopMode";
        /// <summary>
        /// Has no group prefix, so a prefix match on the SUFFIX_ constants assigns it to none of
        /// them.
        /// </summary>
        public const string ENABLE_DESKTOP_BACKGROUND_IMAGE = "EnableDesktopBackgroundImage";
        /// <summary>
        /// Has no group prefix either; names such as "GeneralClockEnabled" and
        /// "ProcessLauncherPrelaunchEnabled" end with this text but begin with a group prefix, so a
        /// test on the end of a name would also hit them.
        /// </summary>
        public const string ENABLED = "Enabled";
    }
}
