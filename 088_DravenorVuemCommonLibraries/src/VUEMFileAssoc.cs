/*
 * Describes one file-type association entry as a serializable record. It holds the extension and
 * ProgId it binds, the action, target path and command, integer flags for default, overwrite and
 * run-once, and the site, action group and revision ids. Every property is a data member, so data
 * contract serialization writes each one, and Clone gives a boxed copy with each field copied.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMFileAssoc : ICloneable
    {
        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int ActionType { get; set; }

        /// <summary>
        /// The lowercase name goes onto the wire as written, since a data member's name defaults to
        /// the property name.
        /// </summary>
        [DataMemberAttribute]
        public int isDefault { get; set; }

        [DataMemberAttribute]
        public int TargetOverWrite { get; set; }

        [DataMemberAttribute]
        public int RunOnce { get; set; }

        [DataMemberAttribute]
        public long IdFileAssoc { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        /// <summary>
        /// The action group the entry belongs to; 0 when none.
        /// </summary>
        [DataMember]
        public long IdActionGroup { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute]
        public string FileExt { get; set; }

        [DataMemberAttribute]
        public string ProgId { get; set; }

        [DataMemberAttribute]
        public string Action { get; set; }

        [DataMemberAttribute]
        public string TargetPath { get; set; }

        [DataMemberAttribute]
        public string TargetCommand { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
