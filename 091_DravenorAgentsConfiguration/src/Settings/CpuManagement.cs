/*
 * Turns stored CPU management settings into typed values for callers. Numeric properties parse the
 * stored string and fall back to a fixed default when it is null or empty. Switches go through the
 * inherited GetBooleanValue, and list properties split semicolon-separated text. Two static
 * strings supply built-in process exclusions that do not come from the store, and one private flag
 * is held in memory and changed only through its setter.
 */
using System.Collections.Generic;
using System.Linq;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class CpuManagement : BaseSettings<VUEMSystemUtilitiesSetting>
    {
        // ReSharper disable once InconsistentNaming
        public static string CpuOptExcludedSystemProcesses = "svchost.exe;wmiprvse.exe;winlogon.exe;spoolsv.exe;tapisrv.exe;lsass.exe;csrss.exe;";

        // ReSharper disable once InconsistentNaming
        public static string CpuOptExcludedWellKnownProcesses =
           "dwm.exe;powershell.exe;cmd.exe;conhost.exe;GenericHostProcess.exe;";

        // ReSharper disable once InconsistentNaming
        private bool HighCpuParentProcessNameChanged;

        public CpuManagement() {
		}

        public int ProcessHighCpuThreshold
        {
            get
            {
                var value = this[VUEMSystemUtilitiesSetting.ProcessHighCpuThreshold.ToString()];
                // An empty value falls back to 70. Any other text goes to int.Parse, which throws
                // FormatException if it is not a whole number, so "70%" fails rather than
                // defaulting.
                if (string.IsNullOrEmpty(value)) return 70;
                return int.Parse(value);
            }
        }

        public int ProcessHighCpuThresholdSampleTime
        {
            get
            {
                var value = this[VUEMSystemUtilitiesSetting.ProcessHighCpuThresholdSampleTime.ToString()];
                // The default is 15 when unset. The same parse rules apply to the next two numeric
                // properties, with defaults 180 and 1.
                if (string.IsNullOrEmpty(value)) return 15;
                return int.Parse(value);
            }
        }

        public int ProcessHighCpuThresholdPriorityChangeTime
        {
            get
            {
                var value = this[VUEMSystemUtilitiesSetting.ProcessHighCpuThresholdPriorityChangeTime.ToString()];
                if (string.IsNullOrEmpty(value)) return 180;
                return int.Parse(value);
            }
        }

        public bool CpuOptimizationEnabled
        {
            get
            {
                return GetBooleanValue(this[VUEMSystemUtilitiesSetting.CpuOptimizationEnabled.ToString()]);
            }
        }

        public bool AutoCpuOptimization
        {
            get
            {
                return GetBooleanValue(this[VUEMSystemUtilitiesSetting.AutoCpuOptimization.ToString()]);
            }
        }

        public bool IntelligentCpuOptimizationEnabled
        {
            get
            {
                return GetBooleanValue(this[VUEMSystemUtilitiesSetting.IntelligentCpuOptimizationEnabled.ToString()]);
            }
        }

        public bool IntelligentIoOptimizationEnabled
        {
            get
            {
                return GetBooleanValue(this[VUEMSystemUtilitiesSetting.IntelligentIoOptimizationEnabled.ToString()]);
            }
        }

        public bool SpikesProtectionLimitCpuCoreNumber
        {
            get
            {
                return GetBooleanValue(this[VUEMSystemUtilitiesSetting.SpikesProtectionLimitCpuCoreNumber.ToString()]);
            }
        }

        public int SpikesProtectionCpuCoreLimit
        {
            get
            {
                var value = this[VUEMSystemUtilitiesSetting.SpikesProtectionCpuCoreLimit.ToString()];
                if (string.IsNullOrEmpty(value)) return 1;
                return int.Parse(value);
            }
        }

        public bool CpuOptimizationExcludeProcesses
        {
            get
            {
                return GetBooleanValue(this[VUEMSystemUtilitiesSetting.CpuOptimizationExcludeProcesses.ToString()]);
            }
        }

        public List<string> CpuOptimizationExcludedProcesses
        {
            get
            {
                var excludedProcesses = this[VUEMSystemUtilitiesSetting.CpuOptimizationExcludedProcesses.ToString()];
                var excludedProcessesList = new List<string>();
                // Returns the new empty list, not null, when nothing is stored, so callers can
                // enumerate it without a check.
                if (string.IsNullOrEmpty(excludedProcesses)) return excludedProcessesList;

                var p = excludedProcesses.Split(';');
                // Each split piece is passed through the inherited GetProcessShortName before it
                // is stored. Empty pieces from a doubled or trailing semicolon are passed in as
                // well.
                excludedProcessesList.AddRange(p.Select(GetProcessShortName));
                return excludedProcessesList;
            }
        }

        public List<string> CpuOptimizationSystemExcludedProcesses
        {
            get
            {
                var processes = new List<string>();
                // CpuOptExcludedSystemProcesses is public and static, so whatever value it holds
                // at the moment is split on each read. As declared it ends with a semicolon,
                // giving seven names plus one empty string as the last item.
                processes.AddRange(CpuOptExcludedSystemProcesses.Split(';'));
                return processes;
            }
        }

        public List<string> CpuOptimizationWellKnownExcludedProcesses
        {
            get
            {
                var processes = new List<string>();
                // As declared, this gives five names followed by an empty string.
                processes.AddRange(CpuOptExcludedWellKnownProcesses.Split(';'));
                return processes;
            }
        }

        public bool DisableProcessPriorityInheritance
        {
            get
            {
                return GetBooleanValue(this[
                   VUEMSystemUtilitiesSetting.DisableProcessPriorityInheritance.ToString()]);
            }
        }

        public List<string> ParentProcessesToDisablePriorityInheritance
        {
            get
            {
                var parentProcessesToDisablePriorityInheritance =
                   this[VUEMSystemUtilitiesSetting.ParentProcessesToDisablePriorityInheritance.ToString()];
                var parentProcessesToDisablePriorityInheritanceList = new List<string>();
                if (string.IsNullOrEmpty(parentProcessesToDisablePriorityInheritance))
                    return parentProcessesToDisablePriorityInheritanceList;

                var p = parentProcessesToDisablePriorityInheritance.Split(';');
                // Parsed the same way as CpuOptimizationExcludedProcesses: null or empty gives an
                // empty list, otherwise every piece goes through GetProcessShortName.
                parentProcessesToDisablePriorityInheritanceList.AddRange(p.Select(GetProcessShortName));
                return parentProcessesToDisablePriorityInheritanceList;
            }
        }

        /// <summary>
        /// Reads and writes the private flag HighCpuParentProcessNameChanged. The flag is not
        /// backed by the settings store, starts false and changes only through this setter, so its
        /// value lives only as long as this instance.
        /// </summary>
        public bool DisableProcessPriorityInheritanceToggle
        {
            get
            {
                return HighCpuParentProcessNameChanged;
            }
            set
            {
                HighCpuParentProcessNameChanged = value;
            }
        }
    }
}
