using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Dravenor.Utilities.GroupPoliciesWatcher
{
    /// <summary>
    /// Policy-refresh notification API of userenv.dll. bMachine true registers for machine policy,
    /// false for user policy.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("userenv.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool RegisterGPNotification(SafeWaitHandle hEvent, [MarshalAs(UnmanagedType.Bool)] bool bMachine);

        [DllImport("userenv.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool UnregisterGPNotification(SafeWaitHandle hEvent);
    }
}
