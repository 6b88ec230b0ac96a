/*
 * Pairs an action, given by ActionType and IdAction, with an action group id as a serializable
 * value type that can copy itself.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct VUEMActionGroupTemplate : ICloneable
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public long IdActionGroup { get; set; }

        [DataMember]
        public int ActionType { get; set; }

        [DataMember]
        public long IdAction { get; set; }

        /// <summary>
        /// Properties is free-form text; nothing in this type parses or checks its contents.
        /// </summary>
        [DataMember]
        public String Properties { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public String Reserved01 { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
