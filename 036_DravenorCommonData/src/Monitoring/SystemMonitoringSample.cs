/*
 * Holds one machine-wide monitoring sample as a serializable struct, identified by sample ID,
 * timestamp, site, agent and instance GUID. Unlike the activity sample, it carries no process,
 * user or session IDs. Every metric, including TotalSessions, is stored as a float, and each
 * member is marked DataMember.
 */
namespace Dravenor.Common.Data.Monitoring
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public struct SystemMonitoringSample : ICloneable
    {
        #region Properties

        [DataMember]
        public long SampleId { get; set; }

        [DataMember]
        public DateTime SampleTimeStamp { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdAgent { get; set; }

        [DataMember]
        public Guid InstanceGuid { get; set; }

        [DataMember]
        public float PercentProcessorTime { get; set; }

        [DataMember]
        public float ProcessorQueueLength { get; set; }
        
        [DataMember]
        public float AvailableMBytes { get; set; }

        [DataMember]
        public float PercentCommittedBytesInUse { get; set; }

        [DataMember]
        public float ContextSwitchesPerSecond { get; set; }

        [DataMember]
        public float FileReadOperationsPerSecond { get; set; }

        [DataMember]
        public float FileWriteOperationsPerSecond { get; set; }

        [DataMember]
        public float DiskQueueLength { get; set; }

        [DataMember]
        public float PageFileUsage { get; set; }

        [DataMember]
        public float ProcessTotalPercentProcessorTime { get; set; }

        [DataMember]
        public float ProcessTotalWorkingSetPrivate { get; set; }

        [DataMember]
        public float ProcessTotalWorkingSet { get; set; }

        [DataMember]
        public float TotalSessions { get; set; }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone boxes this struct and returns the copy as object, so callers must unbox
        /// it with a cast to SystemMonitoringSample.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
