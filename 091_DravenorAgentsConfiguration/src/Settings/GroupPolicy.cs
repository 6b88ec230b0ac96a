/*
 * Keeps a private copy of group policy global setting records and reports whether enforcement is
 * switched on. ProcessFromRawValues replaces the list under a write lock and
 * EnableGroupPolicyEnforcement scans it under a read lock, so a reader never sees a half-replaced
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;

namespace Dravenor.Agents.Configuration.Settings
{
    public class GroupPolicy
    {
        public GroupPolicy()
        {
        }

        public void ProcessFromRawValues(IList<GroupPolicyGlobalSetting> rawValues)
        {
            using (_rwlGlobalSettings.GetWriteLock())
            {
                // A null input returns before Clear, so the previously loaded records stay in
                // place.
                if (rawValues == null)
                {
                    return;
                }

                _listGroupPolicyGlobalSetting.Clear();
                rawValues.ToList().ForEach(_listGroupPolicyGlobalSetting.Add);
            }
        }

        public bool EnableGroupPolicyEnforcement
        {
            get
            {
                using (_rwlGlobalSettings.GetReadLock())
                {
                    // Any matching record whose value converts to true is enough, so duplicates
                    // with mixed values still give true; an empty list gives false.
                    return _listGroupPolicyGlobalSetting.Any(r => r.Name == nameof(EnableGroupPolicyEnforcement) && MiscUtils.StringToBool(r.Value));
                }
            }
        }

        #region private members
        private readonly List<GroupPolicyGlobalSetting> _listGroupPolicyGlobalSetting = new List<GroupPolicyGlobalSetting>();
        private readonly ReaderWriterLockSlim _rwlGlobalSettings = new ReaderWriterLockSlim();
        #endregion
    }
}
