/*
 * Holds one privilege-management setting as a named string value tied to a site and revision, for
 * data-contract serialization. Every property is a number or string, so Clone's memberwise copy
 * can be changed without touching the original.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings
{
    [DataContract]
    public sealed class WemPrivilegeMgmtSetting : ICloneable
    {
        [DataMember]
        public long IdSetting { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public string Setting { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
