/*
 * Holds one optimizer template configuration: the template and site ids, a default-template flag,
 * a name, targets, selected and unselected groups, a state, the content id and a revision.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMObrotroOptimizerConfiguration : ICloneable
    {
        [DataMember]
        public long IdTemplate { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public Int32 IsDefaultTemplate { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public long Targets { get; set; }

        /// <summary>
        /// SelectedGroups and UnselectedGroups are plain strings. Nothing here fixes their format
        /// or stops a group from appearing in both.
        /// </summary>
        [DataMember]
        public string UnselectedGroups { get; set; }

        [DataMember]
        public string SelectedGroups { get; set; }

        [DataMember]
        public Int32 State { get; set; }

        [DataMember]
        public long IdContent { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Returns a boxed copy of every field as object.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
