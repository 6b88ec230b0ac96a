/*
 * Carries the criteria for a user information query as a data contract. Nullable and reference
 * members left null are unset. The members also carry a sort column and order, plus offset and
 * limit values.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    [DataContract]
    public class UserInformationQueryFilter
    {
        public UserInformationQueryFilter()
        {
        }

        [DataMember]
        public long? IdUser { get; set; }

        [DataMember]
        public long? SiteId { get; set; }

        /// <summary>
        /// Null and an empty list are distinct values here; the Example sends an empty list.
        /// </summary>
        [DataMember]
        public List<string> UserSids { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string AgentType { get; set; }

        [DataMember]
        public Guid? LastSessionGuid { get; set; }

        [DataMember]
        public long? LastAgentId { get; set; }

        [DataMember]
        public string AgentVersion { get; set; }

        [DataMember]
        public UserInfoSortColumn? DataSortColumn { get; set; }

        [DataMember]
        public SortOrderExplicit? DataSortOrder { get; set; }

        /// <summary>
        /// The data member name defaults to the property name, so renaming offset or limit, even to
        /// another casing, changes the serialized contract.
        /// </summary>
        [DataMember]
        public int? offset { get; set; }
        [DataMember]
        public int? limit { get; set; }

        /// <summary>
        /// Builds a new, filled-in instance on every get, so a caller can change the result without
        /// touching anyone else's copy. Its start and end times lie one day apart, both in UTC.
        /// </summary>
        public static UserInformationQueryFilter Example
        {
            get
            {
                return new UserInformationQueryFilter()
                {
                    IdUser = 1,
                    SiteId = 1,
                    UserSids = new List<string>() { },
                    StartTime = new DateTime(2020, 6, 19, 12, 0, 0, 50, DateTimeKind.Utc),
                    EndTime = new DateTime(2020, 6, 20, 12, 0, 0, 50, DateTimeKind.Utc),
                    DeviceName = "device",
                    LastAgentId = 1,
                    LastSessionGuid = Guid.Empty,
                    AgentType = String.Empty,
                    AgentVersion = "agent",
                    DataSortColumn = UserInfoSortColumn.LastConnection,
                    DataSortOrder = SortOrderExplicit.Asc,
                    offset = 0,
                    limit = 1000
                };
            }
        }
    }
}
