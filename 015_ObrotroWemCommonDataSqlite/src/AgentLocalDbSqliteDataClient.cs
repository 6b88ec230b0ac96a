/*
 * Stores and retrieves an agent's locally cached monitoring samples, statistics, logs, reports,
 * optimization history and claim records through one database context that is opened from a file
 * path and key and owned by this object. Every method that writes calls SaveChanges itself, so
 * each call commits on its own. Create methods report whether at least one row was written, while
 * delete methods return true whatever they removed. User and process rows act as lookup tables:
 * monitoring, optimization and history rows hold only their ids, are created by resolving a user
 * name and a process name, file and version, and are read back through inner joins.
 * TrimLocalDatabase keeps those tables bounded and prunes lookup rows that nothing refers to any
 * more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Dravenor.Utilities.Common;

using Obrotro.Wem.DBSync.Common.Data.LocalDatabase;

using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;
using Microsoft.EntityFrameworkCore;
namespace Obrotro.Wem.Common.Data.Sqlite
{
    public class AgentLocalDbSqliteDataClient : IDisposable
    {
        /// <summary>
        /// Kept for derived classes. No method shown here writes to it; the same logger is also
        /// passed to the context.
        /// </summary>
        protected readonly ILogger Logger;
        /// <summary>
        /// Created in the constructor and owned by this instance. Every method goes through this
        /// single context, so its change tracker holds entities loaded by earlier calls until
        /// Dispose.
        /// </summary>
        protected readonly AgentLocalDbSqliteContext Context;

        /// <summary>
        /// Makes Dispose idempotent, so a second call does not dispose the context again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The path and key go straight to the context constructor, so the file is opened with
        /// them. The tables are not created here; call CreateDatabase before the first read or
        /// write.
        /// </summary>
        public AgentLocalDbSqliteDataClient(ILogger logger, string filePath, string key)
        {
            Logger = logger;
            Context = new AgentLocalDbSqliteContext(logger, filePath, key);
        }

        /// <summary>
        /// Virtual so that a derived class can release its own resources. An override should still
        /// reach this body so the owned context is disposed.
        /// </summary>
        public virtual void Dispose()
        {
            if (!_disposed)
            {
                Context.Dispose();
                _disposed = true;
            }
        }

        /// <summary>
        /// EnsureCreated returns true only when it created the schema on this call. It returns
        /// false when the database already exists, so false here does not mean failure.
        /// </summary>
        public bool CreateDatabase()
        {
            return Context.Database.EnsureCreated();
        }

        #region New Local Cache Database Read & Write Interface - 1810 New Design
        #region Local System Monitoring - LocalSystemMonitoringDataItem
        /// <summary>
        /// Both date bounds are inclusive, and startId is an exclusive lower bound on SampleId.
        /// With the default of -1, every sample in the range with a non-negative id is returned.
        /// With startId 500, only samples 501 and above are returned, which lets a caller resume
        /// after the last id it has already read.
        /// </summary>
        public IList<LocalSystemMonitoringEntry> GetLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1)
        {
            // The filter runs as a database query, and ToList materialises the rows so that the
            // copy into entry objects happens in memory.
            return Context.LocalSystemMonitoringData.Where(it => it.SampleId > startId && it.SampleTimeStamp >= startDate && it.SampleTimeStamp <= endDate).ToList().Select(o => new LocalSystemMonitoringEntry()
            {
                SampleId = o.SampleId,
                SampleTimeStamp = o.SampleTimeStamp,
                InstanceGuid = o.InstanceGuid,
                PercentProcessorTime = o.PercentProcessorTime,
                ProcessorQueueLength = o.ProcessorQueueLength,
                AvailableMBytes = o.AvailableMBytes,
                PercentCommittedBytesInUse = o.PercentCommittedBytesInUse,
                ContextSwitchesPerSecond = o.ContextSwitchesPerSecond,
                FileReadOperationsPerSecond = o.FileReadOperationsPerSecond,
                FileWriteOperationsPerSecond = o.FileWriteOperationsPerSecond,
                DiskQueueLength = o.DiskQueueLength,
                PageFileUsage = o.PageFileUsage,
                ProcessTotalPercentProcessorTime = o.ProcessTotalPercentProcessorTime,
                ProcessTotalWorkingSetPrivate = o.ProcessTotalWorkingSetPrivate,
                ProcessTotalWorkingSet = o.ProcessTotalWorkingSet,
                TotalSessions = o.TotalSessions
            }).ToList();
        }

        /// <summary>
        /// SampleId is not copied from the entry, so the store assigns the new row's id and any id
        /// the caller supplied is ignored. Returns true when SaveChanges reports at least one
        /// written row.
        /// </summary>
        public bool CreateLocalSystemMonitoringEntry(LocalSystemMonitoringEntry entry)
        {
            Context.LocalSystemMonitoringData.Add(new LocalSystemMonitoringItem()
            {
                SampleTimeStamp = entry.SampleTimeStamp,
                InstanceGuid = entry.InstanceGuid,
                PercentProcessorTime = entry.PercentProcessorTime,
                ProcessorQueueLength = entry.ProcessorQueueLength,
                AvailableMBytes = entry.AvailableMBytes,
                PercentCommittedBytesInUse = entry.PercentCommittedBytesInUse,
                ContextSwitchesPerSecond = entry.ContextSwitchesPerSecond,
                FileReadOperationsPerSecond = entry.FileReadOperationsPerSecond,
                FileWriteOperationsPerSecond = entry.FileWriteOperationsPerSecond,
                DiskQueueLength = entry.DiskQueueLength,
                PageFileUsage = entry.PageFileUsage,
                ProcessTotalPercentProcessorTime = entry.ProcessTotalPercentProcessorTime,
                ProcessTotalWorkingSetPrivate = entry.ProcessTotalWorkingSetPrivate,
                ProcessTotalWorkingSet = entry.ProcessTotalWorkingSet,
                TotalSessions = entry.TotalSessions
            });
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalSystemMonitoringEntry(long entryId)
        {
            // An id with no match removes nothing, and the method still returns true. An exception
            // from SaveChanges propagates to the caller.
            Context.LocalSystemMonitoringData.RemoveRange(Context.LocalSystemMonitoringData.Where(t => t.SampleId == entryId));
            Context.SaveChanges();
            return true;
        }

        public bool DeleteLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate)
        {
            // Uses the same inclusive range as GetLocalSystemMonitoringEntries, so passing the
            // same start and end removes exactly the rows that call returned for that range, apart
            // from its startId filter.
            Context.LocalSystemMonitoringData.RemoveRange(Context.LocalSystemMonitoringData.Where(t => t.SampleTimeStamp >= startDate && t.SampleTimeStamp <= endDate));
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local Process Monitoring - LocalProcessMonitoringDataItem
        /// <summary>
        /// Returns every process sample with no date or id filter, enriched with the process's
        /// name, file, version and description and the user's name.
        /// </summary>
        public List<LocalProcessMonitoringEntry> GetLocalProcessMonitoringEntries()
        {
            // Both joins are inner joins, so a sample whose IdProcess or IdUser has no matching
            // process or user row is left out of the result. ToList materialises the joined rows
            // before they are mapped.
            var l1 = Context.LocalProcessMonitoringData.Join(Context.LocalProcessEntries, pm => pm.IdProcess, p => p.IdProcess, (pm, p) => new { pm, p }).Join(Context.LocalUserEntries, h => h.pm.IdUser, u => u.IdUser, (h, u) => new { h.pm, h.p, u }).ToList();
            return l1.Select(o => new LocalProcessMonitoringEntry()
            {
                SampleId = o.pm.SampleId,
                SampleTimeStamp = o.pm.SampleTimeStamp,
                InstanceGuid = o.pm.InstanceGuid,
                SessionGuid = o.pm.SessionGuid,
                SessionId = o.pm.SessionId,
                IdProcess = o.pm.IdProcess,
                IdUser = o.pm.IdUser,
                CpuUsage = o.pm.CpuUsage,
                PoolPagedBytes = o.pm.PoolPagedBytes,
                PoolNonpagedBytes = o.pm.PoolNonpagedBytes,
                VirtualBytes = o.pm.VirtualBytes,
                WorkingSet = o.pm.WorkingSet,
                WorkingSetPrivate = o.pm.WorkingSetPrivate,
                PrivateBytes = o.pm.PrivateBytes,
                ReadOperationCount = o.pm.ReadOperationCount,
                WriteOperationCount = o.pm.WriteOperationCount,
                ReadTransferCount = o.pm.ReadTransferCount,
                WriteTransferCount = o.pm.WriteTransferCount,
                ProcessName = o.p.Name,
                ProcessFileName = o.p.FileName,
                ProcessFileVersion = o.p.FileVersion,
                ProcessDescription = o.p.Description,
                ProcessUserName = o.u.Name
            }).ToList();
        }

        /// <summary>
        /// Fails with false before inserting anything when no user row has exactly the entry's
        /// ProcessUserName. The user name is matched case-sensitively, while the process fields are
        /// compared case-insensitively.
        /// </summary>
        public bool CreateLocalProcessMonitoringEntry(LocalProcessMonitoringEntry entry)
        {
            var user = Context.LocalUserEntries.Where(u => u.Name == entry.ProcessUserName).FirstOrDefault();
            if (user == null)
            {
                return false;
            }

            // One monitoring row is produced for each process row that matches on name, file name
            // and file version, each carrying that process's id. If two process rows differ only
            // in case, one sample becomes two rows. If no process row matches, nothing is added,
            // SaveChanges returns 0 and the method returns false.
            var pms = Context.LocalProcessEntries
                .Where(p => string.Compare(p.Name, entry.ProcessName, StringComparison.InvariantCultureIgnoreCase) == 0
                        && string.Compare(p.FileName, entry.ProcessFileName, StringComparison.InvariantCultureIgnoreCase) == 0
                        && string.Compare(p.FileVersion, entry.ProcessFileVersion, StringComparison.InvariantCultureIgnoreCase) == 0)
                .Select(p => new LocalProcessMonitoringDataItem
                {
                    SampleTimeStamp = entry.SampleTimeStamp,
                    InstanceGuid = entry.InstanceGuid,
                    SessionGuid = entry.SessionGuid,
                    SessionId = entry.SessionId,
                    IdProcess = p.IdProcess,
                    IdUser = user.IdUser,
                    CpuUsage = entry.CpuUsage,
                    PoolPagedBytes = entry.PoolPagedBytes,
                    PoolNonpagedBytes = entry.PoolNonpagedBytes,
                    VirtualBytes = entry.VirtualBytes,
                    WorkingSet = entry.WorkingSet,
                    WorkingSetPrivate = entry.WorkingSetPrivate,
                    PrivateBytes = entry.PrivateBytes,
                    ReadOperationCount = entry.ReadOperationCount,
                    WriteOperationCount = entry.WriteOperationCount,
                    ReadTransferCount = entry.ReadTransferCount,
                    WriteTransferCount = entry.WriteTransferCount
                }).ToList();
            Context.LocalProcessMonitoringData.AddRange(pms);
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalProcessMonitoringEntry(long entryId)
        {
            Context.LocalProcessMonitoringData.RemoveRange(Context.LocalProcessMonitoringData.Where(i => i.SampleId == entryId));
            Context.SaveChanges();
            return true;
        }

        public bool DeleteAllLocalProcessMonitoringEntries()
        {
            // Loads and removes every process monitoring row regardless of date. Always returns
            // true.
            Context.LocalProcessMonitoringData.RemoveRange(Context.LocalProcessMonitoringData);
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local Process - LocalProcessEntry
        /// <summary>
        /// Returns all process lookup rows. The IdProcess values are the ids that monitoring,
        /// optimization and history rows refer to.
        /// </summary>
        public List<LocalProcessEntry> GetLocalProcessEntries()
        {
            return Context.LocalProcessEntries.ToList().Select(o => new LocalProcessEntry()
            {
                IdProcess = o.IdProcess,
                Name = o.Name,
                FileName = o.FileName,
                ProductName = o.ProductName,
                Company = o.Company,
                Description = o.Description,
                ProductVersion = o.ProductVersion,
                FileVersion = o.FileVersion
            }).ToList();
        }

        public bool CreateLocalProcessEntry(LocalProcessEntry entry)
        {
            // The duplicate check uses exact equality on Name, FileName and FileVersion. A
            // duplicate returns false without writing. An entry that differs only in letter case
            // is stored as a new row, which the case-insensitive lookups in the create methods
            // will then match as a second process.
            if (Context.LocalProcessEntries.Where(it => it.Name == entry.Name && it.FileName == entry.FileName && it.FileVersion == entry.FileVersion).Any())
            {
                return false;
            }

            // IdProcess from the entry is ignored, and the store assigns the id.
            Context.LocalProcessEntries.Add(new LocalProcessItem()
            {
                Name = entry.Name,
                FileName = entry.FileName,
                ProductName = entry.ProductName,
                Company = entry.Company,
                Description = entry.Description,
                ProductVersion = entry.ProductVersion,
                FileVersion = entry.FileVersion
            });
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalProcessEntry(long entryId)
        {
            // Removing a process row leaves monitoring, optimization and history rows that carry
            // its id in place. Those rows then drop out of the joined reads.
            Context.LocalProcessEntries.RemoveRange(Context.LocalProcessEntries.Where(i => i.IdProcess == entryId));
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local User - LocalUserEntry

        public List<LocalUserEntry> GetLocalUserEntries()
        {
            // Returns all user lookup rows. Their IdUser values are the ids referenced by the
            // monitoring, optimization, history and UX rows.
            return Context.LocalUserEntries.ToList().Select(o => new LocalUserEntry()
            {
                IdUser = o.IdUser,
                Name = o.Name
            }).ToList();
        }

        public bool CreateLocalUserEntry(LocalUserEntry entry)
        {
            // User names must be unique, and a name that already exists returns false. The
            // comparison is plain equality, and the lookups in the create methods use the same
            // equality.
            if (Context.LocalUserEntries.Where(it => it.Name == entry.Name).Any())
            {
                return false;
            }

            Context.LocalUserEntries.Add(new LocalUserItem()
            {
                Name = entry.Name
            });
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalUserEntry(long entryId)
        {
            // Rows that refer to this user are not touched. They disappear from the joined reads
            // because those reads use inner joins.
            Context.LocalUserEntries.RemoveRange(Context.LocalUserEntries.Where(i => i.IdUser == entryId));
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local Process Optimization - LocalProcessOptimizationItem
        public List<LocalProcessOptimizationEntry> GetLocalProcessOptimizationEntries()
        {
            // The two inner joins drop any optimization action whose process or user row no longer
            // exists. The result covers all actions, with no date filter.
            var l1 = Context.ResourcesOptimizationActions.Join(Context.LocalProcessEntries, po => po.IdProcess, p => p.IdProcess, (po, p) => new { po, p }).Join(Context.LocalUserEntries, h => h.po.IdUser, u => u.IdUser, (h, u) => new { h.po, h.p, u }).ToList();
            return l1.Select(o => new LocalProcessOptimizationEntry()
            {
                ActionId = o.po.ActionId,
                ActionTimeStamp = o.po.ActionTimeStamp,
                InstanceGuid = o.po.InstanceGuid,
                OptimizationType = o.po.OptimizationType,
                IdProcess = o.po.IdProcess,
                IdUser = o.po.IdUser,
                DetectedAverage = o.po.DetectedAverage,
                ProcessName = o.p.Name,
                ProcessFileName = o.p.FileName,
                ProcessFileVersion = o.p.FileVersion,
                ProcessUserName = o.u.Name
            }).ToList();
        }

        /// <summary>
        /// Follows the same pattern as CreateLocalProcessMonitoringEntry: the user name must match
        /// exactly or the method returns false, and one action row is added per process row whose
        /// name, file and version match case-insensitively.
        /// </summary>
        public bool CreateLocalProcessOptimizationEntry(LocalProcessOptimizationEntry entry)
        {
            var user = Context.LocalUserEntries.Where(u => u.Name == entry.ProcessUserName).FirstOrDefault();
            if (user == null)
            {
                return false;
            }

            var pos = Context.LocalProcessEntries
                .Where(p => string.Compare(p.Name, entry.ProcessName, StringComparison.InvariantCultureIgnoreCase) == 0
                        && string.Compare(p.FileName, entry.ProcessFileName, StringComparison.InvariantCultureIgnoreCase) == 0
                        && string.Compare(p.FileVersion, entry.ProcessFileVersion, StringComparison.InvariantCultureIgnoreCase) == 0)
                .Select(p => new LocalProcessOptimizationItem
                {
                    ActionTimeStamp = entry.ActionTimeStamp,
                    InstanceGuid = entry.InstanceGuid,
                    OptimizationType = entry.OptimizationType,
                    IdProcess = p.IdProcess,
                    IdUser = user.IdUser,
                    DetectedAverage = entry.DetectedAverage
                }).ToList();
            // When no process matches, the list is empty, SaveChanges writes nothing and the
            // method returns false.
            Context.ResourcesOptimizationActions.AddRange(pos);
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalProcessOptimizationEntry(long entryId)
        {
            Context.ResourcesOptimizationActions.RemoveRange(Context.ResourcesOptimizationActions.Where(i => i.ActionId == entryId));
            Context.SaveChanges();
            return true;
        }

        public bool DeleteAllLocalProcessOptimizationEntries()
        {
            // Loads and removes every optimization action row. Always returns true.
            Context.ResourcesOptimizationActions.RemoveRange(Context.ResourcesOptimizationActions);
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local User Statistics - LocalUserStatisticItem
        public IList<LocalUserStatisticEntry> GetLocalUserStatisticEntries(DateTime startDate, DateTime endDate)
        {
            // Both timestamp bounds are inclusive. The filter runs in the database before the rows
            // are copied into entry objects.
            return Context.UserStatisticsCache.Where(it => it.TimeStamp >= startDate && it.TimeStamp <= endDate).ToList().Select(o => new LocalUserStatisticEntry()
            {
                Id = o.Id,
                TimeStamp = o.TimeStamp,
                Guid = o.Guid,
                Type = o.Type,
                Value = o.Value
            }).ToList();
        }

        public bool CreateLocalUserStatisticEntry(LocalUserStatisticEntry entry)
        {
            // Id is not copied from the entry, so the store assigns it.
            Context.UserStatisticsCache.Add(new LocalUserStatisticItem()
            {
                TimeStamp = entry.TimeStamp,
                Guid = entry.Guid,
                Type = entry.Type,
                Value = entry.Value
            });
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalUserStatisticEntry(long entryId)
        {
            Context.UserStatisticsCache.RemoveRange(Context.UserStatisticsCache.Where(i => i.Id == entryId));
            Context.SaveChanges();
            return true;
        }

        public bool DeleteLocalUserStatisticEntries(DateTime startDate, DateTime endDate)
        {
            // Uses the same inclusive bounds as the matching read, so a read and then a delete
            // with identical dates cover the same rows.
            Context.UserStatisticsCache.RemoveRange(Context.UserStatisticsCache.Where(i => i.TimeStamp >= startDate && i.TimeStamp <= endDate));
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local Agent Statistics - LocalAgentStatisticItem
        public IList<LocalAgentStatisticEntry> GetLocalAgentStatisticEntries(DateTime startDate, DateTime endDate)
        {
            // Both timestamp bounds are inclusive. Unlike the user statistics read, there is no
            // Type column to copy.
            return Context.AgentStatisticsCache.Where(it => it.TimeStamp >= startDate && it.TimeStamp <= endDate).ToList().Select(o => new LocalAgentStatisticEntry()
            {
                Id = o.Id,
                TimeStamp = o.TimeStamp,
                Guid = o.Guid,
                Value = o.Value
            }).ToList();
        }

        public bool CreateLocalAgentStatisticEntry(LocalAgentStatisticEntry entry)
        {
            // Id is assigned by the store, not taken from the entry.
            Context.AgentStatisticsCache.Add(new LocalAgentStatisticItem()
            {
                TimeStamp = entry.TimeStamp,
                Guid = entry.Guid,
                Value = entry.Value
            });
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalAgentStatisticEntry(long entryId)
        {
            Context.AgentStatisticsCache.RemoveRange(Context.AgentStatisticsCache.Where(i => i.Id == entryId));
            Context.SaveChanges();
            return true;
        }

        public bool DeleteLocalAgentStatisticEntries(DateTime startDate, DateTime endDate)
        {
            // Inclusive range delete. Always returns true.
            Context.AgentStatisticsCache.RemoveRange(Context.AgentStatisticsCache.Where(i => i.TimeStamp >= startDate && i.TimeStamp <= endDate));
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local Agent Log - LocalAgentLogItem
        /// <summary>
        /// Drains the log table: every row is returned and then deleted, so a second call returns
        /// an empty list until more logs are written.
        /// </summary>
        public List<VUEMAgentLogItem> TakeLocalAgentLogEntries()
        {
            // Type and Action are stored as integers and cast back to their enums here.
            // CreateLocalAgentLogEntries stores them with the reverse cast.
            var entries = Context.AgentLogsCache.Select(i => new VUEMAgentLogItem()
            {
                IdAgentLogItem = i.IdAgentLogItem,
                Type = (LogParam.LogType)i.Type,
                IdSite = i.IdSite,
                Action = (AgentLogAction)i.Action,
                IdAgent = i.IdAgent,
                UserName = i.UserName,
                Message = i.Message,
                Details = i.Details,
                Timestamp = i.Timestamp,
                Reserved01 = i.Reserved01
            }).ToList();
            // The delete runs a fresh query over the whole table after the read has been
            // materialised. It removes every row present at that moment, and SaveChanges commits
            // the removal before the list is returned.
            Context.AgentLogsCache.RemoveRange(Context.AgentLogsCache.Where(it => true));
            Context.SaveChanges();
            return entries;
        }

        /// <summary>
        /// All entries are added to the context first and saved in one SaveChanges call. An empty
        /// list writes nothing and returns false, and a null list throws from the foreach.
        /// IdAgentLogItem is not copied, so the store assigns new ids.
        /// </summary>
        public bool CreateLocalAgentLogEntries(List<VUEMAgentLogItem> entries)
        {
            foreach (var entry in entries)
            {
                Context.AgentLogsCache.Add(new LocalAgentLogItem
                {
                    Type = (int)entry.Type,
                    IdSite = entry.IdSite,
                    Action = (int)entry.Action,
                    IdAgent = entry.IdAgent,
                    UserName = entry.UserName,
                    Message = entry.Message,
                    Details = entry.Details,
                    Timestamp = entry.Timestamp,
                    Reserved01 = entry.Reserved01
                });
            }
            return Context.SaveChanges() > 0;
        }
        #endregion
        #region Local Ux Monitoring - LocalUxMonitoringDataItem
        public IList<LocalUxMonitoringEntry> GetLocalUxMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1)
        {
            // The inner join to the user table runs first and the id and date filter is applied to
            // the joined rows. A sample whose user row is missing is therefore never returned.
            // startId is exclusive and the dates are inclusive, as in
            // GetLocalSystemMonitoringEntries.
            var l1 = Context.LocalUxMonitoringData.Join(Context.LocalUserEntries, um => um.IdUser, u => u.IdUser, (um, u) => new { um, u }).Where(h => h.um.SampleId > startId && h.um.SampleTimeStamp >= startDate && h.um.SampleTimeStamp <= endDate).ToList();
            return l1.Select(o => new LocalUxMonitoringEntry()
            {
                SampleId = o.um.SampleId,
                SampleTimeStamp = o.um.SampleTimeStamp,
                SessionGuid = o.um.SessionGuid,
                SessionId = o.um.SessionId,
                IdUser = o.um.IdUser,
                GlobalExecution = o.um.GlobalExecution,
                DataCopy = o.um.DataCopy,
                DataOpen = o.um.DataOpen,
                DataRead = o.um.DataRead,
                DataCreate = o.um.DataCreate,
                DataCompute = o.um.DataCompute,
                DataWrite = o.um.DataWrite,
                UserName = o.u.Name
            }).ToList();
        }

        public bool CreateLocalUxMonitoringEntry(LocalUxMonitoringEntry entry)
        {
            // Unlike the process-based creates, no separate user check is made. One UX row is
            // built for each user row whose name equals UserName, so an unknown user adds nothing
            // and the method returns false.
            var uxs = Context.LocalUserEntries.Where(u => u.Name == entry.UserName)
                .Select(u => new LocalUxMonitoringItem
                {
                    SampleTimeStamp = entry.SampleTimeStamp,
                    SessionGuid = entry.SessionGuid,
                    SessionId = entry.SessionId,
                    IdUser = u.IdUser,
                    GlobalExecution = entry.GlobalExecution,
                    DataCopy = entry.DataCopy,
                    DataOpen = entry.DataOpen,
                    DataRead = entry.DataRead,
                    DataCreate = entry.DataCreate,
                    DataCompute = entry.DataCompute,
                    DataWrite = entry.DataWrite
                }).ToList();
            Context.LocalUxMonitoringData.AddRange(uxs);
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalUxMonitoringEntry(long entryId)
        {
            Context.LocalUxMonitoringData.RemoveRange(Context.LocalUxMonitoringData.Where(i => i.SampleId == entryId));
            Context.SaveChanges();
            return true;
        }

        /// <summary>
        /// Inclusive timestamp range. Always returns true.
        /// </summary>
        public bool DeleteLocalUxMonitoringEntries(DateTime startDate, DateTime endDate)
        {
            Context.LocalUxMonitoringData.RemoveRange(Context.LocalUxMonitoringData.Where(i => i.SampleTimeStamp >= startDate && i.SampleTimeStamp <= endDate));
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local Upload History - LocalUploadHistoryItem
        /// <summary>
        /// Returns every upload history row, in no requested order. Picking the most recent entry
        /// is left to the caller.
        /// </summary>
        public IList<LocalUploadHistoryEntry> GetLastLocalUploadHistoryEntry()
        {
            // The Last* values are copied as stored, and nothing in this class compares them with
            // the ids of the other tables.
            return Context.DataUploadHistory.ToList().Select(o => new LocalUploadHistoryEntry()
            {
                Id = o.Id,
                TimeStamp = o.TimeStamp,
                LastLocalSystemMonitoringData = o.LastLocalSystemMonitoringData,
                LastLocalProcessEntry = o.LastLocalProcessEntry,
                LastLocalUserEntry = o.LastLocalUserEntry,
                LastLocalProcessMonitoringData = o.LastLocalProcessMonitoringData,
                LastLocalUxMonitoringData = o.LastLocalUxMonitoringData,
                LastResourcesOptimizationAction = o.LastResourcesOptimizationAction
            }).ToList();
        }

        public bool CreateLocalUploadHistoryEntry(LocalUploadHistoryEntry entry)
        {
            // Id is assigned by the store. The Last* fields are written exactly as supplied.
            Context.DataUploadHistory.Add(new LocalUploadHistoryItem
            {
                TimeStamp = entry.TimeStamp,
                LastLocalSystemMonitoringData = entry.LastLocalSystemMonitoringData,
                LastLocalProcessEntry = entry.LastLocalProcessEntry,
                LastLocalUserEntry = entry.LastLocalUserEntry,
                LastLocalProcessMonitoringData = entry.LastLocalProcessMonitoringData,
                LastLocalUxMonitoringData = entry.LastLocalUxMonitoringData,
                LastResourcesOptimizationAction = entry.LastResourcesOptimizationAction
            });
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalUploadHistoryEntries(DateTime startDate, DateTime endDate)
        {
            // Inclusive timestamp range. Always returns true.
            Context.DataUploadHistory.RemoveRange(Context.DataUploadHistory.Where(i => i.TimeStamp >= startDate && i.TimeStamp <= endDate));
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local Process Optimization History Entry - LocalProcessOptimizationHistoryItem
        public IList<LocalProcessOptimizationHistoryEntry> GetLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate)
        {
            // The query joins history to users and processes as inner joins, filters by the
            // inclusive date range and projects directly, so the whole query runs before ToList.
            // History rows whose user or process row is gone are left out.
            return (from h in Context.LocalProcessOptimizationHistory
                    join u in Context.LocalUserEntries on h.IdUser equals u.IdUser
                    join p in Context.LocalProcessEntries on h.IdProcess equals p.IdProcess
                    where h.EntryTimeStamp >= startDate && h.EntryTimeStamp <= endDate
                    select new LocalProcessOptimizationHistoryEntry
                    {
                        Id = h.Id,
                        EntryTimeStamp = h.EntryTimeStamp,
                        IdUser = h.IdUser,
                        IdProcess = h.IdProcess,
                        AdjustmentCount = h.AdjustmentCount,
                        ProcessName = p.Name,
                        ProcessFileName = p.FileName,
                        ProcessFileVersion = p.FileVersion,
                        ProcessUserName = u.Name
                    }).ToList();
        }

        public bool UpdateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry)
        {
            // The rows are found by user name and process like CreateLocalProcessOptimizationHistoryEntry.
            var user = Context.LocalUserEntries.Where(u => u.Name == entry.ProcessUserName).FirstOrDefault();
            if (user == null)
            {
                return false;
            }

            // Process fields are compared with plain equality here, not the case-insensitive
            // comparison used by the monitoring and optimization creates. The ids are materialised
            // into a list so that the next query can test membership in it.
            var processIds = Context.LocalProcessEntries
                .Where(p => p.Name == entry.ProcessName
                        && p.FileName == entry.ProcessFileName
                        && p.FileVersion == entry.ProcessFileVersion)
                .Select(p => p.IdProcess).ToList();
            // Every history row for this user and any of the matched processes is updated in place
            // through the change tracker. Nothing is inserted: when no history row exists,
            // SaveChanges writes nothing and the method returns false.
            foreach (var existing in Context.LocalProcessOptimizationHistory.Where(h => h.IdUser == user.IdUser && processIds.Contains(h.IdProcess)))
            {
                existing.EntryTimeStamp = entry.EntryTimeStamp;
                existing.AdjustmentCount = entry.AdjustmentCount;
            }
            // Also returns false when the new timestamp and count equal the stored ones, because
            // the change tracker then sees no modified rows.
            return Context.SaveChanges() > 0;
        }

        /// <summary>
        /// Inserts without checking for an existing row with the same user and process, so calling
        /// it twice creates two history rows. WriteLocalProcessOptimizationHistoryEntries is the
        /// method that merges by user and process id.
        /// </summary>
        public bool CreateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry)
        {
            var user = Context.LocalUserEntries.Where(u => u.Name == entry.ProcessUserName).FirstOrDefault();
            if (user == null)
            {
                return false;
            }

            // One history row is added per process row that matches exactly on name, file and
            // version. No match means an empty list, no write and false.
            var hhs = Context.LocalProcessEntries
                .Where(p => p.Name == entry.ProcessName
                        && p.FileName == entry.ProcessFileName
                        && p.FileVersion == entry.ProcessFileVersion)
                .Select(p => new LocalProcessOptimizationHistoryItem
                {
                    EntryTimeStamp = entry.EntryTimeStamp,
                    IdUser = user.IdUser,
                    IdProcess = p.IdProcess,
                    AdjustmentCount = entry.AdjustmentCount
                }).ToList();
            Context.LocalProcessOptimizationHistory.AddRange(hhs);
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate)
        {
            // Inclusive range on EntryTimeStamp. Always returns true.
            Context.LocalProcessOptimizationHistory.RemoveRange(Context.LocalProcessOptimizationHistory.Where(i => i.EntryTimeStamp >= startDate && i.EntryTimeStamp <= endDate));
            Context.SaveChanges();
            return true;
        }

        /// <summary>
        /// Upserts by the (IdUser, IdProcess) pair using the ids carried on each entry, with no
        /// lookup by name. All changes are committed by the single SaveChanges at the end.
        /// </summary>
        public bool WriteLocalProcessOptimizationHistoryEntries(List<LocalProcessOptimizationHistoryEntry> historyEntries)
        {
            foreach (var entry in historyEntries)
            {
                // This lookup queries the database, so it does not see rows added earlier in the
                // same loop that are not yet saved. Two entries in one list with the same new pair
                // therefore both become new rows.
                var existing = Context.LocalProcessOptimizationHistory.Where(h => h.IdUser == entry.IdUser && h.IdProcess == entry.IdProcess).FirstOrDefault();
                if (existing != null)
                {
                    existing.EntryTimeStamp = entry.EntryTimeStamp;
                    existing.AdjustmentCount = entry.AdjustmentCount;
                }
                else
                {
                    Context.LocalProcessOptimizationHistory.Add(new LocalProcessOptimizationHistoryItem
                    {
                        IdUser = entry.IdUser,
                        IdProcess = entry.IdProcess,
                        EntryTimeStamp = entry.EntryTimeStamp,
                        AdjustmentCount = entry.AdjustmentCount
                    });
                }
            }
            // Returns false when every entry matched an existing row with identical values, since
            // nothing was then modified.
            return Context.SaveChanges() > 0;
        }
        #endregion
        #region Local Agent Report - LocalAgentReportItem
        public IList<AgentReportData> GetLocalAgentReportEntries()
        {
            // EventType and EventSeverity are stored as integers and cast back here. ReportId
            // becomes LocalReportId, which is the key DeleteLocalAgentReportEntry expects. The
            // read does not remove rows.
            return Context.LocalAgentReports.Select(i => new AgentReportData()
            {
                EventType = (AgentReportEventType)i.EventType,
                EventSeverity = (AgentReportEventSeverity)i.EventSeverity,
                EventTime = i.EventTime,
                EventResult = i.EventResult,
                EventMessage = i.EventMessage,
                UserName = i.UserName,
                UserSid = i.UserSid,
                AssociatedTaskId = i.AssociatedTaskId,
                AggregationGuid = i.AggregationGuid,
                OverwriteLastReport = i.OverwriteLastReport,
                ExtendableDataString = i.ExtendableData,
                ReservedData1 = i.ReservedData1,
                LocalReportId = i.ReportId
            }).ToList();
        }

        public bool CreateLocalAgentReportEntry(AgentReportData data)
        {
            // A null report returns false before anything is added to the context.
            if (data == null)
            {
                return false;
            }

            // ReportId is not set, so the store assigns it, and the caller's LocalReportId is
            // ignored on insert.
            Context.LocalAgentReports.Add(new LocalAgentReportItem
            {
                EventType = (int)data.EventType,
                EventSeverity = (int)data.EventSeverity,
                EventTime = data.EventTime,
                EventResult = data.EventResult,
                EventMessage = data.EventMessage,
                UserName = data.UserName,
                UserSid = data.UserSid,
                AssociatedTaskId = data.AssociatedTaskId,
                AggregationGuid = data.AggregationGuid,
                OverwriteLastReport = data.OverwriteLastReport,
                ExtendableData = data.ExtendableDataString,
                ReservedData1 = data.ReservedData1
            });
            return Context.SaveChanges() > 0;
        }

        public bool DeleteLocalAgentReportEntry(long localReportId)
        {
            // Removes the report whose ReportId was exposed as LocalReportId by
            // GetLocalAgentReportEntries. Always returns true.
            Context.LocalAgentReports.RemoveRange(Context.LocalAgentReports.Where(i => i.ReportId == localReportId));
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local UniversalClaim - UniversalClaimLocalDbItem
        /// <summary>
        /// Upsert keyed on Oid: a new row is added when none exists, and otherwise every other
        /// column of the existing tracked row is overwritten.
        /// </summary>
        public bool SaveUniversalClaim(UniversalClaimItem item)
        {
            var existing = Context.UniversalClaims.Where(i => i.Oid == item.Oid).FirstOrDefault();
            if (existing == null)
            {
                Context.UniversalClaims.Add(new UniversalClaimLocalDbItem
                {
                    Oid = item.Oid,
                    Name = item.Name,
                    Type = item.Type,
                    DirectoryContext = item.DirectoryContext,
                    Timestamp = item.Timestamp,
                    ResponseData = item.ResponseData,
                    Reserved01 = item.Reserved01
                });
            }
            else
            {
                existing.Name = item.Name;
                existing.Type = item.Type;
                existing.DirectoryContext = item.DirectoryContext;
                existing.Timestamp = item.Timestamp;
                existing.ResponseData = item.ResponseData;
                existing.Reserved01 = item.Reserved01;
            }
            // Saving an item identical to the stored one returns false, because the change tracker
            // finds no modified column.
            return Context.SaveChanges() > 0;
        }

        public UniversalClaimItem GetCachedUniversalClaim(string oid)
        {
            // Returns null when no row has this Oid. The Timestamp is returned as stored, so
            // freshness is up to the caller, and TrimLocalDatabase removes claims older than one
            // day.
            return Context.UniversalClaims.Where(i => i.Oid == oid).Select(i => new UniversalClaimItem
            {
                Oid = i.Oid,
                Name = i.Name,
                Type = i.Type,
                DirectoryContext = i.DirectoryContext,
                Timestamp = i.Timestamp,
                ResponseData = i.ResponseData,
                Reserved01 = i.Reserved01
            }).FirstOrDefault();
        }

        public bool DeleteCachedUniversalClaim(string oid)
        {
            // An unknown oid removes nothing and still returns true.
            Context.UniversalClaims.RemoveRange(Context.UniversalClaims.Where(i => i.Oid == oid));
            Context.SaveChanges();
            return true;
        }
        #endregion
        #region Local Usage Report - LocalUsageReportItem
        /// <summary>
        /// Drains the usage report table, returning the rows it read and deleting them in the same
        /// call.
        /// </summary>
        public IList<AgentReportData> TakeLocalUsageReportEntries()
        {
            var existing = Context.LocalUsageReports.Select(i => new AgentReportData()
            {
                EventType = (AgentReportEventType)i.EventType,
                EventSeverity = (AgentReportEventSeverity)i.EventSeverity,
                EventTime = i.EventTime,
                EventResult = i.EventResult,
                EventMessage = i.EventMessage,
                UserName = i.UserName,
                UserSid = i.UserSid,
                AssociatedTaskId = i.AssociatedTaskId,
                AggregationGuid = i.AggregationGuid,
                OverwriteLastReport = i.OverwriteLastReport,
                ExtendableDataString = i.ExtendableData,
                ReservedData1 = i.ReservedData1,
                LocalReportId = i.ReportId
            }).ToList();
            // Unlike TakeLocalAgentLogEntries, only rows whose ReportId appears in the list just
            // read are removed. A row written between the read and the delete therefore stays for
            // the next call.
            Context.LocalUsageReports.RemoveRange(Context.LocalUsageReports.Where(i => existing.Any(d => d.LocalReportId == i.ReportId)));
            Context.SaveChanges();
            return existing;
        }

        public bool WriteLocalUsageReportEntries(IList<AgentReportData> reports)
        {
            // A null or empty list returns false without touching the context.
            if (reports == null || !reports.Any())
            {
                return false;
            }

            // LocalReportId is not copied, so every report becomes a new row with an id assigned
            // by the store, and the same report written twice is stored twice.
            var usages = reports.Select(data => new LocalUsageReportItem
            {
                EventType = (int)data.EventType,
                EventSeverity = (int)data.EventSeverity,
                EventTime = data.EventTime,
                EventResult = data.EventResult,
                EventMessage = data.EventMessage,
                UserName = data.UserName,
                UserSid = data.UserSid,
                AssociatedTaskId = data.AssociatedTaskId,
                AggregationGuid = data.AggregationGuid,
                OverwriteLastReport = data.OverwriteLastReport,
                ExtendableData = data.ExtendableDataString,
                ReservedData1 = data.ReservedData1
            }).ToList();
            Context.LocalUsageReports.AddRange(usages);
            return Context.SaveChanges() > 0;
        }
        #endregion
        /// <summary>
        /// Returns the total of the SaveChanges counts from each step, which counts rows removed
        /// across all the cleanups. The steps run in order, and history is trimmed before the
        /// lookup tables so that process and user rows referenced only by trimmed history become
        /// removable in the same call.
        /// </summary>
        public int TrimLocalDatabase()
        {
            var resCount = 0;

            // Clean out local process optimization history
            if (Context.LocalProcessOptimizationHistory.Count() > 1000)
            {
                // Keeps the 1000 rows with the highest AdjustmentCount and removes the rest. For
                // example, 1250 rows lose the 250 with the lowest counts. The order among equal
                // counts is not defined, so which tied rows survive at the boundary is
                // unspecified.
                Context.LocalProcessOptimizationHistory.RemoveRange(Context.LocalProcessOptimizationHistory.OrderByDescending(i => i.AdjustmentCount).Skip(1000));
                resCount += Context.SaveChanges();
            }

            // Clean out unused local process entries
            if (Context.LocalProcessEntries.Count() > 1000)
            {
                // The process ids still referenced by process monitoring, optimization history and
                // optimization actions are collected into a set. Any process row outside that set
                // is removed.
                var existing = new List<long>();
                existing.AddRange(Context.LocalProcessMonitoringData.Select(i => i.IdProcess).Distinct());
                existing.AddRange(Context.LocalProcessOptimizationHistory.Select(i => i.IdProcess).Distinct());
                existing.AddRange(Context.ResourcesOptimizationActions.Select(i => i.IdProcess).Distinct());
                var existingSet = new HashSet<long>(existing);
                // This is not a cap at 1000: once the count exceeds 1000, every unreferenced
                // process row is deleted, which can leave far fewer. UX rows are not consulted
                // because they carry no process id.
                Context.LocalProcessEntries.RemoveRange(Context.LocalProcessEntries.Where(i => !existingSet.Contains(i.IdProcess)));
                resCount += Context.SaveChanges();
            }

            // Clean out unused local user entries
            if (Context.LocalUserEntries.Count() > 100)
            {
                // Users follow the same rule with a threshold of 100. The UX monitoring table is
                // added to the reference sources here because UX rows carry a user id.
                var existing = new List<long>();
                existing.AddRange(Context.LocalProcessMonitoringData.Select(i => i.IdUser).Distinct());
                existing.AddRange(Context.LocalProcessOptimizationHistory.Select(i => i.IdUser).Distinct());
                existing.AddRange(Context.ResourcesOptimizationActions.Select(i => i.IdUser).Distinct());
                existing.AddRange(Context.LocalUxMonitoringData.Select(i => i.IdUser).Distinct());
                var existingSet = new HashSet<long>(existing);
                Context.LocalUserEntries.RemoveRange(Context.LocalUserEntries.Where(i => !existingSet.Contains(i.IdUser)));
                resCount += Context.SaveChanges();
            }

            // Clean out expired or invalid universal claims
            var nowtime = DateTime.UtcNow;
            // Claims are kept only while their Timestamp lies within the last day of UTC time. For
            // example, with now at 12:00 UTC, a claim stamped 11:00 the previous day is removed,
            // and so is one stamped in the future. This step runs on every call regardless of row
            // counts.
            var exptime = nowtime - TimeSpan.FromDays(1);
            Context.UniversalClaims.RemoveRange(Context.UniversalClaims.Where(i => i.Timestamp > nowtime || i.Timestamp < exptime));
            resCount += Context.SaveChanges();

            // The total is 0 when no threshold was exceeded and no claim had expired.
            return resCount;
        }
        #endregion
    }
}
