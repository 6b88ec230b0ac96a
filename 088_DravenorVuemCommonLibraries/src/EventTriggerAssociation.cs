/*
 * A serializable link between a trigger id and an action, given by an action type string and an
 * action id, with options, state, revision and extension data. ToString prints the trigger and
 * action identifiers for logging.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class EventTriggerAssociation : ICloneable
    {
        public EventTriggerAssociation() { }

        [DataMember]
        public long AssociationId { get; set; }

        [DataMember]
        public Guid AssociationGuid { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long TriggerId { get; set; }

        /// <summary>Set while the association is being deleted; 0 otherwise.</summary>
        [DataMember]
        public int DeleteInProgress { get; set; }

        // Names other parts use for these values.
        public long IdEventTrigger => TriggerId;

        [DataMember]
        public string ActionType { get; set; }

        [DataMember]
        public long ActionId { get; set; }

        [DataMember]
        public string Options { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string ExtendableData { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
        /// <summary>
        /// This is a shallow copy, but all members are values or immutable strings, so the copy is
        /// independent of the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// For example, TriggerId 5, ActionType "Run" and ActionId 12 give "TriggerId = 5
        /// ActionType = Run ActionId = 12". A null ActionType prints as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("TriggerId = {0} ActionType = {1} ActionId = {2}",
                                 TriggerId,
                                 ActionType,
                                 ActionId);
        }
    }
}
