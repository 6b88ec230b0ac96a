/*
 * Holds one user DSN assignment row: ids for the assignment, site, DSN, item and filter rule, plus
 * a revision and a reserved string.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMAssignedUserDSN : ICloneable
    {
        [DataMember]
        public long IdAssignedUserDSN { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdUserDSN { get; set; }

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

        #region ICloneable Members

        /// <summary>
        /// Gives a boxed field-by-field copy through ICloneable. A plain assignment of the struct
        /// makes the same copy without boxing.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
