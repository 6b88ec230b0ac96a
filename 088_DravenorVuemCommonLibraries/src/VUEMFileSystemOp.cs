/*
 * Describes one file-system operation record: a source and a target path, an action type, integer
 * overwrite and run-once flags, and the site, action group and revision ids it belongs to. Every
 * property is a data member, so data contract serialization writes all of them.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMFileSystemOp : ICloneable
    {
        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int ActionType { get; set; }

        [DataMemberAttribute]
        public int TargetOverwrite { get; set; }

        [DataMemberAttribute]
        public int RunOnce { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public long IdFileSystemOp { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        /// <summary>
        /// The action group the entry belongs to; 0 when none.
        /// </summary>
        [DataMember]
        public long IdActionGroup { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }    

        [DataMemberAttribute]
        public string SourcePath { get; set; }

        [DataMemberAttribute]
        public string TargetPath { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        /// <summary>
        /// Returns the copy boxed as object, so callers cast it back, for example
        /// (VUEMFileSystemOp)op.Clone(). Changing the copy's TargetPath leaves the original
        /// unchanged.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
