using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.GroupPolicy
{
    /// <summary>
    /// Group policy assignment
    /// </summary>
    [Serializable]
    [DataContract]
    public class GroupPolicyAssignment
    {
        /// <summary>
        /// Id
        /// </summary>
        [DataMember]
        public long IdAssignment { get; set; }

        /// <summary>
        /// Site id
        /// </summary>
        [DataMember]
        public long IdSite { get; set; }

        /// <summary>
        /// Policy object id
        /// </summary>
        [DataMember]
        public long IdObject { get; set; }

        /// <summary>
        /// GUID id of GP Object
        /// </summary>
        [DataMember]
        public Guid GUID { get; set; }

        /// <summary>
        ///  Policy item id
        /// </summary>
        [DataMember]
        public long IdItem { get; set; }

        /// <summary>
        ///  Filter rule id
        /// </summary>
        [DataMember]
        public long IdFilterRule { get; set; }
        
        /// <summary>
        ///  Policy priority
        /// </summary>
        [DataMember]
        public int Priority { get; set; }

        /// <summary>
        ///  Internal id
        /// </summary>
        [DataMember]
        public Guid IdInternal { get; set; }

        /// <summary>
        /// Revision Id
        /// </summary>
        [DataMember]
        public long RevisionId { get; set; }

        /// <summary>
        ///  Node "Reserved1" from xml data, it can be used for extend.
        /// </summary>
        [DataMember]
        public string Reserved01 { get; set; }
    }
}
