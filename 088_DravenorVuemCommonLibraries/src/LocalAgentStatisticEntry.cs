/*
 * Serializable agent statistic record holding an id, a timestamp, a GUID and a string value. Clone
 * returns a boxed copy of the struct.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalAgentStatisticEntry : ICloneable
    {
        [DataMember] public long Id { get; set; }
        [DataMember] public DateTime TimeStamp { get; set; }
        [DataMember] public Guid Guid { get; set; }
        [DataMember] public string Value { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    };
}
