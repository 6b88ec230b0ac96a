/*
 * Holds one task record as a data contract that is also marked Serializable, so it can pass
 * through both data contract and runtime serialization.
 */
using System;
using System.Runtime.Serialization;

using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class UITaskItem
    {
        public UITaskItem()
        {
        }

        [DataMember]
        public long TaskId { get; set; }

        [DataMember]
        public Guid TaskGuid { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public string TaskName { get; set; }

        /// <summary>
        /// TaskStatus is a plain int, so any value is accepted; this type checks nothing.
        /// </summary>
        [DataMember]
        public int TaskStatus { get; set; }

        [DataMember]
        public string TaskParam { get; set; }

        [DataMember]
        public string TaskResult { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public String Reserved01 { get; set; }
    }
}
