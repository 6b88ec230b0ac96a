/*
 * Records the outcome of one task run for one agent. It holds the history, task, assigned task and
 * task revision ids, the execution and completion times, a long Status, an int Result and a
 * message. Unlike the sibling records it is a class without Clone, so assigning it shares one
 * instance.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public class VUEMTaskStatus
    {
        public VUEMTaskStatus()
        {

        }

        [DataMemberAttribute]
        public long TasksHistoryId { get; set; }

        [DataMemberAttribute]
        public long TaskId { get; set; }

        [DataMemberAttribute]
        public long AssignedTaskId { get; set; }

        [DataMemberAttribute]
        public long TaskRevisionId { get; set; }

        [DataMemberAttribute]
        public long AgentId { get; set; }

        /// <summary>
        /// A date that is never set stays at DateTime.MinValue.
        /// </summary>
        [DataMemberAttribute]
        public DateTime ExecutionDate { get; set; }

        [DataMemberAttribute]
        public DateTime CompletionDate { get; set; }

        [DataMemberAttribute]
        public long Status { get; set; }


        [DataMemberAttribute]
        public int Result { get; set; }

        [DataMemberAttribute]
        public string Message { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

    }
}
