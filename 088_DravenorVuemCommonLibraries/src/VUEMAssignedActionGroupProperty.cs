using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Properties is a free string that this record does not interpret.
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    public struct VUEMAssignedActionGroupProperty : ICloneable
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public long IdAssignedActionGroup { get; set; }

        [DataMember]
        public Int32 ActionType { get; set; }

        [DataMember]
        public long IdAction { get; set; }

        [DataMember]
        public string Properties { get; set; }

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
        /// Returns a boxed copy. It is independent because the members are values and strings.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
