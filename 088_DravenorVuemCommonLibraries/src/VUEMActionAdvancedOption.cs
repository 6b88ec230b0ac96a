using System;
using System.Runtime.Serialization;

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

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
