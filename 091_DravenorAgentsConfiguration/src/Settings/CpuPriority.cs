/*
 * Reads the process CPU priority settings: a switch and a list of process-to-priority pairs stored
 * as one string. ProcessCpuPriorityList parses that string under a lock into a shared dictionary
 * and hands back a copy. The raw string stays available through ProcessCpuPriorityListStringValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class CpuPriority : BaseSettings<VUEMSystemUtilitiesSetting>
    {
        private readonly IDictionary<string, string> _processCpuPriorityList = new Dictionary<string, string>();
        private readonly object _synObj = new object();

        public CpuPriority() {
		}

        public bool ProcessCpuPriorityEnabled
        {
            get
            {
                return GetBooleanValue(this[VUEMSystemUtilitiesSetting.ProcessCpuPriorityEnabled.ToString()]);
            }
        }

        public string ProcessCpuPriorityListStringValue
        {
            get
            {
                return this[VUEMSystemUtilitiesSetting.ProcessCpuPriorityList.ToString()];
            }
        }

        public IDictionary<string, string> ProcessCpuPriorityList
        {
            get
            {
                // The field is cleared and refilled on each read. Without the lock, two threads
                // reading at once could interleave their Clear and Add calls on the same
                // dictionary.
                lock (_synObj)
                {
                    // The dictionary is rebuilt on every read, and a copy of it is returned.
                    // A reference a caller kept earlier is therefore not changed by later reads.
                    _processCpuPriorityList.Clear();
                    var processCpuPriorityList = ProcessCpuPriorityListStringValue;
                    if (processCpuPriorityList.Length > 0)
                    {
                        // Entries are separated by ';', and each must hold a comma between name
                        // and priority. The where clause runs lazily during the loop, so for
                        // duplicate names the first one wins: "Notepad.exe,High;notepad.exe,Low"
                        // gives notepad.exe -> High.
                        var parts = from part in processCpuPriorityList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                            select part.Split(',')
                            into items
                            where !_processCpuPriorityList.ContainsKey(items[0].ToLower())
                            select items;

                        // ReSharper disable once LoopCanBeConvertedToQuery
                        foreach (var part in parts)
                        {
                            _processCpuPriorityList.Add(part[0].ToLower(), part[1]);
                        }
                    }
                    return new Dictionary<string, string>(_processCpuPriorityList);
                }
            }
        }
    }
}
