using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class IoPriority: BaseSettings<VUEMSystemUtilitiesSetting>
    {
        #region private members

        private readonly object _oLock = new object();
        private readonly IDictionary<string, string> _dWorkingList = new Dictionary<string, string>();

        #endregion

        public IoPriority()
        {

        }

        public bool ProcessIoPriorityEnabled => GetBooleanValue(this["ProcessIoPriorityEnabled"]);

        public string ProcessIoPriorityListStringValue => this["ProcessIoPriorityList"];

        /// <summary>
        /// Rebuilds one shared dictionary under the lock and returns a copy, so a returned reference
        /// keeps its contents. Names are lowercased and the first occurrence wins:
        /// "A:x;a:y" keeps "a" mapped to "x". An entry without ':' throws IndexOutOfRangeException.
        /// </summary>
        public IDictionary<string, string> ProcessIoPriorityList
        {
            get
            {
                lock (_oLock)
                {
                    _dWorkingList.Clear();
                    var list = ProcessIoPriorityListStringValue;
                    // Assumes a non-null value, since Length on null would throw.
                    if (list.Length <= 0)
                    {
                        return new Dictionary<string, string>(_dWorkingList);
                    }

                    foreach (var itemArray in list.Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries).Select(item => item.Split(new[]{':'})).Where(itemArray => !_dWorkingList.ContainsKey(itemArray[0].ToLower())))
                    {
                        _dWorkingList.Add(itemArray[0].ToLower(), MiscUtils.RemoveWhiteSpaces(itemArray[1]));
                    }

                    return new Dictionary<string, string>(_dWorkingList);
                }
            }
        }
    }
}
