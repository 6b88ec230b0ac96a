using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// A name-value pair; both values stay as text whatever they mean.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct VUEMActionAdvancedOption : ICloneable
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        /// <summary>Other names callers use for Name; not serialized a second time.</summary>
        [XmlIgnore]
        public string SettingName { get { return Name; } set { Name = value; } }

        [XmlIgnore]
        public string FilterName { get { return Name; } set { Name = value; } }

        [DataMember]
        public int SettingId { get; set; }

        /// <summary>Which side enforces the option; the default (0) is the agent.</summary>
        [DataMember]
        public VUEMActionAvanceOptEnforceType EnforcementType { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public enum VUEMActionAvanceOptEnforceType
    {
        Agent = 0
    }
}
