/*
 * A serializable record of a named string value tied to an item id and a site id, with a state
 * code, a revision number and a spare string field.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class EncryptedDataItem
    {
        public EncryptedDataItem() { }

        [DataMember]
        public long IdItem { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
    }
}
