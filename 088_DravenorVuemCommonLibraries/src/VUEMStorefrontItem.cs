/*
 * Holds one storefront item record: the store path, the description and the item, site and
 * revision ids. State is a long here, where the sibling records use int. All properties are data
 * members, and Clone returns a boxed memberwise copy.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMStorefrontItem: ICloneable
    {
        [DataMemberAttribute]
        public long State { get; set; }

        [DataMemberAttribute]
        public long IdItem { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string StorePath { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
