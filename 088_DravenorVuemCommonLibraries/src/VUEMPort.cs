/*
 * Describes one port mapping record: the port name and the target path, an integer action type and
 * state, and site and revision ids. All properties are data members, and Clone returns a boxed
 * copy, so callers cast it back, for example (VUEMPort)port.Clone().
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMPort : ICloneable
    {
        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int ActionType { get; set; }

        [DataMemberAttribute]
        public long IdPort { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute]
        public string PortName { get; set; }

        [DataMemberAttribute]
        public string TargetPath { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
