using System;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Microsoft.ProcessMgmt;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Monitored process entry class
    /// </summary>
    public class MonitoredProcessEntry
    {
        /// <summary>
        /// Sample count.
        /// </summary>
        private long _sampleCount;

        /// <summary>
        /// Performance tick data
        /// </summary>
        private ProcessData _processData;

        /// <summary>
        /// Date of the last update
        /// </summary>
        private DateTime _lastUpdate;

        /// <summary>
        /// Id of the process
        /// </summary>
        private int _id;
        /// <summary>
        /// Guid of the process
        /// </summary>
        private Guid _guid;
        /// <summary>
        /// Name of the process
        /// </summary>
        private string _name;
        /// <summary>
        /// Informations of the process
        /// </summary>
        private ProcessDetails _detailedInformations;

        /// <summary>
        /// Total cpu usage
        /// </summary>
        private float _cpuUsageTotal;

        /// <summary>
        /// Total pool paged bytes
        /// </summary>
        private float _poolPagedBytesTotal;

        /// <summary>
        /// Total pool non paged bytes
        /// </summary>
        private float _poolNonpagedBytesTotal;

        /// <summary>
        /// Total virtual bytes
        /// </summary>
        private float _virtualBytesTotal;

        /// <summary>
        /// Total working set total
        /// </summary>
        private float _workingSetTotal;

        /// <summary>
        /// Total private working set
        /// </summary>
        private float _workingSetPrivateTotal;

        /// <summary>
        /// Total private bytes
        /// </summary>
        private float _privateBytesTotal;

        /// <summary>
        /// Total read operation count
        /// </summary>
        private float _readOperationCountTotal;

        /// <summary>
        /// Total write operation count
        /// </summary>
        private float _writeOperationCountTotal;

        /// <summary>
        /// Total transfer operation count
        /// </summary>
        private float _readTransferCountTotal;

        /// <summary>
        /// Total write tranfert operation count
        /// </summary>
        private float _writeTransferCountTotal;
        /// <summary>
        /// last cpu ticks
        /// </summary>
        private long _lastCpuUsage;

        /// <summary>
        /// Last paged bytes
        /// </summary>
        private long _lastPoolPagedBytes;

        /// <summary>
        /// Last non paged bytes
        /// </summary>
        private long _lastPoolNonPagedBytes;

        /// <summary>
        /// Last virtual bytes
        /// </summary>
        private long _lastVirtualBytes;

        /// <summary>
        /// Last working set
        /// </summary>
        private long _lastWorkingSet;

        /// <summary>
        /// Last non private working set
        /// </summary>
        private long _lastWorkingSetPrivate;

        /// <summary>
        /// Last private bytes
        /// </summary>
        private long _lastPrivateBytes;

        /// <summary>
        /// Last read operation count
        /// </summary>
        private long _lastReadOperationCount;

        /// <summary>
        /// Last write operation count
        /// </summary>
        private long _lastWriteOperationCount;

        /// <summary>
        /// Last read transfer count
        /// </summary>
        private long _lastReadTransferCount;

        /// <summary>
        /// Last write transfer count
        /// </summary>
        private long _lastWriteTransferCount;

        /// <summary>
        /// Should the process be discarded inside the Agent.Engine
        /// </summary>
        private bool _shouldBeDiscarded;

        /// <summary>
        /// Initializes a new instance of the MonitoredProcessEntry class.
        /// </summary>
        public MonitoredProcessEntry()
        {
            // Increment the sample count.
            _sampleCount++;
        }

        /// <summary>
        /// Initializes a new instance of the MonitoredProcessEntry class.
        /// </summary>
        public MonitoredProcessEntry(ProcessInfo sample, ProcessDetails sampleDetails)
        {
            // Create a unique id.
            Guid = Guid.NewGuid();

            // Update all the values using the sample.
            UpdateSample(sample, sampleDetails);
        }

        /// <summary>
        /// Gets the last update date
        /// </summary>
        public DateTime LastUpdate => _lastUpdate;

        /// <summary>
        /// Sets the value for the last update date
        /// </summary>
        /// <value>
        /// The last update date
        /// </value>
        private void UpdateLastUpdateDate(DateTime value)
        {
            _lastUpdate = value;
        }

        /// <summary>
        /// Gets or sets the id of the process
        /// </summary>
        public int Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Gets or sets the guid for the process
        /// </summary>
        public Guid Guid
        {
            get => _guid;
            set => _guid = value;
        }
        /// <summary>
        /// Gets or sets the name of the process
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }
        /// <summary>
        /// Gets the detailed informations for the process
        /// </summary>
        public ProcessDetails DetailedInformations => _detailedInformations;

        /// <summary>
        /// Sets the details values
        /// </summary>
        /// <value>
        /// The last details value
        /// </value>
        private void UpdateDetails(ProcessDetails value)
        {
            _detailedInformations = value;
        }

        /// <summary>
        /// Gets the total cpu usage
        /// </summary>
        public float CpuUsageTotal => _cpuUsageTotal;
        /// <summary>
        /// Sets the value for the cpu usage total
        /// </summary>
        /// <value>
        /// The cpu usage value
        /// </value>
        private void UpdateTotalCpuUsage(float value)
        {
            _cpuUsageTotal = value;
        }

        /// <summary>
        /// Gets the pool paged bytes total
        /// </summary>
        public float PoolPagedBytesTotal => _poolPagedBytesTotal;
        /// <summary>
        /// Sets the value for the pool paged bytes total
        /// </summary>
        /// <value>
        /// The pool paged bytes value
        /// </value>
        private void UpdateTotalPoolPagedBytes(float value)
        {
            _poolPagedBytesTotal = value;
        }
        /// <summary>
        /// Gets the pool nonpaged bytes total
        /// </summary>
        public float PoolNonpagedBytesTotal => _poolNonpagedBytesTotal;
        /// <summary>
        /// Sets the value for the pool non paged bytes total
        /// </summary>
        /// <value>
        /// The pool non paged bytes value
        /// </value>
        private void UpdateTotalPoolNonPagedBytes(float value)
        {
            _poolNonpagedBytesTotal = value;
        }
        /// <summary>
        /// Gets the virtual bytes total
        /// </summary>
        public float VirtualBytesTotal => _virtualBytesTotal;
        /// <summary>
        /// Sets the value for the virtual bytes total
        /// </summary>
        /// <value>
        /// The virtual bytes value
        /// </value>
        private void UpdateVirtualBytesTotal(float value)
        {
            _virtualBytesTotal = value;
        }

        /// <summary>
        /// Gets the working set total
        /// </summary>
        public float WorkingSetTotal => _workingSetTotal;
        /// <summary>
        /// Sets the value for the working set total
        /// </summary>
        /// <value>
        /// The working set value
        /// </value>
        private void UpdateTotalWorkingSet(float value)
        {
            _workingSetTotal = value;
        }
        /// <summary>
        /// Gets the working set private total
        /// </summary>
        public float WorkingSetPrivateTotal => _workingSetPrivateTotal;
        /// <summary>
        /// Sets the value for the total working set private
        /// </summary>
        /// <value>
        /// The working set private value
        /// </value>
        private void UpdateTotalWorkingSetPrivate(float value)
        {
            _workingSetPrivateTotal = value;
        }
        /// <summary>
        /// Gets the private bytes total
        /// </summary>
        public float PrivateBytesTotal => _privateBytesTotal;
        /// <summary>
        /// Sets the value for the private bytes total
        /// </summary>
        /// <value>
        /// The private bytes value
        /// </value>
        private void UpdateTotalPrivateBytes(float value)
        {
            _privateBytesTotal = value;
        }
        /// <summary>
        /// Gets the read operation count total
        /// </summary>
        public float ReadOperationCountTotal => _readOperationCountTotal;
        /// <summary>
        /// Sets the value for the total read operation count
        /// </summary>
        /// <value>
        /// The read operation count value
        /// </value>
        private void UpdateTotalReadOperationCount(float value)
        {
            _readOperationCountTotal = value;
        }

        /// <summary>
        /// Gets the write operation count total
        /// </summary>
        public float WriteOperationCountTotal => _writeOperationCountTotal;
        /// <summary>
        /// Sets the value for the total write operation count
        /// </summary>
        /// <value>
        /// The write operation count value
        /// </value>
        private void UpdateTotalWriteOperationCount(float value)
        {
            _writeOperationCountTotal = value;
        }
        /// <summary>
        /// Gets the read transfer count total
        /// </summary>
        public float ReadTransferCountTotal => _readTransferCountTotal;
        /// <summary>
        /// Sets the value for the read transfer count total
        /// </summary>
        /// <value>
        /// The read transfer count value
        /// </value>
        private void UpdateTotalReadTransferCount(float value)
        {
            _readTransferCountTotal = value;
        }
        /// <summary>
        /// Gets the write transfer count total
        /// </summary>
        public float WriteTransferCountTotal => _writeTransferCountTotal;
        /// <summary>
        /// Sets the value for the write transfer count total
        /// </summary>
        /// <value>
        /// The write transfer count value
        /// </value>
        private void UpdateTotalWriteTransferCount(float value)
        {
            _writeTransferCountTotal = value;
        }

        /// <summary>
        /// Gets the average cpu usage
        /// </summary>
        public float CpuUsageAverage => CpuUsageTotal / _sampleCount;

        /// <summary>
        /// Gets the average pool paged bytes
        /// </summary>
        public float PoolPagedBytesAverage => PoolPagedBytesTotal / _sampleCount;
        /// <summary>
        /// Gets the average pool non paged bytes
        /// </summary>
        public float PoolNonpagedBytesAverage => PoolNonpagedBytesTotal / _sampleCount;
        /// <summary>
        /// Gets the average virtual bytes
        /// </summary>
        public float VirtualBytesAverage => VirtualBytesTotal / _sampleCount;

        /// <summary>
        /// Gets the average working set
        /// </summary>
        public float WorkingSetAverage => WorkingSetTotal / _sampleCount;
        /// <summary>
        /// Gets the average private working set
        /// </summary>
        public float WorkingSetPrivateAverage => WorkingSetPrivateTotal / _sampleCount;
        /// <summary>
        /// Gets the average private bytes
        /// </summary>
        public float PrivateBytesAverage => PrivateBytesTotal / _sampleCount;
        /// <summary>
        /// Gets the average read operation count
        /// </summary>
        public float ReadOperationCountAverage => ReadOperationCountTotal / _sampleCount;
        /// <summary>
        /// Gets the average write operation count
        /// </summary>
        public float WriteOperationCountAverage => WriteOperationCountTotal / _sampleCount;
        /// <summary>
        /// Gets the average read transfer count
        /// </summary>
        public float ReadTransferCountAverage => ReadTransferCountTotal / _sampleCount;
        /// <summary>
        /// Gets the average write transfer count
        /// </summary>
        public float WriteTransferCountAverage => WriteTransferCountTotal / _sampleCount;

        /// <summary>
        /// Gets the sample count.
        /// </summary>
        public long SampleCount => _sampleCount;

        /// <summary>
        /// Gets or sets the last cpu ticks
        /// </summary>
        public long LastCpuUsage
        {
            get => _lastCpuUsage;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalCpuUsage(CpuUsageTotal + value);

                _lastCpuUsage = value;
            }
        }

        /// <summary>
        /// Gets or sets the last pool paged bytes
        /// </summary>
        public long LastPoolPagedBytes
        {
            get => _lastPoolPagedBytes;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalPoolPagedBytes(PoolPagedBytesTotal + value);

                _lastPoolPagedBytes = value;
            }
        }
        /// <summary>
        /// Gets or sets the last pool non paged bytes
        /// </summary>
        public long LastPoolNonpagedBytes
        {
            get => _lastPoolNonPagedBytes;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalPoolNonPagedBytes(PoolNonpagedBytesTotal + value);

                _lastPoolNonPagedBytes = value;
            }
        }

        /// <summary>
        /// Gets or sets the last virtual bytes
        /// </summary>
        public long LastVirtualBytes
        {
            get => _lastVirtualBytes;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateVirtualBytesTotal(VirtualBytesTotal + value);

                _lastVirtualBytes = value;
            }
        }

        /// <summary>
        /// Gets or sets the last working set.
        /// </summary>
        /// <value>
        /// The last non working set.
        /// </value>
        public long LastWorkingSet
        {
            get => _lastWorkingSet;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalWorkingSet(WorkingSetTotal + value);

                _lastWorkingSet = value;
            }
        }
        /// <summary>
        /// Gets or sets the last non private working set.
        /// </summary>
        /// <value>
        /// The last non private working set.
        /// </value>
        public long LastWorkingSetPrivate
        {
            get => _lastWorkingSetPrivate;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalWorkingSetPrivate(WorkingSetPrivateTotal + value);

                _lastWorkingSetPrivate = value;
            }
        }

        /// <summary>
        /// Gets or sets the last private bytes
        /// </summary>
        public long LastPrivateBytes
        {
            get => _lastPrivateBytes;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalPrivateBytes(PrivateBytesTotal + value);

                _lastPrivateBytes = value;
            }
        }

        /// <summary>
        /// Gets the last read operation count.
        /// </summary>
        public long LastReadOperationCount
        {
            get => _lastReadOperationCount;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalReadOperationCount(ReadOperationCountTotal + value);

                _lastReadOperationCount = value;
            }
        }
        /// <summary>
        /// Gets the last write operation count.
        /// </summary>
        public long LastWriteOperationCount
        {
            get => _lastWriteOperationCount;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalWriteOperationCount(WriteOperationCountTotal + value);

                _lastWriteOperationCount = value;
            }
        }

        /// <summary>
        /// Gets the last read transfer count.
        /// </summary>
        public long LastReadTransferCount
        {
            get => _lastReadTransferCount;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalReadTransferCount(ReadTransferCountTotal + value);

                _lastReadTransferCount = value;
            }
        }
        /// <summary>
        /// Gets the last write transfer count.
        /// </summary>
        public long LastWriteTransferCount
        {
            get => _lastWriteTransferCount;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateTotalWriteTransferCount(WriteTransferCountTotal + value);

                _lastWriteTransferCount = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance should be removed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance should be discarded; otherwise, <c>false</c>.
        /// </value>
        public bool ShouldDiscard
        {
            get => _shouldBeDiscarded;
            set => _shouldBeDiscarded = value;
        }


        /// <summary>
        /// Updates the sample.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <param name="sampleDetails">The sample details.</param>
        private void UpdateSample(ProcessInfo sample, ProcessDetails sampleDetails)
        {
            // Update the sample count.
            _sampleCount++;

            // Id and Name are overwritten on every sample here, and IsSameProcessInstance compares
            // against them. A caller has to check identity before it feeds a new sample, because
            // after this point the entry matches whatever was passed in.
            Id = sample.ProcessId;
            Name = sample.ProcessName;

            // The details are stored before the SID check so that DetailedInformations is never
            // left null for a caller that reads it after the process has been discarded.
            UpdateDetails(sampleDetails);

            // A process whose owner SID could not be resolved is flagged and returns early. In
            // that case no performance data object is created and no totals are added, so only the
            // sample count and the identity change.
            if (string.IsNullOrEmpty(DetailedInformations.UserInformations.UserSid))
            {
                // The flag is only ever set to true in this class and is never cleared, not even
                // by Reset. Clearing it is up to whoever reads ShouldDiscard.
                ShouldDiscard = true;
                return;
            }

            // Try to update the CPU performance data
            UpdatePerformanceData(sample);

            // This has to run after UpdatePerformanceData, because it reads the CPU usage from
            // _processData. Calling it first on a new entry would dereference a null reference.
            UpdateTikcsAndTotals(sample);
        }

        /// <summary>
        /// Updates the last process performance data
        /// </summary>
        /// <param name="sample">The sample.</param>
        private void UpdatePerformanceData(ProcessInfo sample)
        {
            // CPU usages can only be calculated if 2 performance ticks are available
            if (_processData != null)
                return;

            // Update performance tick data
            _processData = new ProcessData((uint)sample.ProcessId, sample.ProcessName, sample.UserTime, sample.KernelTime);
        }

        /// <summary>
        /// Updates the sample.
        /// </summary>
        /// <param name="sample">The sample.</param>
        public void UpdateSample(ProcessInfo sample)
        {
            // Update the sample count.
            _sampleCount++;

            // Try to update the CPU performance data
            UpdatePerformanceData(sample);

            // Update the cpu tick data
            _processData.UpdateCpuUsage(sample.UserTime, sample.KernelTime);

            // Every counter setter called from here adds its value to the matching total. If this
            // runs twice for one sample, that sample is counted twice in every total, while
            // _sampleCount has only gone up once.
            UpdateTikcsAndTotals(sample);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Resets counters
            _sampleCount = 0;
            // Clearing the performance data makes the next UpdateSample build a fresh ProcessData
            // from that sample's user and kernel times. CPU usage then starts again from a new
            // baseline instead of carrying on from the previous period.
            _processData = null;
            UpdateLastUpdateDate(DateTime.MinValue);
            UpdateTotalCpuUsage(0);
            UpdateTotalPoolPagedBytes(0);
            UpdateTotalPoolNonPagedBytes(0);
            UpdateVirtualBytesTotal(0);
            UpdateTotalWorkingSet(0);
            UpdateTotalWorkingSetPrivate(0);
            // The working set total is cleared a second time here. Both calls set the same field
            // to zero, so the repeat has no further effect.
            UpdateTotalWorkingSet(0);
            UpdateTotalPrivateBytes(0);
            UpdateTotalReadOperationCount(0);
            UpdateTotalWriteOperationCount(0);
            UpdateTotalReadTransferCount(0);
            UpdateTotalWriteTransferCount(0);

            // Reset ticks counter.
            LastCpuUsage = 0;
            LastPoolPagedBytes = 0;
            LastPoolNonpagedBytes = 0;
            LastVirtualBytes = 0;
            LastWorkingSet = 0;
            LastWorkingSetPrivate = 0;
            LastPrivateBytes = 0;
            LastReadOperationCount = 0;
            LastWriteOperationCount = 0;
            LastReadTransferCount = 0;
            LastWriteTransferCount = 0;
        }

        /// <summary>
        /// Updates the tikcs and totals.
        /// </summary>
        /// <param name="sample">The sample.</param>
        private void UpdateTikcsAndTotals(ProcessInfo sample)
        {
            // LastUpdate takes the sample's own timestamp, not the time of the call.
            UpdateLastUpdateDate(sample.TimeStamp);
            // CpuUsage comes from the stored ProcessData, not straight from the sample. Its value
            // depends on how many user and kernel time readings it has been given since it was
            // created.
            var currentCpuTicks = _processData.CpuUsage;
            // Each of these assignments goes through a setter that adds the new value to a running
            // float total. For example, three samples of 100, 200 and 300 bytes leave a total of
            // 600 and an average of 200. Once a float total grows very large, small additions are
            // absorbed by float precision.
            LastCpuUsage = currentCpuTicks;
            LastPoolPagedBytes = sample.PoolPagedBytes;
            LastPoolNonpagedBytes = sample.PoolNonpagedBytes;
            LastVirtualBytes = sample.VirtualBytes;
            LastWorkingSet = sample.WorkingSet;
            LastWorkingSetPrivate = sample.WorkingSetPrivate;
            LastPrivateBytes = sample.PrivateBytes;
            LastReadOperationCount = sample.ReadOperationCount;
            LastWriteOperationCount = sample.WriteOperationCount;
            LastReadTransferCount = sample.ReadTransferCount;
            LastWriteTransferCount = sample.WriteTransferCount;
        }

        /// <summary>
        /// Determines whether [is same process instance] [the specified sample].
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <returns>
        ///   <c>true</c> if [is same process instance] [the specified sample]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSameProcessInstance(ProcessInfo sample)
        {
            // An entry matches only when both the PID and the process name are equal. A reused PID
            // under a different name is treated as a different process. Name comparison is ordinal
            // and case-sensitive, since it uses string ==.
            return sample.ProcessId == Id && sample.ProcessName == Name;
        }
    }
}
