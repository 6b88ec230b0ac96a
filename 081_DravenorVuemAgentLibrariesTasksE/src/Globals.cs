namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Registry locations and value types the registry value executor checks an action against.
    /// Paths are relative to HKEY_CURRENT_USER, as the actions' TargetPath is.
    /// </summary>
    internal static class Globals
    {
        internal const string vuemUserPolicyPath = @"Software\Policies";
        internal const string vuemSystemPolicyPath = @"Software\Microsoft\Windows\CurrentVersion\Policies";
        internal const string VuemUserShellFolders = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
        internal const string VuemUserHKCUEnvironmentPathKey = @"Environment";
        internal const string USER_ENVIRONEMNT_VARIABLE_PATH = @"Path";

        internal const string RegTypeDword = "REG_DWORD";
        internal const string RegTypeString = "REG_SZ";
        internal const string RegTypeExpandString = "REG_EXPAND_SZ";
        internal const string RegTypeMultiString = "REG_MULTI_SZ";
        internal const string RegTypeBinary = "REG_BINARY";
    }

    /// <summary>
    /// Names the drive executors read and write: advanced option names and user environment values.
    /// </summary>
    internal static class KeyWords
    {
        internal const string NETWORK_DRIVE_SELF_HEAL = "SelfHealingEnabled";
        internal const string HOME_DRIVE_ASSIGNMENT = "SetAsHomeDriveEnabled";
        internal const string HOME_DRIVER = "HOMEDRIVE";
        internal const string HOME_PATH = "HOMEPATH";
        internal const string FORWARD_SLASH = @"\";
        internal const string ORIGINAL_HOME_DRIVE = "%HOMEDRIVE%%HOMEPATH%";
    }

    /// <summary>
    /// Drive letters a network drive action uses to ask for the home drive or the logon drive
    /// instead of a fixed letter (the letters GetAllDrivers never hands out).
    /// </summary>
    internal static class VuemDriveConstants
    {
        internal const string HomeDriver = "C";
        internal const string LogonDriver = "G";
    }

    /// <summary>
    /// Names of the session agent's encrypted items (formatted with the action id).
    /// </summary>
    internal static class DataRepositoryKeyWords
    {
        internal const string SESSION_AGENT_VUEM_LOGON_CRED_KEY = "NetDrive_{0}";
    }

    internal static class Queries
    {
        internal const string SELECT_USER_DSN_SQL_CREDS_PASSWORD = "UserDSN_{0}";
    }

    internal static class DataAccessConstants
    {
        internal const string MS_SQL_SERVER_DRIVER_MODERN = "ODBC Driver 17 for SQL Server";
        internal const string REG_PATH_SQL_DSN = @"Software\ODBC\ODBC.INI\";
    }
}
