using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dravenor.Vuem.Common.Libraries.Report;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Executable task result item.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExecutableTaskResultItem
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ExecutableTaskResultItem()
        {
        }

        /// <summary>
        /// Error code.
        /// </summary>
        [DataMember]
        public ExecutableTaskErrorCode errorCode { get; set; }

        /// <summary>
        /// Error message.
        /// </summary>
        [DataMember]
        public string errorMessage { get; set; }

        /// <summary>
        /// Which happened when execute a script.
        /// </summary>
        [DataMember]
        public List<string> output { get; set; }

        /// <summary>
        /// Task execution report.
        /// </summary>
        [DataMember]
        public List<string> report { get; set; }

        /// <summary>
        /// HWID.
        /// </summary>
        [DataMember]
        public string hardWareId { get; set; }

        /// <summary>
        /// Task definition name.
        /// </summary>
        [DataMember]
        public string taskDefinitionName { get; set; }

        /// <summary>
        /// Task definition id.
        /// </summary>
        [DataMember]
        public long taskDefinitionId { get; set; }

        /// <summary>
        /// Highlight pattern.
        /// </summary>
        [DataMember]
        public List<string> highlightPattern { get; set; }

        /// <summary>
        /// Expression calculate engine result
        /// </summary>
        [DataMember]
        public ExecutableTaskExpressionResultItem regex { get; set; }

        /// <summary>
        /// The members from here on carry no DataMember attribute, so DataContract serialization
        /// leaves them at their defaults on the receiving side.
        /// </summary>
        public DateTime taskDoneTime { get; set; }

        public Guid AggregationGuid { get; set; }

        public AgentReportEventType eventType { get; set; }

        public int? ResultCode { get; set; }

        public AgentReportEventSeverity EventSeverity { get; set; }

        public bool isManualTask { get; set; }

        /// <summary>
        /// Clone the struct.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Shallow copy: the output, report and highlightPattern lists and the regex result are
            // shared with the original, so adding to one object's list shows in the clone.
            return this.MemberwiseClone();
        }
    }
}
