/*
 * Answers one elevation request received on a named pipe. ReadRequest walks the type-length-value
 * records after a 12-byte header into an ElevationRequest, and EvaluateRules picks a decision from
 * the agent's privilege-management rules. ProcessRequest then either starts the target elevated
 * through LaunchElevatedProcess or writes a plain decision with SendResponse, and logs any rule
 * match. Self-elevation requests carry only a few text fields and are parsed by ReadCompactRecord;
 * other requests use ReadFullRecord. Rule checks share the same steps: build a FileMatchInfo from
 * hash and publisher data, test the rule's HHmmss time window, then test its conditions and, for
 * some rules, the command-line arguments.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using Wem.PrivElevationEngine;

/// <summary>
/// Field codes carried in the first two bytes of each record header. ReadFullRecord accepts every
/// code except ReasonText; ReadCompactRecord accepts only CallerPath, ExecutablePath and
/// ReasonText.
/// </summary>
enum MessageFieldID : ushort
{
    CallerPath                                  = 0x0001,
    ExecutablePath                              = 0x0002,
    CommandLine                                 = 0x0003,
    BaseDirectory                               = 0x0004,
    LaunchParameters                            = 0x0005,
    LaunchDirectory                             = 0x0006,
    /// <summary>
    /// Codes 0x0007 to 0x000E carry a four-byte unsigned value read from the payload start,
    /// Revision carries two bytes, and the remaining codes carry UTF-16 text spanning the whole
    /// payload.
    /// </summary>
    TokenFlags                                  = 0x0007,
    ParentProcessId                             = 0x0008,
    ProcessFlags                                = 0x0009,
    ThreadId                                    = 0x000A,
    ExitCodeHint                                = 0x000B,
    ConsoleMode                                 = 0x000C,
    StartupMode                                 = 0x000D,
    WindowFlags                                 = 0x000E,
    Revision                                    = 0x000F,
    RuleGuid                                    = 0x0010,
    ReasonText                                  = 0x0011,
}

public sealed partial class PipeElevationHandler : PipeHandlerBase
{
    /// <summary>
    /// Result codes written into the last two bytes of the reply by WriteResponse. The value 0,
    /// left when no rule matches, is also sent as is.
    /// </summary>
    private const short DecisionAllow = 1;
    /// <summary>
    /// Sent for a child process whose rule asks for granular control and which passed
    /// CheckChildProcessControl.
    /// </summary>
    private const short DecisionAllowControlled = 2;
    /// <summary>
    /// Sent when EvaluateRules returns false, that is when it finds no self-elevation rule or
    /// catches an exception.
    /// </summary>
    private const short DecisionReject = -1;

    /// <summary>
    /// Rule type that makes a self-elevation rule pass when any one of its conditions matches;
    /// rules of other types need all conditions.
    /// </summary>
    private const RuleType ElevateRuleType = RuleType.SelfElevationAllow;
    /// <summary>
    /// Collection types compared in the child-process branch of EvaluateRules.
    /// ParentCommandLineCollection also turns on environment-variable expansion of CliParams in
    /// MatchValue.
    /// </summary>
    private const RuleCollectionType UnmanagedCollection = (RuleCollectionType)1;
    private const RuleCollectionType ManagedCollection = (RuleCollectionType)2;
    private const RuleCollectionType KnownFolderCollection = (RuleCollectionType)6;
    private const RuleCollectionType ParentCommandLineCollection = (RuleCollectionType)7;

    /// <summary>
    /// Log actions passed to AddAgentLog by ProcessRequest: the path-rule action when no matched
    /// paths were collected, the rule-match action when some were, and the self-elevation action
    /// for self-elevation requests.
    /// </summary>
    private const AgentLogAction PathRuleMatchLogAction = (AgentLogAction)2;
    private const AgentLogAction RuleMatchLogAction = (AgentLogAction)4;
    private const AgentLogAction SelfElevationLogAction = AgentLogAction.SelfElevationControl;

    /// <summary>
    /// WEM elevation request type.
    /// </summary>
    protected AgentRequestType RequestType;

    /// <summary>
    /// Reference to the elevation context.
    /// </summary>
    protected ElevationContext elevationContext;

    public PipeElevationHandler(byte[] buffer, int bytesRead, ElevationAgentBase agent, NamedPipeServerStream pipe, ILogger logger, AgentRequestType requestType)
        : base(buffer, bytesRead, pipe, logger)
    {
        // RequestType decides which record reader ReadRequest uses, and it becomes Kind of every
        // parsed request.
        RequestType = requestType;

        if (agent.IsLimitedMode())
        {
            throw new Exception("Invalid cast.");
        }

        // The direct cast throws InvalidCastException for any agent that is not an
        // ElevationContext, so the handler never exists without a full context.
        elevationContext = (ElevationContext)agent;
    }

    /// <summary>
    /// Process the current message in the buffer.
    /// </summary>
    /// <param name="request">Returns values parsed from the message.</param>
    /// <param name="baseOffset">The offset in the buffer where to start reading.</param>
    /// <param name="nextOffset">The buffer position of the next message or the end of the current message.</param>
    /// <returns></returns>
    protected bool ReadCompactRecord(ref ElevationRequest request, int baseOffset, out int nextOffset)
    {
        // Reads one record: a two-byte field code, a two-byte payload length and the payload, all
        // in the machine byte order that BitConverter uses. nextOffset is the byte after the
        // payload and becomes the start of the next record in ReadRequest. Example: at offset 12
        // with code 0x0002 and length 20, the UTF-16 path is read from bytes 16 to 35 and
        // nextOffset is 36.
        int offset = baseOffset;

        // Parse the message type and data
        ushort msgType = BitConverter.ToUInt16(originalData, offset);
        MessageFieldID fieldId = (MessageFieldID)msgType;
        offset += 2;

        ushort msgByteSize = BitConverter.ToUInt16(originalData, offset);
        offset += 2;

        // Calculate message end position in the buffer
        nextOffset = offset + msgByteSize;
        // The payload must end within procDataLen; room for the 4-byte header is already ensured
        // by the loop condition in ReadRequest. A false return makes ReadRequest return null.
        if (nextOffset > procDataLen)
        {
            NamedPipeResponseError("Message " + msgByteSize.ToString() + " bytes length from " + msgType + " doesn't fit in the buffer, starting at " + offset.ToString() + " with end at " + procDataLen.ToString());
            return false;
        }

        // Get message value
        switch (fieldId)
        {
            case MessageFieldID.CallerPath:
                // The byte length is used as is, so any terminating null sent by the client is
                // kept in the string.
                request.CallerPath = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            case MessageFieldID.ExecutablePath:
                request.ExecutablePath = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            case MessageFieldID.ReasonText:
                request.ReasonText = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            default:
                // Any other code, including the numeric and text fields that ReadFullRecord
                // accepts, fails the whole request.
                NamedPipeResponseError("Unsupported message type received - " + msgType.ToString() + " starting at " + offset.ToString());
                return false;
        }

        // Set defaults for remaining fields
        request.CommandLine = string.Empty;
        // These defaults are reapplied after every record. That is harmless because none of the
        // three fields this reader sets is among them, and it gives every slot of the launch
        // command line in LaunchElevatedProcess a value.
        request.BaseDirectory = string.Empty;
        request.LaunchParameters = "0.0.0.0";
        request.LaunchDirectory = string.Empty;
        request.TokenFlags = 0;
        request.ParentProcessId = 0;
        request.ProcessFlags = 0;
        request.ThreadId = 0;
        request.ExitCodeHint = 0;
        request.ConsoleMode = 0;
        request.StartupMode = 0;
        request.WindowFlags = 0;
        request.Revision = 1;
        request.RuleGuid = string.Empty;

        return true;
    }

    /// <summary>
    /// Process the current message in the buffer.
    /// </summary>
    /// <param name="request">Returns values parsed from the message.</param>
    /// <param name="offset">The offset in the buffer where to start reading.</param>
    /// <param name="nextOffset">The buffer position of the next message or the end of the current message.</param>
    /// <returns></returns>
    protected bool ReadFullRecord(ref ElevationRequest request, int offset, out int nextOffset)
    {
        // Uses the same record layout as ReadCompactRecord, but stores each field in its own type
        // and sets no defaults. Fields the client omits keep the values of a new ElevationRequest:
        // null for strings and zero for numbers.
        ushort msgType = BitConverter.ToUInt16(originalData, offset);
        // startOffset keeps the record start for the error messages, because offset moves past the
        // header.
        int startOffset = offset;
        MessageFieldID fieldId = (MessageFieldID)msgType;
        offset += 2;

        ushort msgByteSize = BitConverter.ToUInt16(originalData, offset);
        offset += 2;

        // Calculate message end position in the buffer
        nextOffset = offset + msgByteSize;
        if (nextOffset > procDataLen)
        {
            NamedPipeResponseError("Message " + msgByteSize.ToString() + " bytes length from " + msgType + " doesn't fit in the buffer, starting at " + startOffset.ToString() + " with end at " + procDataLen.ToString());
            return false;
        }

        // Get message value
        switch (fieldId)
        {
            case MessageFieldID.CallerPath:
                request.CallerPath = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            case MessageFieldID.ExecutablePath:
                request.ExecutablePath = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            case MessageFieldID.CommandLine:
                request.CommandLine = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            case MessageFieldID.BaseDirectory:
                request.BaseDirectory = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            case MessageFieldID.LaunchParameters:
                request.LaunchParameters = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            case MessageFieldID.LaunchDirectory:
                request.LaunchDirectory = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            case MessageFieldID.TokenFlags:
                // Numeric fields read a fixed four bytes from the payload start; msgByteSize only
                // decides where the next record begins.
                request.TokenFlags = BitConverter.ToUInt32(originalData, offset);
                break;

            case MessageFieldID.ParentProcessId:
                request.ParentProcessId = BitConverter.ToUInt32(originalData, offset);
                break;

            case MessageFieldID.ProcessFlags:
                request.ProcessFlags = BitConverter.ToUInt32(originalData, offset);
                break;

            case MessageFieldID.ThreadId:
                request.ThreadId = BitConverter.ToUInt32(originalData, offset);
                break;

            case MessageFieldID.ExitCodeHint:
                request.ExitCodeHint = BitConverter.ToUInt32(originalData, offset);
                break;

            case MessageFieldID.ConsoleMode:
                request.ConsoleMode = BitConverter.ToUInt32(originalData, offset);
                break;

            case MessageFieldID.StartupMode:
                request.StartupMode = BitConverter.ToUInt32(originalData, offset);
                break;

            case MessageFieldID.WindowFlags:
                request.WindowFlags = BitConverter.ToUInt32(originalData, offset);
                break;

            case MessageFieldID.Revision:
                // Revision is read as two bytes, unlike the other numeric fields.
                request.Revision = BitConverter.ToUInt16(originalData, offset);
                break;

            case MessageFieldID.RuleGuid:
                request.RuleGuid = Encoding.Unicode.GetString(originalData, offset, (int)msgByteSize);
                break;

            default:
                NamedPipeResponseError("Unsupported message type received - " + msgType.ToString() + " starting at " + startOffset.ToString());
                return false;
        }

        return true;
    }

    /// <summary>
    /// This method checks whether a condition of a rule matches the file.
    /// </summary>
    /// <param name="condition">Condition to be evaluated</param>
    /// <param name="fileInfo">Run as application information.</param>
    /// <returns></returns>
    protected bool MatchCondition(ConditionBase condition, FileMatchInfo fileInfo)
    {
        // A MatchFile result of 0 counts as a match and any other value as a miss. An exception is
        // reported with the rule and condition ids and also counts as a miss, so one failing
        // condition does not abort the whole evaluation.
        try
        {
            if (condition.MatchFile(fileInfo) == 0)
            {
                return true;
            }
            else
                return false;
        }
        catch (Exception ex)
        {
            NamedPipeResponseError(string.Format("Exception verifying the Condition. Rule ID: {0}, Condition ID: {1}, Message: {2}", condition.IdRule, condition.IdCondition, ex.ToString()));
            return false;
        }
    }

    /// <summary>
    /// Parse the module and arguments from a command line string.
    /// </summary>
    /// <param name="cmdLine"></param>
    /// <param name="module"></param>
    /// <returns></returns>
    private string SplitCommandLine(string cmdLine, out string module)
    {
        // Splits at the first space or tab outside double quotes: the part before it becomes
        // module and the trimmed rest is returned. Example: "C:\Tools\my app.exe" /quiet gives
        // module with its quotes kept and returns /quiet. With no such whitespace, as with a lone
        // quoted path, module stays null and the result is empty.
        module = null;
        if (string.IsNullOrWhiteSpace(cmdLine))
        {
            return string.Empty;
        }

        try
        {
            cmdLine = cmdLine.Trim();
            char[] chars = cmdLine.ToCharArray();
            bool inQuotes = false;
            int splitIndex = -1;
            for (int index = 0; index < chars.Length; index++)
            {
                if (chars[index] == '\"')
                {
                    // A quote toggles the state before the whitespace test, so a space inside
                    // quotes never splits.
                    inQuotes = !inQuotes;
                }
                if (!inQuotes)
                {
                    if (chars[index] == ' ' || chars[index] == '\t')
                    {
                        splitIndex = index + 1;
                        break;
                    }
                }
            }
            if (splitIndex == -1)
            {
                return string.Empty;
            }
            module = cmdLine.Substring(0, splitIndex).Trim();
            return cmdLine.Substring(splitIndex).Trim();
        }
        catch (Exception ex)
        {
            NamedPipeResponseError("Failed parsing the command line: " + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Verify if an input value matches a rule.
    /// </summary>
    /// <param name="inputValue">Target input value to be verified.</param>
    /// <param name="path">Target path to be verified.</param>
    /// <param name="ruleValue">Value to be compared with the target value.</param>
    /// <param name="useRegex">Indicates whether or <code> ruleValue </code> contains a regular expression.</param>
    /// <param name="expandVariables">Indicate if environment variables in <code> ruleValue </code> are expanded.</param>
    /// <returns><code>true</code> if the <code> ruleValue </code> is defined in accordance to
    /// the target value, or <code>false</code> if not</returns>
    private bool MatchValue(string inputValue, string path, string ruleValue, bool useRegex, bool expandVariables)
    {
        // An empty or blank rule value matches any input, so a rule without command-line
        // parameters accepts every command line.
        bool result = false;

        if (string.IsNullOrWhiteSpace(ruleValue))
        {
            return true;
        }

        if (expandVariables)
        {
            // Expansion happens before trimming, and EvaluateRules asks for it only for
            // ParentCommandLineCollection rules.
            ruleValue = Environment.ExpandEnvironmentVariables(ruleValue);
        }
        ruleValue = ruleValue.Trim();

        // Runs for every value comparison, so each call leaves a trace with the command line, or
        // NULL.
        NamedPipeResponseError("do match: " + (path ?? "NULL"));

        try
        {
            if (useRegex)
            {
                // match the input value or the path with the full rule value
                Regex re = new Regex(ruleValue, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
                // The pattern is tried against inputValue, which EvaluateRules passes as the
                // arguments alone, and then against path, the full command line; either match is
                // enough. Matching is unanchored, so /s also matches /silent unless the rule
                // pattern anchors it. A bad pattern, or one that runs past the one-second timeout,
                // throws, and the catch turns that into a miss.
                if (re.IsMatch(inputValue))
                {
                    result = true;
                }
                else if (!string.IsNullOrWhiteSpace(path) && re.IsMatch(path.Trim()))
                {
                    result = true;
                }
            }
            else
            {
                // Without regex the comparison is whole-string and case-insensitive. Example: the
                // arguments /S match a rule value /s, but /S /Q do not.
                if (string.Compare(inputValue, ruleValue, true) == 0)
                {
                    result = true;
                }
                else if (!string.IsNullOrWhiteSpace(path) && (string.Compare(path.Trim(), ruleValue, true) == 0))
                {
                    result = true;
                }
            }
            return result;
        }
        catch (Exception ex)
        {
            NamedPipeResponseError("Exception comparing paths: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Force an app to be considered as self-elevate.
    /// </summary>
    /// <param name="request">Contains the elevation request information.</param>
    /// <returns><code>true</code> if the app is considered as self-elevate, <code>false</code> if not.</returns>
    private bool IsForcedSelfElevation(ElevationRequest request)
    {
        // With ExplorerOnly set, only a caller whose path equals the expanded
        // %systemroot%\explorer.exe qualifies. Otherwise that exact caller always qualifies, and
        // any other caller whose file name is explorer.exe or vsmon.exe qualifies only while
        // RuleGuid is blank. Example: C:\Tools\explorer.exe with no RuleGuid returns true, and the
        // same caller with a RuleGuid returns false.
        bool explorerOnly = elevationContext.ExplorerOnly;
        bool appIsExplorer = string.Equals(request.CallerPath, Environment.ExpandEnvironmentVariables(@"%systemroot%\explorer.exe"), StringComparison.OrdinalIgnoreCase);
        bool ParentCmdLnExplorer = Path.GetFileName(request.CallerPath).Equals("explorer.exe", StringComparison.OrdinalIgnoreCase);
        bool ParentCmdLnVsmon = Path.GetFileName(request.CallerPath).Equals("vsmon.exe", StringComparison.OrdinalIgnoreCase);

        if (explorerOnly)
        {
            return appIsExplorer;
        }
        else
        {
            // A non-blank RuleGuid sends the request past this branch to the RuleGuid branch of
            // EvaluateRules, unless the caller is the exact system explorer path.
            bool selfElevateViaCmdLineEnabled = !string.IsNullOrWhiteSpace(request.RuleGuid);

            if (!appIsExplorer)
            {
                if (!ParentCmdLnExplorer || selfElevateViaCmdLineEnabled)
                {
                    return (ParentCmdLnVsmon && !selfElevateViaCmdLineEnabled);
                }
            }
        }
        return true;
    }

    protected FileMatchInfo BuildFileMatchInfo(string inputFilePath)
    {
        // Hash and publisher data are computed separately. A failure in either is reported and
        // leaves only its fields null, so the info is always returned with Path set, and
        // conditions see whatever could be computed.
        AppIdPolicyHelperClass appIdPolicyHelper = new AppIdPolicyHelperClass();
        FileHash inputFileHash = null;
        try
        {
            inputFileHash = new FileHash(appIdPolicyHelper.CalculateFileHash(inputFilePath));
        }
        catch (Exception ex)
        {
            NamedPipeResponseError(string.Format("Exception calculating FileHash for {0}: {1}", inputFilePath, ex.ToString()));
        }
        FileMatchInfo fileMatchInfo = new FileMatchInfo();
        fileMatchInfo.Hash = inputFileHash;
        fileMatchInfo.Path = inputFilePath;
        try
        {
            string publisherName, publisherProduct, fileName;
            ulong fileVersionValue;
            appIdPolicyHelper.CalculateFilePublisher(inputFilePath, out publisherName, out publisherProduct, out fileName, out fileVersionValue);
            // The publisher lookup yields the version as one 64-bit value, which FileVersion turns
            // into the string stored in Version.
            FileVersion version = new FileVersion(fileVersionValue);
            fileMatchInfo.Publisher = publisherName;
            fileMatchInfo.Product = publisherProduct;
            fileMatchInfo.Name = fileName;
            fileMatchInfo.Version = version.ToString();
        }
        catch (Exception ex)
        {
            NamedPipeResponseError(string.Format("Exception calculating FilePublisher for {0}: {1}", inputFilePath, ex.ToString()));
        }

        return fileMatchInfo;
    }

    /// <summary>
    /// Method to verify if a file is published by Microsoft with the expected file name.
    /// </summary>
    /// <returns></returns>
    private bool IsMicrosoftFile(string inputPath, string ruleValue)
    {
        // Blank input gives false. Otherwise both the publisher name and the file name from the
        // publisher lookup must match, case-insensitively. Any exception from the lookup is not
        // caught here and reaches the caller's handler.
        if (string.IsNullOrWhiteSpace(inputPath) || string.IsNullOrWhiteSpace(ruleValue))
        {
            return false;
        }

        AppIdPolicyHelperClass appIdPolicyHelper = new AppIdPolicyHelperClass();
        string inputPublisher, inputProduct, inputFileName;
        ulong inputVersionValue;
        appIdPolicyHelper.CalculateFilePublisher(inputPath, out inputPublisher, out inputProduct, out inputFileName, out inputVersionValue);

        // file must be published by Microsoft and its file name must equal the rule value
        if (string.Equals(inputPublisher, "Microsoft Corporation", StringComparison.OrdinalIgnoreCase) &&
            string.Compare(ruleValue, inputFileName, StringComparison.OrdinalIgnoreCase) == 0)
        {
            return true;
        }
        return false;
    }

    // method to remove path double quotes from any path
    private string TrimQuotes(string path)
    {
        // Removes exactly one pair of double quotes, and only when both ends have one. A lone
        // quote or a value quoted on one side is returned unchanged, and null or empty passes
        // through.
        if (string.IsNullOrEmpty(path))
            return path;

        int lenPath = path.Length;

        if (lenPath > 1 && path[0] == '\"' && path[lenPath - 1] == '\"')
        {
            path = path.Substring(1, lenPath - 2);
        }
        return path;
    }

    private string ResolveFilePath(string inputPath, string fileValue)
    {
        // Tries the value as given, then relative to inputPath, and returns the first path that
        // exists on disk, or null. Example: run.bat with inputPath C:\Jobs is checked against the
        // current directory first, then as C:\Jobs\run.bat. A rooted value makes Path.Combine
        // return it unchanged, so the second check repeats the first.
        if (string.IsNullOrEmpty(fileValue))
        {
            return null;
        }
        fileValue = TrimQuotes(fileValue);
        if (File.Exists(fileValue))
            return fileValue;

        if (string.IsNullOrEmpty(inputPath))
        {
            return null;
        }
        inputPath = TrimQuotes(inputPath);

        fileValue = Path.Combine(inputPath, fileValue);

        if (File.Exists(fileValue))
            return fileValue;

        return null;
    }

    // method to find out if the path is the command processor that runs .cmd and .bat files
    private bool IsCommandScript(string path)
    {
        // Needs both the cmd.exe suffix and the publisher check, because the suffix alone also
        // accepts names such as mycmd.exe.
        path = TrimQuotes(path);

        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }
        return path.EndsWith("cmd.exe", StringComparison.OrdinalIgnoreCase) && IsMicrosoftFile(path, "cmd.exe");
    }

    /// <summary>
    ///  method to parse the arguments of command
    /// </summary>
    /// <param name="inputCommandLine"></param>
    /// <returns></returns>
    private IList<string> SplitArguments(string inputCommandLine)
    {
        // Tokenizes on spaces and tabs outside double quotes, then trims each token and removes
        // one pair of surrounding quotes. Example: /c "run me.bat" x gives /c, run me.bat and x.
        // Runs of whitespace produce empty spans that are skipped. On an exception the result is
        // null, which GetScriptFiles treats like no arguments.
        IList<string> arguments = new List<string>();
        try
        {
            inputCommandLine = inputCommandLine.Trim();
            char[] chars = inputCommandLine.ToCharArray();
            int start = 0;
            int end = 0;
            while (start < chars.Length)
            {
                bool inQuotes = false;
                end = start;
                while (end < chars.Length)
                {
                    // Quote state starts fresh for each token, so an unbalanced quote only pulls
                    // the rest of the line into the current token.
                    if (chars[end] == '\"')
                    {
                        inQuotes = !inQuotes;
                    }
                    if (!inQuotes && (chars[end] == ' ' || chars[end] == '\t'))
                    {
                        break;
                    }
                    end++;
                }
                if (end > start)
                {
                    string argument = inputCommandLine.Substring(start, end - start);
                    argument = argument.Trim();
                    argument = TrimQuotes(argument);
                    arguments.Add(argument);
                    start = end + 1;
                }
                else if (end == start)
                {
                    start = end + 1;
                    continue;
                }
                else
                {
                    return arguments;
                }
            }

        }
        catch (Exception ex)
        {
            NamedPipeResponseError("Failed parsing the command line: " + ex.Message);
            return null;
        }

        return arguments;
    }

    /// <summary>
    /// method to get scripts or binary part separately
    /// </summary>
    /// <param name="inputPath"></param>
    /// <param name="inputCommandLine"></param>
    /// <returns></returns>
    private IList<string> GetScriptFiles(string inputPath, string inputCommandLine)
    {
        // Collects the script paths named in a cmd.exe command line, each resolved through
        // ResolveFilePath against inputPath; entries that do not exist on disk are dropped.
        // Returns null when the command line has no tokens, and an empty list when tokens exist
        // but none resolve.
        int index;
        string argument;
        IList<string> arguments;
        IList<string> files = new List<string>();

        arguments = SplitArguments(inputCommandLine);

        if (arguments == null || arguments.Count == 0)
        {
            return null;
        }

        index = 0;

        while (index < arguments.Count)
        {
            argument = arguments[index];
            // command options with values separated by ";"
            if (argument.StartsWith("/C", StringComparison.OrdinalIgnoreCase) && argument.Length > 6)
            {
                string[] values = argument.Substring(6).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string value in values)
                {
                    string file = ResolveFilePath(inputPath, value);
                    if (!string.IsNullOrEmpty(file))
                    {
                        files.Add(file);
                    }
                }
                index++;
                continue;
            }

            // command options /C or -C
            if (argument.Equals("/C", StringComparison.OrdinalIgnoreCase) || argument.Equals("-C", StringComparison.OrdinalIgnoreCase))
            {
                if (index + 1 < arguments.Count)
                {
                    string[] values = arguments[index + 1].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string value in values)
                    {
                        string file = ResolveFilePath(inputPath, value);
                        if (!string.IsNullOrEmpty(file))
                        {
                            files.Add(file);
                        }
                    }
                    index += 2;
                    continue;
                }
                else
                {
                    // ignore the command options "/C" or "-C"
                    index++;
                    continue;
                }
            }

            // bat file
            if (argument.EndsWith(".bat", StringComparison.OrdinalIgnoreCase))
            {
                string file = ResolveFilePath(inputPath, argument);
                if (!string.IsNullOrEmpty(file))
                {
                    files.Add(file);
                }
                index++;
                continue;
            }

            index++;
        }

        return files;
    }

    private bool MatchRules(IList<string> inputFilePaths, IList<WemPrivilegeMgmtRule> rules, out string ruleName, out long idRule, out Guid ruleGuid)
    {
        // Returns the first rule, in list order, whose time window holds and which has a matching
        // condition for every input file; its name, id and guid come back through the out values.
        // Each file's FileMatchInfo is built once before the rules are tried. With no input files
        // no rule can match, because validRule stays false.
        ruleName = string.Empty;
        ruleGuid = Guid.Empty;
        idRule = 0;

        // Run the path file check for all the paths in the list
        IList<FileMatchInfo> inputFileInfos = new List<FileMatchInfo>();
        foreach (string inputPath in inputFilePaths)
        {
            FileMatchInfo fileMatchInfo = BuildFileMatchInfo(inputPath);
            inputFileInfos.Add(fileMatchInfo);
        }

        // The time is taken once as a zero-padded HHmmss string, so when the rule times use the
        // same six-digit form, ordinal comparison follows clock order. Both bounds are exclusive.
        // Example: 093000 lies inside 080000 to 170000, but 080000 itself does not.
        string evalTime = DateTime.Now.ToString("HHmmss");

        foreach (WemPrivilegeMgmtRule rule in rules)
        {
            bool validRule = false;

            foreach (FileMatchInfo fileMatchInfo in inputFileInfos)
            {
                // The first file that fails ends the check for this rule, so one non-matching file
                // rejects it.
                if (string.Compare(evalTime, rule.StartTime) > 0 && string.Compare(evalTime, rule.EndTime) < 0 &&
                    rule.GetConditions().Any(c => MatchCondition(c, fileMatchInfo)))
                {
                    validRule = true;
                }
                else
                {
                    validRule = false;
                    break;
                }
            }

            if (validRule)
            {
                ruleName = rule.RuleName;
                idRule = rule.IdRule;
                ruleGuid = rule.RuleGuid;
                return true;
            }
        }
        return false;
    }

    protected bool EvaluateRules(ElevationRequest request, out short resultCode, out bool hasRuleMatch, out string ruleName, IList<string> paths)
    {
        // Produces the decision for one request. It returns false to make ProcessRequest reject,
        // or true with resultCode at 0 (no match), DecisionAllow or DecisionAllowControlled.
        // hasRuleMatch is set only by the rule matches in the first two branches, and it is what
        // makes ProcessRequest launch the target elevated. The request is updated in place:
        // ExecutablePath may be filled from the command line, and RuleGuid is set to the matched
        // rule.
        RuleEvaluationContext context = new RuleEvaluationContext();
        context.Owner = this;
        context.Paths = paths;
        context.Request = request;

        resultCode = 0;
        hasRuleMatch = false;
        ruleName = string.Empty;

        // Nothing is evaluated unless at least one agent setting passes the feature check;
        // otherwise the method returns true with code 0.
        if (elevationContext.GetSettings().Any(setting => PredicateCache.Instance.IsFeatureEnabled(setting)))
        {
            try
            {
                string commandLine = string.Empty;
                string cliParams = string.Empty;
                string evalTime;

                // When only a command line was sent, the module in front of the arguments becomes
                // ExecutablePath, and cliParams keeps the arguments for the second branch. If that
                // module is missing or does not exist as a file, the method returns true with code
                // 0 and tries no rules.
                if (string.IsNullOrWhiteSpace(request.ExecutablePath) && !string.IsNullOrWhiteSpace(request.CommandLine))
                {
                    string module;
                    cliParams = SplitCommandLine(request.CommandLine, out module);
                    string filePath = TrimQuotes(module);
                    // verify if path in command line option is valid
                    if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                    {
                        return true;
                    }
                    request.ExecutablePath = filePath;
                }

                // Three branches follow: self-elevation requests, requests whose caller passes
                // IsForcedSelfElevation, and all others, which are matched only through the rule
                // named in RuleGuid.
                if (request.Kind == AgentRequestType.SelfElevationRequest)
                {
                    FileMatchInfo fileInfo = BuildFileMatchInfo(request.ExecutablePath);

                    evalTime = DateTime.Now.ToString("HHmmss");

                    // Only the first self-elevation rule decides the rule type and the direct
                    // check. When there is none, the method returns false and the request is
                    // rejected.
                    List<WemPrivilegeMgmtRule> rulesSE = elevationContext.GetRules().Where(rule => PredicateCache.Instance.IsSelfElevationRule(rule)).ToList();
                    WemPrivilegeMgmtRule ruleSE = rulesSE.Count() > 0 ? ListHelper.GetFirst(rulesSE) : null;
                    if (ruleSE == null)
                        return false;

                    bool isElevateRule = false;
                    if (ruleSE.RuleType == ElevateRuleType)
                    {
                        isElevateRule = true;
                    }

                    if (string.Compare(evalTime, ruleSE.StartTime) > 0 &&
                        string.Compare(evalTime, ruleSE.EndTime) < 0)
                    {
                        // An allow-type rule needs any one condition to match the executable, and
                        // other types need all of them. A rule with no conditions passes the All
                        // test but never the Any test.
                        if (
                            (isElevateRule && ruleSE.GetConditions().Any(c => MatchCondition(c, fileInfo)))
                            ||
                            (!isElevateRule && ruleSE.GetConditions().All(c => MatchCondition(c, fileInfo)))
                            )
                        {
                            NamedPipeResponseError("The process is self-elevated by a allow-once rule or normal user rule: " + ruleSE.IdRule.ToString());

                            resultCode = DecisionAllow;
                            hasRuleMatch = true;
                            ruleName = ruleSE.RuleName;
                            request.RuleGuid = ruleSE.RuleGuid.ToString();
                        }
                    }

                    // If the first rule did not match, every self-elevation rule is tried in order
                    // through MatchRules with the executable as the only input file.
                    if (resultCode == 0)
                    {
                        var inputfiles = new List<string> { request.ExecutablePath };
                        string matchedRuleName;
                        long ruleId;
                        Guid ruleGuid;

                        // Run the rule match
                        if (
                            (isElevateRule && MatchRules(inputfiles, rulesSE, out matchedRuleName, out ruleId, out ruleGuid))
                            ||
                            (!isElevateRule && MatchRules(inputfiles, rulesSE, out matchedRuleName, out ruleId, out ruleGuid))
                        )
                        {
                            NamedPipeResponseError("The process is self-elevated by a allow-once rule or normal user rule: " + ruleId.ToString());

                            resultCode = DecisionAllow;
                            hasRuleMatch = true;
                            ruleName = matchedRuleName;
                            request.RuleGuid = ruleGuid.ToString();
                        }
                    }
                }
                else if (IsForcedSelfElevation(request))
                {
                    // In this branch the executable is matched against each rule's conditions, and
                    // the rule's CliParams against the arguments or the full command line.
                    var inputParentCmdLn = request.ExecutablePath;
                    commandLine = request.CommandLine;

                    var parentCmdLnFileMatchInfo = BuildFileMatchInfo(inputParentCmdLn);

                    // cliParams is empty unless it was derived above from a request without
                    // ExecutablePath. In that case it is split here from CommandLine, so the
                    // arguments are compared on their own.
                    if (string.IsNullOrEmpty(cliParams))
                    {
                        string cliModule;
                        cliParams = SplitCommandLine(commandLine, out cliModule);
                    }

                    evalTime = DateTime.Now.ToString("HHmmss");

                    // find the privilege management rule that matches the parent command line
                    foreach (WemPrivilegeMgmtRule rule in elevationContext.GetRules().Where(r => PredicateCache.Instance.IsNotSelfElevationRule(r)).ToList())
                    {
                        bool expandVariables = false;

                        // Only rules of ParentCommandLineCollection get environment variables in
                        // CliParams expanded.
                        if (rule.CollectionType == ParentCommandLineCollection)
                        {
                            expandVariables = true;
                        }

                        if (string.Compare(evalTime, rule.StartTime) > 0 &&
                            string.Compare(evalTime, rule.EndTime) < 0)
                        {
                            // The first rule with both a matching condition and matching
                            // parameters wins and ends the loop.
                            if (rule.GetConditions().Any(c => MatchCondition(c, parentCmdLnFileMatchInfo)) &&
                                MatchValue(cliParams, commandLine, rule.CliParams, rule.UseRegex, expandVariables))
                            {
                                NamedPipeResponseError("The process is self-elevated by a Allow-once management rule or normal user rule: " + rule.IdRule.ToString());
                                resultCode = DecisionAllow;
                                hasRuleMatch = true;
                                ruleName = rule.RuleName;
                                request.RuleGuid = rule.RuleGuid.ToString();
                                break;
                            }
                        }
                    }

                    // if no rule matched and the process is the command processor, check the script files in its command line
                    if (resultCode == 0 && IsCommandScript(request.ExecutablePath))
                    {
                        // For a cmd.exe that passes the publisher check, script files from the
                        // command line are resolved against BaseDirectory, added to context.Paths
                        // and matched against the script rules. Every path in context.Paths must
                        // match the same rule.
                        List<string> inputFiles = GetScriptFiles(request.BaseDirectory, commandLine).ToList();

                        if (inputFiles != null && inputFiles.Count > 0 && context.Paths != null)
                        {
                            inputFiles.ForEach(f => context.AddPath(f));

                            var rules = elevationContext.GetRules().Where(r => PredicateCache.Instance.IsScriptRule(r)).ToList();
                            string matchedRuleName;
                            long ruleId;
                            Guid ruleGuid;
                            if (MatchRules(context.Paths, rules, out matchedRuleName, out ruleId, out ruleGuid))
                            {
                                NamedPipeResponseError("The process is self-elevated by a allow-once rule or normal user rule: " + ruleId.ToString());

                                resultCode = DecisionAllow;
                                hasRuleMatch = true;
                                ruleName = matchedRuleName;
                                request.RuleGuid = ruleGuid.ToString();
                            }
                        }
                    }
                }
                else
                {
                    evalTime = DateTime.Now.ToString("HHmmss");

                    // A request with a RuleGuid is accepted only through the first rule that
                    // IsRequestedRule picks, and only if that rule's time window holds and
                    // ApplytoChildProcesses is positive. A blank RuleGuid leaves code 0.
                    if (!string.IsNullOrWhiteSpace(request.RuleGuid))
                    {
                        WemPrivilegeMgmtRule rule = elevationContext.GetRules().FirstOrDefault(r => context.IsRequestedRule(r));
                        if ((!object.Equals(rule, null)) && string.Compare(evalTime, rule.StartTime) > 0 && string.Compare(evalTime, rule.EndTime) < 0 && rule.ApplytoChildProcesses > 0)
                        {
                            // Managed, parent-command-line and known-folder collections allow
                            // without further checks.
                            if (rule.CollectionType == ManagedCollection || rule.CollectionType == ParentCommandLineCollection ||
                                rule.CollectionType == KnownFolderCollection)
                            {
                                NamedPipeResponseError("The process is launched by Privilege Management Rule: " + rule.IdRule.ToString());
                                resultCode = DecisionAllow;
                            }
                            else if (rule.CollectionType == UnmanagedCollection)
                            {
                                NamedPipeResponseError("The process is launched by Unmanage Privilege Management Rule: " + rule.IdRule.ToString());

                                // For the unmanaged collection, 0 allows outright, and a positive
                                // value is a bit mask checked by CheckChildProcessControl, whose
                                // success gives the controlled allow code. A negative value or a
                                // failed check leaves 0.
                                if (rule.GranCtrlForChildProcesses == 0)
                                {
                                    NamedPipeResponseError("The process is launched by allow all other general applications : " + rule.RuleGuid.ToString() + ", this child process will continue to run allow ");

                                    resultCode = DecisionAllow;
                                }
                                else if (rule.GranCtrlForChildProcesses > 0 &&
                                    CheckChildProcessControl(rule.GranCtrlForChildProcesses, request.CallerPath, request.ExecutablePath))
                                {
                                    NamedPipeResponseError("The process is launched by allow all other general applications : " + rule.RuleGuid.ToString() + ", publish the same as its parent, this child process will continue to run allow  : " + request.CallerPath + " : " + request.ExecutablePath + " : ");
                                    resultCode = DecisionAllowControlled;
                                }
                            }
                        }
                    }
                }

                if (resultCode == 0)
                {
                    NamedPipeResponseError("There were no matching rules.");
                }
            }
            catch (Exception ex)
            {
                // Any exception from file lookups, parsing or rule data ends in false, so the
                // request is rejected rather than answered with 0.
                NamedPipeResponseError(StringResources.gp(-475014588) + request.ExecutablePath + StringResources.gp(-475014546) + ex.ToString());
                return false;
            }
        }
        else
        {
            NamedPipeResponseError(StringResources.gp(-475014625));
        }
        return true;
    }

    private bool CheckChildProcessControl(int properties, string parentPath, string childPath)
    {
        // Bit 1 requires the child inside the parent's folder tree, bit 2 a trusted signature on
        // the child, and bit 4 the same publisher for both. Every set bit must pass, and unknown
        // bits are ignored. Example: 5 checks folder and publisher but not the signature, and 8
        // passes with no checks. The checks run in the order folder, publisher, trust, and the
        // first failure stops them.
        bool matchFolder = (properties & 1) == 1;
        bool matchTrust = (properties & 2) == 2;
        bool matchPublisher = (properties & 4) == 4;

        // child must be located below the folder of its parent
        if (matchFolder && !IsInParentFolder(parentPath, childPath))
        {
            NamedPipeResponseError("The process " + (parentPath ?? "NULL") + " is not correlated to its parent : " + (childPath ?? "NULL") + ", reject create this child process ");
            return false;
        }

        // child must be published by the same publisher as its parent
        if (matchPublisher && !HaveSamePublisher(parentPath, childPath))
        {
            NamedPipeResponseError("The process " + (parentPath ?? "NULL") + " is not correlated to its parent : " + (childPath ?? "NULL") + ", reject create this child process ");
            return false;
        }

        // child must be a trusted signed file
        if (matchTrust && !IsTrustedSigned(childPath))
        {
            NamedPipeResponseError("The process is not an remaining trusted file , reject create this child process ");
            return false;
        }

        return true;
    }

    private bool HaveSamePublisher(string path1, string path2) //check file publisher is match
    {
        // Both publishers must be non-empty and equal under ordinal, case-sensitive comparison, so
        // two files without a publisher name never count as matching. Any exception is reported
        // and gives false.
        bool result;
        try
        {
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
            {
                NamedPipeResponseError("The process empty path input, path1 is " + path1 + ", path2 is " + path2 + ", reject ");
                return false;
            }
            AppIdPolicyHelperClass appIdPolicyHelperClass = new AppIdPolicyHelperClass();
            string publisher1;
            string product1;
            string fileName1;
            ulong version1;
            appIdPolicyHelperClass.CalculateFilePublisher(path1, out publisher1, out product1, out fileName1, out version1);
            string publisher2;
            string product2;
            string fileName2;
            ulong version2;
            appIdPolicyHelperClass.CalculateFilePublisher(path2, out publisher2, out product2, out fileName2, out version2);
            if (string.IsNullOrEmpty(publisher1) || string.IsNullOrEmpty(publisher2))
            {
                NamedPipeResponseError("The process not Microsoft Corporation, publisher1 is " + publisher1 + ", publisher2 is " + publisher2 + ", reject ");
                return false;
            }
            if (publisher2 != publisher1)
            {
                NamedPipeResponseError("The process not publish by same publisher, publisher1 is " + publisher1 + ", publisher2 is " + publisher2 + ", reject ");
                return false;
            }
            result = true;
        }
        catch (Exception ex)
        {
            NamedPipeResponseError("The process exception: " + path1 + " : " + path2 + " : " + ex.ToString());
            result = false;
        }
        return result;
    }

    private bool IsTrustedSigned(string path) //check remaining trusted
    {
        // Requires both the trust verdict from SignatureVerifier and a signing certificate that
        // can be retrieved; the certificate itself is not examined further.
        try
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (!SignatureVerifier.IsTrustedFile(path))
            {
                NamedPipeResponseError("The process not valid signer, path is " + path + ", reject ");
                return false;
            }
            X509Certificate2 x509Certificate;
            if (!CertificateStore.TryGetSigningCertificate(path, out x509Certificate))
            {
                NamedPipeResponseError("The process not valid signing certificate, path is " + path + ", reject ");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            NamedPipeResponseError("The process exception: " + path + " : " + ex.ToString());
            return false;
        }
    }

    private bool IsInParentFolder(string parentPath, string childPath) //check child is located below the parent folder
    {
        // Walks up from the child's directory through its parents, comparing full names
        // case-insensitively with the parent's directory. Example: parent C:\App\run.exe and child
        // C:\App\bin\tool.exe match at C:\App, while a child in C:\Other never does. A child in
        // the same folder matches at once. A path whose directory name is null makes the
        // DirectoryInfo constructor throw, and the catch turns that into false.
        try
        {
            if (string.IsNullOrEmpty(parentPath) || string.IsNullOrEmpty(childPath))
            {
                return false;
            }
            DirectoryInfo parentDirectory = new DirectoryInfo(Path.GetDirectoryName(parentPath));
            DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(childPath));
            if (parentDirectory == null || directory == null)
            {
                return false;
            }
            while (directory != null)
            {
                if (string.Equals(parentDirectory.FullName, directory.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                directory = directory.Parent;
            }
            return false;
        }
        catch (Exception ex)
        {
            NamedPipeResponseError("The process exception: " + parentPath + " : " + childPath + " : " + ex.ToString());
            return false;
        }
    }

    private string EscapeQuotes(string value)
    {
        // Replaces each double quote with the character of code 12, so no double quote from a
        // value reaches the launch command line built in LaunchElevatedProcess.
        return value.Replace('\"', Convert.ToChar(12));
    }

    private string EscapeTrailingSeparator(string value) //used to escape '\' => '\\'
    {
        // Appends the first resource string when the value ends with it but not with the second
        // resource string; every other value is returned unchanged.
        if (value.EndsWith(StringResources.gp(-475019382)) && !value.EndsWith(StringResources.gp(-475013277)))
            value += StringResources.gp(-475019382);
        return value;
    }

    protected void WriteResponse(ElevationRequest request, NamedPipeServerStream pipe, short resultCode)
    {
        // Builds a fixed 18-byte reply: four ASCII magic bytes, the total length 18 as a four-byte
        // integer, and a four-byte type that is 1 for ApplProcessElevationRequest and 2 otherwise.
        // Two short fields holding 1 and 2 follow, then the two-byte result code. Multi-byte
        // values use BitConverter's machine byte order. Example: DecisionReject goes out as the
        // two bytes 0xFF 0xFF.
        byte[] response = new byte[18];

        uint responseLength = (uint)response.Length;

        byte[] magic = Encoding.ASCII.GetBytes("NORK"); // Magic
        response[0] = magic[0];
        response[1] = magic[1];
        response[2] = magic[2];
        response[3] = magic[3];

        byte[] lengthBytes = BitConverter.GetBytes(responseLength);  // Length
        response[4] = lengthBytes[0];
        response[5] = lengthBytes[1];
        response[6] = lengthBytes[2];
        response[7] = lengthBytes[3];

        byte[] typeBytes = BitConverter.GetBytes(request.Kind == AgentRequestType.ApplProcessElevationRequest ? 1 : 2);    // Message type
        response[8] = typeBytes[0];
        response[9] = typeBytes[1];
        response[10] = typeBytes[2];
        response[11] = typeBytes[3];

        byte[] firstField = BitConverter.GetBytes((short)1);
        response[12] = firstField[0];
        response[13] = firstField[1];

        byte[] secondField = BitConverter.GetBytes((short)2);
        response[14] = secondField[0];
        response[15] = secondField[1];

        byte[] resultBytes = BitConverter.GetBytes(resultCode); // decision sent to the client
        response[16] = resultBytes[0];
        response[17] = resultBytes[1];

        // The reply goes out in a single Write, and SendResponse flushes it afterwards.
        pipe.Write(response, 0, (int)responseLength);

        NamedPipeResponseError("Writing " + resultCode.ToString() + " to the client for file " + request.ExecutablePath + " at path " + request.CallerPath);
    }

    protected void SendResponse(ElevationRequest request, NamedPipeServerStream pipe, short resultCode)
    {
        // Only the two request kinds the readers produce get a reply; any other kind is reported
        // and nothing is written, though the pipe is still flushed.
        switch (request.Kind)
        {
            case AgentRequestType.ApplProcessElevationRequest:
            case AgentRequestType.SelfElevationRequest:
                {
                    WriteResponse(request, pipe, resultCode);
                    break;
                }
            default:
                {
                    NamedPipeResponseError("Invalid message type");
                    break;
                }
        }
        pipe.Flush();
    }

    /// <summary>
    /// Allows the client to continue and starts the requested file elevated through the consent binary.
    /// </summary>
    /// <param name="request">Contains the elevation request information.</param>
    /// <param name="pipe">Pipe used to answer the client.</param>
    protected void LaunchElevatedProcess(ElevationRequest request, NamedPipeServerStream pipe)
    {
        // Holds the executable open for reading with FileShare.Read for the whole launch, so no
        // other handle can open it for writing between the allow reply and the process start. If
        // the file cannot be opened, the catch reports it and this method writes no reply to the
        // client.
        try
        {
            using (FileStream stream = File.Open(request.ExecutablePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // send response back to client to allow execution to start
                SendResponse(request, pipe, DecisionAllow);

                string extUacBinFullPath;

                // On a 64-bit OS the first resource-named binary runs on the quoted executable
                // path, and its exit code picks the launcher: 64 selects the second resource
                // binary, and any other value keeps the first. A positive value other than 64 is
                // also reported.
                if (Environment.Is64BitOperatingSystem)
                {
                    string nativeConsentPath = StringResources.gp(-475013407);
                    string consentUIBinaryPath = StringResources.gp(-475013495);
                    string pNPMessageString = "\"" + request.ExecutablePath.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' }) + "\"";
                    int runningSubsystem = ProcessesHelper.StartExtProcessAndGetReturnCode(nativeConsentPath, pNPMessageString, true);
                    if (runningSubsystem == 64)
                    {
                        extUacBinFullPath = consentUIBinaryPath;
                    }
                    else if (runningSubsystem > 0)
                    {
                        NamedPipeResponseError("Failed to get parent bitness, using fallback");
                        extUacBinFullPath = nativeConsentPath;
                    }
                    else
                    {
                        extUacBinFullPath = nativeConsentPath;
                    }
                }
                else
                {
                    extUacBinFullPath = StringResources.gp(-475013407);
                }

                // Compose process command line string for the agent
                string paramData = string.Format(
                    "{0} \"{1}\" {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12} {13} {14} {15}",
                    new object[]
                    {
                        EscapeQuotes(extUacBinFullPath),
                        EscapeQuotes(request.ExecutablePath),
                        request.StartupMode,
                        request.WindowFlags,
                        request.TokenFlags,
                        request.ExitCodeHint,
                        request.ProcessFlags,
                        request.ParentProcessId,
                        request.ConsoleMode,
                        request.ThreadId,
                        request.Revision,
                        EscapeQuotes(EscapeTrailingSeparator(request.LaunchDirectory)),
                        EscapeQuotes(EscapeTrailingSeparator(request.LaunchParameters)),
                        EscapeQuotes(EscapeTrailingSeparator(request.BaseDirectory)),
                        EscapeQuotes(EscapeTrailingSeparator(request.CommandLine)),
                        request.RuleGuid
                    });

                // The session user's token and identity go to ElevationLauncher together with the
                // sixteen-slot parameter string built above. That string holds the launcher path,
                // the quoted executable, the numeric request fields, the text fields with quotes
                // replaced, and RuleGuid.
                IntPtr hToken = elevationContext.GetSessionUserToken();

                ElevationLauncher.LaunchAsUser(elevationContext.GetUserSid(), elevationContext.GetDomainName(), elevationContext.GetUserName(), elevationContext.GetGroupSid(), paramData, request.LaunchParameters, hToken);
                // The token is closed only after LaunchAsUser returns, and only when one was
                // obtained.
                if (hToken != IntPtr.Zero)
                    ElevationContext.CloseToken(hToken);
            }
        }
        catch (Exception ex)
        {
            NamedPipeResponseError("Failed in ExecuteBeginExecutePipeMessage: " + ex.ToString());
        }
    }

    protected ElevationRequest ReadRequest()
    {
        // Parses the buffer into an ElevationRequest, or returns null at the first malformed
        // record. Kind comes from the constructor's request type, not from the message.
        ElevationRequest result = new ElevationRequest();

        result.Kind = RequestType;

        // Records start after the 12-byte message header
        int offset = 12;

        // Loop over all message in the buffer
        // layout = 2(msg type)+2(field size in bytes)+payload-size
        int msgSize = offset; // initialization
        // Each pass needs room for a 4-byte record header, and msgSize, the end of the last
        // record, becomes the next start. Example: with procDataLen 38, a record at 12 with length
        // 20 ends at 36, and the loop stops because 40 exceeds 38.
        while (msgSize + 2 + 2 <= procDataLen)   // require the 4-byte header of each data field
        {
            offset = msgSize;
            // Parse next message, depending on request type
            if (RequestType == AgentRequestType.SelfElevationRequest)
            {
                // Self-elevation requests use the compact reader, which rejects every field but
                // the three text fields it knows.
                if (!ReadCompactRecord(ref result, offset, out msgSize))
                {
                    return null;
                }
            }
            else
            {
                if (!ReadFullRecord(ref result, offset, out msgSize))
                {
                    return null;
                }
            }
        }

        // Leftover bytes too short for a record header are reported but do not fail the request.
        if (msgSize < procDataLen)
        {
            NamedPipeResponseError("Didn't process " + (procDataLen - msgSize).ToString() + " bytes of the " + result.Kind);
        }

        NamedPipeResponseError("Received mFilePath=" + result.ExecutablePath + " at path " + result.CallerPath + ", ParentCmdLn=" + result.RuleGuid);

        return result;
    }

    protected void ProcessRequest(ElevationRequest request)
    {
        // A null request, from a parse failure, gets no reply from this handler.
        if (request != null)
        {
            // Variables to handle response message
            string result;
            IList<string> matchedPaths = new List<string>();
            string privilegeMgmtRuleName;
            bool hasPrivilegeMgmtRule;
            short resultCode;

            // A false result means reject. A true result means an elevated launch when a rule
            // matched, or otherwise a plain reply with resultCode, which may be 0, DecisionAllow
            // or DecisionAllowControlled.
            if (EvaluateRules(request, out resultCode, out hasPrivilegeMgmtRule, out privilegeMgmtRuleName, matchedPaths))
            {
                // Send result back to client
                if (hasPrivilegeMgmtRule)
                {
                    LaunchElevatedProcess(request, _ongoingStream);
                }
                else
                {
                    SendResponse(request, _ongoingStream, resultCode);
                }

                // Only rule matches are logged. The entry names the paths in matchedPaths, the
                // same list EvaluateRules used as context.Paths, or the executable path when that
                // list is empty. Self-elevation entries also carry ReasonText and no command line.
                if (hasPrivilegeMgmtRule)
                {
                    result = string.Empty;
                    if (matchedPaths != null && matchedPaths.Count > 0)
                    {
                        string policies = string.Join(" ", matchedPaths);
                        if (request.Kind == AgentRequestType.SelfElevationRequest)
                        {
                            result = string.Format("Self-elevated: Matching Policies \"{0}\", Matching Rule \"{1}\", ServerFilePath {2} ", policies, privilegeMgmtRuleName, request.ReasonText);
                            AddAgentLog(elevationContext, SelfElevationLogAction, result, string.Empty);
                            return;
                        }
                        result = string.Format("Privilege management rule match: Matching Polices \"{0}\", Matching Rule \"{1}\"", policies, privilegeMgmtRuleName);
                        AddAgentLog(elevationContext, RuleMatchLogAction, result, request.CommandLine);
                        return;
                    }

                    if (request.Kind == AgentRequestType.SelfElevationRequest)
                    {
                        result = string.Format("Self-elevated: Matching Policies \"{0}\", Matching Rule \"{1}\", ServerFilePath {2} ", request.ExecutablePath, privilegeMgmtRuleName, request.ReasonText);
                        AddAgentLog(elevationContext, SelfElevationLogAction, result, string.Empty);
                        return;
                    }
                    result = string.Format("Privilege management rule match: Matching Polices \"{0}\", Matching Rule \"{1}\"", request.ExecutablePath, privilegeMgmtRuleName);
                    AddAgentLog(elevationContext, PathRuleMatchLogAction, result, request.CommandLine);
                    return;
                }
            }
            else
            {
                SendResponse(request, _ongoingStream, DecisionReject);
            }
        }
    }

    public override void HandleRequest()
    {
        // Handles one message: parse, then decide and reply. This method itself catches no
        // exceptions from either step.
        ElevationRequest reqInfo = ReadRequest();
        ProcessRequest(reqInfo);
    }

    private sealed partial class PredicateCache
    {
        /// <summary>
        /// One shared instance supplies the setting and rule filters used by EvaluateRules.
        /// </summary>
        public static readonly PredicateCache Instance = new PredicateCache();
    }

    private sealed partial class RuleEvaluationContext
    {
        /// <summary>
        /// Built fresh for each EvaluateRules call. Paths is the very list ProcessRequest passed
        /// in, so anything stored in it is visible there afterwards.
        /// </summary>
        public PipeElevationHandler Owner;

        public IList<string> Paths;

        public ElevationRequest Request;
    }

    public sealed class ElevationRequest
    {
        /// <summary>
        /// Kind is set by ReadRequest from the handler's request type; every other field comes from
        /// pipe records, reader defaults or EvaluateRules.
        /// </summary>
        public AgentRequestType Kind;

        public string CallerPath;

        public string ExecutablePath;

        public string CommandLine;

        public string BaseDirectory;

        public string LaunchParameters;

        public string LaunchDirectory;

        public uint TokenFlags;

        public uint ParentProcessId;

        public uint ProcessFlags;

        public uint ThreadId;

        public uint ExitCodeHint;

        public uint ConsoleMode;

        public uint StartupMode;

        public uint WindowFlags;

        public ushort Revision;

        /// <summary>
        /// Holds text received from the client until EvaluateRules overwrites it with the matched
        /// rule's Guid. A non-blank value changes the answer of IsForcedSelfElevation and selects
        /// the rule in the child-process branch.
        /// </summary>
        public string RuleGuid;

        /// <summary>
        /// Set only by compact self-elevation records, and used only in the self-elevation log
        /// text.
        /// </summary>
        public string ReasonText;
    }
}
