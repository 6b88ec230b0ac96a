using System;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs
{
    /// <summary>Virtual drives: a drive letter standing for a local folder (as subst does).</summary>
    public static class VolumeUtils
    {
        private const int DDD_REMOVE_DEFINITION = 0x2;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DefineDosDevice(int flags, string deviceName, string targetPath);

        /// <summary>Maps driveLetter ("H:") to the folder target.</summary>
        public static bool MapVirtualDrive(string target, string driveLetter)
        {
            return DefineDosDevice(0, driveLetter, target);
        }

        public static bool UnMapVirtualDrive(string driveLetter)
        {
            return DefineDosDevice(DDD_REMOVE_DEFINITION, driveLetter, null);
        }
    }
}
