/*
 * Keeps dashboard state in memory and persists it. DataModel owns four components and loads and
 * flushes three of them together, in a fixed order, under a lock on the model. CICO keeps
 * check-out records keyed by local path in a change-tracking dictionary guarded by its own lock.
 * Every add, replace or removal is marked there, and Flush turns the marks into removals and
 * additions for the table wrapper. Reads hide expired records, and a timer drops them from storage
 * every five minutes. A small extension reverses a comparer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using System.IO;
using JalvaRa.SyncEngine.DeltaCollections;

namespace JalvaRa.SyncEngine.Dashboard
{
    public class CheckedOutFile
    {
        public readonly string LocalPath;
        public readonly DateTime CheckoutExpiresAtUtc;
        public readonly bool CheckedOutBySelf;

        /// <summary>
        /// Evaluated against the clock on every read and strictly greater, so a record is still
        /// live at its exact expiry instant. DateTime comparison ignores Kind, so
        /// CheckoutExpiresAtUtc must already hold UTC time.
        /// </summary>
        public bool Expired
        {
            get
            {
                return DateTime.UtcNow > CheckoutExpiresAtUtc;
            }
        }

        public CheckedOutFile(string localPath, DateTime checkoutExpiresAtUtc, bool checkedOutBySelf)
        {
            LocalPath = localPath;
            CheckoutExpiresAtUtc = checkoutExpiresAtUtc;
            CheckedOutBySelf = checkedOutBySelf;
        }
    }

    public class CICO
    {
        /// <summary>
        /// Guards checkedOutFiles for callers and for the timer callback, which runs on a
        /// thread-pool thread.
        /// </summary>
        private object cicoUpdate;
        private DeltaDictionary<string, CheckedOutFile> checkedOutFiles;
        private Timer expiryTimer;

        internal CICO()
        {
            cicoUpdate = new object();
            checkedOutFiles = new DeltaDictionary<string, CheckedOutFile>();

            // The timer is kept in a field so it stays referenced for the lifetime of this object.
            expiryTimer = new Timer(delegate
            {
                // First runs five minutes after construction and then every five minutes, taking
                // cicoUpdate like the public methods.
                RemoveExpiredEntires();
            }, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// Checkpoint clears the change marks as it reads them, so each change is handed to the
        /// table once. If the table write then throws, a later Flush does not resend it. Removals
        /// go before additions because a replaced record appears under the same path in both
        /// dictionaries, with its old value in removed and its new value in added.
        /// </summary>
        internal void Flush()
        {
            lock(cicoUpdate)
            {
                Dictionary<string, CheckedOutFile> addedElements;
                Dictionary<string, CheckedOutFile> removedElements;
                checkedOutFiles.Checkpoint(out addedElements, out removedElements);

                if(addedElements.Count == 0 && removedElements.Count == 0)
                {
                    return;
                }

                using(var cico = new SFDB_Table_CICO("journal mode=WAL;", false))
                {
                    cico.Remove(removedElements.Values);
                    cico.Add(addedElements.Values);
                }
            }
        }

        /// <summary>
        /// Clear marks every pair held before loading, and each loaded record is marked again
        /// through the indexer. The next Flush therefore passes the loaded records to Add and
        /// earlier records that were not reloaded to Remove.
        /// </summary>
        internal void Load()
        {
            lock(cicoUpdate)
            {
                checkedOutFiles.Clear();

                using(var cico = new SFDB_Table_CICO("journal mode=WAL;", false))
                {
                    foreach(var checkedOutFile in cico.GetCheckedOutFiles())
                    {
                        checkedOutFiles[checkedOutFile.LocalPath] = checkedOutFile;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null both for an unknown path and for an expired record. An expired record stays
        /// stored until the timer or a clear removes it.
        /// </summary>
        public CheckedOutFile GetCheckOutState(string localPath)
        {
            lock (this.cicoUpdate)
            {
                CheckedOutFile state;
                if (checkedOutFiles.TryGetValue(localPath, out state) && !state.Expired)
                {
                    return state;
                }
            }
            return null;
        }

        /// <summary>
        /// GetCheckedOutFiles takes cicoUpdate again while it is held; Monitor locks are reentrant,
        /// so this does not block. A count of zero or less yields an empty list.
        /// </summary>
        public IList<CheckedOutFile> GetMyCheckedOutFiles(int count)
        {
            List<CheckedOutFile> myCheckedOutFiles;
            lock(cicoUpdate)
            {
                // The self filter is applied before count, so up to count of the user's own files
                // come back.
                myCheckedOutFiles = GetCheckedOutFiles().Where(co => co.CheckedOutBySelf).Take(count).ToList();
            }
            return new ReadOnlyCollection<CheckedOutFile>(myCheckedOutFiles);
        }

        /// <summary>
        /// Latest expiry first: records expiring at 10:00 and 12:00 come back as 12:00, then 10:00.
        /// A null count returns every unexpired record. The read-only wrapper is around a fresh
        /// list, so callers cannot change the dictionary through it.
        /// </summary>
        public IList<CheckedOutFile> GetCheckedOutFiles(int? count = null)
        {
            List<CheckedOutFile> checkedOutFiles;
            lock(cicoUpdate)
            {
                checkedOutFiles = this.checkedOutFiles.Select(kvp => kvp.Value)
                                                      .Where(co => !co.Expired)
                                                      .OrderByDescending(co => co.CheckoutExpiresAtUtc)
                                                      .ToList();
                if(count != null)
                {
                    checkedOutFiles = checkedOutFiles.Take(count.Value).ToList();
                }
            }
            return new ReadOnlyCollection<CheckedOutFile>(checkedOutFiles);
        }       

        /// <summary>
        /// Does not check Expired, so an expired record is still removed and returned. The removal
        /// is marked for the next Flush, and an unknown path gives null.
        /// </summary>
        public CheckedOutFile ClearCheckOutState(string localPath)
        {
            lock(this.cicoUpdate)
            {
                CheckedOutFile checkedOutFile;
                if(checkedOutFiles.TryGetValue(localPath, out checkedOutFile))
                {
                    checkedOutFiles.Remove(localPath);
                    return checkedOutFile;
                }
                else
                {
                    return null;
                }
            }
        }

        public IList<CheckedOutFile> ClearCheckOutStateForFolder(string localFolderPath)
        {
            List<CheckedOutFile> removedCheckedOutFiles = new List<CheckedOutFile>();

            lock(cicoUpdate)
            {
                // The values are copied first, because removing from the dictionary while
                // enumerating it would throw.
                List<CheckedOutFile> checkedOutFiles = this.checkedOutFiles.Select(kvp => kvp.Value).ToList();
                // The trailing separator keeps "C:\Docs" from matching "C:\Docs2\a.txt". A record
                // whose path equals the folder itself is not matched, and an empty folder path
                // makes Last() throw InvalidOperationException.
                if(localFolderPath.Last() != Path.DirectorySeparatorChar)
                {
                    localFolderPath += Path.DirectorySeparatorChar;
                }
                foreach(CheckedOutFile checkedOutFile in checkedOutFiles)
                {
                    // Ordinal comparison is case-sensitive: "C:\docs\" does not match
                    // "C:\Docs\a.txt".
                    if(checkedOutFile.LocalPath.StartsWith(localFolderPath, StringComparison.Ordinal))
                    {
                        this.checkedOutFiles.Remove(checkedOutFile.LocalPath);
                        removedCheckedOutFiles.Add(checkedOutFile);
                    }
                }
            }

            return new ReadOnlyCollection<CheckedOutFile>(removedCheckedOutFiles);
        }

        /// <summary>
        /// Replaces any record for the same path, and both the old and new pairs stay marked for
        /// the next Flush. The argument is returned unchanged.
        /// </summary>
        public CheckedOutFile SetCheckOutState(CheckedOutFile checkedOutFile)
        {
            lock(cicoUpdate)
            {
                checkedOutFiles[checkedOutFile.LocalPath] = checkedOutFile;
            }
            return checkedOutFile;
        }

        /// <summary>
        /// Every removal goes through the tracking dictionary, so expired records are deleted from
        /// the table at the next Flush.
        /// </summary>
        private IList<CheckedOutFile> RemoveExpiredEntires()
        {
            List<CheckedOutFile> expiredCheckedOutFiles;
            lock (cicoUpdate)
            {
                expiredCheckedOutFiles = this.checkedOutFiles.Select(kvp => kvp.Value).Where(co => co.Expired).ToList();
                foreach (CheckedOutFile checkedOutFile in expiredCheckedOutFiles)
                {
                    checkedOutFiles.Remove(checkedOutFile.LocalPath);
                }
            }
            return new ReadOnlyCollection<CheckedOutFile>(expiredCheckedOutFiles);
        }
    }   

    /// <summary>
    /// Locking on the instance keeps LoadFromDisk and FlushToDisk from overlapping; each component
    /// also takes its own lock inside. Progress is neither loaded nor flushed here.
    /// </summary>
    public class DataModel
    {
        public void LoadFromDisk()
        {
            lock(this)
            {
                RecentFiles.Load();
                CICO.Load();
                Notifications.Load();
            }
        }

        public void FlushToDisk()
        {
            lock(this)
            {
                RecentFiles.Flush();
                CICO.Flush();
                Notifications.Flush();
            }
        }

        public Progress Progress { get; private set; } = new Progress();
        public RecentFiles RecentFiles { get; private set; } = new RecentFiles();
        /// <summary>
        /// Constructing CICO starts its expiry timer, so each DataModel runs one.
        /// </summary>
        public CICO CICO { get; private set; } = new CICO();
        public Notifications Notifications { get; private set; } = new Notifications();
    }

    internal static class DashboardDataExtensions
    {
        /// <summary>
        /// Swaps the arguments: if ascending.Compare(1, 2) is negative, the result compares 2 with
        /// 1 and is positive, so 2 sorts before 1.
        /// </summary>
        public static IComparer<T> Descending<T>(this IComparer<T> ascending)
        {
            return new DescendingComparer<T>(ascending);
        }

        private class DescendingComparer<T> : IComparer<T>
        {
            private IComparer<T> ascending;
            public DescendingComparer(IComparer<T> ascending)
            {
                this.ascending = ascending;
            }
            public int Compare(T x, T y)
            {
                return ascending.Compare(y, x);
            }
        }
    }
}
