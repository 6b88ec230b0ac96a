/*
 * Turns system-utility settings into memory-optimization options: idle-state timing, an
 * available-memory threshold, process exclusion lists and a per-process working-set table. The
 * idle values use int.Parse and throw on bad text, while the threshold uses int.TryParse and falls
 * back to 100. Lists and dictionaries are rebuilt on every read, so callers receive new objects.
 * The working-set table is built in a shared scratch dictionary guarded by _oLock, and a copy is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class MemoryManagement : BaseSettings<VUEMSystemUtilitiesSetting>
    {
        #region private members

        /// <summary>
        /// Serializes ProcessWorkingSetList, because every read clears and refills the same
        /// _dWorkingList.
        /// </summary>
        private readonly object _oLock = new object();
        private volatile bool _memoryOptThresholdFeatureToggleEnabled;
        /// <summary>
        /// Public and fixed; GetMemoryOptimizationSystemExcludedProcesses splits it into its three
        /// names.
        /// </summary>
        public readonly string MemoryOptExcludedSystemProcesses = @"explorer.exe;ctfmon.exe;wermgr.exe";
        /// <summary>
        /// Scratch space reused by each ProcessWorkingSetList read; touch it only while holding
        /// _oLock.
        /// </summary>
        private readonly IDictionary<string, KeyValuePair<int, string>> _dWorkingList = new Dictionary<string, KeyValuePair<int, string>>();

        #endregion

        public MemoryManagement()
        {
            
        }

        /// <summary>
        /// Null or empty gives 120; any other text is parsed with no range check, so "0" or a
        /// negative number is returned as is.
        /// </summary>
        public int ProcessIdleStateDelay
        {
            get
            {
                int delay;
                var delayStringValue = this["ProcessIdleStateDelay"];
                const int hardDefault = 120;

                if (string.IsNullOrEmpty(delayStringValue))
                {
                    return hardDefault;
                }

                delay = int.Parse(delayStringValue);

                return delay;
            }
        }
        
        /// <summary>
        /// Null or empty gives 1. A value above 100 is also replaced by 1, not clamped to 100:
        /// "150" gives 1, "40" gives 40, and negatives pass through.
        /// </summary>
        public int ProcessIdleStateLimitPercent
        {
            get
            {
                int delay;
                var delayStringValue = this["ProcessIdleStateLimitPercent"];
                const int hardDefault = 1;

                if (string.IsNullOrEmpty(delayStringValue))
                {
                    return hardDefault;
                }

                delay = int.Parse(delayStringValue);
                if(delay > 100)
                {
                    return 1;
                }

                return delay;
            }
        }

        /// <summary>
        /// Not read from the settings store; it is set from outside and kept in a volatile field so
        /// reads on other threads see the latest value.
        /// </summary>
        public bool MemoryOptThresholdFeatureToggleEnabled
        {
            get
            {
                return _memoryOptThresholdFeatureToggleEnabled;
            }
            set
            {
                _memoryOptThresholdFeatureToggleEnabled = value;
            }
        }

        public int ProcessMemOptAvailableMemThreshold => GetAvailableMemThresholdValue(this["ProcessMemOptAvailableMemThreshold"]);

        /// <summary>
        /// Returns 100 for null, empty or unparsable text, so "abc" gives 100 instead of throwing;
        /// any integer, including 0 or a negative one, is returned unchanged.
        /// </summary>
        private int GetAvailableMemThresholdValue(string memValueString)
        {
            if (string.IsNullOrEmpty(memValueString))
            {
                return 100;
            }

            var memValue = 100;
            if (!int.TryParse(memValueString, out memValue))
            {
                return 100;
            }

            return memValue;
        }

        public bool MemoryOptimizationEnabled => GetBooleanValue(this["MemoryOptimizationEnabled"]);

        public bool MemoryOptimizationExcludeProcesses => GetBooleanValue(this["MemoryOptimizationExcludeProcesses"]);

        public bool MemOptAvailableMemThresholdEnabled => GetBooleanValue(this["MemOptAvailableMemThresholdEnabled"]);

        public List<string> MemoryOptimizationExcludedProcesses => GetMemoryOptimizationExcludedProcesses();

        public List<string> MemoryOptimizationSystemExcludedProcesses => GetMemoryOptimizationSystemExcludedProcesses();

        private List<string> GetMemoryOptimizationExcludedProcesses()
        {
            var listExcludedProcesses = this["MemoryOptimizationExcludedProcesses"];
            var list = new List<string>();
            if(string.IsNullOrEmpty(listExcludedProcesses))
            {
                return list;
            }

            // Empty pieces are kept, so "a.exe;;b.exe" passes three items, one of them empty,
            // through GetProcessShortName.
            var parsedList = listExcludedProcesses.Split(new[] {';'});
            list.AddRange(parsedList.Select(GetProcessShortName));
            return list;
        }

        private List<string> GetMemoryOptimizationSystemExcludedProcesses()
        {
            var list = new List<string>();
            // A new list on each call, so a caller that changes it does not alter
            // MemoryOptExcludedSystemProcesses.
            list.AddRange(MemoryOptExcludedSystemProcesses.Split(new[] { ';' }));
            return list;
        }

        public bool MemoryLimitPerApplicationEnabled => GetBooleanValue(this["MemLimitPerAppEnabled"]);

        public string ProcessWorkingSetListStringValue => this["ProcessWorkingSetList"];

        /// <summary>
        /// Entries have the form name:number:text and are keyed by lowercased name, first
        /// occurrence winning, so "App.exe:200:x" maps "app.exe" to (200, "x"). Fewer than three
        /// parts or a non-numeric middle part throws. The shared dictionary is rebuilt on each
        /// read, and a copy of it is returned.
        /// </summary>
        public IDictionary<string, KeyValuePair<int, string>> ProcessWorkingSetList
        {
            get
            {
                lock (_oLock)
                {
                    _dWorkingList.Clear();
                    var list = ProcessWorkingSetListStringValue;
                    if (list.Length <= 0)
                    {
                        return new Dictionary<string, KeyValuePair<int, string>>(_dWorkingList);
                    }

                    // The LINQ query is lazy, so the Where check runs after each earlier Add; that
                    // is how a later duplicate name is skipped.
                    foreach (var itemArray in
                        list.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries).Select(item => item.Split(new[] {':'})).Where(itemArray => !_dWorkingList.ContainsKey(itemArray[0].ToLower())))
                    {
                        // Parts after the third are ignored: "a:1:x:y" gives ("a", (1, "x")).
                        _dWorkingList.Add(itemArray[0].ToLower(), new KeyValuePair<int, string>(int.Parse(itemArray[1]), itemArray[2]));
                    }

                    return new Dictionary<string, KeyValuePair<int, string>>(_dWorkingList);
                }
            }
        }
    }
}
