using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace JalvaRa.Interop.Windows
{
    /// <summary>
    /// Registry key handle returned by the raw Advapi32 calls; closed with RegCloseKey.
    /// </summary>
    public class RegHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public RegHandle() : base(true) { }

        protected override bool ReleaseHandle()
        {
            return Advapi32.RegCloseKey(handle) == 0;
        }
    }

    public static class Advapi32
    {
        [DllImport("advapi32.dll")]
        public static extern Int32 RegOpenCurrentUser(int samDesired, out RegHandle phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 RegOpenKeyExW(RegHandle hKey, string lpSubKey, int ulOptions, int samDesired, out RegHandle phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 RegQueryValueExW(RegHandle hKey, string lpValueName, int[] lpReserved, ref Int32 lpType, byte[] lpData, ref Int32 lpcbData);

        [DllImport("advapi32.dll")]
        public static extern Int32 RegCloseKey(IntPtr hKey);
    }
}
