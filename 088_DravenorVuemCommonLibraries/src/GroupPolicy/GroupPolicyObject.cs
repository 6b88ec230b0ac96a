/*
 * Data contract for a group policy object: its ids, name and description, timestamps, state,
 * revision and the list of registry operations it applies. CorrectTimezone changes both timestamps
 * to UTC on this instance and returns the same instance, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.GroupPolicy
{
    [Serializable]
    [DataContract]
    public class GroupPolicyObject
    {
        public GroupPolicyObject()
        {
        }

        [DataMember]
        public long IdObject { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public Guid GUID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        public DateTime ModifiedTime { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        [DataMember]
        public List<RegistryOperation> RegistryOperations { get; set; }

        /// <summary>
        /// A timestamp that is already UTC is left as it is. Any other timestamp is passed through
        /// ConvertToUtc.
        /// </summary>
        public GroupPolicyObject CorrectTimezone()
        {
            if (CreatedTime.Kind != DateTimeKind.Utc)
            {
                CreatedTime = ConvertToUtc(CreatedTime);
            }
            if (ModifiedTime.Kind != DateTimeKind.Utc)
            {
                ModifiedTime = ConvertToUtc(ModifiedTime);
            }
            return this;
        }

        /// <summary>
        /// An Unspecified time is relabeled as UTC and keeps its clock value, so 10:00 Unspecified
        /// becomes 10:00 UTC. Only a Local time is shifted, so 10:00 Local at UTC+2 becomes 08:00
        /// UTC.
        /// </summary>
        private static DateTime ConvertToUtc(DateTime t)
        {
            if (t.Kind == DateTimeKind.Utc) return t;
            if (t.Kind == DateTimeKind.Unspecified) return DateTime.SpecifyKind(t, DateTimeKind.Utc);
            return t.ToUniversalTime();
        }
    }
}
