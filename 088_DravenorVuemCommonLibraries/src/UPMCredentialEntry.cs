/*
 * Holds one credential entry as a serializable value type. Clone returns the same field values
 * boxed as object, and callers must unbox the result back to UPMCredentialEntry.
 */
using System;
using System.Runtime.Serialization;

using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct UPMCredentialEntry : ICloneable
    {
        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdItem { get; set; }

        [DataMember]
        public String Path { get; set; }

        [DataMember]
        public String Username { get; set; }

        [DataMember]
        public String Key { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
