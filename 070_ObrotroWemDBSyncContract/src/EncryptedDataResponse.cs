/*
 * Holds the result of GetEncryptedData: an encrypted key and serialized data, both carried as
 * strings.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Wem.DBSync.Contract
{
    [Serializable]
    [DataContract]
    public class EncryptedDataResponse
    {
        [DataMember]
        public string EncryptedKey { get; set; }

        [DataMember]
        public string SerializedData { get; set; }
    }
}
