using System;
using System.Runtime.Serialization;

using Dravenor.Vuem.Common.Libraries;

using Obrotro.Wem.JsonUtilities;

namespace Dravenor.Vuem.Common.Libraries.Report
{
    /// <summary>
    /// Serializable and DataContract let one instance travel both by binary serialization and by
    /// data-contract serialization, so renaming a DataMember property changes the wire contract.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AgentReportItem
    {
        public AgentReportItem()
        {
        }

        [DataMember]
        public long ReportId { get; set; }

        [DataMember]
        public Guid ReportGuid { get; set; }

        [DataMember]
        public AgentReportEventType EventType { get; set; }

        [DataMember]
        public AgentReportEventSeverity EventSeverity { get; set; }

        [DataMember]
        public DateTime EventTime { get; set; }

        [DataMember]
        public int? EventResult { get; set; }

        [DataMember]
        public string EventMessage { get; set; }

        [DataMember]
        public string AssociatedAgent { get; set; }

        /// <summary>
        /// Nullable because a report need not be tied to an agent; the name in AssociatedAgent may
        /// still be set.
        /// </summary>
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
        public long RevisionId { get; set; }

        /// <summary>
        /// String for storing generic or extendable data in JSON format
        /// </summary>
        [DataMember]
        public string ExtendableDataString { get; set; }

        /// <summary>
        /// Deserializes the Json in ExtendableDataString to an object of the generic type passed in as argument
        /// </summary>
        public T GetExtendableData<T>()
        {
            // The type argument must match what ExtendableDataString holds; JsonHelper decides
            // what happens on null or malformed text.
            return JsonHelper.GetReportData<T>(this.ExtendableDataString);
        }

        /// <summary>
        /// Automatically determines which generic type the json in ExtendableDataString represents
        /// and then deserializes to said type.
        /// </summary>
        public object GetExtendableData()
        {
            // Use this overload when the caller cannot know the payload type in advance; the
            // result must be cast or type-tested.
            return JsonHelper.GetReportData(this.ExtendableDataString);
        }

        [DataMember]
        public string ReservedData1 { get; set; }

        [DataMember]
        public string ReservedData2 { get; set; }
    }
}
