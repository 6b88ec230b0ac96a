/*
 * Serializable condition payload that holds a single path string.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public sealed class PathConditionData
    {
        public PathConditionData() { }

        [DataMember]
        public string Path { get; set; }
    }
}
