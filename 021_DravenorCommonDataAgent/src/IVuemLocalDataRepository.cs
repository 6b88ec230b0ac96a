/*
 * Contract for the agent's local store of monitoring, statistics, history, log, report and claim
 * records. Most record kinds get a date-ranged set: a list property, a void Refresh, a Get
 * returning a list, and Create and Delete methods returning bool. Other kinds are batch-oriented
 * and take or write whole collections. The UC claim cache is keyed by an oid string.
 * TrimLocalDatabase returns an int and sits outside every region.
 */
using System;
using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;

namespace Dravenor.Common.Data.Agent
{
    public interface IVuemLocalDataRepository
    {
        #region Infrastructure
        void CloseDataRepositoryConnection();
        #endregion Infrastructure

        #region System Monitoring
        IList<LocalSystemMonitoringEntry> LocalSystemMonitoringEntries { get; }
        /// <summary>
        /// startId defaults to -1 here and in the matching Get. Only system monitoring and UX
        /// monitoring take this extra argument.
        /// </summary>
        void RefreshLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1);
        IList<LocalSystemMonitoringEntry> GetLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1);
        bool CreateLocalSystemMonitoringEntry(LocalSystemMonitoringEntry entry);
        bool DeleteLocalSystemMonitoringEntry(LocalSystemMonitoringEntry entry);
        /// <summary>
        /// Deletes by date range, unlike the single-entry Delete above it.
        /// </summary>
        bool DeleteLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate);
        /// <summary>
        /// Process monitoring entries have no date range. Create and Delete take collections, and
        /// DeleteAll needs no argument.
        /// </summary>
        IList<LocalProcessMonitoringEntry> GetLocalProcessMonitoringEntries();
        bool CreateLocalProcessMonitoringEntries(IEnumerable<LocalProcessMonitoringEntry> entries);
        bool DeleteLocalProcessMonitoringEntries(IEnumerable<LocalProcessMonitoringEntry> entries);
        bool DeleteAllLocalProcessMonitoringEntries();
        IList<LocalProcessEntry> LocalProcessEntries { get; }
        /// <summary>
        /// Process and user entries use Load rather than Refresh, with no arguments, and their only
        /// writes are batch Create methods.
        /// </summary>
        void LoadLocalProcessEntries();
        bool CreateLocalProcessEntries(IEnumerable<LocalProcessEntry> entries);
        IList<LocalUserEntry> LocalUserEntries { get; }
        void LoadLocalUserEntries();
        bool CreateLocalUserEntries(IEnumerable<LocalUserEntry> entries);
        #endregion

        #region Optimization 
        /// <summary>
        /// Optimization entries are created one at a time but deleted in batches or all together.
        /// </summary>
        IList<LocalProcessOptimizationEntry> GetLocalProcessOptimizationEntries();
        bool CreateLocalProcessOptimizationEntry(LocalProcessOptimizationEntry entry);
        bool DeleteLocalProcessOptimizationEntries(IEnumerable<LocalProcessOptimizationEntry> entries);
        bool DeleteAllLocalProcessOptimizationEntries();
        #endregion

        #region User Statistic Trace
        IList<LocalUserStatisticEntry> LocalUserStatisticEntries { get; }
        void RefreshLocalUserStatisticEntries(DateTime startDate, DateTime endDate);
        IList<LocalUserStatisticEntry> GetLocalUserStatisticEntries(DateTime startDate, DateTime endDate);
        bool CreateLocalUserStatisticEntry(LocalUserStatisticEntry entry);
        bool DeleteLocalUserStatisticEntry(LocalUserStatisticEntry entry);
        bool DeleteLocalUserStatisticEntries(DateTime startDate, DateTime endDate);
        #endregion User Statistic Trace

        #region Agent Statistic Trace
        IList<LocalAgentStatisticEntry> LocalAgentStatisticEntries { get; }
        void RefreshLocalAgentStatisticEntries(DateTime startDate, DateTime endDate);
        IList<LocalAgentStatisticEntry> GetLocalAgentStatisticEntries(DateTime startDate, DateTime endDate);
        bool CreateLocalAgentStatisticEntry(LocalAgentStatisticEntry entry);
        bool DeleteLocalAgentStatisticEntry(LocalAgentStatisticEntry entry);
        bool DeleteLocalAgentStatisticEntries(DateTime startDate, DateTime endDate);
        #endregion Agent Statistic Trace

        #region UX Monitoring
        IList<LocalUxMonitoringEntry> LocalUxMonitoringEntries { get; }
        void RefreshLocalUxMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1);
        IList<LocalUxMonitoringEntry> GetLocalUxMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1);
        bool CreateLocalUxMonitoringEntry(LocalUxMonitoringEntry entry);
        bool DeleteLocalUxMonitoringEntry(LocalUxMonitoringEntry entry);
        bool DeleteLocalUxMonitoringEntries(DateTime startDate, DateTime endDate);
        #endregion UX Monitoring trace

        #region Upload History
        IList<LocalUploadHistoryEntry> LocalUploadHistoryEntries { get; }
        /// <summary>
        /// Upload history Refresh takes no range, though its Delete does.
        /// </summary>
        void RefreshLocalUploadHistoryEntries();
        bool CreateLocalUploadHistoryEntry(LocalUploadHistoryEntry entry);
        bool DeleteLocalUploadHistoryEntries(DateTime startDate, DateTime endDate);
        #endregion Upload History

        #region Process Optimiation
        IList<LocalProcessOptimizationHistoryEntry> LocalProcessOptimizationHistoryEntries { get; }
        void RefreshLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate);
        bool CreateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry);
        /// <summary>
        /// The only Update method in the interface. The Write method below takes a whole List of
        /// history entries instead.
        /// </summary>
        bool UpdateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry);
        bool DeleteLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate);
        bool WriteLocalProcessOptimizationHistoryEntries(List<LocalProcessOptimizationHistoryEntry> historyEntries);
        #endregion Process Optimiation

        #region Agent Log
        /// <summary>
        /// Log entries are read only through this Take method and written as a List; there is no
        /// separate Delete.
        /// </summary>
        List<VUEMAgentLogItem> TakeLocalAgentLogEntries();
        bool CreateLocalAgentLogEntries(List<VUEMAgentLogItem> entries);
        #endregion Agent Log

        #region Agent Report
        bool CreateLocalAgentReportEntry(AgentReportData data);
        IList<AgentReportData> GetLocalAgentReportEntries();
        /// <summary>
        /// Report entries are deleted by a long local id rather than by entry object or date range.
        /// </summary>
        bool DeleteLocalAgentReportEntry(long localReportId);
        #endregion Agent Report

        #region UC Claims
        /// <summary>
        /// Claims are cached by oid string. Save takes the whole item, while Get and Delete take
        /// only its oid.
        /// </summary>
        bool SaveUniversalClaim(UniversalClaimItem item);
        UniversalClaimItem GetCachedUniversalClaim(string oid);
        bool DeleteCachedUniversalClaim(string oid);
        #endregion UC

        #region Usage Report
        /// <summary>
        /// Usage reports reuse AgentReportData, the type of the Agent Report region, but are read
        /// through Take and written as a batch.
        /// </summary>
        IList<AgentReportData> TakeLocalUsageReportEntries();
        bool WriteLocalUsageReportEntries(IList<AgentReportData> reports);
        #endregion Usage Report
        int TrimLocalDatabase();
    }
}
