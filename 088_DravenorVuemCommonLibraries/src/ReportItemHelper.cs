/*
 * Turns raw measurements into small integer bucket codes and exposes lookup tables that map those
 * codes to short label strings. Each Get method walks its thresholds from lowest to highest and
 * returns the first bucket whose test passes. A value on a boundary therefore lands in the higher
 * bucket wherever the test is a strict less-than. The codes each method can return fall within the
 * keys of a dictionary of the same size. The dictionaries are built once, when the type is
 * initialized, and the properties hand out those same instances.
 */
using System;
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Provides family strings and categories for report values
    /// </summary>
    public static class ReportItemHelper
    {
        /// <summary>
        /// Keys 0 to 2. A lookup through the indexer with any other int throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, string> _familyGlobalExecution =
            new Dictionary<int, string>()
            {
                {0, "lt200ms"},
                {1, "lt400ms"},
                {2, "gte400ms"},
            };

        private static readonly Dictionary<int, string> _familyDiskQueueLength =
            new Dictionary<int, string>()
            {
                {0, "lt1ms"},
                {1, "lt2ms"},
                {2, "gt2ms"},
            };

        private static readonly Dictionary<int, string> _familyCpuUsage =
            new Dictionary<int, string>()
            {
                {0, "lt10p"},
                {1, "lt25p"},
                {2, "lt50p"},
                {3, "gt50p"},
            };

        private static readonly Dictionary<int, string> _familyFreeMemory =
            new Dictionary<int, string>()
            {
                { 0, "lt100mb" },
                { 1, "lt500mb" },
                { 2, "lt1gb" },
                { 3, "gt1gb" },
            };

        /// <summary>
        /// Seven entries, keys 0 to 6, the full range GetLoginCategory can return.
        /// </summary>
        private static readonly Dictionary<int, string> _familyLogintimes =
            new Dictionary<int, string>()
            {
                { 0, "lt10s" },
                { 1, "lt20s" },
                { 2, "lt30s" },
                { 3, "lt45s" },
                { 4, "lt1m" },
                { 5, "lt75s" },
                { 6, "gt75s" },
            };

        private static readonly Dictionary<int, string> _familyBootTimes =
            new Dictionary<int, string>()
            {
                { 0, "lt20s" },
                { 1, "lt40s" },
                { 2, "lt60s" },
                { 3, "lt80s" },
                { 4, "lt100s" },
                { 5, "lt120s" },
                { 6, "gt120s" },
            };

        /// <summary>
        /// Keys 0 to 12. Key 0 is the code GetDeviceOsFamily returns when no prefix matches.
        /// </summary>
        private static readonly Dictionary<int, string> _familyDeviceTypes =
            new Dictionary<int, string>()
            {
                { 0, "unknown" },
                { 1, "windows-phone" },
                { 2, "ipad" },
                { 3, "iphone" },
                { 4, "ipod" },
                { 5, "android" },
                { 6, "blackberry-phone" },
                { 7, "blackberry-playbook" },
                { 8, "blackberry-tablet" },
                { 9, "psp-portable" },
                { 10, "nintendo-wii" },
                { 11, "kindle-tablet" },
                { 12, "galaxy-tablet" }
            };

        /// <summary>
        /// Returns the same static instance on every call, so adding or removing entries through it
        /// changes the table for every caller in the process.
        /// </summary>
        public static Dictionary<int, string> CpuUsageFamilies
        {
            get { return _familyCpuUsage; }
        }

        public static Dictionary<int, string> FreeMemoryFamilies
        {
            get { return _familyFreeMemory; }
        }

        public static Dictionary<int, string> DiskQueueLengthFamilies
        {
            get { return _familyDiskQueueLength; }
        }

        public static Dictionary<int, string> GlobalExecutionFamilies
        {
            get { return _familyGlobalExecution; }
        }

        public static Dictionary<int, string> LoginTimeFamilies
        {
            get { return _familyGlobalExecution; }
        }
        public static Dictionary<int, string> LoginTimesFamilies
        {
            get { return _familyLogintimes; }
        }

        public static Dictionary<int, string> BootTimesFamilies
        {
            get { return _familyBootTimes; }
        }

        public static Dictionary<int, string> DeviceTypesFamilies
        {
            get { return _familyDeviceTypes; }
        }

        /// <summary>
        /// Lower bounds are inclusive: 9.99 gives 0, 10 gives 1, 25 gives 2 and 50 gives 3. A
        /// negative value gives 0. NaN fails every comparison and gives 3.
        /// </summary>
        public static int GetCpuUsageFamily(float cpuUsage)
        {
            if (cpuUsage < 10)
                return 0;
            if (cpuUsage < 25)
                return 1;
            if (cpuUsage < 50)
                return 2;

            return 3;
        }

        /// <summary>
        /// Same strict less-than chain as the CPU method: 99 gives 0, 100 gives 1, 999 gives 2 and
        /// 1000 gives 3.
        /// </summary>
        public static int GetFreeMoryFamily(float freeMemory)
        {
            if (freeMemory < 100)
                return 0;
            if (freeMemory < 500)
                return 1;
            if (freeMemory < 1000)
                return 2;

            return 3;
        }

        /// <summary>
        /// The tests use less-than-or-equal, so a boundary stays in the lower bucket. For example,
        /// 1.0 gives 0, 1.5 and 2.0 give 1, and 2.01 gives 2. NaN gives 2.
        /// </summary>
        public static int GetDiskQueueLengthFamily(float diskQueueLength)
        {
            if (diskQueueLength <= 1)
                return 0;
            if (diskQueueLength <= 2)
                return 1;

            return 2;
        }

        /// <summary>
        /// Also inclusive of each upper bound: 200 gives 0, 201 and 400 give 1, and 401 gives 2.
        /// </summary>
        public static int GetGlobalExecutionFamily(long globalExecution)
        {
            if (globalExecution <= 200)
                return 0;
            if (globalExecution <= 400)
                return 1;

            return 2;
        }

        /// <summary>
        /// Three buckets with strict bounds: 19 gives 0, 20 gives 1, 39 gives 1 and 40 or more
        /// gives 2.
        /// </summary>
        public static int GetLoginTimeFamily(long loginDuration)
        {
            if (loginDuration < 20L)
                return 0;
            if (loginDuration < 40L)
                return 1;

            return 2;
        }

        /// <summary>
        /// Seven buckets with strict bounds. For example, 45 and 59 both give 4, 60 gives 5, 74
        /// gives 5 and 75 gives 6.
        /// </summary>
        public static int GetLoginCategory(long loginDuration)
        {
            if (loginDuration < 10L)
                return 0;
            if (loginDuration < 20L)
                return 1;
            if (loginDuration < 30L)
                return 2;
            if (loginDuration < 45L)
                return 3;
            if (loginDuration < 60L)
                return 4;
            if (loginDuration < 75L)
                return 5;

            return 6;
        }

        /// <summary>
        /// Steps of 20 with strict bounds. For example, 119 gives 5 and 120 or more gives 6.
        /// </summary>
        public static int GetBootCategory(long bootDuration)
        {
            if (bootDuration < 20L)
                return 0;
            if (bootDuration < 40L)
                return 1;
            if (bootDuration < 60L)
                return 2;
            if (bootDuration < 80L)
                return 3;
            if (bootDuration < 100L)
                return 4;
            if (bootDuration < 120L)
                return 5;

            return 6;
        }

        /// <summary>
        /// Matches osInfos by case-insensitive prefix in the order written and returns the first
        /// hit, so a string matching two prefixes gets the earlier code. For example, "Android 10"
        /// returns 5, "IPAD" returns 2, and anything unmatched returns 0. osInfos must not be null,
        /// because StartsWith is called on it directly.
        /// </summary>
        public static int GetDeviceOsFamily(string osInfos)
        {
            // Windows Phone
            if (osInfos.StartsWith("windows-phone", StringComparison.InvariantCultureIgnoreCase))
            {
                return 1;
            }

            // Ipad
            if (osInfos.StartsWith("ipad", StringComparison.InvariantCultureIgnoreCase))
            {
                return 2;
            }

            // Iphone
            if (osInfos.StartsWith("iphone", StringComparison.InvariantCultureIgnoreCase))
            {
                return 3;
            }

            // Android
            if (osInfos.StartsWith("android", StringComparison.InvariantCultureIgnoreCase))
            {
                return 5;
            }

            // Ipod
            if (osInfos.StartsWith("ipod", StringComparison.InvariantCultureIgnoreCase))
            {
                return 4;
            }

            // Kindle
            if (osInfos.StartsWith("kindle-tablet", StringComparison.InvariantCultureIgnoreCase))
            {
                return 11;
            }

            // BlackBerry Phone
            if (osInfos.StartsWith("BlackBerry", StringComparison.InvariantCultureIgnoreCase))
            {
                return 6;
            }

            // BlackBerry PlayBook
            if (osInfos.StartsWith("PlayBookTablet", StringComparison.InvariantCultureIgnoreCase))
            {
                return 8;
            }

            // BlackBerry Tablet
            if (osInfos.StartsWith("SymbianOS", StringComparison.InvariantCultureIgnoreCase))
            {
                return 7;
            }

            // PSP Portable
            if (osInfos.StartsWith("PlayStationPortable", StringComparison.InvariantCultureIgnoreCase))
            {
                return 10;
            }

            // Nintendo Wii
            if (osInfos.StartsWith("Nintendo Wii", StringComparison.InvariantCultureIgnoreCase))
            {
                return 9;
            }

            // Galaxy Tablet
            if (osInfos.StartsWith("GalaxyTablet", StringComparison.InvariantCultureIgnoreCase))
            {
                return 12;
            }

            return 0;
        }
    }
}
