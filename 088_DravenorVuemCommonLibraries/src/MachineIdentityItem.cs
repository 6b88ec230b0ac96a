/*
 * Serializable machine identity cache entry with an id, a UID, a distinguished name, a numeric
 * object type, query options and response data kept as strings, a timestamp and a revision.
 * MachineIdentityQueryOptions is a plain class holding forest, domain and container strings, with
 * no data contract attributes.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class MachineIdentityItem
    {
        public MachineIdentityItem()
        {
        }

        [DataMember]
        public long IdMachineIdentityCache { get; set; }

        [DataMember]
        public string Uid { get; set; }

        [DataMember]
        public string DistinguishedName { get; set; }

        [DataMember]
        public int ObjectType { get; set; }

        [DataMember]
        public string QueryOptions { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public string ResponseData { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
    }

    public class MachineIdentityQueryOptions
    {
        public MachineIdentityQueryOptions()
        {
        }

        public string Forest { get; set; }

        public string Domain { get; set; }

        public string Container { get; set; }
    }
}
