/*
 * Carries the criteria for a query over agent report items as a data contract. Every criterion is
 * a nullable or reference value, so an unset field can be told apart from a real zero, an empty
 * Guid or a default enum value.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries.Report
{
    [Serializable]
    [DataContract]
    public class AgentReportQueryFilter
    {
        /// <summary>
        /// The initializer runs only when the constructor does. DataContractSerializer does not
        /// call constructors, so a serialized filter that lacks this member comes back false rather
        /// than true.
        /// </summary>
        [DataMember]
        public bool IncludeExtendableData { get; set; } = true;

        public enum GroupByColumn
        {   
            AssociatedAgent,
            AssociatedAgentId,
            AssociatedUser,
            AssociatedUserId,
            AggregationGuid
        }

        public AgentReportQueryFilter()
        {
        }

        [DataMember]
        public long? ReportId { get; set; }

        [DataMember]
        public Guid? ReportGuid { get; set; }

        [DataMember]
        public AgentReportEventType? EventType { get; set; }

        [DataMember]
        public AgentReportEventSeverity? EventSeverity { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public int? EventResult { get; set; }

        [DataMember]
        public string EventMessage { get; set; }

        [DataMember]
        public string AssociatedAgent { get; set; }

        [DataMember]
        public long? AssociatedAgentId { get; set; }

        [DataMember]
        public string AssociatedUser { get; set; }

        [DataMember]
        public long? AssociatedUserId { get; set; }

        [DataMember]
        public long? AssociatedSiteId { get; set; }

        [DataMember]
        public long? AssociatedTaskId { get; set; }

        [DataMember]
        public Guid? AggregationGuid { get; set; }

        [DataMember]
        public int? Offset { get; set; }

        [DataMember]
        public int? Limit { get; set; }

        /// <summary>
        /// Holds GroupByColumn values and starts null, so callers must create the list before
        /// adding to it.
        /// </summary>
        [DataMember]
        public List<GroupByColumn> GetLastReportInGroup { get; set; }
    }
}
