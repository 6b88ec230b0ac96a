/*
 * Holds one actions group record for a site as a serializable value type. Its actions are carried
 * as a single string in ActionsList rather than as a collection.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct VUEMActionsGroup : ICloneable
    {
        [DataMember]
        public long IdActionsGroup { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public int ActionsType { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Description { get; set; }

        /// <summary>
        /// Nothing in this type parses ActionsList, so its format is fixed only by the code that
        /// writes and reads it.
        /// </summary>
        [DataMember]
        public String ActionsList { get; set; }

        [DataMember]
        public String Reserved01 { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
