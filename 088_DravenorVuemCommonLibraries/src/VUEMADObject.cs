/*
 * Holds one directory object entry for a site as a serializable value type. State, Type and
 * Priority are kept as plain numbers that this type does not check.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct VUEMADObject : ICloneable
    {
        [DataMember]
        public long IdADObject { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public String ADObjectId { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public String DistinguishedName { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public int Type { get; set; }

        [DataMember]
        public long Priority { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public String Reserved01 { get; set; }

        /// <summary>
        /// Clone boxes a field-by-field copy; the string fields in the copy refer to the same
        /// string instances.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
