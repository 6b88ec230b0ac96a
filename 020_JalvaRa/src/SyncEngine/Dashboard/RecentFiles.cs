using JalvaRa.SyncEngine.DataModel.Tables;
using JalvaRa.SyncEngine.DeltaCollections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JalvaRa.SyncEngine.Dashboard
{
    /// <summary>
    /// Thread-safe store of recent files, newest first and capped at entriesToRetain; Flush
    /// persists only what changed since the previous Flush.
    /// </summary>
    public class RecentFiles
    {
        // used to synchronize access to all shared state
        private object recentFilesUpdate;

        // all recent files, synced and errored, are contained in a linked list
        // this allows a simple algorithm for inserting new recent files at the head of the list
        // and removing them from the tail of the list to maintain maximum number of stored entries
        // the most recent file (whether synced or error) is in the first node in the list
        // all subsequent entries are ordered by their occurrence time, from latest to earliest
        private DeltaLinkedList<RecentFile> recentFiles;

        // maximum number of files (both synced and errored) that are retained
        private const int entriesToRetain = 100;

        internal RecentFiles()
        {
            // init all shared state
            this.recentFilesUpdate = new object();
            this.recentFiles = new DeltaLinkedList<RecentFile>();
        }

        internal void Flush()
        {
            // synchronize access to recentFiles
            lock (recentFilesUpdate)
            {
                // get added and removed files since last checkpoint
                IEnumerable<RecentFile> addedFiles, removedFiles;
                // Checkpoint and the database writes share one lock, so a concurrent Add lands in
                // the next Flush, not between the two steps.
                recentFiles.Checkpoint(out addedFiles, out removedFiles);

                // don't do anything if no files have changed
                if (addedFiles.Count() == 0 && removedFiles.Count() == 0)
                    return;

                // add and remove deltas to the recent files table
                using (var recentFilesTable = new SFDB_Table_Files("journal mode=WAL;", false))
                {
                    recentFilesTable.RemoveRecentFiles(removedFiles);
                    recentFilesTable.AddRecentFiles(addedFiles);
                }
            }
        }

        internal void Load()
        {
            // synchronize access to recentFiles
            lock (recentFilesUpdate)
            {
                // clear any existing recent files
                recentFiles.Clear();

                // populate the recent files linked list from the recent files table
                using (var recentFilesTable = new SFDB_Table_Files("journal mode=WAL;", false))
                {
                    // retrieve the most recent files from the database, up to the maximum number of retained files
                    foreach (var file in recentFilesTable.GetRecentFiles(entriesToRetain))
                    {
                        // AddLast keeps row order, so the table must return the newest file first
                        // to keep the list's ordering.
                        recentFiles.AddLast(file);
                    }
                }
            }
        }

        /// <summary>
        /// Same path with the same status is kept, so a path can appear several times; GetFiles
        /// hides the older ones. Each call grows the list by at most one, so trimming one tail
        /// entry holds the cap.
        /// </summary>
        public RecentFile Add(RecentFile file)
        {
            // synchronize access to recentFiles
            lock (recentFilesUpdate)
            {
                // when adding a new file, we must remove any existing files at the same path 
                // and opposite status (`ErroredFile` vs `SyncedFile`)
                IList<RecentFile> statusToRemove = null;
                if (file is ErroredFile)
                    statusToRemove = recentFiles.Where(f => file.LocalPath == f.LocalPath && f is SyncedFile).ToList();
                else if (file is SyncedFile)
                    statusToRemove = recentFiles.Where(f => file.LocalPath == f.LocalPath && f is ErroredFile).ToList();
                if (statusToRemove != null)
                    foreach (var removeFile in statusToRemove)
                        recentFiles.Remove(removeFile);

                // add the new recent file to the head of the list
                // order of precedence: the most recent file occurrence (error or synced) always appears
                // at the head of the list
                recentFiles.AddFirst(file);

                // remove all excess recent files
                if (recentFiles.Count > entriesToRetain)
                    recentFiles.RemoveLast();
            }

            return file;
        }

        public IList<RecentFile> RemoveFile(string filePath, StringComparison pathComparison)
        {
            return Remove(file => { return file.LocalPath.Equals(filePath, pathComparison); });
        }

        public IList<RecentFile> RemoveFolder(string folderPath, StringComparison pathComparison)
        {
            // A plain prefix test: "C:\Docs" also matches "C:\Docs2\a.txt", which is why
            // RenameFolder appends a separator first.
            return Remove(file => { return file.LocalPath.StartsWith(folderPath, pathComparison); });
        }

        private IList<RecentFile> Remove(Func<RecentFile, bool> shouldRemove)
        {
            var removedFiles = new List<RecentFile>();

            // synchronize access to recentFiles
            lock (recentFilesUpdate)
            {
                // iterate over all recent files
                for (var node = recentFiles.First; node != null;)
                {
                    var file = node.Value;
                    // Read before Remove, since the node is then unlinked from the list.
                    var next = node.Next;

                    // remove the file from the list if it is in the specified folder
                    if (shouldRemove(file))
                    {
                        recentFiles.Remove(node);
                        removedFiles.Add(file);
                    }

                    node = next;
                }
            }

            return new System.Collections.ObjectModel.ReadOnlyCollection<RecentFile>(removedFiles);
        }

        /// <summary>
        /// RemoveFile and Add take the same lock again; C# locks are re-entrant, and holding it
        /// here makes remove and re-add one step for other threads.
        /// </summary>
        public void RenameFile(string oldFilePath, string newFilePath, DateTime syncedAtUtc, StringComparison pathComparison)
        {
            // synchronize access to recentFiles
            lock (recentFilesUpdate)
            {
                // remove the old file
                var removedFile = RemoveFile(oldFilePath, pathComparison).FirstOrDefault();
                // Only the newest matching entry is recreated; older duplicates for the old path
                // stay removed. The renamed file moves to the head of the list.
                DoRename(removedFile, newFilePath, syncedAtUtc);
            }
        }

        /// <summary>
        /// Files come back newest first and each is added at the head, so their relative order ends
        /// up reversed.
        /// </summary>
        public void RenameFolder(string oldFolderPath, string newFolderPath, DateTime syncedAtUtc, StringComparison pathComparison)
        {
            // Trailing separators keep the prefix test to real children and make the splice exact:
            // renaming "C:\A" to "C:\B" strips the 5-character "C:\A\" from "C:\A\x\f.txt", giving
            // "C:\B\x\f.txt". An empty path throws from Last().
            if (oldFolderPath.Last() != Path.DirectorySeparatorChar)
                oldFolderPath += Path.DirectorySeparatorChar;
            if (newFolderPath.Last() != Path.DirectorySeparatorChar)
                newFolderPath += Path.DirectorySeparatorChar;

            // synchronize access to recentFiles
            lock (recentFilesUpdate)
            {
                // remove all the files in the specified folder
                foreach (var removedFile in RemoveFolder(oldFolderPath, pathComparison))
                {
                    // update their paths and recreate the file
                    DoRename(removedFile, removedFile.LocalPath.Remove(0, oldFolderPath.Length).Insert(0, newFolderPath), syncedAtUtc);
                }
            }
        }

        /// <summary>
        /// Types other than SyncedFile and ErroredFile are dropped; an ErroredFile keeps its
        /// ErrorCode but takes no time, so syncedAtUtc applies to synced files only.
        /// </summary>
        private void DoRename(RecentFile removedFile, string newFilePath, DateTime syncedAtUtc)
        {
            // ignore this file if it isn't in the list of recent files
            if (removedFile == null)
                return;

            // determine the type of RecentFile to create from the old file
            if (removedFile is SyncedFile)
            {
                // just transfer the old file's creator and creation state
                Add(new SyncedFile(newFilePath, syncedAtUtc, ((SyncedFile)removedFile).CreatorName,
                    ((SyncedFile)removedFile).CreatedBySelf));
            }
            else if (removedFile is ErroredFile)
            {
                // transfer the errored file's ErrorCode
                Add(new ErroredFile(newFilePath, ((ErroredFile)removedFile).ErrorCode));
            }
        }

        public IList<SyncedFile> GetSyncedFiles(int count)
        {
            return this.GetFiles<SyncedFile>(count);
        }

        public IList<ErroredFile> GetErroredFiles(int count)
        {
            return this.GetFiles<ErroredFile>(count);
        }

        /// <summary>
        /// Walks newest first and lets the first entry for each path decide it: if that entry is
        /// the other type, the path is skipped even when an older TFile entry exists.
        /// </summary>
        private IList<TFile> GetFiles<TFile>(int count) where TFile : RecentFile
        {
            var files = new List<TFile>();

            // synchronize access to recentFiles
            lock (recentFilesUpdate)
            {
                var uniquePaths = new HashSet<string>();

                // iterate over all recent files
                foreach (var file in this.recentFiles)
                {
                    // Tested before reading, so a count of zero or less returns an empty list.
                    if (files.Count >= count)
                        break;

                    // only return one file per path
                    if (!uniquePaths.Contains(file.LocalPath))
                    {
                        uniquePaths.Add(file.LocalPath);

                        // add the file if it is in fact the type we've been asked to return
                        if (file is TFile)
                            files.Add((TFile)file);
                    }
                }
            }

            return new System.Collections.ObjectModel.ReadOnlyCollection<TFile>(files);
        }
    }
}
