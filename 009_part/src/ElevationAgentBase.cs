/*
 * Holds the per-session identity and settings shared by elevation agents, and runs their periodic
 * cycle against the agent service. The constructor resolves the session user's name, SID and
 * domain, a group SID read from a process token, and two PID digit thresholds, and it logs and
 * tolerates failures. Derived classes supply ProcessProxyClient. RunCycle opens an
 * AgentProxyClient, calls it, flushes the log items that AddLogItem buffered under itemsLock,
 * closes the client and calls OnCycleCompleted. The rest are token-reading P/Invoke helpers and
 * accessors for the cached values.
 */
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Threading;

public abstract partial class ElevationAgentBase
{
    protected readonly ILogger logger;
    private readonly int _highWarningPidDigits;
    private readonly int _lowWarningPidDigits;

    /// <summary>
    /// This lock is recursive, so a thread that already holds it may take it again. It guards
    /// _agentLogList, which AddLogItem fills and FlushAgentLogsLocked drains.
    /// </summary>
    protected readonly ReaderWriterLockSlim itemsLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    private List<VUEMAgentLogItem> _agentLogList;
    private readonly bool _isLimitedMode;
    private string _currentUserDomain;
    private string _currentUserName;
    private string _currentUserSid;
    private string _currentUserAdminSid;
    private bool _isRdsHost;
    private int _rdsSessionId;

    public ElevationAgentBase(ILogger MyLogger, bool IsLimitedMode)
    {
        logger = MyLogger;
        _isLimitedMode = IsLimitedMode;

        _isRdsHost = SystemHelper.IsRdsHost();
        _rdsSessionId = RdsHelper.GetCurrentRdsSessionId();
        int CurrentSessionId = Process.GetCurrentProcess().SessionId;
        try
        {
            // If any identity call throws, the user fields not yet assigned stay null and only the
            // exception is logged. GetUserName, GetUserSid and GetDomainName can therefore return
            // null.
            _currentUserName = RdsHelper.GetUsernameBySessionId(CurrentSessionId, false);
            WindowsIdentity userIdentity = RdsHelper.GetIdentityBySessionId((uint)CurrentSessionId);
            _currentUserSid = userIdentity.User.Value;
            _currentUserDomain = userIdentity.Name.Split(new char[] { '\\' }).First();
            MyLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(ConstantStrings.LogMsg_CurUserNameSid, GetDomainName(), GetUserName(), GetUserSid(), CurrentSessionId));
        }
        catch (Exception e)
        {
            MyLogger.AddException(MiscUtils.GetCodePath(), string.Format(ConstantStrings.LogMsg_CurUserSidFailed, CurrentSessionId, e.ToString()));
        }
        try
        {
            // Must run after _rdsSessionId is set, because GetProcessTokenSid picks its process by
            // that session. If it throws, the value becomes empty.
            _currentUserAdminSid = GetProcessTokenSid();
            MyLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(ConstantStrings.LogMsg_CurUserAdminSid, CurrentSessionId, _currentUserAdminSid));
        }
        catch(Exception e)
        {
            _currentUserAdminSid = string.Empty;
            MyLogger.AddException(MiscUtils.GetCodePath(), string.Format(ConstantStrings.LogMsg_CurUserAdminSidFailed, CurrentSessionId, e.ToString()));
        }

        // A missing or non-numeric setting falls back to 5 for the low threshold and 254 for the
        // high one. Parsed values are not range-checked.
        bool parsed = int.TryParse(ConfigurationManager.AppSettings[ConstantStrings.Config_KEY_PROCESS_PID_LowalertThresoldDigits], out int lowWarnPidDigits);
        _lowWarningPidDigits = (parsed ? lowWarnPidDigits : 5);

        parsed = int.TryParse(ConfigurationManager.AppSettings[ConstantStrings.Config_KEY_PROCESS_PID_HighalertThresoldDigits], out int highWarnPidDigits);
        _highWarningPidDigits = (parsed ? highWarnPidDigits : 254);

        MyLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(string.Format(ConstantStrings.LogMsg_SystemPidDigitThresolds, _lowWarningPidDigits, _highWarningPidDigits)));

        _agentLogList = new List<VUEMAgentLogItem>();
    }

    // Helper: Flush all buffered logs to Agent when lock acquired
    private void FlushAgentLogsLocked(AgentProxyClient client)
    {
        // The write lock is held across CreateElevationLog, so no item added meanwhile is cleared
        // unsent. If the call throws, Clear is skipped and the items stay buffered for the next
        // cycle; only the exception message is logged.
        try
        {
            using (itemsLock.GetWriteLock())
            {
                if (_agentLogList.Count > 0)
                {
                    logger.AddEvent(MiscUtils.GetCodePath(), string.Format(ConstantStrings.LogMsg_AgentLogFlush, _agentLogList.Count));
                    client.CreateElevationLog(_agentLogList);
                    _agentLogList.Clear();
                }
            }
        }
        catch (Exception e)
        {
            logger.AddException(MiscUtils.GetCodePath(), e.Message);
        }
    }

    /// <summary>
    /// The derived work runs before the flush, so log items it adds are sent in the same cycle, and
    /// the client is closed only after both. A throw at any step skips the remaining steps and is
    /// logged with the periodic-jobs prefix.
    /// </summary>
    public void RunCycle()
    {
        try
        {
            AgentProxyClient client = new AgentProxyClient(logger);
            client.Open();

            ProcessProxyClient(client);
            FlushAgentLogsLocked(client);

            client.Close();

            OnCycleCompleted();

        }
        catch (Exception e)
        {
            logger.AddException(MiscUtils.GetCodePath(), ConstantStrings.LogMsg_BackgroundThreadPeriodicJobsException + e.Message);
        }
    }

    /// <summary>
    /// Does each agent's per-cycle work with an already opened client. The client is still needed
    /// afterwards for the flush.
    /// </summary>
    protected abstract void ProcessProxyClient(AgentProxyClient client);

    protected virtual void OnCycleCompleted()
    {
    }

    [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool ConvertSidToStringSid(IntPtr pSID, out IntPtr ptrSid);
    [DllImport("kernel32.dll")]
    static extern IntPtr LocalFree(IntPtr hMem);

    [DllImport("kernel32.dll")]
    protected static extern IntPtr OpenProcess(UInt32 dwDesiredAccess, bool bInheritHandle, UInt32 dwProcessId);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("advapi32.dll", SetLastError = true)]
    protected static extern bool OpenProcessToken(IntPtr ProcessHandle, Int32 DesiredAccess, ref IntPtr TokenHandle);

    [DllImport("kernel32.dll", SetLastError = true)]
    protected static extern bool CloseHandle(IntPtr hObject);

    public struct TokenHandleInfo
    {
        public int Size;
        public IntPtr Handle;
        public bool IsValid;
    }

    /// <summary>
    /// SizeConst = 1 makes PtrToStructure read only GroupCount and the first entry.
    /// GetAdministratorsGroupSid reads the other entries by offset arithmetic.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_GROUPS
    {
        public Int32 GroupCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public SID_AND_ATTRIBUTES[] Groups;
    }

    /// <summary>
    /// Marshals to 8 bytes in a 32-bit process and 16 in a 64-bit one, where the UInt32 is padded
    /// to pointer alignment.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SID_AND_ATTRIBUTES
    {
        public IntPtr Sid;
        public UInt32 Attributes;
    }

    [DllImport("advapi32.dll", SetLastError = true)]
    static extern bool GetTokenInformation(
        IntPtr TokenHandle,
        TokenInformationClass TokenInformationClass,
        IntPtr TokenInformation,
        Int32 TokenInformationLength,
        out Int32 ReturnLength);

    /// <summary>
    /// Picks a process in the cached RDS session through GetProcessIdByRdsSessionId, opens it and
    /// its token, and returns what GetAdministratorsGroupSid reads from that token. A PID of 0 or a
    /// failed open returns an empty string, and the handles opened are closed on each return path.
    /// </summary>
    protected string GetProcessTokenSid()
    {
        string ret = string.Empty;
        uint MyPid = (uint)GetProcessIdByRdsSessionId(_rdsSessionId);

        if (MyPid == 0)
        {
            return ret;
        }

        IntPtr hToken = IntPtr.Zero;
        IntPtr LocalProcessHandle = IntPtr.Zero;
        LocalProcessHandle = OpenProcess(0x02000000, false, MyPid);  // MAXIMUM-ALLOWED
        if (LocalProcessHandle == IntPtr.Zero)
        {
            logger.AddException(MiscUtils.GetCodePath(), string.Format(ConstantStrings.LogMsg_OpenProcessFailed, MyPid));
            return ret;
        }

        // Access mask 8 is TOKEN_QUERY, which GetTokenInformation needs in order to read the group
        // list.
        if (!OpenProcessToken(LocalProcessHandle, 8, ref hToken))
        {
            logger.AddException(MiscUtils.GetCodePath(), string.Format(ConstantStrings.LogMsg_OpenProcessTokenFailed, MyPid));

            CloseHandle(LocalProcessHandle);
            return ret;
        }

        ret = GetAdministratorsGroupSid(hToken);

        CloseHandle(LocalProcessHandle);
        CloseHandle(hToken);
        return ret;
    }

    /// <summary>
    /// Returns the string SID of the first token group whose attributes contain both bits of
    /// 0xC0000000, the Windows logon-ID flag. It returns empty when the second token query fails or
    /// no group carries the flag.
    /// </summary>
    protected string GetAdministratorsGroupSid(IntPtr hToken)
    {
        int info = 0;
        // Request for the required size
        GetTokenInformation(hToken, TokenInformationClass.TokenGroups, IntPtr.Zero, info, out info);

        IntPtr groupsBuffer = Marshal.AllocHGlobal(info);
        if (!GetTokenInformation(hToken, TokenInformationClass.TokenGroups, groupsBuffer, info, out info))
        {
            logger.AddEvent(MiscUtils.GetCodePath(), ConstantStrings.LogMsg_GetTokenInformationFailed);
            Marshal.FreeHGlobal(groupsBuffer);
            return string.Empty;
        }

        TOKEN_GROUPS groupsStruct = (TOKEN_GROUPS)Marshal.PtrToStructure(groupsBuffer, typeof(TOKEN_GROUPS));
        int nGroups = groupsStruct.GroupCount;
        int elementSize = Marshal.SizeOf(new SID_AND_ATTRIBUTES());

        int i;
        SID_AND_ATTRIBUTES sidAndAttributes;
        string usersid = string.Empty;
        for (i = 0; i < nGroups; i++)
        {
            // The Groups array follows GroupCount padded to pointer size, so entry i starts at
            // IntPtr.Size + i * elementSize. In a 64-bit process entry 2 is at 8 + 2 * 16 = 40
            // bytes; in a 32-bit one it is at 4 + 2 * 8 = 20.
            if (IntPtr.Size == 8)
            {
                sidAndAttributes = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(new IntPtr(groupsBuffer.ToInt64() + i * elementSize + IntPtr.Size), typeof(SID_AND_ATTRIBUTES));
            }
            else
            {
                sidAndAttributes = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(new IntPtr(groupsBuffer.ToInt32() + i * elementSize + IntPtr.Size), typeof(SID_AND_ATTRIBUTES));
            }

            const uint SE_GROUP_LOGON_ID = 0xC0000000;

            // The loop stops at the first matching group. Its SID string is copied into a managed
            // string before LocalFree releases the native copy.
            if ((sidAndAttributes.Attributes & SE_GROUP_LOGON_ID) == SE_GROUP_LOGON_ID)
            {
                IntPtr pstr = IntPtr.Zero;
                ConvertSidToStringSid(sidAndAttributes.Sid, out pstr);
                usersid = Marshal.PtrToStringAuto(pstr);
                LocalFree(pstr);
                break;
            }
        }

        Marshal.FreeHGlobal(groupsBuffer);
        return usersid;
    }

    /// <summary>
    /// Read once at construction; 254 when the setting is absent or not an integer.
    /// </summary>
    public int GetHighWarningPidDigits()
    {
        return _highWarningPidDigits;
    }

    /// <summary>
    /// Read once at construction; 5 when the setting is absent or not an integer.
    /// </summary>
    public int GetLowWarningPidDigits()
    {
        return _lowWarningPidDigits;
    }

    /// <summary>
    /// Items are only buffered here and reach the agent service at the next RunCycle flush. The
    /// write lock keeps this Add from interleaving with that flush's Clear.
    /// </summary>
    public void AddLogItem(VUEMAgentLogItem NewLog)
    {
        using (itemsLock.GetWriteLock())
        {
            _agentLogList.Add(NewLog);
        }
    }

    public bool IsLimitedMode()
    {
        return _isLimitedMode;
    }

    public string GetDomainName()
    {
        return _currentUserDomain;
    }

    public string GetUserName()
    {
        return _currentUserName;
    }

    public string GetUserSid()
    {
        return _currentUserSid;
    }

    /// <summary>
    /// Holds the value GetProcessTokenSid produced at construction, or empty if that call threw.
    /// </summary>
    public string GetGroupSid()
    {
        return _currentUserAdminSid;
    }

    public bool IsRdsHost()
    {
        return _isRdsHost;
    }

    /// <summary>
    /// This comes from RdsHelper, not from the process SessionId that the constructor uses for the
    /// user lookup.
    /// </summary>
    public int GetSessionId()
    {
        return _rdsSessionId;
    }
}
