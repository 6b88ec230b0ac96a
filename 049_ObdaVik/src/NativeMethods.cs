/*
 * Declares the Win32 structures, enums and functions for three tasks: reading which session a
 * named-pipe client runs in, duplicating a token and starting a process with it in another
 * session, and getting a short path. Every function sets the last Win32 error, so callers can read
 * Marshal.GetLastWin32Error after a false or zero return. Handles returned as IntPtr are not
 * wrapped in a SafeHandle and have to be released with CloseHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace ObdaVik
{
    /// <summary>
    /// Win32 calls used by the pipe server (client session id), ProcessService (launch in a user session)
    /// and UpdateService (short log path).
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Length has to be set to the structure's size before the structure is passed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public int Length;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        /// <summary>
        /// Unicode marshaling matches the wide form that CreateProcessAsUser is declared with; cb
        /// has to hold the structure's size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            /// <summary>
            /// Names the window station and desktop the new process starts on.
            /// </summary>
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

        public enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation
        }

        public enum TOKEN_TYPE
        {
            /// <summary>
            /// CreateProcessAsUser needs a primary token, and DuplicateTokenEx receives this value
            /// cast to int.
            /// </summary>
            TokenPrimary = 1,
            TokenImpersonation
        }

        public enum TOKEN_INFORMATION_CLASS
        {
            /// <summary>
            /// Only the session-id class is declared; SetTokenInformation with it takes a uint and
            /// a length of 4 bytes.
            /// </summary>
            TokenSessionId = 12
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetNamedPipeClientSessionId(SafePipeHandle pipe, out uint clientSessionId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Returns the characters copied without the terminator, the required size when the buffer
        /// is too small, and 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufferSize);

        /// <summary>
        /// impersonationLevel and tokenType take the values of the two enums above as int.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, ref SECURITY_ATTRIBUTES tokenAttributes,
            int impersonationLevel, int tokenType, ref IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool SetTokenInformation(IntPtr token, TOKEN_INFORMATION_CLASS tokenInformationClass, ref uint tokenInformation,
            uint tokenInformationLength);

        /// <summary>
        /// On success, the caller owns hProcess and hThread in processInformation and has to close
        /// both.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            ref SECURITY_ATTRIBUTES processAttributes, ref SECURITY_ATTRIBUTES threadAttributes, bool inheritHandles,
            int creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo,
            out PROCESS_INFORMATION processInformation);
    }
}
