/*
 * Keeps in-memory caches of several kinds of local agent entries and passes other reads and writes
 * straight to _dataProxy through helpers inherited from BaseLocalDataRepository. Each cached list
 * has its own ReaderWriterLockSlim. Inside this class the lists are written only by the Load*
 * methods and by the RefreshList calls in the Refresh* methods, always under the write side of
 * that list's lock. Nothing loads in the constructor, so every cached property is empty until its
 * Load or Refresh method has run. Get*, Create*, Delete*, Take* and Write* methods query or change
 * the store through _dataProxy; only CreateLocalProcessEntries and CreateLocalUserEntries also
 * reload a cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dravenor.Common.Data;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// The _dataProxy field and the helpers LockedInvoke, GetItems, RefreshList,
    /// CreateOrUpdateItem, DeleteItem and DeleteItems come from BaseLocalDataRepository, and every
    /// data access here goes through one of them.
    /// </summary>
    public sealed class VuemLocalDataRepository: BaseLocalDataRepository,IVuemLocalDataRepository
    {
        /// <summary>
        /// Each cached list below is paired with the lock field declared right after it, and only
        /// that lock guards it.
        /// </summary>
        private readonly IList<LocalSystemMonitoringEntry> systemMonitoringEntries = new List<LocalSystemMonitoringEntry>();
        private readonly ReaderWriterLockSlim systemMonitoringEntriesReaderWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Declared as List rather than IList because LoadLocalProcessEntries calls AddRange on it
        /// directly; the same holds for localUserEntries.
        /// </summary>
        private readonly List<LocalProcessEntry> localProcessEntries = new List<LocalProcessEntry>();
        private readonly ReaderWriterLockSlim localProcessEntriesReaderWriterLockSlim = new ReaderWriterLockSlim();
        private readonly List<LocalUserEntry> localUserEntries = new List<LocalUserEntry>();
        private readonly ReaderWriterLockSlim localUserEntriesReaderWriterLockSlim = new ReaderWriterLockSlim();
        private readonly IList<LocalUserStatisticEntry> userStatisticEntries = new List<LocalUserStatisticEntry>();
        private readonly ReaderWriterLockSlim userStatisticEntriesReaderWriterLockSlim = new ReaderWriterLockSlim();
        private readonly IList<LocalAgentStatisticEntry> agentStatisticEntries = new List<LocalAgentStatisticEntry>();
        private readonly ReaderWriterLockSlim agentStatisticEntriesReaderWriterLockSlim = new ReaderWriterLockSlim();
        private readonly IList<LocalUxMonitoringEntry> uxMonitoringEntries = new List<LocalUxMonitoringEntry>();
        private readonly ReaderWriterLockSlim uxMonitoringEntriesReaderWriterLockSlim = new ReaderWriterLockSlim();
        private readonly IList<LocalUploadHistoryEntry> uploadHistoryEntries = new List<LocalUploadHistoryEntry>();
        private readonly ReaderWriterLockSlim uploadHistoryEntriesReaderWriterLockSlim = new ReaderWriterLockSlim();
        private readonly IList<LocalProcessOptimizationHistoryEntry> localProcessOptimizationHistoryEntries =
        new List<LocalProcessOptimizationHistoryEntry>();
        private readonly ReaderWriterLockSlim localProcessOptimizationHistoryEntriesReaderWriterLockSlimLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// No loading happens here, so a fresh instance answers every cached property with an empty
        /// list.
        /// </summary>
        public VuemLocalDataRepository()
        {
        }

        public IList<LocalSystemMonitoringEntry> LocalSystemMonitoringEntries
        {
            get
            {
                // The copy is made under the read lock, as in LocalProcessEntries and
                // LocalUserEntries, so callers can enumerate it while RefreshList refills the list.
                using (systemMonitoringEntriesReaderWriterLockSlim.GetReadLock())
                {
                    return systemMonitoringEntries.ToList();
                }
            }
        }

        /// <summary>
        /// Fetches the range through GetItems and hands the result to RefreshList together with
        /// this list and its lock; startId is passed through unchanged, and -1 is used when the
        /// caller omits it.
        /// </summary>
        public void RefreshLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1)
        {
            RefreshList(systemMonitoringEntries, systemMonitoringEntriesReaderWriterLockSlim,
                    GetItems(startDate, endDate, startId, (start, end, id) => _dataProxy.GetLocalSystemMonitoringEntries(start, end, id)));
        }

        /// <summary>
        /// Uses the same query as RefreshLocalSystemMonitoringEntries but returns the result
        /// directly and leaves the cached list untouched.
        /// </summary>
        public IList<LocalSystemMonitoringEntry> GetLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1)
        {
            return
                    GetItems(startDate, endDate, startId,
                            (deleteDate, end, id) => _dataProxy.GetLocalSystemMonitoringEntries(deleteDate, end, id));
        }

        public bool CreateLocalSystemMonitoringEntry(LocalSystemMonitoringEntry entry)
        {
            return CreateOrUpdateItem(entry, e => _dataProxy.CreateLocalSystemMonitoringEntry(e));
        }

        public bool DeleteLocalSystemMonitoringEntry(LocalSystemMonitoringEntry entry)
        {
            return DeleteItem(entry, e => _dataProxy.DeleteLocalSystemMonitoringEntry(e));
        }

        public bool DeleteLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate)
        {
            return DeleteItems(startDate, endDate, (start, end) => _dataProxy.DeleteLocalSystemMonitoringEntries(start, end));
        }

        public IList<LocalProcessMonitoringEntry> GetLocalProcessMonitoringEntries()
        {
            // The proxy method is passed as a method group, so LockedInvoke makes the call itself.
            return LockedInvoke(_dataProxy.GetLocalProcessMonitoringEntries);
        }

        public bool CreateLocalProcessMonitoringEntries(IEnumerable<LocalProcessMonitoringEntry> entries)
        {
            // A null sequence fails at once without calling the proxy, while an empty sequence
            // skips the loop and returns true.
            if (entries == null)
            {
                return false;
            }

            bool result = true;

            foreach (var e in entries)
            {
                // The &= operator does not short-circuit, so every entry is still attempted after
                // a failure; with results true, false, true the method tries all three and returns
                // false.
                result &= LockedInvoke(() => _dataProxy.CreateLocalProcessMonitoringEntry(e));
            }

            return result;
        }

        public bool DeleteLocalProcessMonitoringEntries(IEnumerable<LocalProcessMonitoringEntry> entries)
        {
            if (entries == null)
            {
                return false;
            }

            bool result = true;

            foreach (var localProcessMonitoringEntry in entries)
            {
                // Entries are deleted by their SampleId alone, so any other fields on the passed
                // entry play no part.
                result &= LockedInvoke(() => _dataProxy.DeleteLocalProcessMonitoringEntry(localProcessMonitoringEntry.SampleId));
            }

            return result;
        }

        public bool DeleteAllLocalProcessMonitoringEntries()
        {
            return LockedInvoke(_dataProxy.DeleteAllLocalProcessMonitoringEntries);
        }

        public IList<LocalProcessEntry> LocalProcessEntries
        {
            get
            {
                using (localProcessEntriesReaderWriterLockSlim.GetReadLock())
                {
                    return localProcessEntries.ToList();
                }
            }
        }

        public void LoadLocalProcessEntries()
        {
            // The write lock covers both the Clear and the proxy fetch, so readers wait until the
            // list is refilled; if the fetch throws after Clear, the list is left empty and the
            // exception propagates.
            using (localProcessEntriesReaderWriterLockSlim.GetWriteLock())
            {
                localProcessEntries.Clear();
                localProcessEntries.AddRange(LockedInvoke(() => _dataProxy.GetLocalProcessEntries()));
            }
        }

        public bool CreateLocalProcessEntries(IEnumerable<LocalProcessEntry> entries)
        {
            // A null sequence returns false before the try block, so in that case the cache is not
            // reloaded.
            if (entries == null)
            {
                return false;
            }

            bool result = true;

            try
            {
                // The proxy's return value is ignored; only an exception sets the result to false,
                // and it also ends the loop, so entries after the failing one are never sent.
                foreach (var localProcessEntry in entries)
                {
                    LockedInvoke(() => _dataProxy.CreateLocalProcessEntry(localProcessEntry));
                }
            }
            catch
            {
                result = false;
            }
            finally
            {
                // Reloading in finally makes the cache match whatever the store now holds, even
                // after a partial failure; it runs for an empty sequence too.
                LoadLocalProcessEntries();                
            }

            return result;
        }

        public IList<LocalUserEntry> LocalUserEntries
        {
            get
            {
                using (localUserEntriesReaderWriterLockSlim.GetReadLock())
                {
                    return localUserEntries.ToList();
                }
            }
        }

        public void LoadLocalUserEntries()
        {
            // Same pattern as LoadLocalProcessEntries: the write lock covers Clear and fetch, and
            // a failing fetch leaves the list empty.
            using (localUserEntriesReaderWriterLockSlim.GetWriteLock())
            {
                localUserEntries.Clear();
                localUserEntries.AddRange(LockedInvoke(() => _dataProxy.GetLocalUserEntries()));
            }
        }

        public bool CreateLocalUserEntries(IEnumerable<LocalUserEntry> entries)
        {
            if (entries == null)
            {
                return false;
            }

            bool result = true;

            try
            {
                // As in CreateLocalProcessEntries, only an exception counts as failure and it
                // stops the remaining creates, and the finally block below reloads the cache in
                // every non-null case.
                foreach (var localUserEntry in entries)
                {
                    LockedInvoke(() => _dataProxy.CreateLocalUserEntry(localUserEntry));
                }
            }
            catch
            {
                result = false;
            }
            finally
            {
                LoadLocalUserEntries();
            }

            return result;
        }

        public IList<LocalProcessOptimizationEntry> GetLocalProcessOptimizationEntries()
        {
            return LockedInvoke(() => _dataProxy.GetLocalProcessOptimizationEntries());
        }

        public bool CreateLocalProcessOptimizationEntry(LocalProcessOptimizationEntry entry)
        {
            return LockedInvoke(() => _dataProxy.CreateLocalProcessOptimizationEntry(entry));
        }

        public bool DeleteLocalProcessOptimizationEntries(IEnumerable<LocalProcessOptimizationEntry> entries)
        {
            if (entries == null)
            {
                return false;
            }

            bool result = true;

            foreach (var e in entries)
            {
                 // Optimization entries are deleted one at a time by ActionId, and, as with
                 // process monitoring entries, every entry is tried and any single false makes the
                 // result false.
                 result &= LockedInvoke(() => _dataProxy.DeleteLocalProcessOptimizationEntry(e.ActionId));
            }

            return result;
        }

        public bool DeleteAllLocalProcessOptimizationEntries()
        {
            return LockedInvoke(() => _dataProxy.DeleteAllLocalProcessOptimizationEntries());
        }

        public IList<LocalUserStatisticEntry> LocalUserStatisticEntries
        {
            get
            {
                using (userStatisticEntriesReaderWriterLockSlim.GetReadLock())
                {
                    // Unlike LocalSystemMonitoringEntries, this returns the cached list instance
                    // itself rather than a copy, so callers see the same object that later
                    // refreshes refill.
                    return userStatisticEntries;
                }
            }
        }

        public void RefreshLocalUserStatisticEntries(DateTime startDate, DateTime endDate)
        {
            // This overload of GetItems takes no startId, so statistic entries are selected by
            // date range only.
            RefreshList(userStatisticEntries, userStatisticEntriesReaderWriterLockSlim,
                    GetItems(startDate, endDate, (start, end) => _dataProxy.GetLocalUserStatisticEntries(start, end)));
        }

        public IList<LocalUserStatisticEntry> GetLocalUserStatisticEntries(DateTime startDate, DateTime endDate)
        {
            // Returns a fresh query result and leaves the cached statistic list as it is.
            return GetItems(startDate, endDate, (deleteDate, end) => _dataProxy.GetLocalUserStatisticEntries(deleteDate, end));
        }

        public bool CreateLocalUserStatisticEntry(LocalUserStatisticEntry entry)
        {
            return CreateOrUpdateItem(entry, e => _dataProxy.CreateLocalUserStatisticEntry(e));
        }

        public bool DeleteLocalUserStatisticEntry(LocalUserStatisticEntry entry)
        {
            return DeleteItem(entry, e => _dataProxy.DeleteLocalUserStatisticEntry(e));
        }

        public bool DeleteLocalUserStatisticEntries(DateTime startDate, DateTime endDate)
        {
            return DeleteItems(startDate, endDate, (start, end) => _dataProxy.DeleteLocalUserStatisticEntries(start, end));
        }

        public IList<LocalAgentStatisticEntry> LocalAgentStatisticEntries
        {
            get
            {
                using (agentStatisticEntriesReaderWriterLockSlim.GetReadLock())
                {
                    // Returns the cached list instance itself, as LocalUserStatisticEntries does.
                    return agentStatisticEntries;
                }
            }
        }

        public void RefreshLocalAgentStatisticEntries(DateTime startDate, DateTime endDate)
        {
            RefreshList(agentStatisticEntries, agentStatisticEntriesReaderWriterLockSlim,
                    GetItems(startDate, endDate, (start, end) => _dataProxy.GetLocalAgentStatisticEntries(start, end)));
        }

        public IList<LocalAgentStatisticEntry> GetLocalAgentStatisticEntries(DateTime startDate, DateTime endDate)
        {
            // Queries the store directly and does not update the cached agent statistic list.
            return GetItems(startDate, endDate, (deleteDate, end) => _dataProxy.GetLocalAgentStatisticEntries(deleteDate, end));
        }
        
        public bool CreateLocalAgentStatisticEntry(LocalAgentStatisticEntry entry)
        {
            return CreateOrUpdateItem(entry, e => _dataProxy.CreateLocalAgentStatisticEntry(e));
        }

        public bool DeleteLocalAgentStatisticEntry(LocalAgentStatisticEntry entry)
        {
            return DeleteItem(entry, e => _dataProxy.DeleteLocalAgentStatisticEntry(e));
        }

        public bool DeleteLocalAgentStatisticEntries(DateTime startDate, DateTime endDate)
        {
            return DeleteItems(startDate, endDate, (start, end) => _dataProxy.DeleteLocalAgentStatisticEntries(start, end));
        }

        public List<VUEMAgentLogItem> TakeLocalAgentLogEntries()
        {
            // A single proxy call under LockedInvoke returns the whole batch of log items at once.
            return LockedInvoke(() => _dataProxy.TakeLocalAgentLogEntries());
        }

        public bool CreateLocalAgentLogEntries(List<VUEMAgentLogItem> entries)
        {
            // The whole list goes to the proxy in one call, so the result is one bool for the
            // batch rather than a per-entry combination.
            return LockedInvoke(() => _dataProxy.CreateLocalAgentLogEntries(entries));
        }

        public IList<LocalUxMonitoringEntry> LocalUxMonitoringEntries
        {
            get
            {
                using (uxMonitoringEntriesReaderWriterLockSlim.GetReadLock())
                {
                    // Returns the cached list instance itself, not a snapshot.
                    return uxMonitoringEntries;
                }
            }
        }

        /// <summary>
        /// The default -1L equals the -1 used by the other startId parameters and is passed through
        /// unchanged.
        /// </summary>
        public void RefreshLocalUxMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1L)
        {
            RefreshList(uxMonitoringEntries, uxMonitoringEntriesReaderWriterLockSlim,
                    GetItems(startDate, endDate, startId, (start, end, id) => _dataProxy.GetLocalUxMonitoringEntries(start, end, id)));
        }

        public IList<LocalUxMonitoringEntry> GetLocalUxMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1)
        {
            // Returns a fresh query result and leaves the cached UX list untouched.
            return
                    GetItems(startDate, endDate, startId, (deleteDate, end, id) => _dataProxy.GetLocalUxMonitoringEntries(deleteDate, end, id));
        }

        public bool CreateLocalUxMonitoringEntry(LocalUxMonitoringEntry entry)
        {
            return CreateOrUpdateItem(entry, e => _dataProxy.CreateLocalUxMonitoringEntry(e));
        }

        public bool DeleteLocalUxMonitoringEntry(LocalUxMonitoringEntry entry)
        {
            return DeleteItem(entry, e => _dataProxy.DeleteLocalUxMonitoringEntry(e));
        }

        public bool DeleteLocalUxMonitoringEntries(DateTime startDate, DateTime endDate)
        {
            return DeleteItems(startDate, endDate, (start, end) => _dataProxy.DeleteLocalUxMonitoringEntries(start, end));
        }

        public IList<LocalUploadHistoryEntry> LocalUploadHistoryEntries
        {
            get
            {
                using (uploadHistoryEntriesReaderWriterLockSlim.GetReadLock())
                {
                    // Returns the cached list instance itself, not a snapshot.
                    return uploadHistoryEntries;
                }
            }
        }    

        /// <summary>
        /// The provider hands back only the latest upload entries, which replace the cached list.
        /// </summary>
        public void RefreshLocalUploadHistoryEntries()
        {
            RefreshList(uploadHistoryEntries, uploadHistoryEntriesReaderWriterLockSlim,
                    GetItems(() => _dataProxy.GetLastLocalUploadHistoryEntry()));
        }

        public bool CreateLocalUploadHistoryEntry(LocalUploadHistoryEntry entry)
        {
            return CreateOrUpdateItem(entry, e => _dataProxy.CreateLocalUploadHistoryEntry(e));
        }

        public bool DeleteLocalUploadHistoryEntries(DateTime startDate, DateTime endDate)
        {
            return DeleteItems(startDate, endDate, (start, end) => _dataProxy.DeleteLocalUploadHistoryEntries(start, end));
        }

        public IList<LocalProcessOptimizationHistoryEntry> LocalProcessOptimizationHistoryEntries
        {
            get
            {
                // The lock field is used under its full name as declared, and it guards only
                // localProcessOptimizationHistoryEntries.
                using (localProcessOptimizationHistoryEntriesReaderWriterLockSlimLockSlim.GetReadLock())
                {
                    // Returns the cached list instance itself, not a snapshot.
                    return localProcessOptimizationHistoryEntries;
                }
            }
        }

        public void RefreshLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate)
        {
            // Replaces the cached history with the entries in the given date range through
            // RefreshList under this list's own lock.
            RefreshList(localProcessOptimizationHistoryEntries,
                localProcessOptimizationHistoryEntriesReaderWriterLockSlimLockSlim,
                GetItems(startDate, endDate, (start, end) => _dataProxy.GetLocalProcessOptimizationHistoryEntries(start, end)));
        }

        public bool CreateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry)
        {
            return CreateOrUpdateItem(entry, e => _dataProxy.CreateLocalProcessOptimizationHistoryEntry(e));
        }

        public bool UpdateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry)
        {
            // Updates go through the same CreateOrUpdateItem helper as creates; only the proxy
            // call differs.
            return CreateOrUpdateItem(entry, e => _dataProxy.UpdateLocalProcessOptimizationHistoryEntry(e));
        }

        public bool DeleteLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate)
        {
            return DeleteItems(startDate, endDate, (start, end) => _dataProxy.DeleteLocalProcessOptimizationHistoryEntries(start, end));
        }

        public bool WriteLocalProcessOptimizationHistoryEntries(List<LocalProcessOptimizationHistoryEntry> historyEntries)
        {
            // The whole list is written in one LockedInvoke call, unlike the per-entry loops used
            // for deletions above.
            return LockedInvoke(() => _dataProxy.WriteLocalProcessOptimizationHistoryEntries(historyEntries));
        }

        public bool CreateLocalAgentReportEntry(AgentReportData data)
        {
            // Report data is passed to the proxy as is; the result is the proxy's bool.
            return LockedInvoke(() => _dataProxy.CreateLocalAgentReportEntry(data));
        }

        public IList<AgentReportData> GetLocalAgentReportEntries()
        {
            return LockedInvoke(() => _dataProxy.GetLocalAgentReportEntries());
        }

        public bool DeleteLocalAgentReportEntry(long localReportId)
        {
            // Reports are deleted by their local id, not by passing the report object.
            return LockedInvoke(() => _dataProxy.DeleteLocalAgentReportEntry(localReportId));
        }

        public bool SaveUniversalClaim(UniversalClaimItem item)
        {
            // Universal claims are not cached here; saving, reading and deleting go straight to
            // the proxy, with reads and deletes keyed by oid.
            return LockedInvoke(() => _dataProxy.SaveUniversalClaim(item));
        }

        public UniversalClaimItem GetCachedUniversalClaim(string oid)
        {
            return LockedInvoke(() => _dataProxy.GetCachedUniversalClaim(oid));
        }

        public bool DeleteCachedUniversalClaim(string oid)
        {
            return LockedInvoke(() => _dataProxy.DeleteCachedUniversalClaim(oid));
        }

        public IList<AgentReportData> TakeLocalUsageReportEntries()
        {
            // The reports come back as one list from a single proxy call.
            return LockedInvoke(() => _dataProxy.TakeLocalUsageReportEntries());
        }

        public bool WriteLocalUsageReportEntries(IList<AgentReportData> reports)
        {
            // The whole list goes in one call, so one bool covers the batch.
            return LockedInvoke(() => _dataProxy.WriteLocalUsageReportEntries(reports));
        }

        public int TrimLocalDatabase()
        {
            // The proxy's int result is returned unchanged.
            return LockedInvoke(() => _dataProxy.TrimLocalDatabase());
        }
    }
}
