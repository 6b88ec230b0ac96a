/*
 * Holds one printer's name, caption, location, comment and default flag as a serializable value
 * type. Clone boxes a field-by-field copy whose string fields point at the same immutable strings.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMAgentManagedPrinterObject : ICloneable
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public bool DefaultState { get; set; }

        [DataMember]
        public string Comment { get; set; }

        #region ICloneable Members

        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
