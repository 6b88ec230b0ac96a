/*
 * Defines a per-process activity sample as a serializable value type. Its identifiers tie the
 * sample to an instance, session, process, user, site and agent, and its float members carry the
 * measured counters. Every member is marked DataMember, so all of them are part of the serialized
 * contract. Clone gives a copy through ICloneable, though assigning the struct already copies it.
 */
namespace Dravenor.Common.Data.Monitoring
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Datacontract of an activity monitoring sample
    /// </summary>
    [DataContract]
    public struct ActivityMonitoringSample : ICloneable
    {
        #region Properties
        [DataMember]
        public long SampleId { get; set; }

        [DataMember]
        public DateTime SampleTimeStamp { get; set; }

        [DataMember]
        public Guid InstanceGuid { get; set; }

        [DataMember]
        public Guid SessionGuid { get; set; }

        [DataMember]
        public int SessionId { get; set; }

        [DataMember]
        public long IdProcess { get; set; }

        [DataMember]
        public long IdUser { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdAgent { get; set; }

        [DataMember]
        public float CpuUsage { get; set; }

        [DataMember]
        public float PoolPagedBytes { get; set; }

        [DataMember]
        public float PoolNonpagedBytes { get; set; }

        [DataMember]
        public float VirtualBytes { get; set; }

        [DataMember]
        public float WorkingSet { get; set; }

        [DataMember]
        public float WorkingSetPrivate { get; set; }

        [DataMember]
        public float PrivateBytes { get; set; }

        [DataMember]
        public float ReadOperationCount { get; set; }

        [DataMember]
        public float WriteOperationCount { get; set; }

        [DataMember]
        public float ReadTransferCount { get; set; }

        [DataMember]
        public float WriteTransferCount { get; set; }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// The copy comes back boxed as object, so callers cast it back to
        /// ActivityMonitoringSample. Every property holds a value type, so the copy shares no state
        /// with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
