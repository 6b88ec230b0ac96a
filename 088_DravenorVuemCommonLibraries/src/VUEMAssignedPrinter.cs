/*
 * Holds one printer assignment row: ids for the assignment, site, printer, item and filter rule, a
 * revision, and a default-printer flag.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMAssignedPrinter : ICloneable
    {
        /// <summary>
        /// isDefault is an Int32 rather than a bool, so readers test it against a number. A default
        /// instance has it at 0.
        /// </summary>
        [DataMember]
        public Int32 isDefault { get; set; }

        [DataMember]
        public long IdAssignedPrinter { get; set; }

        /// <summary>
        /// Site Identifier
        /// </summary>
        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdPrinter { get; set; }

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

        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
