using System;
using System.Runtime.Serialization;

using Obrotro.Wem.JsonUtilities;

namespace Dravenor.Vuem.Common.Libraries.Report
{
    /// <summary>
    /// A report the agent sends to the broker or keeps in its local database until it can.
    /// ExtendableDataString holds the report's details as JSON.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AgentReportData
    {
        public AgentReportData()
        {
            RecordUtcTime = DateTime.UtcNow;
        }

        /// <summary>
        /// When the report was made; uploads go in this order.
        /// </summary>
        [DataMember]
        public DateTime RecordUtcTime { get; set; }

        /// <summary>
        /// The row id in the local database, set only on reports read from it.
        /// </summary>
        [DataMember]
        public long LocalReportId { get; set; }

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
        public string UserName { get; set; }

        [DataMember]
        public string UserSid { get; set; }

        [DataMember]
        public long? AssociatedTaskId { get; set; }

        [DataMember]
        public Guid? AggregationGuid { get; set; }

        /// <summary>
        /// Replaces the report stored before with the same AggregationGuid.
        /// </summary>
        [DataMember]
        public bool OverwriteLastReport { get; set; }

        [DataMember]
        public string ExtendableDataString { get; set; }

        [DataMember]
        public string ReservedData1 { get; set; }

        public void SetExtendableData<T>(T data)
        {
            ExtendableDataString = JsonHelper.SetReportData(data);
        }
    }
}
