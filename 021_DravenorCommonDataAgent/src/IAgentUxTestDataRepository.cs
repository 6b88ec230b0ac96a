using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Local store for System UX test entries, kept in LocalSystemMonitoringEntry records.
    /// </summary>
    public interface IAgentUxTestDataRepository
    {
        /// <summary>
        /// Closes the connection to the local data store.
        /// </summary>
        void CloseDataRepositoryConnection();

        /// <summary>
        /// Gets System UX statistic entries list.
        /// </summary>
        IList<LocalSystemMonitoringEntry> LocalTestEntries { get; }

        /// <summary>
        /// Refreshes System UX statistic entries list.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        void RefreshLocalTestEntries(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Gets List of System UX statistic entries List.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        IList<LocalSystemMonitoringEntry> GetLocalTestEntries(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Adds System Test entry within local database.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        bool CreateLocalTestEntry(LocalSystemMonitoringEntry entry);

        /// <summary>
        /// Returns whether the entry was deleted.
        /// </summary>
        bool DeleteLocalTestEntry(LocalSystemMonitoringEntry entry);

        /// <summary>
        /// Deletes the entries that fall between the two dates and reports the outcome.
        /// </summary>
        bool DeleteLocalTestEntries(DateTime startDate, DateTime endDate);
    }
}
