/*
 * Carries the facts about one file that conditions test in MatchFile: full path, hash, version
 * string, name, product and publisher, serializable as a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class GeneralFileMatchInfo
    {
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public GeneralFileHash Hash { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Product { get; set; }
        [DataMember]
        public string Publisher { get; set; }
    }
}
