/*
 * Keeps a bounded history of CPU usage samples for one process. Writers take the write lock, and
 * readers get a copy made under the read lock, so samples can be recorded and read from different
 * threads.
 */
using System.Collections.Generic;
using System.Threading;

using Dravenor.Utilities.Extensions.Threading;

namespace Dravenor.Utilities.Microsoft.Performances_Management
{
    public class ProcessDataSampledInfos
    {
        private readonly uint _procId;
        private readonly string _procName;
        private readonly List<int> _procDataVals;
        private readonly int _refreshInterval;
        private readonly ReaderWriterLockSlim _accessLock = new ReaderWriterLockSlim();

        public ProcessDataSampledInfos(uint procId, string procName, int refreshInterval)
        {
            _procId = procId;
            _procName = procName;
            _procDataVals = new List<int>();
            _refreshInterval = refreshInterval;
        }

        public uint ProcessId { get { return _procId; } }

        public string ProcessName { get { return _procName; } }

        public List<int> ProcessData
        {
            get
            {
                using (_accessLock.GetReadLock())
                {
                    // The copy lets callers enumerate or change the returned list without racing
                    // later writes.
                    var vals = new List<int>(_procDataVals.Capacity);
                    _procDataVals.ForEach(x => vals.Add(x));
                    return vals;
                }
            }
        }

        public void AddProcessDataRecord(int procCpuUsage)
        {
            using (_accessLock.GetWriteLock())
            {
                // The cap is 10800 divided by the refresh interval using integer division, so an
                // interval of 5 gives 2160 samples. Once the list is full, the oldest sample is
                // dropped before the new one is appended. An interval of 0 throws
                // DivideByZeroException here.
                if (_procDataVals.Count >= (3 * 60 * 60)/(_refreshInterval))
                {
                    _procDataVals.RemoveAt(0);
                }
                _procDataVals.Add(procCpuUsage);
            }
        }

        public void ClearProcessDataRecord()
        {
            using (_accessLock.GetWriteLock())
            {
                _procDataVals.Clear();
            }
        }
    }
}
