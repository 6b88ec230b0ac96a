/*
 * Holds one filter condition: its id, site, state, integer type, revision, name and description,
 * plus a test value and a test result kept as strings. All properties are data members, and Clone
 * returns a boxed memberwise copy.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMFilterCondition : ICloneable
    {
        [DataMemberAttribute]
        public long IdFilterCondition { get; set; }    

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int Type { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        /// <summary>
        /// TestValue and TestResult are plain strings; a default-constructed struct leaves both
        /// null, not empty.
        /// </summary>
        [DataMemberAttribute]
        public string TestValue { get; set; }

        [DataMemberAttribute]
        public string TestResult { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }   
}
