/*
 * Holds the six string fields of a publisher condition as a plain data contract; every property
 * carries DataMember, so all six take part in data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Publisher condition for a privilege rule.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class PublisherConditionData
    {
        /// <summary>
        /// Leaves every property null until it is set.
        /// </summary>
        public PublisherConditionData() { }

        [DataMember]
        public string FilePath { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string LowSection { get; set; }

        [DataMember]
        public string HighSection { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string Publisher { get; set; }
    }
}
