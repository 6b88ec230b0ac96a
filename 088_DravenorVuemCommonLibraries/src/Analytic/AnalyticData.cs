/*
 * Holds one analytic entry as three strings, serializable by data contract or binary formatting,
 * with Clone returning a shallow member-by-member copy.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.Analytic
{
    [DataContract, Serializable]
    public class AnalyticData : ICloneable
    {
        [DataMember]
        public string KeyName { get; set; }

        [DataMember]
        public string SubKeyName { get; set; }

        [DataMember]
        public string Value { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
