using System;
using System.Management;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Utils
{
    /// <summary>
    /// Every check reads the version captured once, in the static constructor, from
    /// Environment.OSVersion.
    /// </summary>
    public static class VersionInfo
    {
        #region Variables

        private static readonly Version osVersion;

        #endregion

        /// <summary>
        /// Initialize the class
        /// </summary>
        static VersionInfo()
        {
            if (osVersion == null)
            {
                // On .NET Framework, without a manifest that declares support for the newer OS,
                // this version can report 6.2 on later Windows.
                osVersion = Environment.OSVersion.Version;
            }

            return;
        }

        /// <summary>
        /// Gets the operating system version
        /// </summary>
        /// <returns></returns>
        public static Version OSVersion()
        {
            return osVersion;
        }

        /// <summary>
        /// Evaluates if the OS is Windows 2K or greater
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindows2KOrGreater()
        {
            // Major version 5 is Windows 2000, XP and Server 2003, so any NT5-or-later system
            // passes.
            return osVersion.Major > 4;
        }

        /// <summary>
        /// Evaluates if the OS is Windows XP
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindowsXp()
        {
            // Minor 2 (Server 2003 and XP x64) also counts as XP here.
            return osVersion.Major == 5 && (osVersion.Minor >= 1);
        }

        /// <summary>
        /// Evaluates if the OS is Windows XP or greater
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindowsXpOrGreater()
        {
            return osVersion.Major > 5 || IsWindowsXp();
        }

        /// <summary>
        /// Evaluates if the OS is Windows Vista
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindowsVista()
        {
            return osVersion.Major == 6 && osVersion.Minor == 0;
        }

        /// <summary>
        /// Evaluates if the OS is Windows Vista or greater
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindowsVistaOrGreater()
        {
            return osVersion.Major >= 6;
        }

        /// <summary>
        /// Evaluates if the OS is Windows 7
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindows7()
        {
            return osVersion.Major == 6 && osVersion.Minor == 1;
        }

        /// <summary>
        /// Evaluates if the OS is Windows 7 or greater
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindows7OrGreater()
        {
            return osVersion.Major > 6 || (osVersion.Major == 6 && osVersion.Minor >= 1);
        }

        /// <summary>
        /// Evaluates if the OS is Windows 8
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindows8()
        {
            return osVersion.Major == 6 && osVersion.Minor == 2;
        }

        /// <summary>
        /// Evaluates if the OS is Windows 8 or greater
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindows8OrGreater()
        {
            return osVersion.Major > 6 || (osVersion.Major == 6 && osVersion.Minor >= 2);
        }

        /// <summary>
        /// Evaluates if the OS is Windows 8.1
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindows81()
        {
            return osVersion.Major == 6 && osVersion.Minor == 3;
        }

        /// <summary>
        /// Evaluates if the OS is Windows 8.1 or greater
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindows81OrGreater()
        {
            return osVersion.Major > 6 || (osVersion.Major == 6 && osVersion.Minor >= 3);
        }

        /// <summary>
        /// Evaluates if the OS is Windows 10 or greater
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindows10OrGreater()
        {
            // Major 10 covers Windows 10 and 11, because both report 10.0.
            return osVersion.Major > 10 || (osVersion.Major == 10 && osVersion.Minor >= 0);
        }

        /// <summary>
        /// Evaluates if the OS is Windows 11 or greater
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindows11()
        {
            // This check queries WMI on every call instead of using the cached version.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                try
                {
                    foreach (var os in searcher.Get())
                    {
                        var version = ((ManagementObject)os).GetPropertyValue("Version");
                        // Non-digit and non-dot characters are removed before matching, so
                        // "10.0.22000" contains "10.0.2" and counts as 11 or later, while Windows
                        // 10 builds below 20000 do not.
                        if (version != null && System.Text.RegularExpressions.Regex.Replace(version.ToString(), @"[^\d.]", string.Empty).ToLower().Contains("10.0.2"))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // A WMI failure is swallowed and the method returns false.
                return false;
            }
        }

        /// <summary>
        /// Evaluates if the platform ID is Win32NT
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWin32NtPlatform()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        /// <summary>
        /// Evaluates an operating system feature
        /// </summary>
        /// <returns>True if the feature is present</returns>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        private static extern bool IsOS(int feature);

        /// <summary>
        /// Evaluates if the operating system is a windows server OS
        /// </summary>
        /// <returns>True if success</returns>
        public static bool IsWindowsServer()
        {
            // OS_ANYSERVER is the shlwapi IsOS flag for any server edition; the function is
            // imported by ordinal 437.
            const int OS_ANYSERVER = 29;
            return IsOS(OS_ANYSERVER);
        }
    }
}
