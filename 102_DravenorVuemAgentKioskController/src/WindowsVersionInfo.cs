/*
 * Builds a display string for the running Windows version from Environment.OSVersion. GetOsInfo
 * maps the platform and major/minor numbers to a name. When a name is found, it adds the service
 * pack and a bit count from GetOsBits. Versions it does not list produce an empty string.
 */
using System;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public static class WindowsVersionInfo
    {
        public static string GetOsInfo()
        {
            var osInfo = Environment.OSVersion;
            var osVersion = osInfo.Version;
            var osName = string.Empty;

            if (osInfo.Platform == PlatformID.Win32Windows)
            {
                // On the Win32Windows platform, only minor versions 0, 10 and 90 are named.
                switch (osVersion.Minor)
                {
                    case 0:
                        {
                            osName = "Windows 95";
                        }

                        break;
                    case 10:
                        {
                            osName = osVersion.Revision.ToString() == "2222A" ? "Windows 98 Second Edition" : "Windows 98";
                        }

                        break;
                    case 90:
                        {
                            osName = "Windows Me";
                        }

                        break;
                }
            }

            if (osInfo.Platform == PlatformID.Win32NT)
            {
                switch (osVersion.Major)
                {
                    // Any major version 3 is reported as NT 3.51.
                    case 3:
                        {
                            osName = "Windows NT 3.51";
                        }

                        break;
                    case 4:
                        {
                            osName = "Windows NT 4.0";
                        }

                        break;
                    case 5:
                        {
                            // Minor 0 gives 2000; any other minor under major 5 gives XP.
                            osName = osVersion.Minor == 0 ? "Windows 2000" : "Windows XP";
                        }

                        break;
                    case 6:
                        {
                            // Minors above 3 under major 6 leave the name empty.
                            if (osVersion.Minor == 0)
                            {
                                osName = "Windows Vista";
                            }
                            else if (osVersion.Minor == 1)
                            {
                                osName = "Windows 7";
                            }
                            else if (osVersion.Minor == 2)
                            {
                                osName = "Windows 8";
                            }
                            else if (osVersion.Minor == 3)
                            {
                                osName = "Windows 8.1";
                            }
                        }

                        break;
                    case 10:
                        {
                            {
                                // Only 10.0 is named; any other minor under major 10 leaves the
                                // name empty.
                                if (osVersion.Minor == 0)
                                {
                                    osName = "Windows 10";
                                }
                            }
                        }

                        break;
                }
            }

            if (osName != string.Empty)
            {
                // Example: 6.1 with "Service Pack 1" and a 64 bit count gives "  Windows 7 Service
                // Pack 1, 64  )".
                osName = "  " + osName;

                // Without a service pack, the string goes straight to the bit count.
                if (osInfo.ServicePack != string.Empty)
                {
                    osName += " " + osInfo.ServicePack;
                }

                osName += ", " + GetOsBits() + "  )";
            }

            return osName;
        }

        /// <summary>
        /// Reads PROCESSOR_ARCHITEW6432, which Windows sets for a 32-bit process running on 64-bit
        /// Windows.
        /// </summary>
        private static int GetOsBits()
        {
            var str = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");

            if (!string.IsNullOrEmpty(str))
            {
                // A case-insensitive compare of the first three characters: "x86" gives 32, any
                // other non-empty value gives 64.
                if (String.Compare(str, 0, "x86", 0, 3, true) == 0)
                {
                    return 32;
                }

                return 64;
            }
            // If the variable is unset or empty, the result is 32.
            return 32;
        }

    }
}
