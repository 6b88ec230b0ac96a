/*
 * Holds the SENS controllers' message texts as read-only static properties, one per message, with
 * no shared state and no order of calls. Each text is string.Empty, so a message built from one is
 * empty too: string.Format with an empty format returns "" whatever arguments follow.
 */
namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    /// <summary>
    /// Stands where the SENS controllers' message strings were read. Their table is not part of
    /// the sources, so every message is empty (empty rather than null, so the string.Format calls
    /// of the callers still run).
    /// </summary>
    internal static class MsgStringSens
    {
        /// <summary>
        /// An expression-bodied getter runs again on every read and returns the same empty string,
        /// so a caller cannot change the text by assigning it and gets no null.
        /// </summary>
        internal static string CannotLaunchAgentEmptyAgentPathFromXml => string.Empty;
        internal static string CreateAgentRegistry_Error => string.Empty;
        internal static string CreateCacheTask_Registry => string.Empty;
        internal static string CreateRunOnce_Registry => string.Empty;
        internal static string EnvSettings_Cancelled_UserIsAdmin => string.Empty;
        internal static string EnvSettings_Failed => string.Empty;
        internal static string EnvSettings_Start => string.Empty;
        internal static string EnvSettings_UserDisableCmd => string.Empty;
        /// <summary>
        /// An empty format text has no {0} placeholders, so a call such as
        /// string.Format(LaunchAgent_Started, path) drops path and yields "" instead of throwing.
        /// </summary>
        internal static string LaunchAgent_Failed_To_Set_IO_Priority => string.Empty;
        internal static string LaunchAgent_Only_Cmd_Agent_Published => string.Empty;
        internal static string LaunchAgent_Started => string.Empty;
        internal static string LaunchAgent_Unable_to_Start => string.Empty;
        internal static string Launch_Cancelled_UserExempts => string.Empty;
        internal static string Launch_Cancelled_UserIsAdmin => string.Empty;
        internal static string Launch_Unable_impersonate => string.Empty;
        internal static string Launch_Usv_user_settings_cancelled_user_is_admin => string.Empty;
        internal static string Launch_Usv_user_settings_failed => string.Empty;
        /// <summary>
        /// The SetIconPolicyKeysAcl_ and SetPolicyKeysAcl_ entries follow the same rule; prefixes
        /// group the texts by the step they report, not by any difference in value.
        /// </summary>
        internal static string SetIconPolicyKeysAcl_Err => string.Empty;
        internal static string SetIconPolicyKeysAcl_Start => string.Empty;
        internal static string SetPolicyKeysAcl_Missing_Hive => string.Empty;
        internal static string SetPolicyKeysAcl_Preccess => string.Empty;
        internal static string SetPolicyKeysAcl_Set => string.Empty;
        internal static string SetPolicyKeysAcl_Unable => string.Empty;
        /// <summary>
        /// Start, End and failure texts of one step are separate properties, so a caller can log
        /// each point of the step under its own name even though all the texts are equal.
        /// </summary>
        internal static string WaitConsoleAttached_Cannot_Get_Console_Access => string.Empty;
        internal static string WaitConsoleAttached_End => string.Empty;
        internal static string WaitConsoleAttached_Start => string.Empty;
        internal static string WaitProfileLoad_Completed => string.Empty;
        internal static string WaitProfileLoad_Wait => string.Empty;
        internal static string WaitShellLoad_Check_Ie4UInit_Values => string.Empty;
        internal static string WaitShellLoad_Checking_Explorer_Load => string.Empty;
        internal static string WaitShellLoad_Checking_Ie4UInit_Exited => string.Empty;
        internal static string WaitShellLoad_Checking_Ie4UInit_Need_Ok => string.Empty;
        internal static string WaitShellLoad_Checking_Ie4UInit_Setting => string.Empty;
        internal static string WaitShellLoad_Explorer_Loaded => string.Empty;
        internal static string WaitShellLoad_Get_Shell => string.Empty;
        internal static string WaitShellLoad_Picashell_Ok => string.Empty;
        internal static string WaitShellLoad_Rdpshell_Ok => string.Empty;
        internal static string WaitShellLoad_Shell_Loaded => string.Empty;
        internal static string WaitShellLoad_Wait_ForAgent => string.Empty;
        internal static string WaitShellLoad_Wait_ForAgent_Before_Extralaunchdelay => string.Empty;
        internal static string WaitShellLoad_Waiting_Shell_Load => string.Empty;
        /// <summary>
        /// All 42 properties here behave alike; a new message is added as one more getter of the
        /// same shape.
        /// </summary>
        internal static string WaitShellLoad_Wfshell_Ok => string.Empty;
    }
}
