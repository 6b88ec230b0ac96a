/*
 * Logs off, shuts down or restarts Windows through ExitWindowsEx. Before a shutdown or restart,
 * SeShutdownPrivilege is enabled in the process token. That takes three steps: open the current
 * process token, look up the privilege's LUID, then adjust the token with a one-entry privilege
 * list. A false result from any of these native calls stops the sequence and is returned as false.
 */
using System;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs
{
    /// <summary>Ends the session or shuts the computer down (ExitWindowsEx).</summary>
    public static class ExitWinUtils
    {
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const uint TOKEN_QUERY = 0x0008;
        private const uint SE_PRIVILEGE_ENABLED = 0x00000002;
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        public enum ExitWindows : uint
        {
            LogOff = 0x00,
            Shutdown = 0x01,
            Reboot = 0x02
        }

        [Flags]
        public enum ShutdownReason : uint
        {
            ShutdownReasonFlagPlanned = 0x80000000
        }

        /// <summary>
        /// Mirrors TOKEN_PRIVILEGES with exactly one entry. Pack = 1 puts Luid straight after the
        /// 4-byte count, at offset 4, and the LUID is read as one 64-bit value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokenPrivileges
        {
            public int PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(ExitWindows flags, ShutdownReason reason);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, int length, IntPtr previous, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Logs off, shuts down or restarts; the shutdown privilege is enabled first for the last
        /// two. False when Windows refuses.
        /// </summary>
        public static bool ExitWindowsWithAPI(ExitWindows action, ShutdownReason reason)
        {
            // LogOff needs no privilege. Any other action returns false before ExitWindowsEx is
            // called if the privilege cannot be enabled.
            if (action != ExitWindows.LogOff && !EnableShutdownPrivilege()) return false;
            return ExitWindowsEx(action, reason);
        }

        private static bool EnableShutdownPrivilege()
        {
            IntPtr token;
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token)) return false;
            try
            {
                var privileges = new TokenPrivileges { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
                // Because of the && order, the token is adjusted only after the lookup has written
                // the LUID into the struct.
                return LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, out privileges.Luid)
                       && AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
            }
            finally
            {
                // Runs on every path once the token is open, including when the lookup or the
                // adjustment fails.
                CloseHandle(token);
            }
        }
    }
}
