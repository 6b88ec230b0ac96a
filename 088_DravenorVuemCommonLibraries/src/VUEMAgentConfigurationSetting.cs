using System;
using System.Runtime.Serialization;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// A struct, so each assignment copies it. Changing a property on an element read from a List
    /// indexer changes only the copy, and the element has to be written back to the list.
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    public partial struct VUEMAgentConfigurationSetting : ICloneable
    {
        /// <summary>
        /// Each configuration setting can be in enabled or disabled state.
        /// </summary>
        [DataMember]
        public Int32 State { get; set; }

        /// <summary>
        /// Item Id refers the parent item in the hierarchy
        /// Ex: Site Identifier or Settings Group Identifier
        /// </summary>
        [DataMember]
        public long IdItem { get; set; }

        /// <summary>
        /// Site Identifier
        /// </summary>
        [DataMember]
        public long IdSite { get; set; }

        /// <summary>
        /// Revision Identifier
        /// </summary>
        [DataMember]
        public long RevisionId { get; set; }

        /// <summary>
        /// Gets or Sets Configuration Setting Name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets Configuration Setting Value
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Returns a boxed copy. All fields are value types or immutable strings, so the copy is
        /// independent of this instance.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
