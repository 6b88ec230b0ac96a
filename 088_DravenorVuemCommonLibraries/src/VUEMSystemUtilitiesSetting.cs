/*
 * Holds one system utilities setting with a name, a Path and a Value string, an integer state and
 * type, and item, site and revision ids. The members shown are data members, and Clone returns a
 * boxed copy whose strings are shared with the original.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public partial struct VUEMSystemUtilitiesSetting : ICloneable
    {
        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int Type { get; set; }

        [DataMemberAttribute]
        public long IdItem { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Path { get; set; }

        [DataMemberAttribute]
        public string Value { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
