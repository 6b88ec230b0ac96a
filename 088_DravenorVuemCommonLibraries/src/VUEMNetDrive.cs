/*
 * Describes one network drive mapping: the display name and target path, an action type, the
 * integer UseExtCredentials flag with ExtLogin and ExtPassword, and site and revision ids. Every
 * property except VuemItem is a data member. VuemItem is skipped by both data contract and XML
 * serialization, so it is null after such a round trip.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMNetDrive : ICloneable
    {
        /// <summary>The configuration the action was loaded from; null when unknown.</summary>
        [XmlIgnore]
        public VuemItemDescriptor VuemItem { get; set; }

        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int ActionType { get; set; }

        [DataMemberAttribute]
        public int UseExtCredentials { get; set; }

        [DataMemberAttribute]
        public long IdNetDrive { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute]
        public string DisplayName { get; set; }

        [DataMemberAttribute]
        public string TargetPath { get; set; }

        [DataMemberAttribute]
        public string ExtLogin { get; set; }

        [DataMemberAttribute]
        public string ExtPassword { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        /// <summary>
        /// The copy shares the VuemItem reference with the original, while every value field is
        /// copied.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
