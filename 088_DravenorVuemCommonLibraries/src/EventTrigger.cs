using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class EventTrigger : ICloneable
    {
        public EventTrigger() { }

        [DataMember]
        public long TriggerId { get; set; }

        [DataMember]
        public Guid TriggerGuid { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string TriggerData { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string ExtendableData { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
        /// <summary>
        /// Shallow copy; every member is a value type, a Guid or a string, so nothing mutable is
        /// shared.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// TriggerData holds the serialized form; these two methods are the only way between it and
        /// EventTriggerData.
        /// </summary>
        public EventTriggerData GetEventTriggerData()
        {
            return EventTriggerData.Deserialize(TriggerData);
        }

        /// <summary>
        /// Overwrites TriggerData with the newly serialized form of the supplied data.
        /// </summary>
        public void SetEventTriggerData(EventTriggerData triggerData)
        {
            TriggerData = EventTriggerData.Serialize(triggerData);
        }
    }
}
