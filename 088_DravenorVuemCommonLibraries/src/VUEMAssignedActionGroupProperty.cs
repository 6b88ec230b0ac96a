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

        /// <summary>
        /// The assignment's action group, site and filter rule, and the group's state: the cache
        /// reader fills them from the assigned action group and action group rows.
        /// </summary>
        [DataMember]
        public long IdActionGroup { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdFilterRule { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public string GroupType { get; set; }

        [DataMember]
        public string DistinctName { get; set; }

        [DataMember]
        public int PropertyType { get; set; }

        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public long IdPropertyValue { get; set; }

        [DataMember]
        public string IdTarget { get; set; }

        [DataMember]
        public int ApplyOrder { get; set; }

        [DataMember]
        public bool ActionGroupValid { get; set; }

        // Names other parts use for these values.
        public long IdGroup => IdActionGroup;
        public long ActionId => IdAction;
        public long IdRefAction => IdAction;
        public long PrefGroup => IdActionGroup;
        public long PrefParentGroup => IdActionGroup;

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
