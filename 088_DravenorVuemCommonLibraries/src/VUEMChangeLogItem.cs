/*
 * Holds one change log entry: the site and element ids, the change type, the object's name and
 * type, the new value, when the change was made, a description, and the user id.
 */
using System;
using System.Runtime.Serialization;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMChangeLogItem : ICloneable
    {
        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdElement { get; set; }

        [DataMember]
        public string ChangeType { get; set; }

        [DataMember]
        public string ObjectName { get; set; }

        [DataMember]
        public string ObjectType { get; set; }

        [DataMember]
        public string NewValue { get; set; }

        /// <summary>
        /// default(VUEMChangeLogItem) has ChangeDate at DateTime.MinValue and every string null, so
        /// readers can't assume the fields are filled.
        /// </summary>
        [DataMember]
        public DateTime ChangeDate { get; set; }

        [DataMember]
        public string ChangeDescription { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        [DataMember]
        public string UserId { get; set; }

        #region ICloneable Members

        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
