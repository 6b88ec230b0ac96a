/*
 * Holds one actions group assignment row: its own id, the site, the actions group, the item and
 * filter rule, a revision, and AssignmentProperties as text whose format isn't fixed here.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMAssignedActionsGroup : ICloneable
    {
        [DataMember]
        public long IdAssignedActionsGroup { get; set; }

        /// <summary>
        /// Site Identifier
        /// </summary>
        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdActionsGroup { get; set; }

        [DataMember]
        public long IdItem { get; set; }

        [DataMember]
        public long IdFilterRule { get; set; }

        /// <summary>
        /// Revision Identifier
        /// </summary>
        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string AssignmentProperties { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Boxes and copies every field. Value fields of the copy are independent, and its strings
        /// are shared but immutable.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
