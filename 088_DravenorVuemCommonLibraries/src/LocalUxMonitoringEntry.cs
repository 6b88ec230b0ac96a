/*
 * Serializable sample for one user session at a timestamp. It holds long counters for global
 * execution and for copying, opening, reading, creating, computing and writing data, plus the user
 * id and user name. Clone returns a boxed copy of the struct.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalUxMonitoringEntry : ICloneable
    {
        [DataMember] public long SampleId { get; set; }
        [DataMember] public DateTime SampleTimeStamp { get; set; }
        [DataMember] public int SessionId { get; set; }
        [DataMember] public Guid SessionGuid { get; set; }
        [DataMember] public long IdUser { get; set; }
        [DataMember] public long GlobalExecution { get; set; }
        [DataMember] public long DataCopy { get; set; }
        [DataMember] public long DataOpen { get; set; }
        [DataMember] public long DataRead { get; set; }
        [DataMember] public long DataCreate { get; set; }
        [DataMember] public long DataCompute { get; set; }
        [DataMember] public long DataWrite { get; set; }
        [DataMember] public string UserName { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
