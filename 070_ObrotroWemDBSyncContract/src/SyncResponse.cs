/*
 * Returns the result of a step as payload bytes in the stated format, to be read back with
 * PayloadConverter.DeserializeMessage.
 */
using System;
using System.Runtime.Serialization;
using Dotmim.Sync.Enumerations;
using Dotmim.Sync;
using Dotmim.Sync.Messages;

namespace Obrotro.Wem.DBSync.Contract
{
    [Serializable]
    [DataContract]
    public class SyncResponse
    {
        [DataMember]
        public SerializationFormat Format { get; set; }

        [DataMember]
        public byte[] Payload { get; set; }
    }
}
