using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Utilities.Utils;

namespace Dravenor.Agents.Configuration.Settings

{
    /// <summary>
    /// Exposes all the system monitoring specific policy settings.
    /// </summary>
    public class SystemMonitoring : BaseSettings<Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting>
    {
        /// <summary>
        /// Volatile so a value set on one thread is seen by readers on other threads without a
        /// lock.
        /// </summary>
        private volatile bool _usageAndOptReportToggleEnabled;
        private const string BuiltInDelimiterWord = "|";
        private const string BuiltInDelimiterPath = "\\";
        /// <summary>
        /// Entries are joined by BuiltInDelimiterWord and BuiltInDelimiterPath and appended to any
        /// policy exclusions. The list is only used when the policy value is not blank.
        /// </summary>
        private readonly string[] _builtInExcludedProcesses =
        {
            // Explorer.exe already contains the processes located in %SystemRoos%
            // We basically exclude any well known Windows system directoies.
            $"explorer.exe{BuiltInDelimiterWord}{BuiltInDelimiterPath}System",
            $"explorer.exe{BuiltInDelimiterWord}{BuiltInDelimiterPath}Core",
            $"explorer.exe{BuiltInDelimiterWord}{BuiltInDelimiterPath}SysWOW64",

            // Browser Broker is only a sidekick process and it's causing too many shortlived processes to be monitored.
            $"taskhost.exe{BuiltInDelimiterWord}Browser_Broker.exe",
            $"Browser_Broker.exe{BuiltInDelimiterWord}Browser_Broker.exe",
            $"Browser_Broker.exe{BuiltInDelimiterWord}Microsoft.Exchange.*",

            // These are triggering false positives in our security software test environment
            $"taskhost.exe{BuiltInDelimiterWord}igfxpers.exe",
            $"taskhost.exe{BuiltInDelimiterWord}rdpclip.exe",
            $"taskhost.exe{BuiltInDelimiterWord}ctfmon.exe",
         
            // Additional helper processes to exclude from process monitoring.
            // Some containers are spawning a lot of processes but none are related to user experience.
            "ulcontainer.exe",
            $"ulcontainer.exe{BuiltInDelimiterWord}cmd.exe",
            $"ulcontainer.exe{BuiltInDelimiterWord}conhost.exe",
            $"ulcontainer.exe{BuiltInDelimiterWord}explorer.exe",
            $"FC_Container.exe{BuiltInDelimiterWord}*"
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public SystemMonitoring()
        {
        }

        /// <summary>
        /// Checks if SystemMonitoring is enabled or disabled
        /// </summary>
        public bool SystemMonitoringEnabled => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.SystemMonitoringEnabled)]);

        /// <summary>
        /// Checks if GlobalSystemMonitoring is enabled or disabled.
        /// </summary>
        public bool GlobalSystemMonitoringEnabled => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.GlobalSystemMonitoringEnabled)]);

        /// <summary>
        /// Checks if process monitoring is enabled or disabled.
        /// </summary>
        public bool ProcessActivityMonitoringEnabled => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.ProcessActivityMonitoringEnabled)]);

        /// <summary>
        /// Checks if user experience monitoring is enabled or disabled.
        /// </summary>
        public bool UserExperienceMonitoringEnabled => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.UserExperienceMonitoringEnabled)]);

        /// <summary>
        /// Gets the number of how many days to keep the activity data stored in the local database.
        /// </summary>
        public int LocalDatabaseRetentionPeriod
        {
            get
            {
                string value = this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.LocalDatabaseRetentionPeriod)];

                // A missing or empty policy value means a retention of 7 days. Any other value
                // must parse as an int, or a FormatException is thrown.
                if (string.IsNullOrEmpty(value))
                    return 7;
                else
                    return int.Parse(value);
            }
        }

        /// <summary>
        /// Gets the number of how many hours to wait before trying to upload the activity data to the server.
        /// </summary>
        public int LocalDataUploadFrequency
        {
            get
            {
                string value = this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.LocalDataUploadFrequency)];

                // A missing or empty policy value means an upload every 4 hours. A non-numeric
                // value throws FormatException.
                if (string.IsNullOrEmpty(value))
                    return 4;
                else
                    return int.Parse(value);
            }
        }

        /// <summary>
        /// Gets the list of exclusions for process activity monitoring.
        /// </summary>
        public List<string> ExcludedProcessesFromApplicationReports
        {
            get
            {
                try
                {
                    string value = this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.ExcludedProcesses)];

                    // With no policy exclusions the result is null, not the built-in list. Callers
                    // must handle null.
                    if (string.IsNullOrWhiteSpace(value))
                        return null;

                    List<string> listOfExcludedProcesses = new List<string>();
                    // Splitting on ';' keeps empty entries. For example, "a.exe;;b.exe" gives
                    // "a.exe", "", "b.exe".
                    listOfExcludedProcesses.AddRange(value.Split(';'));
                    listOfExcludedProcesses.AddRange(_builtInExcludedProcesses);

                    // Trimming happens after the merge, so both policy entries and built-in
                    // entries lose surrounding whitespace. Duplicates are kept.
                    return listOfExcludedProcesses.Select(entry => entry.Trim()).ToList();
                }
                catch
                {
                    // Any failure while reading or building the list gives null, the same result
                    // as having no exclusions.
                    return null;
                }
            }
        }

        /// <summary>
        /// Exposes the usage & optimization report toggle. This must be set to **True** in order for usage & optimization report to be enabled.
        /// </summary>
        public bool UsageAndOptReportToggleEnabled
        {
            get => _usageAndOptReportToggleEnabled;
            set => _usageAndOptReportToggleEnabled = value;
        }

        /// <summary>
        /// Both the runtime toggle and the process activity policy must be true. Either one being
        /// false turns the report off.
        /// </summary>
        public bool UsageAndOptReportEnabled => UsageAndOptReportToggleEnabled && ProcessActivityMonitoringEnabled;

        public bool LargeFileScanEnabled => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.LargeFileScanEnabled)]);
        public long LargeFileScanSizeMinimum
        {
            get
            {
                string value = this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.LargeFileScanSizeMinimum)];

                // A missing or empty value gives 100. The value is parsed as a long, so it may be
                // larger than int.MaxValue.
                if (string.IsNullOrEmpty(value))
                    return 100;
                else
                    return long.Parse(value);
            }
        }

        public int LargeFileScanDiskUsageMinimum
        {
            get
            {
                string value = this[nameof(Dravenor.Vuem.Common.Libraries.VUEMSystemMonitoringSetting.LargeFileScanDiskUsageMinimum)];

                // A missing or empty value gives 50. A non-numeric value throws FormatException.
                if (string.IsNullOrEmpty(value))
                    return 50;
                else
                    return int.Parse(value);
            }
        }
    }
}
