/*
 * Carries one user-experience sample as a serializable struct, keyed by sample ID and timestamp
 * and tied to a session (by both integer ID and GUID), a user, a site and an agent. Unlike the
 * other monitoring samples, its measurements from GlobalExecution through DataWrite are longs
 * rather than floats.
 */
namespace Dravenor.Common.Data.Monitoring
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public struct UserExperienceMonitoringSample : ICloneable
    {
        #region Properties

        [DataMember]
        public long SampleId { get; set; }

        [DataMember]
        public DateTime SampleTimeStamp { get; set; }

        [DataMember]
        public int SessionId { get; set; }

        [DataMember]
        public Guid SessionGuid { get; set; }

        [DataMember]
        public long IdUser { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdAgent { get; set; }

        [DataMember]
        public long GlobalExecution { get; set; }

        [DataMember]
        public long DataCopy { get; set; }

        [DataMember]
        public long DataOpen { get; set; }

        [DataMember]
        public long DataRead { get; set; }

        [DataMember]
        public long DataCreate { get; set; }

        [DataMember]
        public long DataCompute { get; set; }

        [DataMember]
        public long DataWrite { get; set; }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Returns a boxed copy that callers cast back. All fields are value types, so nothing is
        /// shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
