using System;

namespace Dravenor.Utilities.Microsoft.ProcessMgmt
{
    /// <summary>
    /// One sample of a running process: identity, session, CPU times (in 100 ns ticks, the unit
    /// of DateTime ticks), memory counters and IO counters, taken at TimeStamp.
    /// </summary>
    public class ProcessInfo : ICloneable
    {
        public int ProcessId { get; set; }

        /// <summary>
        /// Image name, with its extension where the system gives one (explorer.exe).
        /// </summary>
        public string ProcessName { get; set; }

        public int SessionId { get; set; }

        public long UserTime { get; set; }

        public long KernelTime { get; set; }

        public DateTime TimeStamp { get; set; }

        public long WorkingSet { get; set; }

        public long WorkingSetPrivate { get; set; }

        public long PrivateBytes { get; set; }

        public long VirtualBytes { get; set; }

        public long PoolPagedBytes { get; set; }

        public long PoolNonpagedBytes { get; set; }

        public long ReadOperationCount { get; set; }

        public long WriteOperationCount { get; set; }

        public long ReadTransferCount { get; set; }

        public long WriteTransferCount { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
