/*
 * Immutable outcome of one task run: a success flag, a message, the start and finish times, and an
 * optional extra string. Values are set only through the constructor or by deserialization.
 */
using System.Runtime.Serialization;
using System;

namespace Dravenor.Common.Data.Tasks
{
    [DataContract]
    public sealed class TaskResult
    {
        public TaskResult(bool isSuccess, string runMessage, DateTime executionDate, DateTime completionDate, string reserved01 = null)
        {
            IsSuccess = isSuccess;
            RunMessage = runMessage;

            ExecutionDate = executionDate;
            CompletionDate = completionDate;
            Reserved01 = reserved01;
        }

        [DataMember]
        public DateTime ExecutionDate { get; private set; }

        [DataMember]
        public DateTime CompletionDate { get; private set; }

        [DataMember]
        public bool IsSuccess { get; private set; }

        [DataMember]
        public string RunMessage { get; private set; }

        /// <summary>
        /// This member is optional, so results that lack it still deserialize with it null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Reserved01 { get; private set; }
    }
}
