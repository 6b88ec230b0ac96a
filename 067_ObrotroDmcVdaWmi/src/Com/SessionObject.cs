using System;
using System.Runtime.InteropServices;

namespace Obrotro.Dmc.Vda.Com
{
    // The per-session COM server (class {7208BD48-B348-4A35-B870-EAD2CDF1670B}, bound by
    // SessionUtils through a session moniker) is not part of these sources; these are its members
    // as the WMI classes call them. Its interface id is not in the sources either: the Guid below
    // is a value of this project's own.

    [ComImport, Guid("8E2483A1-E192-465D-90C5-8D010E9B563E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISessionObject
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetRAConnectionString();

        int TerminateWindow(IntPtr windowHandle);

        int EndProcess(int processId);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)]
        ApplicationData[] GetApplicationData();

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
        byte[] GetApplicationIcon(IntPtr windowHandle);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)]
        ProcessData[] GetProcessData(uint sessionId);
    }

    /// <summary>
    /// Kind of a session's window or application. Its names live in the session server; values
    /// are passed on as they come.
    /// </summary>
    public enum ApplicationType
    {
    }

    /// <summary>One top-level window of a session.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ApplicationData
    {
        public IntPtr windowHandle;
        [MarshalAs(UnmanagedType.BStr)]
        public string title;
        [MarshalAs(UnmanagedType.VariantBool)]
        public bool status;
        public ApplicationType type;
    }

    /// <summary>One process of a session.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProcessData
    {
        public int ProcessId;
        public int SessionId;
        [MarshalAs(UnmanagedType.BStr)]
        public string ProcessName;
        [MarshalAs(UnmanagedType.BStr)]
        public string UserName;
    }
}
