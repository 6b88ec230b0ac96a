/*
 * Holds one virtual drive assignment row: ids for the assignment, drive, site, item and filter
 * rule, a revision, and the drive letter to use.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMAssignedVirtualDrive : ICloneable
    {
        [DataMember]
        public long IdAssignedVirtualDrive { get; set; }

        [DataMember]
        public long IdVirtualDrive { get; set; }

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
        /// DriveLetter is free text. Nothing here limits it to one letter or checks that it is
        /// unused by other assignments.
        /// </summary>
        [DataMember]
        public string DriveLetter { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }

        #region ICloneable Members

        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
