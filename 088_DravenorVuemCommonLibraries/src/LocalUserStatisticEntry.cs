/*
 * Serializable user statistic record holding an id, a timestamp, a GUID, a numeric type and a
 * string value. Clone returns a boxed copy, and the default struct equality applies.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalUserStatisticEntry : ICloneable
    {
        [DataMember] public long Id { get; set; }
        [DataMember] public DateTime TimeStamp { get; set; }
        [DataMember] public Guid Guid { get; set; }
        [DataMember] public int Type { get; set; }
        [DataMember] public string Value { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
