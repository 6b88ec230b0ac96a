/*
 * Holds process-hierarchy-control settings and rules behind one reader-writer lock. Each
 * ProcessFromRawValues overload replaces a whole list under the write lock, and readers get copies
 * under the read lock. EnableProcessHierarchyControl derives the feature switch by scanning the
 * stored settings. The toggle flag is a plain field that is set from outside and never derived
 * from the lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class ProcessHierarchyControlData
    {
        readonly List<ProcessHierarchyControlSetting> _settings = new List<ProcessHierarchyControlSetting>();
        readonly List<ProcessHierarchyControlRule> _rules = new List<ProcessHierarchyControlRule>();
        readonly ReaderWriterLockSlim _synchronization = new ReaderWriterLockSlim();
        /// <summary>
        /// Not covered by the lock and not derived from the settings list; it keeps the last value
        /// assigned, false until then.
        /// </summary>
        private bool _processHierarchyControlToggleOn;

        public ProcessHierarchyControlData()
        {
        }

        public void ProcessFromRawValues(IList<ProcessHierarchyControlSetting> rawValues)
        {
            using (_synchronization.GetWriteLock())
            {
                // Null keeps the previous contents, while an empty list clears them, because Clear
                // runs before nothing is added.
                if (rawValues == null)
                    return;
                _settings.Clear();
                rawValues.ToList().ForEach(_settings.Add);
            }
        }

        public void ProcessFromRawValues(IList<ProcessHierarchyControlRule> rawValues)
        {
            using (_synchronization.GetWriteLock())
            {
                if (rawValues == null)
                    return;
                _rules.Clear();
                rawValues.ToList().ForEach(_rules.Add);
            }
        }

        public bool ProcessHierarchyControlToggleOn
        {
            get
            {
                return _processHierarchyControlToggleOn;
            }
            set
            {
                _processHierarchyControlToggleOn = value;
            }
        }

        public bool EnableProcessHierarchyControl
        {
            get
            {
                // True when at least one setting is named exactly "EnableFeature" (the enum
                // member's name, compared case-sensitively) and its value converts to true through
                // MiscUtils.StringToBool. An empty list gives false. One true entry is enough,
                // even if duplicates with false values exist.
                using (_synchronization.GetReadLock())
                    return _settings.Any(x=>x.Setting == ProcessHierarchyControlSettingsType.EnableFeature.ToString() && MiscUtils.StringToBool(x.Value));
            }
        }

        public List<ProcessHierarchyControlSetting> Settings
        {
            get
            {
                using (_synchronization.GetReadLock())
                    return new List<ProcessHierarchyControlSetting>(_settings);
            }
        }

        public List<ProcessHierarchyControlRule> Rules
        {
            get
            {
                using (_synchronization.GetReadLock())
                    return new List<ProcessHierarchyControlRule>(_rules);
            }
        }
    }
}
