using System;
using Dravenor.Vuem.Common.Libraries;

namespace Profile.Container.Controllers
{
    /// <summary>
    /// One logon in the ProfileContainerController cache: the user, the session id (SessionId), the
    /// measured volumes, the aggregation guid of the logon's reports (agid) and the last upload.
    /// </summary>
    internal struct ProfileContainerMonitoringStatisticInternal
    {
        public string userSid;
        public string userName;
        public uint SessionId;
        public NewProfileContainerMonitoringStatistic profileContainerMonitoringStatistic;
        public Guid agid;
        public DateTime LastUpdateTime;

        public ProfileContainerMonitoringStatisticInternal(string usersid, string username, uint session, NewProfileContainerMonitoringStatistic stats, Guid aggregationGuid, DateTime time)
        {
            userSid = usersid;
            userName = username;
            SessionId = session;
            profileContainerMonitoringStatistic = stats;
            agid = aggregationGuid;
            LastUpdateTime = time;
        }
    }
}
