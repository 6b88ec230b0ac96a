/*
 * Holds one agent log entry: its id, type, site, action, agent, user name, message, details and
 * timestamp. Because it is a class, it is passed by reference. Data-contract serialization writes
 * only the [DataMember] properties, each under its property name.
 */
using System;
using System.Runtime.Serialization;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public class VUEMAgentLogItem : ICloneable
    {
        [DataMember]
        public long IdAgentLogItem { get; set; }

        [DataMember]
        public LogParam.LogType Type { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public AgentLogAction Action { get; set; }

        [DataMember]
        public long IdAgent { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Details { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Reserved for Future Use.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }


        #region ICloneable Members

        /// <summary>
        /// Returns a new object with the same field values, so later changes to the copy's
        /// properties leave the original as it was.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion
    }
}
