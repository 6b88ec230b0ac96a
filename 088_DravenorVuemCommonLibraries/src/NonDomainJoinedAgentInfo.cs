/*
 * Serializable description of an agent: its id, machine and catalog names, operating system, agent
 * version and identifier, and the AgentInformation it was built from. LastConnection is nullable,
 * so it may have no value.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class NonDomainJoinedAgentInfo
    {
        public NonDomainJoinedAgentInfo()
        {
        }

        [DataMember]
        public long IdAgent { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public string CatalogName { get; set; }

        [DataMember]
        public string OperatingSystem { get; set; }

        [DataMember]
        public string AgentVersion { get; set; }

        [DataMember]
        public DateTime? LastConnection { get; set; }

        [DataMember]
        public string AgentIdentifier { get; set; }

        [DataMember]
        public AgentInformation OriginalAgentInformation { get; set; }
    }
}
