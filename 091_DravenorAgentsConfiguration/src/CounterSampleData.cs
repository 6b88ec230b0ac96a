/*
 * Holds one timestamped snapshot of system, process and session performance counters as raw
 * System.Diagnostics CounterSample values, one property per counter. For rate counters such as the
 * per-second ones, a value comes from two samples passed to CounterSample.Calculate.
 */
using System;
using System.Diagnostics;

namespace Dravenor.Agents.Configuration
{
    public class CounterSampleData
    {
        private DateTime sampleTimeStamp;

        public CounterSampleData()
        {
        }

        /// <summary>
        /// Time the snapshot was taken; when never set it is DateTime.MinValue.
        /// </summary>
        public DateTime SampleTimeStamp
        {
            set { sampleTimeStamp = value; }
            get { return sampleTimeStamp; }
        }

        /// <summary>
        /// CounterSample is a struct, so an unset property holds its default value rather than
        /// null.
        /// </summary>
        public CounterSample PercentProcessorTime { get; set; }

        public CounterSample ProcessorQueueLength { get; set; }

        public CounterSample AvailableMBytes { get; set; }

        public CounterSample PercentCommittedBytesInUse { get; set; }

        public CounterSample ContextSwitchesPerSecond { get; set; }

        public CounterSample FileReadOperationsPerSecond { get; set; }

        public CounterSample FileWriteOperationsPerSecond { get; set; }

        public CounterSample DiskQueueLength { get; set; }

        public CounterSample PageFileUsage { get; set; }

        public CounterSample ProcessTotalPercentProcessorTime { get; set; }

        public CounterSample IdleProcessTotalCpu { get; set; }

        public CounterSample ProcessTotalWorkingSetPrivate { get; set; }

        public CounterSample ProcessTotalWorkingSet { get; set; }

        public CounterSample TotalSessions { get; set; }
    }
}
