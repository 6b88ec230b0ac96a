using System;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt
{
    /// <summary>
    /// PROCESS_INFORMATION filled by the CreateProcess* calls. The caller closes both handles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProcessInformation
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }
}
