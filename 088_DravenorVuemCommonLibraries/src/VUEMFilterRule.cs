/*
 * Holds one filter rule record with its id, site, state, revision, name and description, and with
 * the rule's Conditions stored as a single string. Clone returns a boxed copy in which that string
 * is shared, which is harmless because strings cannot change.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMFilterRule : ICloneable
    {
        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public long IdFilterRule { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute]
        public string Conditions { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
