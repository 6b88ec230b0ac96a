/*
 * Holds one managed item record (site, item and revision ids, priority, state, type, names and
 * description) that serializes through data contracts. Clone gives a boxed copy, and GetHashCode
 * is overridden to hash only three of the ids.
 */
using System;
using System.Runtime.Serialization;
using LSUtilities = Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMItem : ICloneable
    {
        [DataMemberAttribute]
        public long IdItem { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long Priority { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int Type { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string DistinguishedName { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// The ids are chained in the order IdSite, IdItem, RevisionId and the result is cast to
        /// int. Items that differ only in Name or Priority therefore get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (int) LSUtilities.HashCode.Start.Hash(IdSite).Hash(IdItem).Hash(RevisionId);
        }


    }
}
