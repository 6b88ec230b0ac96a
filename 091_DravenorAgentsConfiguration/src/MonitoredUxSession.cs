using System;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Equivalent of sysmon in ux monitoring
    /// </summary>
    public class MonitoredUxSession
    {
        /// <summary>
        /// sample count
        /// </summary>
        private long _sampleCount;
        /// <summary>
        /// last updatev
        /// </summary>
        private DateTime _lastUpdate;
        /// <summary>
        /// the session Id
        /// </summary>
        private int _sessionId;
        /// <summary>
        /// the session guid
        /// </summary>
        private Guid _sessionGuid;
        /// <summary>
        /// the user name
        /// </summary>
        private string _userName;
        /// <summary>
        /// global total execution
        /// </summary>
        private long _globalExecutionTotal;
        /// <summary>
        /// total data copy time
        /// </summary>
        private long _dataCopyTotal;
        /// <summary>
        /// total data open time
        /// </summary>
        private long _dataOpenTotal;
        /// <summary>
        /// total data read time
        /// </summary>
        private long _dataReadTotal;
        /// <summary>
        /// data create total
        /// </summary>
        private long _dataCreateTotal;
        /// <summary>
        /// data compute total time
        /// </summary>
        private long _dataComputeTotal;
        /// <summary>
        /// data write total time
        /// </summary>
        private long _dataWriteTotal;

        /// <summary>
        /// last global execution time
        /// </summary>
        private long _lastGlobalExecution;
        /// <summary>
        /// last data copy time
        /// </summary>
        private long _lastDataCopy;
        /// <summary>
        /// last data open time
        /// </summary>
        private long _lastDataOpen;
        /// <summary>
        /// last data read time
        /// </summary>
        private long _lastDataRead;
        /// <summary>
        /// last data create time
        /// </summary>
        private long _lastDataCreate;
        /// <summary>
        /// last data computet time
        /// </summary>
        private long _lastDataCompute;
        /// <summary>
        /// last data write time
        /// </summary>
        private long _lastDataWrite;

        /// <summary>
        /// init with a sample
        /// </summary>
        /// <param name="sample">sample</param>
        public MonitoredUxSession(LocalUxMonitoringEntry sample)
        {
            // The constructor sets the session identity and counts the first sample. Unlike the
            // system counters, the UX timings are used as they are, so this first sample already
            // goes into the totals.
            InitializeSample(sample);
        }

        /// <summary>
        /// the last time this entry was updated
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
        /// the session Id
        /// </summary>
        public int SessionId => _sessionId;

        /// <summary>
        /// Changes the session id.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateSessionId(int value)
        {
            _sessionId = value;
        }
        /// <summary>
        /// the session's guid
        /// </summary>
        public Guid SessionGuid => _sessionGuid;

        /// <summary>
        /// Changes the session guid.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateSessionGuid(Guid value)
        {
            _sessionGuid = value;
        }

        /// <summary>
        /// the session's user name
        /// </summary>
        public string UserName => _userName;

        /// <summary>
        /// Changes the user name.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateUserName(string value)
        {
            _userName = value;
        }
        /// <summary>
        /// global execution total
        /// </summary>
        public long GlobalExecutionTotal => _globalExecutionTotal;

        /// <summary>
        /// Changes the global execution total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateGlobalExecutionTotal(long value)
        {
            _globalExecutionTotal = value;
        }

        /// <summary>
        /// data copy total
        /// </summary>
        public long DataCopyTotal => _dataCopyTotal;

        /// <summary>
        /// Changes the data copy total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateDataCopyTotal(long value)
        {
            _dataCopyTotal = value;
        }

        /// <summary>
        /// data open total
        /// </summary>
        public long DataOpenTotal => _dataOpenTotal;

        /// <summary>
        /// Changes the data open total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateDataOpenTotal(long value)
        {
            _dataOpenTotal = value;
        }
        /// <summary>
        /// data read total
        /// </summary>
        public long DataReadTotal => _dataReadTotal;

        /// <summary>
        /// Changes the data read total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateDataReadTotal(long value)
        {
            _dataReadTotal = value;
        }
        /// <summary>
        /// data create total
        /// </summary>
        public long DataCreateTotal => _dataCreateTotal;

        /// <summary>
        /// Changes the data create total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateDataCreateTotal(long value)
        {
            _dataCreateTotal = value;
        }
        /// <summary>
        /// data compute total
        /// </summary>
        public long DataComputeTotal => _dataComputeTotal;

        /// <summary>
        /// Changes the data compute total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateDataComputeTotal(long value)
        {
            _dataComputeTotal = value;
        }
        /// <summary>
        /// Data write total
        /// </summary>
        public long DataWriteTotal => _dataWriteTotal;

        /// <summary>
        /// Changes the data write total.
        /// </summary>
        /// <param name="value">The value to set</param>
        private void UpdateDataWriteTotal(long value)
        {
            _dataWriteTotal = value;
        }

        /// <summary>
        /// Global execution average
        /// </summary>
        public long GlobalExecutionAverage => _sampleCount == 0 ? 0 : GlobalExecutionTotal / _sampleCount;

        /// <summary>
        /// data copy average
        /// </summary>
        public long DataCopyAverage => _sampleCount == 0 ? 0 : DataCopyTotal / _sampleCount;
        /// <summary>
        /// data open average
        /// </summary>
        public long DataOpenAverage => _sampleCount == 0 ? 0 : DataOpenTotal / _sampleCount;
        /// <summary>
        /// data read average
        /// </summary>
        public long DataReadAverage => _sampleCount == 0 ? 0 : DataReadTotal / _sampleCount;
        /// <summary>
        /// data create average
        /// </summary>
        public long DataCreateAverage => _sampleCount == 0 ? 0 : DataCreateTotal / _sampleCount;
        /// <summary>
        /// data compute average
        /// </summary>
        public long DataComputeAverage => _sampleCount == 0 ? 0 : DataComputeTotal / _sampleCount;
        /// <summary>
        /// data write average
        /// </summary>
        public long DataWriteAverage => _sampleCount == 0 ? 0 : DataWriteTotal / _sampleCount;

        /// <summary>
        /// Last global execution time
        /// </summary>
        public long LastGlobalExecution
        {
            get => _lastGlobalExecution;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateGlobalExecutionTotal(GlobalExecutionTotal + value);

                _lastGlobalExecution = value;
            }
        }


        /// <summary>
        /// Last data copy execution time
        /// </summary>
        public long LastDataCopy
        {
            get => _lastDataCopy;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateDataCopyTotal(DataCopyTotal + value);

                _lastDataCopy = value;
            }
        }

        /// <summary>
        /// Last data open execution time
        /// </summary>
        public long LastDataOpen
        {
            get => _lastDataOpen;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateDataOpenTotal(DataOpenTotal + value);

                _lastDataOpen = value;
            }
        }

        /// <summary>
        /// Last data read execution time
        /// </summary>
        public long LastDataRead
        {
            get => _lastDataRead;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateDataReadTotal(DataReadTotal + value);

                _lastDataRead = value;
            }
        }

        /// <summary>
        /// Last data create execution time
        /// </summary>
        public long LastDataCreate
        {
            get => _lastDataCreate;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateDataCreateTotal(DataCreateTotal + value);

                _lastDataCreate = value;
            }
        }
        /// <summary>
        /// Last data compute execution time
        /// </summary>
        public long LastDataCompute
        {
            get => _lastDataCompute;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateDataComputeTotal(DataComputeTotal + value);

                _lastDataCompute = value;
            }
        }
        /// <summary>
        /// Last data write execution time
        /// </summary>
        public long LastDataWrite
        {
            get => _lastDataWrite;
            set
            {
                // Update the total at the same time the value is updated.
                UpdateDataWriteTotal(DataWriteTotal + value);

                _lastDataWrite = value;
            }
        }
        /// <summary>
        /// initializes the current instance with a first sample, including the session identity
        /// </summary>
        /// <param name="sample">sample</param>
        private void InitializeSample(LocalUxMonitoringEntry sample)
        {
            // Increment sample count
            _sampleCount++;

            // Update the session Id
            UpdateSessionId(sample.SessionId);

            // Update the session guid
            UpdateSessionGuid(sample.SessionGuid);

            // Update the user name
            UpdateUserName(sample.UserName);

            UpdateValues(sample);
        }

        /// <summary>
        /// updates the current instance with a new sample
        /// </summary>
        /// <param name="sample">sample</param>
        public void UpdateSample(LocalUxMonitoringEntry sample)
        {
            // Increment sample count
            _sampleCount++;

            // UpdateSample does not check whether the sample belongs to the same session. The
            // caller must route samples by session.
            UpdateValues(sample);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Reset keeps the session identity and clears only the count, the timestamp and the
            // timings.
            _sampleCount = 0;
            UpdateLastUpdate(DateTime.MinValue);
            UpdateGlobalExecutionTotal(0);
            UpdateDataCopyTotal(0);
            UpdateDataOpenTotal(0);
            UpdateDataReadTotal(0);
            UpdateDataCreateTotal(0);
            UpdateDataComputeTotal(0);
            UpdateDataWriteTotal(0);

            LastGlobalExecution = 0;
            LastDataCopy = 0;
            LastDataOpen = 0;
            LastDataRead = 0;
            LastDataCreate = 0;
            LastDataCompute = 0;
            LastDataWrite = 0;
        }

        /// <summary>
        /// updates the last update date and the last values with the sample
        /// </summary>
        /// <param name="sample">sample</param>
        private void UpdateValues(LocalUxMonitoringEntry sample)
        {
            // update the last update date
            UpdateLastUpdate(sample.SampleTimeStamp);

            LastGlobalExecution = sample.GlobalExecution;
            LastDataCopy = sample.DataCopy;
            LastDataOpen = sample.DataOpen;
            LastDataRead = sample.DataRead;
            LastDataCreate = sample.DataCreate;
            LastDataCompute = sample.DataCompute;
            LastDataWrite = sample.DataWrite;
        }
    }
}
