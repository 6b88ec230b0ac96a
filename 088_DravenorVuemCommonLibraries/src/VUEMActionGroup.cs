/*
 * Holds one action group's identity, site, state and descriptive text as a serializable value
 * type. Clone returns a boxed copy of all seven properties.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct VUEMActionGroup : ICloneable
    {
        [DataMember]
        public long IdActionGroup { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        /// <summary>
        /// State is a plain int with no range check here.
        /// </summary>
        [DataMember]
        public int State { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public String Reserved01 { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
