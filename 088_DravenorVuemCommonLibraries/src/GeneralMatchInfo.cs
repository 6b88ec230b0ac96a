/*
 * Serializable record tying a match-info id and a site id to a condition type. It also carries a
 * string payload in JDdata, a revision id and a spare Reserved01 field.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    ///   General category match info
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class GeneralMatchInfo
    {
        [DataMember]
        public long IdMatchInfo { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public GeneralConditionType Type { get; set; }

        [DataMember]
        public string JDdata { get; set; }
        
        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
    }
}
