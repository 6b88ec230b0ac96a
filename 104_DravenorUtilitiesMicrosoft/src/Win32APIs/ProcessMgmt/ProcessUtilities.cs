/*
 * Acts on processes by id through kernel32, ntdll, psapi, wtsapi32, advapi32 and userenv: it reads
 * and sets CPU and IO priority, reads and trims working sets, and finds the image path. It also
 * starts processes, either in a logged-on user's session or under a service account. The
 * per-process methods share one pattern: open a handle with only the access right the call needs,
 * make the call, turn any exception into a neutral result, and close the handle in finally through
 * CloseHandle, which skips a zero handle. Process creation hands back a ProcessInformation whose
 * process and thread handles the caller must close. CreateProcessAsUserInRemoteSession gets its
 * primary token from GetRemoteUserToken and frees that token and the environment block itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt
{
    /// <summary>
    /// Process helpers: priorities, working sets, user tokens of remote sessions and process
    /// creation in a user session.
    /// </summary>
    public static class ProcessUtilities
    {
        #region Constants

        /// <summary>
        /// Process access rights passed to OpenProcess; each method asks only for the right its
        /// call needs, such as the limited query right for reading the image name.
        /// </summary>
        private const uint PROCESS_QUERY_INFORMATION = 0x0400;
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const uint PROCESS_SET_INFORMATION = 0x0200;
        private const uint PROCESS_SET_QUOTA = 0x0100;
        /// <summary>
        /// Information class number for the IO priority hint, shared by NtSetInformationProcess and
        /// NtQueryInformationProcess.
        /// </summary>
        private const int ProcessIoPriorityInformationClass = 33;

        /// <summary>
        /// Token, creation and logon constants for the token and process-creation methods; INFINITE
        /// is the wait used when a negative timeout is given.
        /// </summary>
        private const uint TOKEN_ALL_ACCESS = 0xF01FF;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint CREATE_NO_WINDOW = 0x08000000;
        private const uint CREATE_NEW_CONSOLE = 0x00000010;
        private const int STARTF_USESHOWWINDOW = 0x00000001;
        private const short SW_SHOW = 5;
        private const short SW_HIDE = 0;
        private const int LOGON32_LOGON_SERVICE = 5;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const uint INFINITE = 0xFFFFFFFF;

        #endregion

        /// <summary>
        /// Configured CPU priority names (as kept in the process CPU priority list) and the
        /// priority class each one stands for.
        /// </summary>
        public static readonly IDictionary<string, PriorityClass> CpuPriorityValue = new Dictionary<string, PriorityClass>(StringComparer.OrdinalIgnoreCase)
        {
            { "RealTime", PriorityClass.RealTime },
            { "High", PriorityClass.High },
            { "AboveNormal", PriorityClass.AboveNormal },
            { "Normal", PriorityClass.Normal },
            { "BelowNormal", PriorityClass.BelowNormal },
            { "Low", PriorityClass.Idle },
            { "Idle", PriorityClass.Idle }
        };

        #region Native

        /// <summary>
        /// Sequential Unicode layout of STARTUPINFO; cb must be set to its marshalled size before
        /// each CreateProcess* call, and both creation methods do so.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        /// <summary>
        /// Imported under Native* names so the public wrappers below can keep the Win32 names.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool NativeCloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
        private static extern uint NativeWaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", EntryPoint = "GetExitCodeProcess", SetLastError = true)]
        private static extern bool NativeGetExitCodeProcess(IntPtr hProcess, out uint lpExitCode);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetProcessWorkingSetSizeEx(IntPtr hProcess, out UIntPtr lpMinimumWorkingSetSize, out UIntPtr lpMaximumWorkingSetSize, out uint flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool QueryFullProcessImageName(IntPtr hProcess, int dwFlags, StringBuilder lpExeName, ref int lpdwSize);

        /// <summary>
        /// These calls return an NTSTATUS, where zero means success, which is what the IO priority
        /// methods test; the value is passed by ref as a single int.
        /// </summary>
        [DllImport("ntdll.dll")]
        private static extern int NtSetInformationProcess(IntPtr processHandle, int processInformationClass, ref int processInformation, int processInformationLength);

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref int processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// The token from WTSQueryUserToken is duplicated by DuplicateTokenEx into the primary
        /// token that CreateProcessAsUser takes.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, IntPtr lpTokenAttributes, int impersonationLevel, int tokenType, out IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, StringBuilder lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref StartupInfo lpStartupInfo, out ProcessInformation lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcess(string lpApplicationName, StringBuilder lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref StartupInfo lpStartupInfo, out ProcessInformation lpProcessInformation);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool EmptyWorkingSet(IntPtr hProcess);

        #endregion

        #region Handles

        public static bool CloseHandle(IntPtr handle)
        {
            // A zero handle, the value every method starts with, is skipped, so a finally block
            // can call this even when OpenProcess or a token call never succeeded.
            if (handle == IntPtr.Zero) return false;
            try
            {
                return NativeCloseHandle(handle);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static uint WaitForSingleObject(IntPtr handle, uint milliseconds)
        {
            // Returns the native wait status unchanged; milliseconds is passed as is, so INFINITE
            // waits for ever.
            return NativeWaitForSingleObject(handle, milliseconds);
        }

        public static bool GetExitCodeProcess(IntPtr processHandle, ref uint exitCode)
        {
            uint code;
            var result = NativeGetExitCodeProcess(processHandle, out code);
            // exitCode is written only on success, so the caller's value survives a failed read.
            if (result) exitCode = code;
            return result;
        }

        #endregion

        #region Priorities

        /// <summary>
        /// Sets the CPU priority class of a process. False when the process is gone or access is denied.
        /// </summary>
        public static bool SetProcessPriority(uint processId, PriorityClass priority)
        {
            try
            {
                // GetProcessById throws for an unknown id and the setter throws when access is
                // denied; both cases end in the catch, and disposing the Process releases its
                // handle.
                using (var process = Process.GetProcessById((int)processId))
                {
                    // The cast relies on the matching numeric values, so High (0x80) becomes
                    // ProcessPriorityClass.High; a value outside that enum makes the setter throw,
                    // and the method returns false.
                    process.PriorityClass = (ProcessPriorityClass)priority;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the CPU priority class of a process; Normal when it cannot be read.
        /// </summary>
        public static PriorityClass GetProcessPriority(uint processId)
        {
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                {
                    // Same-value cast in the other direction.
                    return (PriorityClass)process.PriorityClass;
                }
            }
            catch (Exception)
            {
                // Normal also stands for "could not read", so a caller cannot tell a failed read
                // from a process at normal priority.
                return PriorityClass.Normal;
            }
        }

        /// <summary>
        /// Sets the IO priority hint of a process.
        /// </summary>
        public static bool SetProcessIoPriority(uint processId, ProcessIoPriority priority)
        {
            var hProcess = IntPtr.Zero;
            try
            {
                // PROCESS_SET_INFORMATION is the right the set call needs; a zero handle (no such
                // process, or access refused) gives false.
                hProcess = OpenProcess(PROCESS_SET_INFORMATION, false, processId);
                if (hProcess == IntPtr.Zero) return false;
                var value = (int)priority;
                // value has to be a variable because the native call takes it by ref; sizeof(int)
                // tells the call that four bytes are passed, and any nonzero status is reported as
                // false.
                return NtSetInformationProcess(hProcess, ProcessIoPriorityInformationClass, ref value, sizeof(int)) == 0;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                CloseHandle(hProcess);
            }
        }

        /// <summary>
        /// Gets the IO priority hint of a process; Normal when it cannot be read.
        /// </summary>
        public static ProcessIoPriority GetProcessIoPriority(uint processId)
        {
            var hProcess = IntPtr.Zero;
            try
            {
                hProcess = OpenProcess(PROCESS_QUERY_INFORMATION, false, processId);
                if (hProcess == IntPtr.Zero) return ProcessIoPriority.Normal;
                // value is preset to Normal, and any nonzero status also returns Normal, so a
                // failed query never yields an unset value.
                var value = (int)ProcessIoPriority.Normal;
                int length;
                return NtQueryInformationProcess(hProcess, ProcessIoPriorityInformationClass, ref value, sizeof(int), out length) == 0
                    ? (ProcessIoPriority)value
                    : ProcessIoPriority.Normal;
            }
            catch (Exception)
            {
                return ProcessIoPriority.Normal;
            }
            finally
            {
                CloseHandle(hProcess);
            }
        }

        #endregion

        #region Working set

        /// <summary>
        /// Reads the working set limits and the QUOTA_LIMITS_HARDWS_* flags of a process.
        /// </summary>
        public static bool GetProcessWorkingSet(int processId, out int minimumWorkingSetSize, out int maximumWorkingSetSize, out uint flags)
        {
            minimumWorkingSetSize = 0;
            maximumWorkingSetSize = 0;
            flags = 0;
            var hProcess = IntPtr.Zero;
            try
            {
                hProcess = OpenProcess(PROCESS_QUERY_INFORMATION, false, (uint)processId);
                if (hProcess == IntPtr.Zero) return false;
                UIntPtr min, max;
                if (!GetProcessWorkingSetSizeEx(hProcess, out min, out max, out flags)) return false;
                // Sizes are clamped to int.MaxValue; for example, a 3 GB maximum (3221225472
                // bytes) comes back as 2147483647.
                minimumWorkingSetSize = (int)Math.Min(min.ToUInt64(), int.MaxValue);
                maximumWorkingSetSize = (int)Math.Min(max.ToUInt64(), int.MaxValue);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                CloseHandle(hProcess);
            }
        }

        /// <summary>
        /// Removes as many pages as possible from the working set of a process.
        /// </summary>
        public static bool EmptyProcessWorkingSetById(uint processId)
        {
            var hProcess = IntPtr.Zero;
            try
            {
                // PROCESS_SET_QUOTA is the right needed to trim the working set;
                // PROCESS_QUERY_INFORMATION is requested with it.
                hProcess = OpenProcess(PROCESS_QUERY_INFORMATION | PROCESS_SET_QUOTA, false, processId);
                if (hProcess == IntPtr.Zero) return false;
                // SetProcessWorkingSetSize with both sizes set to -1 also asks Windows to remove
                // as many pages as it can; because of ||, it runs only when EmptyWorkingSet
                // returns false.
                return EmptyWorkingSet(hProcess) || SetProcessWorkingSetSize(hProcess, new IntPtr(-1), new IntPtr(-1));
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                CloseHandle(hProcess);
            }
        }

        #endregion

        /// <summary>
        /// Full path of the image of a process; empty when it cannot be read.
        /// </summary>
        public static string GetProcessFileName(uint processId)
        {
            var hProcess = IntPtr.Zero;
            try
            {
                // The limited query right is enough for QueryFullProcessImageName.
                hProcess = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
                if (hProcess != IntPtr.Zero)
                {
                    // size enters as the buffer capacity in characters and comes back as the path
                    // length; a path longer than 1024 characters makes the call fail, and the
                    // managed lookup below is tried instead.
                    var size = 1024;
                    var buffer = new StringBuilder(size);
                    if (QueryFullProcessImageName(hProcess, 0, buffer, ref size)) return buffer.ToString();
                }
            }
            catch (Exception)
            {
                // falls back to the managed module list below
            }
            finally
            {
                CloseHandle(hProcess);
            }

            // Second attempt when the handle could not be opened or the native call failed: the
            // file name of the Process main module, with any exception giving an empty string.
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                {
                    return process.MainModule?.FileName ?? string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #region Tokens and process creation

        /// <summary>
        /// Gets a primary token of the user logged on in a session. The caller closes it.
        /// </summary>
        public static bool GetRemoteUserToken(uint sessionId, ref IntPtr userToken)
        {
            // The token starts at zero so finally can always pass it to CloseHandle, whether or
            // not WTSQueryUserToken succeeded.
            IntPtr impersonationToken = IntPtr.Zero;
            try
            {
                // Without a token for that session the method returns false and userToken is left
                // as passed in.
                if (!WTSQueryUserToken(sessionId, out impersonationToken)) return false;
                IntPtr primaryToken;
                // CreateProcessAsUser needs a primary token, so TokenPrimary is requested together
                // with the SecurityImpersonation level.
                if (!DuplicateTokenEx(impersonationToken, TOKEN_ALL_ACCESS, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken)) return false;
                // Only the duplicate reaches the caller, who owns it; the token from
                // WTSQueryUserToken is closed in finally.
                userToken = primaryToken;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                CloseHandle(impersonationToken);
            }
        }

        /// <summary>
        /// Starts a command line as the user of a session, with the user's environment, on the
        /// interactive desktop. With wait, waits up to timeout ms (-1 for ever) for it to exit.
        /// </summary>
        public static bool CreateProcessAsUserInRemoteSession(uint sessionId, string commandLine, PriorityClass priority, ref ProcessInformation processInformation, bool hidden, bool wait, int timeout)
        {
            IntPtr userToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                // The user token is closed in finally on every path, so it never outlives this
                // call.
                if (!GetRemoteUserToken(sessionId, ref userToken)) return false;
                // Builds the user's own environment block, without the caller's variables;
                // CREATE_UNICODE_ENVIRONMENT below matches the Unicode block this builds.
                CreateEnvironmentBlock(out environment, userToken, false);

                // winsta0\default is the interactive desktop, so a visible window appears on the
                // user's screen; STARTF_USESHOWWINDOW makes Windows apply wShowWindow.
                var startupInfo = new StartupInfo
                {
                    cb = Marshal.SizeOf(typeof(StartupInfo)),
                    lpDesktop = @"winsta0\default",
                    dwFlags = STARTF_USESHOWWINDOW,
                    wShowWindow = hidden ? SW_HIDE : SW_SHOW
                };
                // The priority class bits go straight into the creation flags: High gives 0x80 |
                // 0x400 | 0x10 = 0x490 when visible, and 0x80 | 0x400 | 0x08000000 = 0x08000480
                // when hidden.
                var flags = (uint)priority | CREATE_UNICODE_ENVIRONMENT | (hidden ? CREATE_NO_WINDOW : CREATE_NEW_CONSOLE);

                ProcessInformation pi;
                // The command line is passed in a StringBuilder because CreateProcessAsUser may
                // write into that buffer; with a null application name, the first token of the
                // command line names the program.
                if (!CreateProcessAsUser(userToken, null, new StringBuilder(commandLine), IntPtr.Zero, IntPtr.Zero, false, flags, environment, null, ref startupInfo, out pi))
                    return false;

                // The caller's ProcessInformation is replaced only on success; the caller then
                // owns both handles, which this method never closes, even after waiting.
                processInformation = pi;
                // A negative timeout waits for ever; the wait result is ignored, so true means the
                // process started, not that it has ended.
                if (wait) NativeWaitForSingleObject(pi.hProcess, timeout < 0 ? INFINITE : (uint)timeout);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Only the environment block and the user token are freed here.
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                CloseHandle(userToken);
            }
        }

        /// <summary>
        /// Starts a visible, high priority process as the user of a session, without waiting.
        /// </summary>
        public static bool CreateVisibleHighPriorityProcessAsUserInRemoteSession(uint sessionId, string commandLine, ref ProcessInformation processInformation)
        {
            // Fixed arguments: High priority, a visible window and no wait, so the timeout of 0 is
            // never used.
            return CreateProcessAsUserInRemoteSession(sessionId, commandLine, PriorityClass.High, ref processInformation, false, false, 0);
        }

        /// <summary>
        /// Starts an application under a service account (such as NT AUTHORITY\LOCAL SERVICE)
        /// given by name; LocalSystem runs it under the calling service's own account.
        /// </summary>
        public static bool CreateProcessAs(string applicationPath, string arguments, string accountName, ref ProcessInformation processInformation)
        {
            // A null or empty account name returns false at once.
            if (string.IsNullOrEmpty(accountName)) return false;
            IntPtr token = IntPtr.Zero;
            try
            {
                // The path is quoted so spaces in it survive: C:\Program Files\App\app.exe with -x
                // becomes "C:\Program Files\App\app.exe" -x.
                var commandLine = new StringBuilder("\"" + applicationPath + "\" " + arguments);
                var startupInfo = new StartupInfo { cb = Marshal.SizeOf(typeof(StartupInfo)) };
                ProcessInformation pi;

                // The LocalSystem account name is obtained by translating its well-known SID, so
                // the comparison below matches the name Windows itself reports for that account.
                var systemName = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null)
                    .Translate(typeof(System.Security.Principal.NTAccount)).Value;
                if (string.Equals(accountName, systemName, StringComparison.OrdinalIgnoreCase))
                {
                    // For LocalSystem no logon is made: CreateProcess runs the program under the
                    // caller's own token with no window, and token stays zero.
                    if (!CreateProcess(applicationPath, commandLine, IntPtr.Zero, IntPtr.Zero, false, CREATE_NO_WINDOW, IntPtr.Zero, null, ref startupInfo, out pi)) return false;
                }
                else
                {
                    // "NT AUTHORITY\LOCAL SERVICE" splits into the domain "NT AUTHORITY" and the
                    // user "LOCAL SERVICE"; a name without a backslash gets a null domain.
                    var parts = accountName.Split('\\');
                    var domain = parts.Length > 1 ? parts[0] : null;
                    var user = parts[parts.Length - 1];
                    // A service-type logon is attempted with a null password; if Windows refuses
                    // it, the method returns false.
                    if (!LogonUser(user, domain, null, LOGON32_LOGON_SERVICE, LOGON32_PROVIDER_DEFAULT, out token)) return false;
                    if (!CreateProcessAsUser(token, applicationPath, commandLine, IntPtr.Zero, IntPtr.Zero, false, CREATE_NO_WINDOW, IntPtr.Zero, null, ref startupInfo, out pi)) return false;
                }

                // As in the session method, the caller receives both process handles and must
                // close them; only the logon token is closed here.
                processInformation = pi;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                CloseHandle(token);
            }
        }

        #endregion
    }
}
