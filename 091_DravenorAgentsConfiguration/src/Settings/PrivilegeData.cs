/*
 * Holds the privilege-management settings and rules behind one reader-writer lock, so loaders can
 * replace either list while other threads read. Each ProcessFromRawValues overload swaps in a
 * whole list under the write lock. Each getter returns a copy under the read lock, so callers can
 * enumerate it without holding the lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Dravenor.Utilities.Extensions.Threading;

namespace Dravenor.Agents.Configuration.Settings
{
    public class PrivilegeData
    {
        readonly List<WemPrivilegeMgmtSetting> _settings = new List<WemPrivilegeMgmtSetting>();
        readonly List<WemPrivilegeMgmtRule> _rules = new List<WemPrivilegeMgmtRule>();
        /// <summary>
        /// One lock guards both lists, so replacing the rules also blocks readers of the settings,
        /// and the other way round.
        /// </summary>
        readonly ReaderWriterLockSlim _synchronization = new ReaderWriterLockSlim();

        public PrivilegeData()
        {
        }

        public void ProcessFromRawValues(IList<WemPrivilegeMgmtSetting> rawValues)
        {
            using (_synchronization.GetWriteLock())
            {
                // A null input leaves the current list untouched instead of emptying it; an empty
                // input clears it.
                if (rawValues == null)
                    return;
                _settings.Clear();
                rawValues.ToList().ForEach(_settings.Add);
            }
        }

        public void ProcessFromRawValues(IList<WemPrivilegeMgmtRule> rawValues)
        {
            using (_synchronization.GetWriteLock())
            {
                if (rawValues == null)
                    return;
                _rules.Clear();
                rawValues.ToList().ForEach(_rules.Add);
            }
        }

        public List<WemPrivilegeMgmtSetting> Settings
        {
            get
            {
                // The copy is shallow: the list is new, but its items are the same stored objects.
                using (_synchronization.GetReadLock())
                    return new List<WemPrivilegeMgmtSetting>(_settings);
            }
        }

        public List<WemPrivilegeMgmtRule> Rules
        {
            get
            {
                using (_synchronization.GetReadLock())
                    return new List<WemPrivilegeMgmtRule>(_rules);
            }
        }
    }
}
