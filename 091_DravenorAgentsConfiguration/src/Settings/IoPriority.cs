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
        /// Reuses one shared dictionary, so a returned reference changes on the next read. The lock
        /// only serialises rebuilding. Names are lowercased and the first occurrence wins:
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
                        return _dWorkingList;
                    }

                    foreach (var itemArray in list.Split(new[]{';'}).Select(item => item.Split(new[]{':'})).Where(itemArray => !_dWorkingList.ContainsKey(itemArray[0].ToLower())))
                    {
                        _dWorkingList.Add(itemArray[0].ToLower(), MiscUtils.RemoveWhiteSpaces(itemArray[1]));
                    }

                    return _dWorkingList;
                }
            }
        }
    }
}
