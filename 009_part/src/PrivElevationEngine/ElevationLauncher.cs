/*
 * Starts a process in the interactive session under a user token supplied by the caller, using
 * CreateProcessAsUser. LaunchAsUser fills a STARTUPINFO for the interactive desktop, runs the
 * command line, and closes the process and thread handles it gets back. It does not wait for the
 * process, and it does not close the token, which stays the caller's to close.
 */
using System;
using System.Runtime.InteropServices;

namespace Wem.PrivElevationEngine
{
    /// <summary>
    /// Starts the consent binary in the session of the requesting user.
    /// </summary>
    public static class ElevationLauncher
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Runs the command line with the user's token on the user's desktop; false when there is
        /// no token or the process does not start.
        /// </summary>
        public static bool LaunchAsUser(string userSid, string domainName, string userName, string groupSid, string commandLine, string launchParameters, IntPtr hToken)
        {
            // With no token there is nothing to start the process under, so it returns false
            // before any native call.
            if (hToken == IntPtr.Zero)
            {
                return false;
            }

            STARTUPINFO startupInfo = new STARTUPINFO();
            // cb must hold the structure's size for CreateProcessAsUser to accept the STARTUPINFO.
            startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            // Window station winsta0 with its default desktop is the interactive one, so the new
            // process's windows appear to the logged-on user.
            startupInfo.lpDesktop = @"winsta0\default";

            PROCESS_INFORMATION processInfo;
            // 0x00000400 = CREATE_UNICODE_ENVIRONMENT
            if (!CreateProcessAsUser(hToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, 0x00000400, IntPtr.Zero, null, ref startupInfo, out processInfo))
            {
                return false;
            }

            // The process keeps running after its handles are closed. Closing them here stops both
            // handles from leaking, since nothing else receives them.
            CloseHandle(processInfo.hThread);
            CloseHandle(processInfo.hProcess);
            return true;
        }
    }
}
