/*
 * Holds one cached claim record as a serializable data contract class that can copy itself.
 */
using System;
using System.Runtime.Serialization;

using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class UniversalClaimItem : ICloneable
    {
        public UniversalClaimItem()
        {
        }

        [DataMember]
        public long IdUniversalClaimCache { get; set; }
        
        [DataMember]
        public string Oid { get; set; }
        
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Type { get; set; }
        
        [DataMember]
        public string DirectoryContext { get; set; }
        
        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public string ResponseData { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public String Reserved01 { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: value fields are copied and the string fields
        /// refer to the same instances. Because strings cannot change, setting a property on either
        /// copy replaces a reference and does not reach the other.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
