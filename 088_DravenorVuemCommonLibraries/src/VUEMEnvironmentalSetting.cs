using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Configuration Setting Options
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    public struct VUEMEnvironmentalSetting : ICloneable
    {
        /// <summary>
        /// Type is an Int32 whose meaning is not defined in this record.
        /// </summary>
        [DataMember]
        public Int32 State { get; set; }

        [DataMember]
        public Int32 Type { get; set; }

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

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Returns a boxed copy. All members are values or strings, so the copy is independent.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
