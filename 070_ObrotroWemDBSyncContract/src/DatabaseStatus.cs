/*
 * Reports a database's sync state to the client; the nullable members may carry no value, and
 * DatabaseVersion may be absent from the serialized message.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Wem.DBSync.Contract
{
    [Serializable]
    [DataContract]
    public class DatabaseStatus
    {
        [DataMember]
        public bool SupportSync { get; set; }

        [DataMember]
        public Guid? InstanceId { get; set; }

        [DataMember]
        public long? SyncSchemaVersion { get; set; }

        [DataMember(IsRequired = false)]
        public Version DatabaseVersion { get; set; }
    }
}
