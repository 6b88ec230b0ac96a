/*
 * Data contracts for reporting how policies were applied. A report carries a timestamp, site,
 * scope and identity, and holds one GroupPolicyResult per policy, which names the object by id,
 * GUID and revision and gives a free-text result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.GroupPolicy
{
    [Serializable]
    [DataContract]
    public class GroupPolicyReport
    {
        public GroupPolicyReport()
        {
        }

        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public long SiteId { get; set; }

        /// <summary>
        /// The constructor does not create this list, so it stays null until it is assigned.
        /// </summary>
        [DataMember]
        public List<GroupPolicyResult> Policies { get; set; }

        [DataMember]
        public RegOperationScope Scope { get; set; }

        [DataMember]
        public string Identity { get; set; }
    }

    [Serializable]
    [DataContract]
    public class GroupPolicyResult
    {
        public GroupPolicyResult()
        {
        }

        [DataMember]
        public long IdObject { get; set; }

        [DataMember]
        public Guid GUID { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Result { get; set; }
    }
}
