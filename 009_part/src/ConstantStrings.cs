/// <summary>
/// Log texts, configuration keys and fixed names used by the elevation agent and its pipe
/// handlers. Texts with placeholders are used with string.Format; the others are joined with
/// values by the callers.
/// </summary>
public static class ConstantStrings
{
    /// <summary>
    /// These are the config keys for the low and high PID digit thresholds. The pair is reported
    /// through LogMsg_SystemPidDigitThresolds as low {0}, high {1}.
    /// </summary>
    public const string Config_KEY_PROCESS_PID_LowalertThresoldDigits = "ProcessPidLowAlertThresholdDigits";
    public const string Config_KEY_PROCESS_PID_HighalertThresoldDigits = "ProcessPidHighAlertThresholdDigits";
    /// <summary>
    /// The ElevationContext constructor reads this key with bool.TryParse. A missing or unparsable
    /// value leaves ExplorerOnly false, so only an explicit true turns it on.
    /// </summary>
    public const string Config_KEY_SelfElevationExplorerOnly = "SelfElevationExplorerOnly";

    // Setting that turns the feature on, in the privilege management and the process hierarchy
    // control settings alike.
    public const string Setting_EnableFeature = "EnableFeature";

    /// <summary>
    /// DiagnosticLogger.WriteEventLogEntry writes every event log entry under this source name.
    /// </summary>
    public const string EventLogSource = "Dravenor.PrivElevation";

    public const string PipeReply_HeaderPrefix = "NORK";
    /// <summary>
    /// WMI namespace and property name used when reading a parent process id, as the WMI log texts
    /// below report.
    /// </summary>
    public const string WmiScope = @"root\CIMV2";
    public const string WmiClsProps_ParentProcId = "ParentProcessId";

    public const string ExceptionTxt_OnlyRestrictModeEnableElevation = "Process hierarchy control is only handled by an agent in limited mode.";
    public const string HierarchyMatchException = "Matching the child conditions of process hierarchy rule {0} failed: {1}";

    /// <summary>
    /// Takes four placeholders in order: domain, user name, SID and session id. Passing fewer
    /// arguments makes string.Format throw a FormatException.
    /// </summary>
    public const string LogMsg_CurUserNameSid = "Current user: {0}\\{1}, SID {2}, session {3}";
    public const string LogMsg_CurUserSidFailed = "Could not get the user of session {0}: {1}";
    public const string LogMsg_CurUserAdminSid = "Logon group SID of session {0}: {1}";
    public const string LogMsg_CurUserAdminSidFailed = "Could not get the logon group SID of session {0}: {1}";
    public const string LogMsg_SystemPidDigitThresolds = "PID digit thresholds: low {0}, high {1}";
    public const string LogMsg_AgentLogFlush = "Sending {0} elevation log items to the agent";
    public const string LogMsg_BackgroundThreadPeriodicJobsException = "Periodic elevation job failed: ";
    public const string LogMsg_OpenProcessFailed = "OpenProcess failed for process {0}";
    public const string LogMsg_OpenProcessTokenFailed = "OpenProcessToken failed for process {0}";
    public const string LogMsg_GetTokenInformationFailed = "GetTokenInformation failed";

    /// <summary>
    /// These pieces are joined in order around the values. For example, field length 40, key 2,
    /// offset 12 and data length 30 give "Field length 40 of key 2 at offset 12 runs past the
    /// received data of length 30".
    /// </summary>
    public const string LogMsg_PipeFieldLenExceeding = "Field length ";
    public const string LogMsg_PipeFieldLenExceeding_Key = " of key ";
    public const string LogMsg_PipeFieldLenExceeding_Offset = " at offset ";
    public const string LogMsg_PipeHandlerRecvTotalDataLen = " runs past the received data of length ";
    public const string LogMsg_PipeParseUnknownKey = "Unknown key ";
    /// <summary>
    /// Joined around the count and the request. For example, with 3 bytes left after the last field
    /// the text reads "Left 3 unparsed bytes of request" followed by the request.
    /// </summary>
    public const string LogMsg_PipeMsgInvalidLenPart1 = "Left ";
    public const string LogMsg_PipeMsgInvalidLenPart2 = " unparsed bytes of request ";
    public const string LogMsg_PipeSenderInfoLongPart1_InfoPrefix = "Received request: ";
    public const string LogMsg_PipeSenderInfoLongPart2 = "path {0}, process {1}";
    /// <summary>
    /// Part2 uses {1}, so both parts go through string.Format together as "Replied verdict {0} for
    /// process {1}", with the verdict as the first argument and the process as the second.
    /// </summary>
    public const string LogMsg_PipeReplyVerdictPart1 = "Replied verdict {0} ";
    public const string LogMsg_PipeReplyVerdictPart2 = "for process {1}";

    public const string LogMsg_AllChildProcessHierarchyRuleDisabled = "Process hierarchy control is disabled, allowing";
    public const string LogMsg_GetProcessByIdFailed = "Process {0} not found: {1}";
    public const string LogMsg_GetProcessPathByIdFailed = "No path for process {0}, using the path of the request";
    public const string LogMsg_RetriveParentPidFailed = "Could not read the parent of process {0}";
    /// <summary>
    /// {0} is the process id and {1} is the NtQueryInformationProcess result. The next text covers
    /// the case where WMI gives no parent either.
    /// </summary>
    public const string LogMsg_UseNtQueryInformationProcessFailed = "No parent of process {0} from NtQueryInformationProcess ({1}), asking WMI";
    public const string LogMsg_GetParentPidByWmiFailed = "WMI gave no parent of process {0}: {1}";
    public const string LogMsg_ParentPidRetriveFinished = "Parent {0} of {1} (process {2})";
    public const string LogMsg_ParentViolatedRuleRetriveFailed = "Rule {0} of the parent of process {1} is no longer present";
    public const string LogMsg_ParentViolatedRuleRetrived = "Rule {0} applies to parent {1} of process {2}";
    /// <summary>
    /// Takes three placeholders (path, process id and rule), whereas LogMsg_HierarchyRuleMatched
    /// takes only the process id.
    /// </summary>
    public const string LogMsg_HierarchyRuleMatchedMessage = "{0} (process {1}) was blocked by process hierarchy rule {2}";
    public const string LogMsg_HierarchyRuleMatched = "Process {0} is blocked by the rule of its parent";
    public const string LogMsg_HierarchyRuleMismatched = "Process {0} is allowed by the rule of its parent";
    public const string LogMsg_HierarchyRuleNotHit = "No rule applies to parent {0} of process {1}";
    public const string LogMsg_CheckAllHierarchyRules = "Checking the target conditions of all rules for process {0}";
    public const string LogMsg_HierarchyRuleHitTargetCond = "Rule {0} ({1}) targets process {2}";
    public const string LogMsg_HierarchyGeneralException = "Process hierarchy check of {0} (process {1}) failed: {2}";
}
