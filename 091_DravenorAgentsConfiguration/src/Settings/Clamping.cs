using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    /// <summary>
    /// Process clamping settings: an on/off flag and a map from lower-cased process name to a
    /// numeric limit.
    /// </summary>
    public class Clamping : BaseSettings<VUEMSystemUtilitiesSetting>
    {
        private readonly IDictionary<string, uint> _processClampingList = new Dictionary<string, uint>();
        private readonly object _synObj = new object();

        public Clamping() {
		}

        public bool ProcessClampingEnabled
        {
            get
            {
                return GetBooleanValue(this[VUEMSystemUtilitiesSetting.ProcessClampingEnabled.ToString()]);
            }
        }

        public string ProcessClampingListStringValue
        {
            get
            {
                return this[VUEMSystemUtilitiesSetting.ProcessClampingList.ToString()];
            }
        }

        public IDictionary<string, uint> ProcessClampingList
        {
            get
            {
                // The lock covers the rebuild. Callers get their own copy of the dictionary, so a
                // rebuild on another thread does not change what they read.
                lock (_synObj)
                {
                    // The dictionary is rebuilt from the stored string on every read. A new copy
                    // is returned each time, so a reference a caller kept from an earlier read
                    // keeps its contents.
                    _processClampingList.Clear();
                    var processClampingList = ProcessClampingListStringValue;
                    // An empty string yields an empty dictionary. A null value is not handled here
                    // and throws on Length.
                    if (processClampingList.Length > 0)
                    {
                        // The query is lazy, so the ContainsKey filter runs between the Add calls
                        // below. A repeated process name is therefore skipped and the first entry
                        // wins. For example, "Notepad.exe,20;notepad.exe,30" gives {"notepad.exe":
                        // 20}.
                        var parts = from part in processClampingList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) select part.Split(',')
                            into items where !_processClampingList.ContainsKey(items[0].ToLower()) select items;

                        // ReSharper disable once LoopCanBeConvertedToQuery
                        foreach (var part in parts)
                        {
                            // Keys are lower-cased so that lookups by process name ignore case.
                            // Every entry must have the form "name,number": an entry without a
                            // comma fails on part[1], and a value that is not a uint makes
                            // uint.Parse throw.
                            _processClampingList.Add(part[0].ToLower(), uint.Parse(part[1]));
                        }
                    }

                    return new Dictionary<string, uint>(_processClampingList);
                }
            }
        }
    }
}
