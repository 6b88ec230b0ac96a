/*
 * The sequential layouts match the native field order the Win32 call reads, so fields must not be
 * reordered, added or removed; bool fields marshal as a four-byte BOOL by default.
 */
using System;
using System.Runtime.InteropServices;

namespace GfxStatusIndicator
{
    // Win32 structures that LaunchProcessAsCurrentUser passes to CreateProcessAsUser (ANSI form, as
    // its import declares no CharSet).

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// Holds the structure's size in bytes, as the API requires.
        /// </summary>
        public uint nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct STARTUPINFO
    {
        /// <summary>
        /// Holds the structure's size in bytes, for example Marshal.SizeOf of STARTUPINFO.
        /// </summary>
        public uint cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;
        public uint dwYSize;
        public uint dwXCountChars;
        public uint dwYCountChars;
        public uint dwFillAttribute;
        public uint dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PROCESS_INFORMATION
    {
        /// <summary>
        /// Handles returned by the call, which the receiver must close.
        /// </summary>
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }
}
