/*
 * Groups, for one target agent id, a list of assigned tasks plus an error message. Each entry
 * holds an assignment id and an agent's id and name. Both data-contract and binary serialization
 * are supported.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Tasks
{
    [DataContract]
    [Serializable]
    public class WoLAssignedTasks
    {
        public WoLAssignedTasks()
        {

        }

        [DataMember]
        public long TargetAgentId { get; set; }

        /// <summary>
        /// Not initialized, so it is null until set.
        /// </summary>
        [DataMember]
        public List<AssignedTask> AssignedTasks { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataContract]
        [Serializable]
        public class AssignedTask
        {
            public AssignedTask()
            {

            }

            [DataMember]
            public long AssignedTaskId { get; set; }

            [DataMember]
            public long AgentId { get; set; }

            [DataMember]
            public string AgentName { get; set; }
        }
    }
}
