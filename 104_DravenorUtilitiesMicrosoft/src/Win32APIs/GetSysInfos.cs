using System;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs
{
    /// <summary>
    /// Operating system platform queries.
    /// </summary>
    public static class GetSysInfos
    {
        /// <summary>
        /// Bitness of the operating system.
        /// </summary>
        public enum Platform
        {
            Unknown,
            W32,
            W64
        }

        /// <summary>
        /// True on a 64-bit operating system, whatever the bitness of the calling process.
        /// </summary>
        public static bool isX64()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static Platform GetPlatform()
        {
            try
            {
                return isX64() ? Platform.W64 : Platform.W32;
            }
            catch (Exception)
            {
                return Platform.Unknown;
            }
        }
    }
}
