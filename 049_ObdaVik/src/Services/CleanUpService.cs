/*
 * Deletes files created more than one day ago from a folder, either installer packages (*.exe,
 * *.msi) or logs (*.log). Both public methods feed the same routine. That routine first gathers
 * the matching old files from the folder's top level only, then deletes them one by one. Failures
 * are logged, not thrown: a missing folder is logged at debug level, and a failed delete is logged
 * while the remaining files are still tried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Serilog;

namespace ObdaVik.Services
{
    public class CleanUpService : ICleanUpService
    {
        private readonly ILogger logger;

        public CleanUpService(ILogger logger)
        {
            this.logger = logger;
        }

        private static readonly string LogTag = typeof(CleanUpService).Name;
        /// <summary>
        /// A single one-day age limit is shared by both packages and logs.
        /// </summary>
        private static readonly TimeSpan MaxAge = TimeSpan.FromDays(1);
        private static readonly string[] InstallerSearchPatterns = { "*.exe", "*.msi" };
        private static readonly string[] LogSearchPatterns = { "*.log" };

        public void CleanInstallerPackages(IDirectoryInfo folder)
        {
            CleanUpOldFiles(folder, MaxAge, InstallerSearchPatterns);
        }

        public void CleanInstallerLogs(IDirectoryInfo folder)
        {
            CleanUpOldFiles(folder, MaxAge, LogSearchPatterns);
        }

        private void CleanUpOldFiles(IDirectoryInfo folder, TimeSpan maxAge, string[] searchPatterns)
        {
            try
            {
                logger.Debug($"Cleaning up files older than {maxAge} in {folder.FullName}");
                var filesToDelete = new List<IFileInfo>();
                // A null or empty pattern list falls back to one pass with a null pattern, which
                // AddFilesToDelete treats as every file in the folder.
                if (searchPatterns?.Any() == true)
                {
                    foreach (string searchPattern in searchPatterns)
                    {
                        AddFilesToDelete(filesToDelete, folder, maxAge, searchPattern);
                    }
                }
                else
                {
                    AddFilesToDelete(filesToDelete, folder, maxAge, null);
                }

                // Candidates are collected first and deleted afterwards, outside the lazy
                // enumeration; each delete has its own try, so one locked file does not stop the
                // rest.
                foreach (var file in filesToDelete)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, LogTag + " Failed to delete " + file.FullName);
                    }
                }
            }
            catch (DirectoryNotFoundException directoryNotFoundException)
            {
                // The enumeration throws this when the folder is absent, so a missing folder
                // simply deletes nothing.
                logger.Debug(directoryNotFoundException, LogTag + " Folder " + folder.FullName + " doesn't exist. Ignoring.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, LogTag + " Caught exception cleaning " + folder.FullName);
            }
        }

        private void AddFilesToDelete(IList<IFileInfo> filesToDelete, IDirectoryInfo folder, TimeSpan maxAge, string searchPattern)
        {
            IEnumerable<IFileInfo> files = null;
            // A null or whitespace pattern lists every file; otherwise only the top level is
            // searched, so subfolders are never touched.
            if (string.IsNullOrWhiteSpace(searchPattern))
            {
                files = folder.EnumerateFiles();
            }
            else
            {
                files = folder.EnumerateFiles(searchPattern, SearchOption.TopDirectoryOnly);
            }

            foreach (var file in files)
            {
                // Age is measured from creation time in UTC, not last write. With the one-day
                // limit, a file created at 10:00 UTC yesterday qualifies once the current time
                // passes 10:00 UTC today.
                if ((file.CreationTimeUtc + maxAge) < DateTime.UtcNow)
                {
                    filesToDelete.Add(file);
                }
            }
        }
    }
}
