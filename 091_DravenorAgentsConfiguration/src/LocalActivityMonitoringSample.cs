/*
 * Pairs a timestamp with the list of ProcessInfo entries captured at that moment, in a
 * serializable struct.
 */
using System;
using System.Collections.Generic;
using Dravenor.Utilities.Microsoft.ProcessMgmt;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Stores a sample of the local processes
    /// </summary>
    [Serializable()]
    public struct LocalActivityMonitoringSample
    {
        /// <summary>
        /// The call to this() assigns the struct's auto-property backing fields before the setters
        /// run.
        /// </summary>
        public LocalActivityMonitoringSample(DateTime timeStamp, IList<ProcessInfo> value)
            : this()
        {
            TimeStamp = timeStamp;
            Value = value;
        }

        public DateTime TimeStamp { get; set; }
        public IList<ProcessInfo> Value { get; set; }

    }
}
