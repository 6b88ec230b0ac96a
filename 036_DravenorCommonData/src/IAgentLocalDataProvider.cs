/*
 * Declares storage for data the agent keeps locally: each entry type has get, create and delete
 * calls. Time-based data such as system monitoring, statistics, UX monitoring, upload history and
 * optimization history is read or deleted by date range. Process monitoring and process
 * optimization entries have DeleteAll calls instead. Single-entry deletes of monitoring, process,
 * user, statistic and report data take a long id. It also holds agent log entries, agent report
 * entries, cached universal claims keyed by an oid string, and usage reports, plus a
 * TrimLocalDatabase call that returns an int.
 */
using System;
using System.Collections.Generic;

using Dravenor.Vuem.Common.Libraries;

using Dravenor.Vuem.Common.Libraries.Report;

namespace Dravenor.Common.Data
{
    public interface IAgentLocalDataProvider
    {
        /// <summary>
        /// startId defaults to -1L, so callers may pass only the date range;
        /// GetLocalUxMonitoringEntries has the same default.
        /// </summary>
        IList<LocalSystemMonitoringEntry> GetLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1L);

        bool CreateLocalSystemMonitoringEntry(LocalSystemMonitoringEntry entry);

        bool DeleteLocalSystemMonitoringEntry(long entryId);

        bool DeleteLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate);

        // Local monitoring

        IList<LocalProcessMonitoringEntry> GetLocalProcessMonitoringEntries();

        bool CreateLocalProcessMonitoringEntry(LocalProcessMonitoringEntry entry);

        bool DeleteLocalProcessMonitoringEntry(long entryId);

        bool DeleteAllLocalProcessMonitoringEntries();

        IList<LocalProcessEntry> GetLocalProcessEntries();

        bool CreateLocalProcessEntry(LocalProcessEntry entry);

        bool DeleteLocalProcessEntry(long entryId);

        IList<LocalUserEntry> GetLocalUserEntries();

        bool CreateLocalUserEntry(LocalUserEntry entry);

        bool DeleteLocalUserEntry(long entryId);

        IList<LocalProcessOptimizationEntry> GetLocalProcessOptimizationEntries();

        bool CreateLocalProcessOptimizationEntry(LocalProcessOptimizationEntry entry);

        bool DeleteLocalProcessOptimizationEntry(long entryId);

        bool DeleteAllLocalProcessOptimizationEntries();

        IList<LocalUserStatisticEntry> GetLocalUserStatisticEntries(DateTime startDate, DateTime endDate);

        bool CreateLocalUserStatisticEntry(LocalUserStatisticEntry entry);

        bool DeleteLocalUserStatisticEntry(long entryId);

        bool DeleteLocalUserStatisticEntries(DateTime startDate, DateTime endDate);

        IList<LocalAgentStatisticEntry> GetLocalAgentStatisticEntries(DateTime startDate, DateTime endDate);

        bool CreateLocalAgentStatisticEntry(LocalAgentStatisticEntry entry);

        bool DeleteLocalAgentStatisticEntry(long entryId);

        bool DeleteLocalAgentStatisticEntries(DateTime startDate, DateTime endDate);

        IList<LocalUxMonitoringEntry> GetLocalUxMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1L);

        bool CreateLocalUxMonitoringEntry(LocalUxMonitoringEntry entry);

        bool DeleteLocalUxMonitoringEntry(long entryId);

        bool DeleteLocalUxMonitoringEntries(DateTime startDate, DateTime endDate);

        IList<LocalUploadHistoryEntry> GetLastLocalUploadHistoryEntry();

        bool CreateLocalUploadHistoryEntry(LocalUploadHistoryEntry entry);

        bool DeleteLocalUploadHistoryEntries(DateTime startDate, DateTime endDate);

        IList<LocalProcessOptimizationHistoryEntry> GetLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate);

        bool CreateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry);

        /// <summary>
        /// Optimization history is the only entry type here with an Update call, and
        /// WriteLocalProcessOptimizationHistoryEntries below takes a whole List at once.
        /// </summary>
        bool UpdateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry);

        bool DeleteLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate);

        bool WriteLocalProcessOptimizationHistoryEntries(List<LocalProcessOptimizationHistoryEntry> historyEntries);

        /// <summary>
        /// Returns a concrete List, the same type that CreateLocalAgentLogEntries takes.
        /// </summary>
        List<VUEMAgentLogItem> TakeLocalAgentLogEntries();

        bool CreateLocalAgentLogEntries(List<VUEMAgentLogItem> entries);

        bool CreateLocalAgentReportEntry(AgentReportData data);

        IList<AgentReportData> GetLocalAgentReportEntries();

        bool DeleteLocalAgentReportEntry(long localReportId);

        // Universal Claim
        bool SaveUniversalClaim(UniversalClaimItem item);

        /// <summary>
        /// Keyed by the oid string, while SaveUniversalClaim takes the whole item.
        /// </summary>
        UniversalClaimItem GetCachedUniversalClaim(String oid);

        bool DeleteCachedUniversalClaim(String oid);

        // Usage Reports

        IList<AgentReportData> TakeLocalUsageReportEntries();

        /// <summary>
        /// Takes an IList of AgentReportData, the same element type as the agent report calls
        /// above.
        /// </summary>
        bool WriteLocalUsageReportEntries(IList<AgentReportData> reports);

        int TrimLocalDatabase();

    }
}
