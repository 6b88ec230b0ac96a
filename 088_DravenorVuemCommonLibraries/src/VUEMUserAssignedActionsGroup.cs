/*
 * Describes one actions group record. It holds its own, site and revision ids, an IdFilterRule
 * value, an integer state and actions type, and a name and description. ActionsList and
 * AssignmentProperties are each stored as a single string. All properties are data members, and
 * Clone returns a boxed copy in which those strings are shared with the original.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMUserAssignedActionsGroup : ICloneable
    {
        [DataMemberAttribute]
        public long IdActionsGroup { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public long IdFilterRule { get; set; }

        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int ActionsType { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute]
        public string ActionsList { get; set; }

        [DataMemberAttribute]
        public string AssignmentProperties { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }     
    }
}
