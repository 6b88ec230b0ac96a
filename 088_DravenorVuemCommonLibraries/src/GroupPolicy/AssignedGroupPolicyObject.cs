using System;
using System.Runtime.Serialization;


namespace Dravenor.Vuem.Common.Libraries.GroupPolicy
{
    /// <summary>
    ///  Assigned group policy
    /// </summary>
    [Serializable]
    [DataContract]
    public class AssignedGroupPolicyObject
    {

        /// <summary>
        ///  Assignment
        /// </summary>
        [DataMember]
        public GroupPolicyAssignment Assignment { get; set; }

        /// <summary>
        ///  Policy object
        /// </summary>
        [DataMember]
        public GroupPolicyObject Policy { get; set; }

    }
}
