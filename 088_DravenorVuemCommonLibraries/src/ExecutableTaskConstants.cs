/*
 * Holds the shared definitions for executable script tasks: the serializable task record,
 * setting-token names and limits, the built-in cloud health check task, the folders and result
 * attribute names used around the task runner, and the regex expression and match-result types.
 * ExecutableTaskConstants also offers Base64 and SHA-256 helpers that turn bad input into empty
 * values instead of exceptions. Several tables are keyed by the same script type string
 * "PowerShell", and some static fields are built from ones declared earlier, so their order
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// A value type, so assignment copies every field. Clone returns a boxed copy of that same
    /// shallow field set, and the string members it shares are immutable.
    /// </summary>
    [Serializable()]
    [System.Runtime.Serialization.DataContract]
    public struct ExecutableTask
    {
        [System.Runtime.Serialization.DataMember]
        public long IdExecutableTask
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMember]
        public Guid Guid
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMember]
        public string Name
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMember]
        public string Description
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMember]
        public String Content
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMember]
        public string Option
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMember]
        public string CheckSum
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMember]
        public DateTime LastModifiedTime
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMember]
        public Int64 RevisionId
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMember]
        public string Reserved01
        {
            get;
            set;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

    }

    /// <summary>
    /// Static readonly fields are initialized in the order written, so a field that reads another,
    /// such as EXPRESSION_MATCH_CONTEXT_MAX_LENGTH or reallyScriptFolders, must stay below the one
    /// it reads or it would see 0 or null.
    /// </summary>
    public class ExecutableTaskConstants
    {
        /// <summary>
        /// Each script type listed here needs a matching key in scriptExtension, and the built-in
        /// task's Content uses the same string as its JSON key.
        /// </summary>
        public static readonly string[] validScriptTypes = { "PowerShell" };

        public static readonly string TASK_SETTING_TOKEN_SCHEDULE_TASK_INTERVAL = "schedule_task_interval";
        public static readonly string TASK_SETTING_TOKEN_SCHEDULE_TASK_ENABLED = "schedule_task_enabled";
        public static readonly string TASK_SETTING_TOKEN_SCHEDULE_TASK_RUN_ONCE = "schedule_task_run_once";
        public static readonly string TASK_SETTING_TOKEN_SCHEDULE_TASK_NEED_VERIFY_SIGNATURE = "schedule_task_need_verify_signature";
        public static readonly string TASK_SETTING_TOKEN_SCHEDULE_TASK_NEED_REPORT = "schedule_task_need_report";
        public static readonly string TASK_SETTING_TOKEN_SCHEDULE_TASK_REPORT_HIGHLIGHT_PATTERN = "schedule_task_report_highlight_pattern";

        public static readonly string TASK_SETTING_TOKEN_SCHEDULE_TASK_EXPRESSION = "schedule_task_expression";

        /// <summary>
        /// Counts setting tokens, and is not derived from the token fields above.
        /// </summary>
        public static readonly Int32 TASK_SETTING_TOTLE_TOKEN_COUNT = 5;
        public static readonly Int32 TASK_SCHECULE_INTERVAL_MINIMUN_VALUE = 1;

        public static readonly Int32 TASK_MATCH_RESULT_CONTEXT_LINES_MIN = 1;
        public static readonly Int32 TASK_MATCH_RESULT_CONTEXT_LINES_MAN = 10;

        //max result char to report , should have a max value
        public static readonly Int32 DEFAULT_MAX_RESULT_LINE = 4096; //4096 chars

        //since very script will be included in syncing data, the size should be limited
        public static readonly Int32 MAX_SCRIPT_SIZE = 10 * 1024 * 1024;  //10M

        /// <summary>
        /// Maps a script type to the file extension used for it, for example "PowerShell" to
        /// ".ps1".
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, string> scriptExtension = new Dictionary<string, string>()
        {
            //script type, extension
            { "PowerShell", ".ps1"}
        };

        public static readonly string AGENT_CALLBACK_TASK_DEFINITION_ID = "A897294F-51AB-40F6-84A3-E9808C005C6A";
        public static readonly string AGENT_CALLBACK_TASK_HIGHLIGHT_PATTERN = "agent_callback_task_highlight_pattern";
        public static readonly string AGENT_CALLBACK_TASK_NEED_REPORT = "agent_callback_task_need_report";
        public static readonly string AGENT_CALLBACK_TASK_VERIFY_SIGNATURE = "agent_callback_task_verify_signature";
        public static readonly string AGENT_CALLBACK_TASK_EXPRESSION = "agent_callback_task_expression";
        public static readonly string CLOUD_HEALTH_CHECK_TOKEN_CHECK_RESULTS = "cloud_health_check_token_results";
        public static readonly string CLOUD_HEALTH_CHECK_TOKEN_ALERTS = "cloud_health_check_token_alerts";
        /// <summary>
        /// Defines the built-in health check task. Its Option JSON spells out the setting-token
        /// names and the two cloud_health_check keys as literal text, so renaming those constants
        /// does not change it. Content holds a PowerShell script under the "PowerShell" key that
        /// checks whether a process named in a PID file is alive, scans the last 20 lines of a log
        /// for known messages, writes a "security token … url …" line, and exits 1 with its alert
        /// names if any were found. IdExecutableTask and RevisionId keep their default of 0.
        /// </summary>
        public static readonly ExecutableTask CLOUD_HEALTH_CHECK_TASK_DEFINITION = new ExecutableTask
        {
            Guid = new Guid("DA04D302-81B8-49CC-9ABC-1909E30CEBA6"),
            Name = "Obrotro Cloud Connector Health Check",
            Description = "Internal task to handle cloud connector register and heartbeat",
            Option = "{\"task.setting\":\"schedule_task_interval,schedule_task_enabled,schedule_task_run_once,schedule_task_need_verify_signature,schedule_task_need_report,schedule_task_report_highlight_pattern,schedule_task_expression\",\"cloud_health_check_token_results\" : \"Cloud health check security token 96849ccf-f757-43b8-a175-546bd3caee6d url https://192.168.2.246/aspn/PublicPages.Documents/ScriptsAndSolutions/Scripting_Object_Model_for_Microsoft_Windows_PowerShell.htm\",\"cloud_health_check_token_alerts\":\"AgentConnectedRecently\"}",
            Content = "{\"PowerShell\":\"$ErrorActionPreference= \'stop\'\\n$Endpoint=\'XenDesktopWS_logs\'\\n$PIDPath=\'C:\\\\ProgramData\\\\ObrotroWEM\\\\XenDesktopWS\\\\cloud_conn.pid\'\\n$EventPath=\'C:\\\\ProgramData\\\\ObrotroWEM\\\\XenDesktopWS\\\\cwclout.txt\'\\n$alertArr=@()\\n$securitytoken=\'\'\\nif(Test-Path $PIDPath){\\n $pid_=[int](Get-Content $PIDPath)\\n try{\\n $process=Get-Process -Id $pid_ -ea stop\\n }catch{\\n $alertArr+=\'CloudConnectNotRunning\'\\n }\\n}else{\\n $alertArr+=\'CloudConnectNotRunning\'\\n}\\n#PowerShell may use unicode encoding instead of UTF-8 to get text file.\\nif(Test-Path $EventPath){\\n $Eventdata=(Get-Content $EventPath|Select -Last 20)\\n\\n $aLine = ($Eventdata -split \'\\\\r\')\\n #Start from latest logs\\n for($i=$aLine.Length-1; $i -ge 0; $i--){\\n        $aLine[$i] = $aLine[$i].trim()\\n        if($aLine[$i].Contains(\'Unable to connect to WEM Cloud due to\')){\\n                $alertArr+=\'AgentKeyNotRecognized\'\\n                break\\n        }elseif($aLine[$i].Contains(\'(1-0): No address associated with hostname\')){\\n                $alertArr+=\'NoNetwork\'\\n                break\\n        }\\n        if($aLine[$i].Contains(\'Cloud registration successful. Security token : \')){\\n                $securitytoken=$aLine[$i].Split(\' \')[-1]\\n                break\\n        }\\n     }\\n}\\nwrite-output \\\"Cloud health check security token $securitytoken url $Endpoint\\\"\\nif($alertArr.Count -gt 0){\\n    write-error $alertArr -join \',\'\\n    exit 1\\n}else{\\n exit 0\\n}\"}",
            CheckSum = "B7F93F4F710368A67383A2990D8707CD465134768A4D9759C357B654F09F1842",
            LastModifiedTime = new DateTime(1970, 1, 1, 0, 0, 0)
        };

        public static readonly String TASK_RUNNER_FILE_NAME = "wemjob.exe";
        public static readonly String CACHED_SCRIPT_FOLDER_NAME = "script_downloaded";

        /// <summary>
        /// These paths keep %systemdrive% unexpanded, unlike SCRIPT_FILE_FINAL_FOLDER below, so
        /// whoever uses them has to expand the variable.
        /// </summary>
        public static readonly String SCRIPT_FOLDER_LOCAL_SYSTEM = "%systemdrive%\\system SCRIPTS\\Temp\\";
        public static readonly String SCRIPT_FOLDER_LOCAL_SERVICE = "%systemdrive%\\local SCRIPTS\\Temp\\";
        public static readonly String SCRIPT_FOLDER_NETWORK_SERVICE = "%systemdrive%\\NETWORK SCRIPTS\\Temp\\";

        /// <summary>
        /// Chooses a script folder by run-as level, covering only Highest, NormalNoNetwork and
        /// Normal. An indexer lookup for any other level throws KeyNotFoundException.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<RunAsPermissionLevel, String> reallyScriptFolders = new Dictionary<RunAsPermissionLevel, string>()
        {
            {RunAsPermissionLevel.Highest, SCRIPT_FOLDER_LOCAL_SYSTEM},
            {RunAsPermissionLevel.NormalNoNetwork, SCRIPT_FOLDER_LOCAL_SERVICE},
            {RunAsPermissionLevel.Normal, SCRIPT_FOLDER_NETWORK_SERVICE}
        };

        public static readonly String TASK_RUNNER_RESULT_ATTR = "result";
        public static readonly String TASK_RUNNER_ERROR_ATTR = "error";
        public static readonly String TASK_RUNNER_RESULT_FILE_EXTENSION = ".tmp";
        /// <summary>
        /// A ready-made result in the same JSON shape the runner uses, with its message under the
        /// key named by TASK_RUNNER_ERROR_ATTR.
        /// </summary>
        public static readonly String TASK_FIND_FAILED_OR_TIMEOUT = "{\"error\":\"The task runner could not be started or did not write a result in time.\"}";
        public static readonly String TASK_RUNNER_EXIT_CODE_ATTR = "exit_code";
        /// <summary>
        /// Expanded once when the type is initialized, for example to "C:\" on a machine whose
        /// system drive is C:.
        /// </summary>
        public static readonly String SCRIPT_FILE_FINAL_FOLDER = System.Environment.ExpandEnvironmentVariables("%SystemDrive%\\");

        /// <summary>
        /// These values match the consoleMatches and fileMatches property names of
        /// ExecutableTaskExpressionResultItem.
        /// </summary>
        public static readonly String EXPRESSION_MATCH_CONTEXT_ORIGIN_CONSOLE = "consoleMatches";
        public static readonly String EXPRESSION_MATCH_CONTEXT_ORIGIN_FILE = "fileMatches";

        /// <summary>
        /// Reads DEFAULT_MAX_RESULT_LINE, so it is 4096 only because that field is declared
        /// earlier.
        /// </summary>
        public static readonly Int32 EXPRESSION_MATCH_CONTEXT_MAX_LENGTH = DEFAULT_MAX_RESULT_LINE;
        public static readonly Int32 EXPRESSION_MATCH_TIMEOUT = 60; //in seconds

        /// <summary>
        /// Decodes Base64 text as UTF-8, so "aGk=" gives "hi". Null or malformed input throws
        /// inside the try and comes back as an empty string, which is indistinguishable from
        /// encoded empty text.
        /// </summary>
        public static String DecodeBase64(String input)
        {
            try
            {
                byte[] deCodeBytes = System.Convert.FromBase64String(input);
                return System.Text.Encoding.UTF8.GetString(deCodeBytes);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The byte form of DecodeBase64, which returns an empty array instead of throwing on null
        /// or malformed input.
        /// </summary>
        public static byte[] DecodeBase64Bytes(String input)
        {
            try
            {
                byte[] deCodeBytes = System.Convert.FromBase64String(input);
                return deCodeBytes;
            }
            catch (Exception)
            {
                return new byte[] { };
            }
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of the text, so "hi" gives "aGk=". There is no catch here, so a
        /// null input throws.
        /// </summary>
        public static String EncodeBase64(String input)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
        }


        /// <summary>
        /// Hashes the bytes with SHA-256 and formats the 32-byte digest as 64 lowercase hex
        /// characters. BitConverter produces "AB-CD-…", the dashes are removed, and the result is
        /// lowercased. A null input makes ComputeHash throw, which is returned as an empty string.
        /// </summary>
        public static String GetCheckSum(byte[] input)
        {
            try
            {
                using (SHA256 mySHA256 = SHA256.Create())
                {
                    Byte[] hashValue = mySHA256.ComputeHash(input);
                    return System.BitConverter.ToString(hashValue).Replace("-", String.Empty).ToLower();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Describes one regex to run over task output, with its pattern in value and
    /// RegexOptions-style flags as separate booleans.
    /// </summary>
    [Serializable()]
    [System.Runtime.Serialization.DataContract]
    public class ExecutableTaskExpressionItem
    {
        public ExecutableTaskExpressionItem()
        {
        }

        [System.Runtime.Serialization.DataMember]
        public string value { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool ignoreCase { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool multiline { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool explicitCapture { get; set; }

        /// <summary>
        /// The context-line range constants in ExecutableTaskConstants are not applied to this
        /// property here.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Int32 contextLineNumber { get; set; }

        /// <summary>
        /// All fields are value types or strings, so this shallow copy can be changed without
        /// affecting the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// One block of context lines around a match, with origin naming the output it came from and
    /// matchIndex pointing to that match.
    /// </summary>
    [Serializable()]
    [System.Runtime.Serialization.DataContract]
    public struct ExecutableTaskExpressionResultContextItem
    {
        [System.Runtime.Serialization.DataMember]
        public int matchIndex { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string origin { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<string> value { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Int64 lineNumber { get; set; }
    }

    [Serializable()]
    [System.Runtime.Serialization.DataContract]
    public class ExecutableTaskExpressionResultItem
    {
        public ExecutableTaskExpressionResultItem()
        {
        }

        [System.Runtime.Serialization.DataMember]
        public ExecutableTaskExpressionItem expression { get; set; }

        [System.Runtime.Serialization.DataMember]
        public System.Text.RegularExpressions.MatchCollection consoleMatches { get; set; }

        [System.Runtime.Serialization.DataMember]
        public System.Text.RegularExpressions.MatchCollection fileMatches { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<ExecutableTaskExpressionResultContextItem> contexts { get; set; }
    }

    /// <summary>
    /// Records when a task run, identified by its aggregation Guid, finished. Unlike the types
    /// above, it carries no data-contract attributes.
    /// </summary>
    public class ExecutableTaskHistoryItem
    {
        public ExecutableTaskHistoryItem()
        {
        }

        public Guid AggregationGuid { get; set; }
        public DateTime taskDoneTime { get; set; }
    }
}
