/*
 * Holds one user's record and latest connection details as a serializable value type. A default
 * instance has zero ids and null strings. LastConnection and LastSessionGuid can also be null,
 * unlike the other value fields.
 */
using System;
using System.Runtime.Serialization;

using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct UserInformation : ICloneable
    {
        [DataMember]
        public long IdUser { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public long LastAgentId { get; set; }

        [DataMember]
        public DateTime? LastConnection { get; set; }

        [DataMember]
        public Guid? LastSessionGuid { get; set; }

        [DataMember]
        public String LastAgentType { get; set; }

        [DataMember]
        public String ExtraInfos01 { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public String Reserved01 { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string AgentVersion { get; set; }

        /// <summary>
        /// Because UserInformation is a struct, plain assignment already copies it. Clone returns
        /// that copy boxed as object.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
