/*
 * Holds one action group assignment row, and provides a comparer that sorts such rows by looking
 * each one's group up in a list of action groups. The comparer reads names from that list, not
 * from the row's ActionGroupName.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMAssignedActionGroup : ICloneable
    {
        [DataMember]
        public long IdAssignedActionGroup { get; set; }

        [DataMember]
        public long IdActionGroup { get; set; }

        /// <summary>
        /// Site Identifier
        /// </summary> 
        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdItem { get; set; }

        [DataMember]
        public long IdFilterRule { get; set; }

        /// <summary>
        /// Revision Identifier
        /// </summary>
        [DataMember]
        public long RevisionId { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }

        [DataMember]
        public string ActionGroupName { get; set; }

        [DataMember]
        public string DistinctName { get; set; }

        // Names other parts use for these values.
        public string Name => ActionGroupName;
        /// <summary>
        /// Name and IdGroup are read-only aliases without [DataMember]. Serialization leaves them
        /// out, and they always return the stored fields.
        /// </summary>
        public long IdGroup => IdActionGroup;

        #region ICloneable Members

        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }

    public class VUEMAssignedActionGroupObjectsNameComparer : IComparer<VUEMAssignedActionGroup>
    {
        private readonly List<VUEMActionGroup> _curLst;

        public VUEMAssignedActionGroupObjectsNameComparer(List<VUEMActionGroup> curLst)
        {
            _curLst = curLst;
        }

        /// <summary>
        /// Each call runs Find over the list twice and takes the first group whose IdActionGroup
        /// matches. A sort of n rows therefore does about n log n pairs of linear scans.
        /// </summary>
        public int Compare(VUEMAssignedActionGroup x, VUEMAssignedActionGroup y)
        {
            VUEMActionGroup xAG = _curLst.Find(p => p.IdActionGroup == x.IdActionGroup);
            VUEMActionGroup yAG = _curLst.Find(p => p.IdActionGroup == y.IdActionGroup);

            // Ordinal comparison goes by UTF-16 code unit and is case-sensitive: "Zeta" sorts
            // before "alpha" because 'Z' is 0x5A and 'a' is 0x61. A null name sorts before any
            // string.
            return string.CompareOrdinal(xAG.Name, yAG.Name);
        }
    }

}
