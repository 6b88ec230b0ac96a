using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Serialized both as a WCF data contract and by the binary formatter. Being a struct,
    /// assigning or passing it copies every field, but the copy still points at the same
    /// Permissions list.
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    public struct VUEMAdministrator : ICloneable
    {
        /// <summary>
        /// Admin Identifier
        /// </summary>
        [DataMember]
        public long IdAdmin { get; set; }

        /// <summary>
        /// Revision Identifier
        /// </summary>
        [DataMember]
        public long RevisionId { get; set; }

        /// <summary>
        /// Type of the Admin User
        /// </summary>
        [DataMember]
        public Int32 Type { get; set; }

        /// <summary>
        /// State of the Admin User
        /// </summary>
        [DataMember]
        public Int32 State { get; set; }

        /// <summary>
        /// Name of the Admin User
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Description of the Admin User
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// List of permissions for the user
        /// </summary>
        [DataMember]
        public List<VUEMAdminPermission> Permissions { get; set; }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies the fields, so the clone shares the Permissions list with this
        /// instance. Adding or removing a permission through either one is seen by both.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
