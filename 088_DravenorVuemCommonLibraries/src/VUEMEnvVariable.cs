/*
 * Holds one environment variable definition: a state, an action type, its id, site and revision, a
 * name and description, and the variable's name, value and type as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMEnvVariable : ICloneable
    {
        [DataMember]
        public Int32 State { get; set; }

        /// <summary>
        /// State and ActionType are Int32 codes whose meanings aren't set here; a default instance
        /// has both at 0.
        /// </summary>
        [DataMember]
        public Int32 ActionType { get; set; }

        [DataMember]
        public long IdEnvVariable { get; set; }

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
        public string Description { get; set; }

        [DataMember]
        public string VariableName { get; set; }

        [DataMember]
        public string VariableValue { get; set; }

        /// <summary>
        /// VariableType is free text. This struct doesn't check it against VariableValue or limit
        /// its values.
        /// </summary>
        [DataMember]
        public string VariableType { get; set; }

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
