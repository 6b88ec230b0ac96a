namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// Names of the raw kiosk settings (VUEMKioskSettings.Name) that the kiosk settings classes
    /// pick out one at a time.
    /// </summary>
    public static class KioskModeRawConstants
    {
        public const string ADMIN_DISPLAY_SETTINGS = "AdminDisplaySettings";
        public const string ADMIN_HIDE_PRINTER_SETTINGS = "AdminHidePrinterSettings";
        public const string ADMIN_KEYBOARD_SETTINGS = "AdminKeyboardSettings";
        public const string ADMIN_LOGOUT = "AdminLogout";
        public const string ADMIN_MOUSE_SETTINGS = "AdminMouseSettings";
        public const string ADMIN_RESTART_COMPUTER = "AdminRestartComputer";
        public const string ADMIN_SHOW_CLIENT_DETAILS = "AdminShowClientDetails";
        public const string ADMIN_SHOW_HOME = "AdminShowHome";
        public const string ADMIN_SHOW_VOLUME_SETTINGS = "AdminShowVolumeSettings";
        public const string ADMIN_SHOW_WINDOWS_VERSION = "AdminShowWindowsVersion";
        public const string ADMIN_SHUTDOWN_COMPUTER = "AdminShutdownComputer";
        public const string ALWAYS_SHOW_ADMIN_MENU = "AlwaysShowAdminMenu";
        public const string AUTO_HIDE_APP_PANEL = "AutoHideAppPanel";
        public const string BASE_SITE = "BaseSite";
        public const string CLEAR_LOGOFF_ON_REDIRECT = "ClearLogoffOnRedirect";
        public const string CLOCK_ENABLED = "ClockEnabled";
        public const string CLOCK_USE12HOURS = "ClockUse12hours";
        public const string DISABLE_UNLOCK = "DisableUnlock";
        public const string ENABLE_APP_PANEL = "EnableAppPanel";
        public const string FIX_BROWSER_RENDER = "FixBrowserRender";
        public const string FIX_SSL_SITES = "FixSslSites";
        public const string HIDE_KIOSK_WHILE_APP_RUNNING = "HideKioskWhileAppRunning";
        public const string IGNORE_LAST_LANG = "IgnoreLastLang";
        public const string IS_DISABLE_PROGRESS_BAR = "IsDisableProgressBar";
        public const string IS_PASSWORD_ENCRYPT = "IsPasswordEncrypt";
        public const string KIOSK_PASSWORD = "KioskPassword";
        public const string LANG_ENABLED = "LangEnabled";
        public const string POWER_DONT_CHECK_BATTERY = "PowerDontCheckBattery";
        public const string POWER_SUSPEND_INSTEAD_OF_SHUTDOWN = "PowerSuspendInsteadOfShutdown";
        public const string PRELAUNCH_APP = "PrelaunchApp";
        public const string PRELAUNCH_ARGS = "PrelaunchArgs";
        public const string PRELAUNCH_ENABLED = "PrelaunchEnabled";
        public const string PRELAUNCH_OBROTRO_MODE = "PrelaunchObrotroMode";
        public const string PRELAUNCH_RDS_MODE = "PrelaunchRdsMode";
        public const string PRELAUNCH_RECEIVER = "PrelaunchReceiver";
        public const string PRELAUNCH_VMWARE_CLEAN_USERNAME = "PrelaunchVmwareCleanUsername";
        public const string PRELAUNCH_VMWARE_MODE = "PrelaunchVmwareMode";
        public const string SHOW_WIFI_SETTINGS = "ShowWifiSettings";
        public const string SHUTDOWN_AFTER_IDLE_TIME = "ShutdownAfterIdleTime";
        public const string SHUTDOWN_AFTER_IDLE_TIME_ENABLED = "ShutdownAfterIdleTimeEnabled";
        public const string START_OBROTRO_RECEIVER_FSO = "StartObrotroReceiverFso";
        public const string SUPPRESS_SCRIPT_ERRORS = "SuppressScriptErrors";
        public const string TITLE = "Title";
        public const string USE_NAV_BUTTONS = "UseNavButtons";
        public const string WIN10_HIDE_TASKBAR = "Win10HideTaskbar";
        public const string WIN10_KEYBOARD_LOCK_ALTTAB = "Win10KeyboardLockAlttab";
        public const string WIN10_ZORDER_FIX = "Win10ZorderFix";
        public const string WINDOW_MODE = "WindowMode";
    }
}
