/*
 * Answers one named-pipe query about a newly started process. It parses the request fields,
 * resolves the process's file and parent PID, tests the parent's cached hierarchy rule against the
 * child, and writes an 18-byte reply carrying a verdict. HandleRequest runs ReadRequest and then
 * CheckProcessHierarchy; a null parse result ends the request with no reply. The verdict is 1 when
 * the parent's rule matches the child, 0 on the other decided paths, and -1 when the process
 * cannot be found or an exception escapes. Progress is recorded through the base
 * NamedPipeResponseError, and only limited-mode ProcessHierarchyAgent instances are accepted.
 */
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

public sealed partial class ProcessHierarchyController : PipeHandlerBase
{
    /// <summary>
    /// Mirrors the PROCESS_BASIC_INFORMATION block that NtQueryInformationProcess fills for
    /// information class 0. Only InheritedFromUniqueProcessId, the parent PID, is read.
    /// </summary>
    public struct ProcessBasicInformation
    {
        public IntPtr Reserved1;
        public IntPtr PebBaseAddress;
        public IntPtr Reserved2_0;
        public IntPtr Reserved2_1;
        public IntPtr UniqueProcessId;
        public IntPtr InheritedFromUniqueProcessId;
    }

    public sealed class ProcessRequestData
    {
        public uint ProcessId;
        public string ProcessPath;
    }

    [DllImport("ntdll.dll", SetLastError = true)]
    private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, 
        out ProcessBasicInformation processInformation, int processInformationLength, 
        out int returnLength);

    protected ProcessHierarchyAgent agent;

    public ProcessHierarchyController(byte[] IncomingData, int ExpectedLen, ElevationAgentBase ServerInstObj,
                        System.IO.Pipes.NamedPipeServerStream NamedPipeServerConnection,
                        Dravenor.Utilities.Common.ILogger MyLogger)
        : base(IncomingData, ExpectedLen, NamedPipeServerConnection, MyLogger)
    {
        // This check runs before the cast, so an agent not in limited mode fails with the
        // restrict-mode message rather than a cast error.
        if (!ServerInstObj.IsLimitedMode())
        {
            throw new Exception(ConstantStrings.ExceptionTxt_OnlyRestrictModeEnableElevation);
        }

        // Throws InvalidCastException if the agent is not a ProcessHierarchyAgent.
        agent = (ProcessHierarchyAgent)ServerInstObj;
    }

    public override void HandleRequest()
    {
        ProcessRequestData RequestInfo = ReadRequest();
        CheckProcessHierarchy(RequestInfo);
    }

    /// <summary>
    /// Each field is a 2-byte key, a 2-byte value length and then the value, all read from
    /// originalData. A ProcessId field at offset 12 with length 4 has its value at 16, and
    /// nextFieldOffset becomes 20. A field running past procDataLen, or an unknown key, sends an
    /// error and returns false. A repeated key overwrites the earlier value.
    /// </summary>
    protected bool TryReadField(ref ProcessRequestData RequestInfo, int fieldStartOffset, out int nextFieldOffset)
    {
        int currentFieldOffset = fieldStartOffset;

        // The caller only calls while four bytes remain, so these two reads stay inside the data.
        UInt16 rawKey = BitConverter.ToUInt16(originalData, currentFieldOffset);
        int keyStartOffset = currentFieldOffset;
        RecordFieldType keyType = (RecordFieldType)rawKey;
        currentFieldOffset += 2;

        UInt16 pktValueLen = BitConverter.ToUInt16(originalData, currentFieldOffset);
        currentFieldOffset += 2;

        nextFieldOffset = currentFieldOffset + pktValueLen;

        if (nextFieldOffset > procDataLen)
        {
            NamedPipeResponseError(ConstantStrings.LogMsg_PipeFieldLenExceeding + pktValueLen.ToString() +
                ConstantStrings.LogMsg_PipeFieldLenExceeding_Key + rawKey.ToString() + ConstantStrings.LogMsg_PipeFieldLenExceeding_Offset + keyStartOffset.ToString() +
                ConstantStrings.LogMsg_PipeHandlerRecvTotalDataLen + procDataLen.ToString());
            return false;
        }

        switch (keyType)
        {
            case RecordFieldType.ProcessId:
                RequestInfo.ProcessId = BitConverter.ToUInt32(originalData, currentFieldOffset);
                break;
            case RecordFieldType.ExecutablePath:
                // The path is decoded as UTF-16, so pktValueLen counts bytes: 10 bytes give five
                // characters.
                RequestInfo.ProcessPath = Encoding.Unicode.GetString(originalData, currentFieldOffset, (int)pktValueLen);
                break;
            default:
                NamedPipeResponseError(ConstantStrings.LogMsg_PipeParseUnknownKey + rawKey.ToString() + ConstantStrings.LogMsg_PipeFieldLenExceeding_Offset + keyStartOffset.ToString());
                return false;
        }

        return true;
    }

    protected ProcessRequestData ReadRequest()
    {
        ProcessRequestData RequestInfo = new ProcessRequestData();

        // Fields start after a 12-byte header, and the loop parses while a whole key and length
        // fit. With procDataLen 22 and fields ending at 20, 20 + 4 > 22 stops the loop. The 2
        // leftover bytes are reported, but the request is still returned.
        int startParseOffset = 12;
        int currentOffset = startParseOffset;

        while (currentOffset + 2 + 2 <= procDataLen)
        {
            startParseOffset = currentOffset;
            if (!TryReadField(ref RequestInfo, startParseOffset, out currentOffset))
            {
                // Null tells CheckProcessHierarchy to stop without sending any reply.
                return null;
            }
        }

        if (currentOffset < procDataLen)
        {
            NamedPipeResponseError(ConstantStrings.LogMsg_PipeMsgInvalidLenPart1 + (procDataLen - currentOffset).ToString() +
                ConstantStrings.LogMsg_PipeMsgInvalidLenPart2 + AgentRequestType.ProcessHierarchyRequst);
        }

        NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_PipeSenderInfoLongPart1_InfoPrefix + ConstantStrings.LogMsg_PipeSenderInfoLongPart2,
            RequestInfo.ProcessPath ?? string.Empty, RequestInfo.ProcessId));

        return RequestInfo;
    }

    protected Guid LookupProcessGuid(uint pid)
    {
        // Returns the GUID of the hierarchy rule cached for this PID; Guid.Empty means there is no
        // cached rule.
        return agent.GetRuleApplier().QueryProcHierarchyRuleByCacheHit(pid);
    }

    /// <summary>
    /// Builds an 18-byte reply in machine byte order. Bytes 0-3 are the first four ASCII bytes of
    /// PipeReply_HeaderPrefix and 4-7 the total length 18. Bytes 8-11 hold the constant 8, 12-13
    /// the constant 1, 14-15 the value length 2 and 16-17 the verdict. The prefix must encode to at
    /// least four bytes, or the indexing throws.
    /// </summary>
    protected void WriteResponse(ProcessRequestData RequestInfo, NamedPipeServerStream pipeStreamObj, short verdict)
    {
        byte[] data = new byte[18];

        byte[] tempRef;
        byte[] tempLen;
        byte[] tempValueLen;

        // header
        UInt32 packetLen = (uint)data.Length;
        tempRef = Encoding.ASCII.GetBytes(ConstantStrings.PipeReply_HeaderPrefix);

        data[0] = tempRef[0];
        data[1] = tempRef[1];
        data[2] = tempRef[2];
        data[3] = tempRef[3];

        tempLen = BitConverter.GetBytes(packetLen);
        data[4] = tempLen[0];
        data[5] = tempLen[1];
        data[6] = tempLen[2];
        data[7] = tempLen[3];

        tempValueLen = BitConverter.GetBytes(8);
        data[8] = tempValueLen[0];
        data[9] = tempValueLen[1];
        data[10] = tempValueLen[2];
        data[11] = tempValueLen[3];

        tempRef = BitConverter.GetBytes((short)1);
        data[12] = tempRef[0];
        data[13] = tempRef[1];

        // packet value length
        tempRef = BitConverter.GetBytes((short)2);
        data[14] = tempRef[0];
        data[15] = tempRef[1];

        // Value field
        tempRef = BitConverter.GetBytes(verdict);
        data[16] = tempRef[0];
        data[17] = tempRef[1];

        pipeStreamObj.Write(data, 0, (int)packetLen);
        NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_PipeReplyVerdictPart1 + ConstantStrings.LogMsg_PipeReplyVerdictPart2, verdict, RequestInfo.ProcessId));
    }

    /// <summary>
    /// Returns true when the rule applies to the child: for a Block rule when any child condition
    /// matches, and for any other policy type when none does. A Block rule that lists the child
    /// gives true, while an Allow rule that lists it gives false. A failing matcher is rethrown,
    /// wrapped with the rule id.
    /// </summary>
    protected bool MatchesChildProcessRules(ProcessHierarchyControlRule ruleObj, GeneralFileMatchInfo processMatchInfo)
    {
        bool childMatch = false;
        try
        {
            // 1. Check Child Process condition
            if (ruleObj.ChildProcessConditions.Any(x => new ExecutableFileMatchMethodTestLogic(processMatchInfo).ExecutableFileMatchLogicTest(x)))
            {
                childMatch = true;
            }
        }
        catch (Exception e)
        {
            throw new Exception(string.Format(ConstantStrings.HierarchyMatchException, ruleObj.IdRule, e.ToString()));
        }

        // Setting = Block
        if (ruleObj.PolicyType == PolicyType.Block)
        {
            return childMatch;
        }

        // Else : Setting = Allow
        return (!childMatch);
    }

    protected void CheckProcessHierarchy(ProcessRequestData RequestInfo)
    {
        // A failed parse sends no reply here, because ReadRequest has already reported the error.
        if (RequestInfo == null)
        {
            return;
        }

        try
        {
            uint ProcessId;
            string procTestingPath;

            // Unless some EnableFeature setting is true, every request is answered 0 before any
            // process lookup.
            if (!agent.GetProcessHierarchySettings().Any(x => x.Setting == ConstantStrings.Setting_EnableFeature && MiscUtils.StringToBool(x.Value)))
            {
                // Server Sync Event = [All Blocking Rule Disabled], default Allow.
                NamedPipeResponseError(ConstantStrings.LogMsg_AllChildProcessHierarchyRuleDisabled);
                WriteResponse(RequestInfo, _ongoingStream, 0);
                return;
            }

            ProcessId = RequestInfo.ProcessId;

            Process childProcess;
            try
            {
                // A PID that is no longer running is answered -1.
                childProcess = Process.GetProcessById((int)ProcessId);
            }
            catch (Exception e)
            {
                NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_GetProcessByIdFailed, ProcessId, e.ToString()));
                WriteResponse(RequestInfo, _ongoingStream, -1);
                return;
            }

            // Getting binary name by process id, sometimes it will fail, fallback to argument[2]
            procTestingPath = childProcess.MainModule.FileName;
            if (string.IsNullOrEmpty(procTestingPath))
            {
                NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_GetProcessPathByIdFailed, ProcessId));
                procTestingPath = RequestInfo.ProcessPath ?? string.Empty;
            }

            GeneralFileMatchInfo procMatchInfo;
            GetFileMatchInfo(procTestingPath, out procMatchInfo);

            // Get Parent process PID
            uint ParentPid = 0;
            int retVal;
            ProcessBasicInformation pbi;
            retVal = NtQueryInformationProcess(childProcess.Handle, 0, out pbi, Marshal.SizeOf(typeof(ProcessBasicInformation)), out _);
            // Non-zero indicates failure
            if (retVal == 0)
            {
                // To int32, to uint32
                try
                {
                    // ToInt32 throws on a 64-bit value outside int range. That case is logged and
                    // ParentPid stays 0, which triggers the WMI fallback below.
                    ParentPid = (uint)((IntPtr)pbi.InheritedFromUniqueProcessId).ToInt32();
                }
                catch
                { 
                    NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_RetriveParentPidFailed, ProcessId));
                }
            }

            // Use OS query as fallback method.
            // OS query have huge performance impact ... 
            if (ParentPid == 0)
            {
                NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_UseNtQueryInformationProcessFailed, ProcessId, retVal));
                try
                {
                    // Any failure in this query is logged and leaves ParentPid at 0, so the
                    // parent-rule check below is skipped.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(ConstantStrings.WmiScope, string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", ProcessId));
                    ManagementObjectCollection.ManagementObjectEnumerator queryProcObj = searcher.Get().GetEnumerator();
                    queryProcObj.MoveNext();

                    ParentPid = (uint)queryProcObj.Current[ConstantStrings.WmiClsProps_ParentProcId];
                }
                catch (Exception e)
                {
                    NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_GetParentPidByWmiFailed, ProcessId, e.ToString()));
                }
            }

            NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_ParentPidRetriveFinished, ParentPid, procTestingPath, ProcessId));
            
            // Next condition tests all linked to Parent Process

            if (ParentPid != 0)
            {
                Guid ruleId = LookupProcessGuid(ParentPid); // Guid.Empty = uncertain
                if (ruleId != Guid.Empty)
                {
                    // A cached GUID with no matching rule in the current list is logged and also
                    // falls through to the target scan.
                    ProcessHierarchyControlRule ProcHierarchyRule = agent.GetProcessHierarchyRules().Where(x => x.RuleGuid == ruleId).FirstOrDefault();
                    if (ProcHierarchyRule == null)
                    {
                        NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_ParentViolatedRuleRetriveFailed, ruleId, ProcessId));
                    }
                    else
                    {
                        NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_ParentViolatedRuleRetrived, ruleId, ParentPid, ProcessId));

                        if (MatchesChildProcessRules(ProcHierarchyRule, procMatchInfo))
                        {
                            // The event-log entry is written only when the base logger is a
                            // DiagnosticLogger; the reply 1 is sent either way.
                            if (_logger is DiagnosticLogger)
                            {
                                ((DiagnosticLogger)_logger).WriteEventLogEntry(string.Format(ConstantStrings.LogMsg_HierarchyRuleMatchedMessage, procTestingPath, ProcessId, ProcHierarchyRule.RuleName), EventLogEntryType.Information);
                            }
                            NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_HierarchyRuleMatched, ProcessId));
                            WriteResponse(RequestInfo, _ongoingStream, 1);
                            return;
                        }
                        else
                        {
                            NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_HierarchyRuleMismatched, ProcessId));
                            // On a mismatch, the rule applier's extra cache entry for this rule
                            // and child PID is deleted before the reply 0 is sent.
                            agent.GetRuleApplier().DeleteProcHierarchExtraCacheEntry(ruleId, ProcessId);
                            WriteResponse(RequestInfo, _ongoingStream, 0);
                            return;
                        }
                    }
                }
                else    // Guid.Empty
                {
                    NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_HierarchyRuleNotHit, ParentPid, ProcessId));
                }
            }

            // This logic test is target process 
            NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_CheckAllHierarchyRules, ProcessId));

            // Only the first rule whose target conditions match the process is handled: its cache
            // entry for this PID is dropped and an agent log is recorded. The reply is 0 whether
            // or not any rule matched.
            foreach (ProcessHierarchyControlRule enumRuleEntry in agent.GetProcessHierarchyRules())
            {
                if (enumRuleEntry.TargetProcessConditions.Any(x => new ExecutableFileMatchMethodTestLogic(procMatchInfo).ExecutableFileMatchLogicTest(x)))
                {
                    NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_HierarchyRuleHitTargetCond, enumRuleEntry.RuleName, enumRuleEntry.RuleGuid, ProcessId));
                    agent.GetRuleApplier().DeleteProcHierarchExtraCacheEntry(enumRuleEntry.RuleGuid, ProcessId);

                    string ProcLogRuleMatchPrefix = procTestingPath + " started! Blocked by policy rule: " + enumRuleEntry.RuleName + ".";
                    AddAgentLog(agent, AgentLogAction.HierarchyTarget, ProcLogRuleMatchPrefix, string.Format("{0} Pid = {1}", procTestingPath, ProcessId));
                    break;
                }
            }

            WriteResponse(RequestInfo, _ongoingStream, 0);
            return;
        }
        catch (Exception e)
        {
            // Any other exception, such as reading MainModule of a process that cannot be opened,
            // is answered -1.
            NamedPipeResponseError(string.Format(ConstantStrings.LogMsg_HierarchyGeneralException, RequestInfo.ProcessPath ?? string.Empty, RequestInfo.ProcessId, e.ToString()));
            WriteResponse(RequestInfo, _ongoingStream, -1);
        }
    }
}
