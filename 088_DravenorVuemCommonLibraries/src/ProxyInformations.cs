/*
 * Defines the agent records that cross a data-contract boundary: a query filter of optional
 * criteria, a set of agent counts, per-agent information and statistic records, extra name/value
 * items, upgrade details, and task and task-history items. Only the [DataMember] properties form
 * the serialized contract. The only logic is the Clone methods and
 * AgentTaskItem.SetExtraParameters, which turns any object into the stored ExtraParameters string.
 */
using System;
using System.Runtime.Serialization;
using JsonUtilities = Obrotro.Wem.JsonUtilities;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Every criterion is nullable, so a caller sets only the ones it wants and null marks a
    /// criterion left unset.
    /// </summary>
    [DataContract]
    public class AgentInformationQueryFilter
    {
        [DataMember]
        public long? AgentId { get; set; }

        [DataMember]
        public long? SiteId { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string DeviceModel { get; set; }

        [DataMember]
        public string IpAddress { get; set; }

        [DataMember]
        public string AgentVersion { get; set; }

        [DataMember]
        public SynchronizationStatus? SynchronizationState { get; set; }

        [DataMember]
        public AgentUPMConfigurationStatus? UpmHealthStatus { get; set; }

        [DataMember]
        public SortColumn? DataSortColumn { get; set; }

        [DataMember]
        public SortOrderExplicit? DataSortOrder { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public int? Offset { get; set; }

        [DataMember]
        public int? Limit { get; set; }
    }

    /// <summary>
    /// Each count starts at -1, a value no real count takes, so a count nobody assigned can be told
    /// apart from a true zero.
    /// </summary>
    [DataContract]
    public class AgentInformationCount
    {
        /// <summary>
        /// The -1 initializers run only when the object is built in code; data-contract
        /// deserialization creates the object without running them, so a count absent from the
        /// message comes back as 0.
        /// </summary>
        [DataMember]
        public long AgentAllSite { get; set; } = -1;
        
        [DataMember]
        public long AgentCurrentSite { get; set; } = -1;

        [DataMember]
        public long AgentLast24Hour { get; set; } = -1;

        [DataMember]
        public long AgentLastMonth { get; set; } = -1;

        [DataMember]
        public long AgentExpired { get; set; } = -1;

        [DataMember]
        public long AgentRecentConnected { get; set; } = -1;        
    }

    /// <summary>
    /// As a struct, assignment already copies every field; the copies share references to the same
    /// strings, which cannot change.
    /// </summary>
    [DataContract, Serializable]
    public struct AgentInformation:ICloneable
    {
        [DataMember]
        public long IdAgent { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string DeviceModel { get; set; }

        [DataMember]
        public string HardwareId { get; set; }

        [DataMember]
        public string OperatingSystem { get; set; }

        [DataMember]
        public string LastIpAddress { get; set; }

        [DataMember]
        public Guid? LastInstanceGuid { get; set; }

        [DataMember]
        public DateTime? LastConnection { get; set; }

        [DataMember]
        public string AgentVersion { get; set; }

        [DataMember]
        public string ExtraInfos01 { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }


        [DataMember]
        public int? SynchronizationState { get; set; }

        [DataMember]
        public DateTime? LastSynchronizationTime { get; set; }

        /// <summary>
        /// IsRequired = false lets a message that lacks this member still deserialize, leaving the
        /// property at its default (null here).
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? UPMHealthStatus { get; set; }

        [DataMember(IsRequired = false)]
        public string ExtendableDataString { get; set; }
    
        [DataMember(IsRequired = false)]
        public int? CallbackRelayType { get; set; }

        [DataMember(IsRequired = false)]
        public string CallbackRelayLocation { get; set; }

        [DataMember(IsRequired = false)]
        public string CallbackAgentEndpoint { get; set; }


        [DataMember(IsRequired = false)]
        public int RecentlyConnected { get; set; }

        /// <summary>
        /// MemberwiseClone on a struct boxes the value, so the caller gets an object holding a copy
        /// and must unbox it to use it as AgentInformation.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }


    /// <summary>
    /// Per-instance record for an agent, keyed by IdAgentStatistic, with an InstanceGuid and start
    /// and boot times for that instance.
    /// </summary>
    [DataContract, Serializable]
    public struct AgentStatistic:ICloneable
    {
        [DataMember]
        public long IdAgentStatistic { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long AgentId { get; set; }

        [DataMember]
        public Guid? InstanceGuid { get; set; }

        [DataMember]
        public DateTime? InstanceStartTime { get; set; }

        [DataMember]
        public DateTime? BootTime { get; set; }

        [DataMember]
        public DateTime? BootEndTime { get; set; }

        [DataMember]
        public int? SynchronizationState { get; set; }

        [DataMember]
        public DateTime? LastSynchronizationTime { get; set; }

        [DataMember]
        public string ExtraInfos01 { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
      
        [DataMember(IsRequired = false)]
        public int? UPMHealthStatus { get; set; }

        /// <summary>
        /// Returns a boxed copy of this struct value, as in AgentInformation.Clone.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }


    /// <summary>
    /// One name/value pair tied to an agent through IdAgent, with its own IdItem key and a
    /// RevisionId.
    /// </summary>
    [DataContract, Serializable]
    public class AgentExtraInformation
    {
        [DataMember]
        public long IdItem { get; set; }

        [DataMember]
        public long IdAgent { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
    }

    /// <summary>
    /// Plain value record with no nullable members; a default instance has UpgradeNeeded and
    /// IsRevert false and null strings.
    /// </summary>
    [DataContract, Serializable]
    public struct AgentUpgradeInformation:ICloneable
    {
        [DataMember]
        public bool UpgradeNeeded { get; set; }

        [DataMember]
        public bool IsRevert { get; set; }

        [DataMember]
        public string AgentBuildChecksum { get; set; }

        [DataMember]
        public string AkamaiTokenizedUri { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// ExtraParameters is kept as a string on the wire, so structured parameters must go through
    /// SetExtraParameters or be serialized by the caller.
    /// </summary>
    [DataContract, Serializable]
    public class AgentTaskItem
    {

        [DataMember]
        public SpecialTaskType TaskType { get; set; }

        [DataMember]
        public long AgentId { get; set; }


        [DataMember]
        public string ExtraParameters { get; set; }

        /// <summary>
        /// Stores extraParameters as a string and returns this instance so the call can be chained
        /// after construction.
        /// </summary>
        public AgentTaskItem SetExtraParameters(object extraParameters)
        {
            var parametersStr = extraParameters as string;
            // A string is stored verbatim rather than passed to the serializer, so
            // SetExtraParameters("abc") keeps abc exactly as given.
            if (parametersStr != null)
            {
                ExtraParameters = parametersStr;
                return this;
            }

            // A null argument clears ExtraParameters to null; any other non-string object is
            // converted to JSON by JsonHelper.Serialize.
            ExtraParameters = extraParameters == null ? null : JsonUtilities.JsonHelper.Serialize(extraParameters, false);
            return this;
        }

   
        [DataMember]
        public string Reserved01 { get; set; }
    }

    /// <summary>
    /// Records one execution of a task for an agent, with its dates, its ApplyStatus, an integer
    /// Result and a Message; SpecialTaskType goes with IsSpecialTask.
    /// </summary>
    [DataContract, Serializable]
    public class AgentTaskHistoryItem
    {
        [DataMember]
        public long TasksHistoryId { get; set; }

        [DataMember]
        public long TaskId { get; set; }

        [DataMember]
        public bool IsSpecialTask { get; set; }

        [DataMember]
        public SpecialTaskType SpecialTaskType { get; set; }

        [DataMember]
        public long AssignedTaskId { get; set; }

        [DataMember]
        public long TaskRevisionId { get; set; }

        [DataMember]
        public long AgentId { get; set; }

        [DataMember]
        public DateTime ExecutionDate { get; set; }

        [DataMember]
        public DateTime CompletionDate { get; set; }

        [DataMember]
        public ApplyStatus Status { get; set; }

        [DataMember]
        public int Result { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

    }

}
