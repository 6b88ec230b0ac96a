/*
 * Records one resource optimization action as a serializable struct, keyed by action ID and
 * timestamp and tied to an instance, process, user, site and agent. OptimizationType is a raw int
 * and DetectedAverage a float, and both are stored as given.
 */
namespace Dravenor.Common.Data.Monitoring
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public struct ResourceOptimizationAction : ICloneable
    {
        #region Properties

        [DataMember]
        public long ActionId { get; set; }

        [DataMember]
        public DateTime ActionTimeStamp { get; set; }

        [DataMember]
        public Guid InstanceGuid { get; set; }

        [DataMember]
        public int OptimizationType { get; set; }

        [DataMember]
        public long IdProcess { get; set; }

        [DataMember]
        public long IdUser { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdAgent { get; set; }

        [DataMember]
        public float DetectedAverage { get; set; }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Returns a boxed shallow copy. All members are value types, so the copy is independent of
        /// the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
