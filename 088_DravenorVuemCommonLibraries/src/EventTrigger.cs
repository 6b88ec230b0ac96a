/*
 * A serializable record of an event trigger. The trigger payload is kept as a string in
 * TriggerData and converted through EventTriggerData's Deserialize and Serialize methods. The
 * built-in trigger kind is read on demand from the BuiltInTrigger JSON property inside
 * ExtendableData.
 */
using System;
using System.Runtime.Serialization;
using Obrotro.Wem.JsonUtilities;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class EventTrigger : ICloneable
    {
        public EventTrigger() { }

        [DataMember]
        public long TriggerId { get; set; }

        /// <summary>Set while the trigger is being deleted; 0 otherwise.</summary>
        [DataMember]
        public int DeleteInProgress { get; set; }

        // Names other parts use for these values.
        public long IdEventTrigger => TriggerId;

        /// <summary>The built-in trigger kind (BuiltinTriggerType) named in ExtendableData; 0 when none.</summary>
        public long IdTriggerId => (long)ExtendableData.GetSimpleJsonProperty<BuiltinTriggerType>("BuiltInTrigger");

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
        /// This is a shallow copy, but every member is a value or an immutable string, so the copy
        /// is independent of the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// The payload is parsed fresh on each call, so changes made to the returned object are not
        /// kept until they are passed to SetEventTriggerData.
        /// </summary>
        public EventTriggerData GetEventTriggerData()
        {
            return EventTriggerData.Deserialize(TriggerData);
        }

        /// <summary>
        /// This replaces the whole stored string with the serialized form of triggerData.
        /// </summary>
        public void SetEventTriggerData(EventTriggerData triggerData)
        {
            TriggerData = EventTriggerData.Serialize(triggerData);
        }
    }
}
