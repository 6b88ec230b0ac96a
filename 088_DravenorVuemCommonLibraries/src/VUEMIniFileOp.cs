/*
 * Describes one INI file operation: the target file, section, value name and value to write, along
 * with an action type, a run-once flag and site and revision ids. All of these are data members.
 * VuemItem is the exception: it has no data member attribute and is marked XmlIgnore, so data
 * contract and XML serialization both skip it.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMIniFileOp : ICloneable
    {
        /// <summary>The configuration the action was loaded from; null when unknown.</summary>
        [XmlIgnore]
        public VuemItemDescriptor VuemItem { get; set; }

        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int ActionType { get; set; }

        [DataMemberAttribute]
        public int RunOnce { get; set; }

        [DataMemberAttribute]
        public long IdIniFileOp { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute]
        public string TargetPath { get; set; }

        [DataMemberAttribute]
        public string TargetSectionName { get; set; }

        [DataMemberAttribute]
        public string TargetValueName { get; set; }

        [DataMemberAttribute]
        public string TargetValue { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        /// <summary>
        /// The copy shares the VuemItem reference with the original, so both point at one
        /// descriptor object. After a data contract or XML round trip, VuemItem comes back null
        /// because it was never written.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
