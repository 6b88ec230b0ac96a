/*
 * Records one user session's timing points as a serializable value type and derives two durations
 * from them. Each timing point is a nullable DateTime. Each derived property subtracts one point
 * from another only when both are present, and returns null otherwise. The derived properties have
 * no backing fields and are not data members, so serialization carries only the raw times, and the
 * durations are worked out again on read.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct UserStatistic : ICloneable
    {
        [DataMember]
        public long IdUserStatistic { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public Guid? SessionGuid { get; set; }

        [DataMember]
        public String UserName { get; set; }

        [DataMember]
        public long UserId { get; set; }

        [DataMember]
        public long AgentId { get; set; }

        [DataMember]
        public DateTime? SessionInitTime { get; set; }

        [DataMember]
        public DateTime? LogonStartTime { get; set; }

        [DataMember]
        public DateTime? ShellStartTime { get; set; }

        [DataMember]
        public DateTime? ExplorerStartTime { get; set; }

        [DataMember]
        public DateTime? RunStartTime { get; set; }

        [DataMember]
        public DateTime? AgentLaunchTime { get; set; }

        [DataMember]
        public DateTime? AgentStartTime { get; set; }

        [DataMember]
        public DateTime? AgentSyncTasksEndTime { get; set; }

        [DataMember]
        public DateTime? AgentASyncTasksEndTime { get; set; }

        [DataMember]
        public String LogonDetails { get; set; }

        [DataMember]
        public String ExtraInfos01 { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public String Reserved01 { get; set; }

        /// <summary>
        /// Total login duration from logon start to run start.
        /// </summary>
        public TimeSpan? TotalLoginDuration
        {
            get
            {
                // Example: a LogonStartTime of 08:00:05 and a RunStartTime of 08:00:50 give 45
                // seconds. If RunStartTime is earlier, the span is negative, since nothing here
                // orders the two. Subtraction ignores DateTimeKind, so both values need the same
                // time basis.
                if (RunStartTime.HasValue && LogonStartTime.HasValue)
                {
                    return RunStartTime.Value - LogonStartTime.Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Time from session init to logon start.
        /// </summary>
        public TimeSpan? SessionInitDuration
        {
            get
            {
                // Null when either time is missing: a session with a SessionInitTime but no
                // LogonStartTime yields null, not zero.
                if (LogonStartTime.HasValue && SessionInitTime.HasValue)
                {
                    return LogonStartTime.Value - SessionInitTime.Value;
                }

                return null;
            }
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
