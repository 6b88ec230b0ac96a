/*
 * Keeps per-session statistics in a thread-safe dictionary keyed by session id, and exposes a
 * concurrent queue of boxed objects alongside it. Callers add or replace a session's
 * UserStatistic, read it, read its session Guid, or drop it. TryUpdateSessionInformation fills in
 * one timestamp of an existing entry and writes the entry back. Lookups and removals of an unknown
 * id return false or null, or do nothing, rather than throw; the only throw is for an unhandled
 * info type.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Dravenor.Vuem.Common.Libraries;

#endregion

namespace Dravenor.Agents.Configuration
{
    #region Definitions

    public class SessionsMonitoringValues
    {
        private readonly ConcurrentDictionary<uint, UserStatistic> _mApplicationSessions =
            new ConcurrentDictionary<uint, UserStatistic>();

        /// <summary>
        /// Each item wraps its payload in a StrongBox, so the queue holds references of one type
        /// whatever the payload; nothing in this class enqueues or dequeues.
        /// </summary>
        private readonly ConcurrentQueue<StrongBox<object>> _mStatisticsQueue = new ConcurrentQueue<StrongBox<object>>();

        public ConcurrentQueue<StrongBox<object>> StatisticsQueue { get { return _mStatisticsQueue; } }

        public ConcurrentDictionary<uint, UserStatistic> MonitoredUserSessions { get { return _mApplicationSessions; } }

        /// <summary>
        /// Get session information
        /// </summary>
        public bool GetSessionInformations(uint sessionId, out UserStatistic sessionInfos)
        {
            // Returns false and leaves sessionInfos at its default when the id is absent.
            return MonitoredUserSessions.TryGetValue(sessionId, out sessionInfos);
        }

        public void TryUpdateSessionInformations(uint sessionId, UserStatistic sessionInfos)
        {
            // Adds the entry if it is missing, otherwise replaces it with the passed value; the
            // existing value is ignored, so the last caller wins.
            MonitoredUserSessions.AddOrUpdate(sessionId, sessionInfos, (key, value) => sessionInfos);
        }

        /// <summary>
        /// Try to remove an application session
        /// </summary>
        public void TryRemoveSessionInformations(uint sessionId)
        {
            if (!MonitoredUserSessions.ContainsKey(sessionId)) return;
            UserStatistic sessionInfos;
            MonitoredUserSessions.TryRemove(sessionId, out sessionInfos);
        }

        /// <summary>
        /// Get the session identifier
        /// </summary>
        /// <returns>The identifier</returns>
        public Guid? GetSessionGuid(uint sessionId)
        {
            if (!MonitoredUserSessions.ContainsKey(sessionId)) return null;
            UserStatistic sessionInfos;
            // The second lookup still covers an entry removed by another thread after ContainsKey;
            // either miss yields null.
            return MonitoredUserSessions.TryGetValue(sessionId, out sessionInfos) ? sessionInfos.SessionGuid : (Guid?)null;
        }

        public void TryUpdateSessionInformation(uint sessionId, UserStatisticInfoType infoType, DateTime startTime)
        {
            UserStatistic sessionInfos;
            // Unknown sessions are skipped silently; this method never creates an entry.
            if (!GetSessionInformations(sessionId, out sessionInfos)) return;

            switch (infoType)
            {
                case UserStatisticInfoType.SessionInitStartTime:
                    sessionInfos.SessionInitTime = startTime;
                    break;
                // Note the mapping: ProfileLoadStartTime fills LogonStartTime, and
                // SessionInitStartTime fills SessionInitTime.
                case UserStatisticInfoType.ProfileLoadStartTime:
                    sessionInfos.LogonStartTime = startTime;
                    break;
                case UserStatisticInfoType.ShellStartTime:
                    sessionInfos.ShellStartTime = startTime;
                    break;
                case UserStatisticInfoType.RunEventStartTime:
                    sessionInfos.RunStartTime = startTime;
                    break;
                case UserStatisticInfoType.AgentLaunchEventStartTime:
                    sessionInfos.AgentLaunchTime = startTime;
                    break;
                case UserStatisticInfoType.AgentStartTime:
                    sessionInfos.AgentStartTime = startTime;
                    break;
                case UserStatisticInfoType.AgentSyncTasksEndTime:
                    sessionInfos.AgentSyncTasksEndTime = startTime;
                    break;
                case UserStatisticInfoType.AgentASyncTasksEndTime:
                    sessionInfos.AgentASyncTasksEndTime = startTime;
                    break;
                case UserStatisticInfoType.ExplorerStartTime:
                    sessionInfos.ExplorerStartTime = startTime;
                    break;
                default:
                    // An info type with no case throws before the write-back, so the stored entry
                    // is not rewritten.
                    throw new ArgumentOutOfRangeException(nameof(infoType));
            }

            // Writes the modified entry back under the same key, so the dictionary holds the new
            // timestamp whether or not the lookup returned a copy.
            TryUpdateSessionInformations(sessionId, sessionInfos);
        }
    }

    #endregion
}
