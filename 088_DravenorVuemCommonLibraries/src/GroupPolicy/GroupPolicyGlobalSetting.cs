/*
 * Value type holding one named group-policy setting for a site: its value, an integer State, a
 * revision id and a spare Reserved01 field.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.GroupPolicy
{
    [Serializable]
    [DataContract]
    public struct GroupPolicyGlobalSetting : ICloneable
    {
        [DataMember]
        public long IdSetting { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public long RevisionId { get; set; }
        
        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// Returns a boxed copy of this struct to satisfy ICloneable.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
