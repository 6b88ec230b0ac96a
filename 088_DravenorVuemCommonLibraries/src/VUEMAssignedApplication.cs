/*
 * Holds one application assignment row: the ids that link assignment, site, application, item and
 * filter rule, a revision, and six Int32 flags for where the application is placed or pinned.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMAssignedApplication : ICloneable
    {
        /// <summary>
        /// The flags are Int32, not bool, so readers compare them with a number. A default instance
        /// has all six at 0.
        /// </summary>
        [DataMember]
        public Int32 isAutoStart { get; set; }

        [DataMember]
        public Int32 isDesktop { get; set; }

        [DataMember]
        public Int32 isQuickLaunch { get; set; }

        [DataMember]
        public Int32 isStartMenu { get; set; }

        [DataMember]
        public Int32 isPinToTaskBar { get; set; }

        [DataMember]
        public Int32 isPinToStartMenu { get; set; }

        [DataMember]
        public long IdAssignedApplication { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdApplication { get; set; }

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
        /// Returns a boxed copy of this value; cast it back to VUEMAssignedApplication to use it as
        /// a struct.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
