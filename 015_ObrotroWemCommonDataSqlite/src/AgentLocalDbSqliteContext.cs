/*
 * Defines an Entity Framework Core context over a SQLite file that exposes local tables for
 * monitoring samples, statistics caches, logs, process and user entries, reports, optimization
 * actions, claims and usage reports. All setup comes from the base class; this class only declares
 * the entity sets.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Dravenor.Utilities.Common;
using Obrotro.Wem.DBSync.Common.Data.LocalDatabase;

namespace Obrotro.Wem.Common.Data.Sqlite
{
    public class AgentLocalDbSqliteContext : BaseSqliteDbContext
    {

        /// <summary>
        /// EF Core builds its model from these public DbSet properties, so adding, removing or
        /// renaming one changes the schema the database file must match.
        /// </summary>
        public DbSet<LocalSystemMonitoringItem> LocalSystemMonitoringData { get; set; }
        public DbSet<LocalUxMonitoringItem> LocalUxMonitoringData { get; set; }
        public DbSet<LocalUserStatisticItem> UserStatisticsCache { get; set; }
        public DbSet<LocalProcessMonitoringDataItem> LocalProcessMonitoringData { get; set; }
        public DbSet<LocalUploadHistoryItem> DataUploadHistory { get; set; }
        public DbSet<LocalAgentStatisticItem> AgentStatisticsCache { get; set; }
        public DbSet<LocalAgentLogItem> AgentLogsCache { get; set; }
        public DbSet<LocalProcessItem> LocalProcessEntries { get; set; }
        public DbSet<LocalUserItem> LocalUserEntries { get; set; }
        public DbSet<LocalAgentReportItem> LocalAgentReports { get; set; }
        public DbSet<LocalProcessOptimizationHistoryItem> LocalProcessOptimizationHistory { get; set; }
        public DbSet<LocalProcessOptimizationItem> ResourcesOptimizationActions { get; set; }
        public DbSet<UniversalClaimLocalDbItem> UniversalClaims { get; set; }
        public DbSet<LocalUsageReportItem> LocalUsageReports { get; set; }

        /// <summary>
        /// Passes the logger, file path and key to the base constructor unchanged; this class adds
        /// no setup of its own.
        /// </summary>
        public AgentLocalDbSqliteContext(ILogger logger, string filePath, string key)
            : base(logger, filePath, key)
        {
        }
    }
}
