/*
 * Describes one registry value operation. It holds the root, key path, value name, value type and
 * value data, all kept as strings, plus an action type, a run-once flag and site and revision ids.
 * Every property is a data member, so data contract serialization writes each one.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMRegValue : ICloneable
    {
        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int ActionType { get; set; }

        [DataMemberAttribute]
        public int RunOnce { get; set; }

        [DataMemberAttribute]
        public long IdRegValue { get; set; }    

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute]
        public string TargetRoot { get; set; }

        [DataMemberAttribute]
        public string TargetName { get; set; }

        [DataMemberAttribute]
        public string TargetPath { get; set; }

        [DataMemberAttribute]
        public string TargetType { get; set; }

        [DataMemberAttribute]
        public string TargetValue { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        /// <summary>
        /// Returns a boxed copy, so callers cast it back to the struct. Every string field is
        /// shared with the original, which is harmless because a string cannot be modified.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
