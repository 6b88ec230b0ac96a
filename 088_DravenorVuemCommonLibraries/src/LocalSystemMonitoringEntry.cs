/*
 * Serializable system-wide performance sample for one instance at a timestamp. It holds float
 * readings for processor time and queue length, available megabytes, the percentage of committed
 * bytes in use, context switches and file read and write operations per second, disk queue length,
 * page file usage, the process-total processor time and working sets, and the session count. Clone
 * returns a boxed copy of the struct.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalSystemMonitoringEntry : ICloneable
    {
        [DataMember] public long SampleId { get; set; }
        [DataMember] public DateTime SampleTimeStamp { get; set; }
        [DataMember] public Guid InstanceGuid { get; set; }
        [DataMember] public float PercentProcessorTime { get; set; }
        [DataMember] public float ProcessorQueueLength { get; set; }
        [DataMember] public float AvailableMBytes { get; set; }
        [DataMember] public float PercentCommittedBytesInUse { get; set; }
        [DataMember] public float ContextSwitchesPerSecond { get; set; }
        [DataMember] public float FileReadOperationsPerSecond { get; set; }
        [DataMember] public float FileWriteOperationsPerSecond { get; set; }
        [DataMember] public float DiskQueueLength { get; set; }
        [DataMember] public float PageFileUsage { get; set; }
        [DataMember] public float ProcessTotalPercentProcessorTime { get; set; }
        [DataMember] public float ProcessTotalWorkingSetPrivate { get; set; }
        [DataMember] public float ProcessTotalWorkingSet { get; set; }
        [DataMember] public float TotalSessions { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
