using System;
using System.Diagnostics;
using Dravenor.Utilities.Utils;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Equivalent of LocalSystemMonitoringEntry on Systems counters
    /// </summary>
    public class MonitoredSystemCounters
    {
        /// <summary>
        /// Number of sample taken
        /// </summary>
        private long _sampleCount;

        /// <summary>
        /// Last time the entry was updated
        /// </summary>
        private DateTime _lastUpdate;

        /// <summary>
        /// Total percent processor time
        /// </summary>
        private float _percentProcessorTimeTotal;
        /// <summary>
        /// Total processor queue length
        /// </summary>
        private float _processorQueueLengthTotal;
        /// <summary>
        /// Total available mbytes
        /// </summary>
        private float _availableMBytesTotal;
        /// <summary>
        /// Total percent committed bytes in use
        /// </summary>
        private float _percentCommittedBytesInUseTotal;
        /// <summary>
        /// Total context switches per second
        /// </summary>
        private float _contextSwitchesPerSecondTotal;
        /// <summary>
        /// total file reads per second
        /// </summary>
        private float _fileReadOperationsPerSecondTotal;
        /// <summary>
        /// Total file writes per second
        /// </summary>
        private float _fileWriteOperationsPerSecondTotal;
        /// <summary>
        /// Total disk queue length
        /// </summary>
        private float _diskQueueLengthTotal;
        /// <summary>
        /// Total page file usage
        /// </summary>
        private float _pageFileUsageTotal;
        /// <summary>
        /// Total process percent processor time
        /// </summary>
        private float _processTotalPercentProcessorTimeTotal;
        /// <summary>
        /// Total process working set private
        /// </summary>
        private float _processTotalWorkingSetPrivateTotal;
        /// <summary>
        /// Total process work set
        /// </summary>
        private float _processTotalWorkingSetTotal;
        /// <summary>
        /// Total sessions
        /// </summary>
        private float _totalSessionsTotal;

        /// <summary>
        /// last percent processor time
        /// </summary>
        private float _lastPercentProcessorTime;
        /// <summary>
        /// Last processor queue length
        /// </summary>
        private float _lastProcessorQueueLength;
        /// <summary>
        /// Last available mbytes
        /// </summary>
        private float _lastAvailableMBytes;
        /// <summary>
        /// Last committed bytes in use
        /// </summary>
        private float _lastPercentCommittedBytesInUse;
        /// <summary>
        /// last context switches per second
        /// </summary>
        private float _lastContextSwitchesPerSecond;
        /// <summary>
        /// last file read per second
        /// </summary>
        private float _lastFileReadOperationsPerSecond;
        /// <summary>
        /// last file write per second
        /// </summary>
        private float _lastFileWriteOperationsPerSecond;
        /// <summary>
        /// Last disk queue length
        /// </summary>
        private float _lastDiskQueueLength;
        /// <summary>
        /// last page file use.
        /// </summary>
        private float _lastPageFileUsage;
        /// <summary>
        /// last process percent processor
        /// </summary>
        private float _lastProcessTotalPercentProcessorTime;
        /// <summary>
        /// Last process working set private
        /// </summary>
        private float _lastProcessTotalWorkingSetPrivate;
        /// <summary>
        /// Last process working set.
        /// </summary>
        private float _lastProcessTotalWorkingSet;
        /// <summary>
        /// last total sessions
        /// </summary>
        private float _lastTotalSessions;

        /// <summary>
        /// Init all total counter with the intial sample values
        /// </summary>
        /// <param name="sample">a sysmon value</param>
        public MonitoredSystemCounters(CounterSampleData sample)
        {
            // The first sample only becomes the current sample and sets the timestamp. Per-counter
            // values need two samples, so nothing is added to the totals yet.
            UpdateSampleValues(sample);
        }

        /// <summary>
        /// last update date
        /// </summary>
        public DateTime LastUpdate => _lastUpdate;

        /// <summary>
        /// Changes the last update date.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateLastUpdate(DateTime value)
        {
            _lastUpdate = value;
        }
        /// <summary>
        /// Average of the percents processor
        /// </summary>
        public float PercentProcessorTimeAverage
        {
            get
            {
                // The first sample after construction or Reset contributes nothing to the totals,
                // so the totals hold _sampleCount - 1 values. A count of 0 or 1 returns 0 here and
                // avoids dividing by zero or by a negative number. For example, after 4 samples
                // with rates 10, 20 and 30 computed, the average is 60 / 3 = 20.
                if (_sampleCount <= 1) return 0;

                return PercentProcessorTimeTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average processor queue length
        /// </summary>
        public float ProcessorQueueLengthAverage
        {
            get
            {
                // As with the other averages, this divides by _sampleCount - 1 because the first
                // sample of a period only establishes a baseline.
                if (_sampleCount <= 1) return 0;

                return ProcessorQueueLengthTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average of the available mbytes
        /// </summary>
        public float AvailableMBytesAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return AvailableMBytesTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average of percentCOmmittedInUse bytes
        /// </summary>
        public float PercentCommittedBytesInUseAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return PercentCommittedBytesInUseTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average context switches per second
        /// </summary>
        public float ContextSwitchesPerSecondAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return ContextSwitchesPerSecondTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// average files read per second
        /// </summary>
        public float FileReadOperationsPerSecondAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return FileReadOperationsPerSecondTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average files write per second
        /// </summary>
        public float FileWriteOperationsPerSecondAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return FileWriteOperationsPerSecondTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average disk queue length
        /// </summary>
        public float DiskQueueLengthAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return DiskQueueLengthTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average page file usage
        /// </summary>
        public float PageFileUsageAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return PageFileUsageTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average process percent processor time usage
        /// </summary>
        public float ProcessTotalPercentProcessorTimeAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return ProcessTotalPercentProcessorTimeTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average process total working set usage
        /// </summary>
        public float ProcessTotalWorkingSetPrivateAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return ProcessTotalWorkingSetPrivateTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average process total working set usage
        /// </summary>
        public float ProcessTotalWorkingSetAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return ProcessTotalWorkingSetTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// Average total sessions
        /// </summary>
        public float TotalSessionsAverage
        {
            get
            {
                if (_sampleCount <= 1) return 0;

                return TotalSessionsTotal / (_sampleCount - 1);
            }
        }

        /// <summary>
        /// percent processor time total
        /// </summary>
        public float PercentProcessorTimeTotal => _percentProcessorTimeTotal;

        /// <summary>
        /// Changes the percent processor time total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdatePercentProcessorTimeTotal(float value)
        {
            _percentProcessorTimeTotal = value;
        }

        /// <summary>
        /// processor queue length total
        /// </summary>
        public float ProcessorQueueLengthTotal => _processorQueueLengthTotal;

        /// <summary>
        /// Changes the processor queue length total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateProcessorQueueLengthTotal(float value)
        {
            _processorQueueLengthTotal = value;
        }

        /// <summary>
        /// available mbytes total
        /// </summary>
        public float AvailableMBytesTotal => _availableMBytesTotal;

        /// <summary>
        /// Changes the available mbytes total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateAvailableMBytesTotal(float value)
        {
            _availableMBytesTotal = value;
        }

        /// <summary>
        /// percent committed bytes in use total
        /// </summary>
        public float PercentCommittedBytesInUseTotal => _percentCommittedBytesInUseTotal;

        /// <summary>
        /// Changes the percent committed bytes in use total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdatePercentCommittedBytesInUseTotal(float value)
        {
            _percentCommittedBytesInUseTotal = value;
        }

        /// <summary>
        /// Context swithes per second total
        /// </summary>
        public float ContextSwitchesPerSecondTotal => _contextSwitchesPerSecondTotal;

        /// <summary>
        /// Changes the context switches per second total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateContextSwitchesPerSecondTotal(float value)
        {
            _contextSwitchesPerSecondTotal = value;
        }

        /// <summary>
        /// Read files operations per second total
        /// </summary>
        public float FileReadOperationsPerSecondTotal => _fileReadOperationsPerSecondTotal;

        /// <summary>
        /// Changes the file read operations per second total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateFileReadOperationsPerSecondTotal(float value)
        {
            _fileReadOperationsPerSecondTotal = value;
        }

        /// <summary>
        /// write files operations
        /// </summary>
        public float FileWriteOperationsPerSecondTotal => _fileWriteOperationsPerSecondTotal;

        /// <summary>
        /// Changes the file write operations per second total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateFileWriteOperationsPerSecondTotal(float value)
        {
            _fileWriteOperationsPerSecondTotal = value;
        }

        /// <summary>
        /// Disk queue length total
        /// </summary>
        public float DiskQueueLengthTotal => _diskQueueLengthTotal;

        /// <summary>
        /// Changes the disk queue length operation.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateDiskQueueLengthOperation(float value)
        {
            _diskQueueLengthTotal = value;
        }

        /// <summary>
        /// Page file usage total
        /// </summary>
        public float PageFileUsageTotal => _pageFileUsageTotal;

        /// <summary>
        /// Changes the Page files usage operation.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdatePageFileUsageOperation(float value)
        {
            _pageFileUsageTotal = value;
        }

        /// <summary>
        /// Gets the Process total percent processor time.
        /// </summary>
        public float ProcessTotalPercentProcessorTimeTotal => _processTotalPercentProcessorTimeTotal;

        /// <summary>
        /// Changes the Process total percent processor time
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateProcessTotalPercentProcessorTime(float value)
        {
            _processTotalPercentProcessorTimeTotal = value;
        }

        /// <summary>
        /// Gets the Process total working set private.
        /// </summary>
        public float ProcessTotalWorkingSetPrivateTotal => _processTotalWorkingSetPrivateTotal;

        /// <summary>
        /// Changes the Process total working set private
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateProcessTotalWorkingSetPrivate(float value)
        {
            _processTotalWorkingSetPrivateTotal = value;
        }

        /// <summary>
        /// Gets the Process total working set total.
        /// </summary>
        public float ProcessTotalWorkingSetTotal => _processTotalWorkingSetTotal;

        /// <summary>
        /// Changes the Process total working set total
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateProcessTotalWorkingSetTotal(float value)
        {
            _processTotalWorkingSetTotal = value;
        }

        /// <summary>
        /// Gets the Tolals sessions total.
        /// </summary>
        public float TotalSessionsTotal => _totalSessionsTotal;

        /// <summary>
        /// Changes the Total sessions operation
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateTotalSessionsOperation(float value)
        {
            _totalSessionsTotal = value;
        }

        /// <summary>
        /// Last percent prcessor time
        /// </summary>
        public float LastPercentProcessorTime
        {
            get => _lastPercentProcessorTime;
            set
            {
                // The total is updated before the last value is stored. Reset relies on this: it
                // zeroes the totals first and then assigns 0 here, which keeps them at zero.
                UpdatePercentProcessorTimeTotal(PercentProcessorTimeTotal + value);

                _lastPercentProcessorTime = value;
            }
        }
        /// <summary>
        /// last processor queue length
        /// </summary>
        public float LastProcessorQueueLength
        {
            get => _lastProcessorQueueLength;
            set
            {
                UpdateProcessorQueueLengthTotal(ProcessorQueueLengthTotal + value);

                _lastProcessorQueueLength = value;
            }
        }

        /// <summary>
        /// last available mbytes
        /// </summary>
        public float LastAvailableMBytes
        {
            get => _lastAvailableMBytes;
            set
            {
                UpdateAvailableMBytesTotal(AvailableMBytesTotal + value);

                _lastAvailableMBytes = value;
            }
        }
        /// <summary>
        /// last percent committed bytes in use
        /// </summary>
        public float LastPercentCommittedBytesInUse
        {
            get => _lastPercentCommittedBytesInUse;
            set
            {
                UpdatePercentCommittedBytesInUseTotal(PercentCommittedBytesInUseTotal + value);

                _lastPercentCommittedBytesInUse = value;
            }
        }

        /// <summary>
        /// Last context switches per second
        /// </summary>
        public float LastContextSwitchesPerSecond
        {
            get => _lastContextSwitchesPerSecond;
            set
            {
                UpdateContextSwitchesPerSecondTotal(ContextSwitchesPerSecondTotal + value);

                _lastContextSwitchesPerSecond = value;
            }
        }
        /// <summary>
        /// Last file read operation per second
        /// </summary>
        public float LastFileReadOperationsPerSecond
        {
            get => _lastFileReadOperationsPerSecond;
            set
            {
                UpdateFileReadOperationsPerSecondTotal(FileReadOperationsPerSecondTotal + value);

                _lastFileReadOperationsPerSecond = value;
            }
        }
        /// <summary>
        /// Last file write operation per second
        /// </summary>
        public float LastFileWriteOperationsPerSecond
        {
            get => _lastFileWriteOperationsPerSecond;
            set
            {
                UpdateFileWriteOperationsPerSecondTotal(FileWriteOperationsPerSecondTotal + value);

                _lastFileWriteOperationsPerSecond = value;
            }
        }
        /// <summary>
        /// last disk queue length operation
        /// </summary>
        public float LastDiskQueueLength
        {
            get => _lastDiskQueueLength;
            set
            {
                UpdateDiskQueueLengthOperation(DiskQueueLengthTotal + value);

                _lastDiskQueueLength = value;
            }
        }
        /// <summary>
        /// Last page file usage operation
        /// </summary>
        public float LastPageFileUsage
        {
            get => _lastPageFileUsage;
            set
            {
                UpdatePageFileUsageOperation(PageFileUsageTotal + value);

                _lastPageFileUsage = value;
            }
        }

        /// <summary>
        /// Last process total percent processor
        /// </summary>
        public float LastProcessTotalPercentProcessorTime
        {
            get => _lastProcessTotalPercentProcessorTime;
            set
            {
                UpdateProcessTotalPercentProcessorTime(ProcessTotalPercentProcessorTimeTotal + value);

                _lastProcessTotalPercentProcessorTime = value;
            }
        }

        /// <summary>
        /// Last process total working set private
        /// </summary>
        public float LastProcessTotalWorkingSetPrivate
        {
            get => _lastProcessTotalWorkingSetPrivate;
            set
            {
                UpdateProcessTotalWorkingSetPrivate(ProcessTotalWorkingSetPrivateTotal + value);

                _lastProcessTotalWorkingSetPrivate = value;
            }
        }
        /// <summary>
        /// Last process total working set
        /// </summary>
        public float LastProcessTotalWorkingSet
        {
            get => _lastProcessTotalWorkingSet;
            set
            {
                UpdateProcessTotalWorkingSetTotal(ProcessTotalWorkingSetTotal + value);

                _lastProcessTotalWorkingSet = value;
            }
        }

        /// <summary>
        /// last tot4al sessions count
        /// </summary>
        public float LastTotalSessions
        {
            get => _lastTotalSessions;
            set
            {
                UpdateTotalSessionsOperation(TotalSessionsTotal + value);

                _lastTotalSessions = value;
            }
        }

        /// <summary>
        /// current sample; setting it keeps the former one as previous sample
        /// </summary>
        public CounterSampleData CurrentSample
        {
            get => _currentSample;
            set
            {
                // The previous sample is shifted on every assignment. Setting CurrentSample from
                // outside this class also moves the baseline that the next UpdateSample will
                // compute against.
                _previousSample = _currentSample;
                _currentSample = value;
            }
        }
        /// <summary>
        /// previous sample
        /// </summary>
        private CounterSampleData _previousSample;
        /// <summary>
        /// current sample
        /// </summary>
        private CounterSampleData _currentSample;

        /// <summary>
        /// updates this counter with a new sample
        /// </summary>
        /// <param name="sample"></param>
        public void UpdateSample(CounterSampleData sample)
        {
            UpdateSampleValues(sample);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            _sampleCount = 0;
            // Both samples are cleared, and _sampleCount is reset to 0. The next sample therefore
            // only re-establishes the baseline, which keeps the null _previousSample from being
            // read in the Get methods.
            _previousSample = null;
            _currentSample = null;
            UpdateLastUpdate(DateTime.MinValue);
            UpdatePercentProcessorTimeTotal(0);
            UpdateProcessorQueueLengthTotal(0);
            UpdateAvailableMBytesTotal(0);
            UpdatePercentCommittedBytesInUseTotal(0);
            UpdateContextSwitchesPerSecondTotal(0);
            UpdateFileReadOperationsPerSecondTotal(0);
            UpdateFileWriteOperationsPerSecondTotal(0);
            UpdateDiskQueueLengthOperation(0);
            UpdatePageFileUsageOperation(0);
            UpdateProcessTotalPercentProcessorTime(0);
            UpdateProcessTotalWorkingSetPrivate(0);
            UpdateProcessTotalWorkingSetTotal(0);
            UpdateTotalSessionsOperation(0);

            LastPercentProcessorTime = 0;
            LastProcessorQueueLength = 0;
            LastAvailableMBytes = 0;
            LastPercentCommittedBytesInUse = 0;
            LastContextSwitchesPerSecond = 0;
            LastFileReadOperationsPerSecond = 0;
            LastFileWriteOperationsPerSecond = 0;
            LastDiskQueueLength = 0;
            LastPageFileUsage = 0;
            LastProcessTotalPercentProcessorTime = 0;
            LastProcessTotalWorkingSetPrivate = 0;
            LastProcessTotalWorkingSet = 0;
            LastTotalSessions = 0;
        }

        /// <summary>
        /// updates this counter with a new sample
        /// </summary>
        /// <param name="sample"></param>
        private void UpdateSampleValues(CounterSampleData sample)
        {
            // save current as previous
            CurrentSample = sample;

            // The count goes up even for the baseline sample. This is why the averages divide by
            // _sampleCount - 1.
            _sampleCount++;

            UpdateLastUpdate(CurrentSample.SampleTimeStamp);

            // for the very first time, the sample is discarded
            if (_sampleCount < 2)
            {
                return;
            }

            // Set Last result as the one calculated from previous and current samples
            LastPercentProcessorTime = GetLastPercentProcessorTime();

            LastProcessorQueueLength = GetLastProcessorQueueLength();

            LastAvailableMBytes = GetLastAvailableMBytes();

            LastPercentCommittedBytesInUse = GetLastPercentCommittedBytesInUse();

            LastContextSwitchesPerSecond = GetLastContextSwitchesPerSecond();

            LastFileReadOperationsPerSecond = GetLastFileReadOperationsPerSecond();

            LastFileWriteOperationsPerSecond = GetLastFileWriteOperationsPerSecond();

            LastDiskQueueLength = GetLastDiskQueueLength();

            LastPageFileUsage = GetLastPageFileUsage();

            LastProcessTotalPercentProcessorTime = GetLastProcessTotalPercentProcessorTime();

            LastProcessTotalWorkingSetPrivate = GetLastProcessTotalWorkingSetPrivate();

            LastProcessTotalWorkingSet = GetLastProcessTotalWorkingSet();

            LastTotalSessions = GetLastTotalSessions();
        }

        /// <summary>
        /// Gets the last total sessions.
        /// </summary>
        /// <returns></returns>
        private float GetLastTotalSessions()
        {
            // One is subtracted from the session count calculated from the two samples. With a
            // calculated value of 5, the stored value is 4.
            return Calculate(_previousSample.TotalSessions, CurrentSample.TotalSessions) - 1;
        }

        /// <summary>
        /// Gets the last process total working set.
        /// </summary>
        /// <returns></returns>
        private float GetLastProcessTotalWorkingSet()
        {
            return Calculate(_previousSample.ProcessTotalWorkingSet, CurrentSample.ProcessTotalWorkingSet);
        }

        /// <summary>
        /// Gets the last process total working set private.
        /// </summary>
        /// <returns></returns>
        private float GetLastProcessTotalWorkingSetPrivate()
        {
            // Before Vista this counter is reported as 0, and that 0 still counts toward the
            // sample count. The average is therefore diluted on those systems rather than being
            // left undefined.
            return VersionInfo.IsWindowsVistaOrGreater()
                ? Calculate(_previousSample.ProcessTotalWorkingSetPrivate,
                    CurrentSample.ProcessTotalWorkingSetPrivate)
                : 0f;
        }

        /// <summary>
        /// Gets the last process total percent processor time.
        /// </summary>
        /// <returns></returns>
        private float GetLastProcessTotalPercentProcessorTime()
        {
            // The raw value of the process total counter is calculated separately from the idle
            // process counter, and the idle share is then subtracted from it.
            var rawValue = Calculate(_previousSample.ProcessTotalPercentProcessorTime,
                CurrentSample.ProcessTotalPercentProcessorTime);
            var idleValue = Calculate(_previousSample.IdleProcessTotalCpu, CurrentSample.IdleProcessTotalCpu);

            // Dividing by the logical processor count brings the result down to a single-machine
            // percentage. For example, a raw value of 500 with an idle value of 300 on 4
            // processors gives (500 - 300) / 4 = 50.
            var totalCpuUsage = (rawValue - idleValue) / Environment.ProcessorCount;

            return totalCpuUsage;
        }

        /// <summary>
        /// Gets the last page file usage.
        /// </summary>
        /// <returns></returns>
        private float GetLastPageFileUsage()
        {
            return Calculate(_previousSample.PageFileUsage, CurrentSample.PageFileUsage);
        }

        /// <summary>
        /// Gets the last disk queue length.
        /// </summary>
        /// <returns></returns>
        private float GetLastDiskQueueLength()
        {
            return Calculate(_previousSample.DiskQueueLength, CurrentSample.DiskQueueLength);
        }

        /// <summary>
        /// Gets the last file write operations per second.
        /// </summary>
        /// <returns></returns>
        private float GetLastFileWriteOperationsPerSecond()
        {
            return Calculate(_previousSample.FileWriteOperationsPerSecond, CurrentSample.FileWriteOperationsPerSecond);
        }

        /// <summary>
        /// Gets the last file read operations per second.
        /// </summary>
        /// <returns></returns>
        private float GetLastFileReadOperationsPerSecond()
        {
            return Calculate(_previousSample.FileReadOperationsPerSecond, CurrentSample.FileReadOperationsPerSecond);
        }

        /// <summary>
        /// Gets the last context switches per second.
        /// </summary>
        /// <returns></returns>
        private float GetLastContextSwitchesPerSecond()
        {
            return Calculate(_previousSample.ContextSwitchesPerSecond, CurrentSample.ContextSwitchesPerSecond);
        }

        /// <summary>
        /// Gets the last percent committed bytes in use.
        /// </summary>
        /// <returns></returns>
        private float GetLastPercentCommittedBytesInUse()
        {
            return Calculate(_previousSample.PercentCommittedBytesInUse, CurrentSample.PercentCommittedBytesInUse);
        }

        /// <summary>
        /// Gets the last available M bytes.
        /// </summary>
        /// <returns></returns>
        private float GetLastAvailableMBytes()
        {
            return Calculate(_previousSample.AvailableMBytes, CurrentSample.AvailableMBytes);
        }

        /// <summary>
        /// Gets the last processor queue length.
        /// </summary>
        /// <returns></returns>
        private float GetLastProcessorQueueLength()
        {
            return Calculate(_previousSample.ProcessorQueueLength, CurrentSample.ProcessorQueueLength);
        }

        /// <summary>
        /// Gets the last percent processor time.
        /// </summary>
        /// <returns></returns>
        private float GetLastPercentProcessorTime()
        {
            return Calculate(_previousSample.PercentProcessorTime, CurrentSample.PercentProcessorTime);
        }

        /// <summary>
        /// Calculates the specified previous.
        /// </summary>
        /// <param name="previous">The previous.</param>
        /// <param name="current">The current.</param>
        /// <returns></returns>
        private static float Calculate(CounterSample previous, CounterSample current)
        {
            // This is the standard counter calculation from System.Diagnostics. How it converts
            // the two raw readings depends on each counter's type, for example as a rate over the
            // elapsed time or as an instantaneous value.
            return CounterSample.Calculate(previous, current);
        }
    }
}
