/*
 * Serializable condition payload that pairs a file hash with its hash type and the name of the
 * file it was computed from.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public sealed class HashConditionData
    {
        public HashConditionData() { }

        [DataMember]
        public GeneralFileHashType HashType { get; set; }

        [DataMember]
        public string Hash { get; set; }

        [DataMember]
        public string SourceFileName { get; set; }
    }
}
