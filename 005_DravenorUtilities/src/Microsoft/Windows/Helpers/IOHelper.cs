using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    /// <summary>
    /// File system helpers. Most of them report failure through a bool instead of throwing, so
    /// callers must check the result. Where noted, errors from listing a folder still escape.
    /// </summary>
    public static class IOHelper
    {
        /// <summary>
        /// There are separate locks, so file checks are serialized among themselves and never wait
        /// behind a directory check.
        /// </summary>
        private static readonly object FileLock = new object();
        private static readonly object DirLock = new object();

        /// <summary>
        /// The method removes a "ReadOnly" attribute from the specified file
        /// </summary>
        /// <param name="fileName">The full path to the file</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool RemoveReadOnlyAttribute(string fileName)
        {
            var counter = 0;
            try
            {
                // Normal replaces every attribute, so hidden, system and archive flags are cleared
                // along with read-only.
                File.SetAttributes(fileName, FileAttributes.Normal);
            }
            catch (Exception)
            {
                counter++;
            }

            return counter == 0;

        }

        /// <summary>
        /// The method removes a "ReadOnly" attribute from files and folders located in the target folder
        /// </summary>
        /// <param name="folder">The folder to process recursively</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool RemoveReadOnlyAttributes(string folder)
        {
            var counter = 0;
            try
            {
                // This also clears the folder's own attributes; SetAttributes accepts a directory
                // path.
                File.SetAttributes(folder, FileAttributes.Normal);
            }
            catch (Exception)
            {
                counter++;
            }

            // GetFiles and GetDirectories sit outside any try, so a missing or unreadable folder
            // throws to the caller instead of returning false.
            foreach (var item in Directory.GetFiles(folder))
            {
                try
                {
                    File.SetAttributes(item, FileAttributes.Normal);
                }
                catch (Exception)
                {
                    counter++;
                }
            }

            // Count, unlike Any, visits every subfolder, so one failing subtree does not stop the
            // rest. Each failing subtree adds one.
            counter += Directory.GetDirectories(folder).Count(d => !RemoveReadOnlyAttributes(d));
            return counter == 0;
        }

        /// <summary>
        /// The method allows local administrators to have access to the specified folder and all the items located in it
        /// </summary>
        /// <param name="folder">The folder to ammend permissions for</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool SetFolderAndFilesRights(string folder)
        {
            var isFolderSuccessful = true;
            if (!ACLUtils.GrantAdministratorsAccess(folder, ACLUtils.SE_OBJECT_TYPE.SE_FILE_OBJECT))
                isFolderSuccessful = false;
            // Any stops at the first file that fails, so the files after it keep their current
            // access. The same holds for subfolders on the next line. Listing errors are not
            // caught.
            if (Directory.GetFiles(folder).Any(d => !ACLUtils.GrantAdministratorsAccess(d, ACLUtils.SE_OBJECT_TYPE.SE_FILE_OBJECT)))
                isFolderSuccessful = false;
            if (Directory.GetDirectories(folder).Any(d => !SetFolderAndFilesRights(d)))
                isFolderSuccessful = false;
            return isFolderSuccessful;
        }

        /// <summary>
        /// The method allows local administrators to have access to the specified file
        /// </summary>
        /// <param name="file">The file to ammend permissions for</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool SetFileRights(string file)
        {
            return ACLUtils.GrantAdministratorsAccess(file, ACLUtils.SE_OBJECT_TYPE.SE_FILE_OBJECT);
        }

        /// <summary>
        /// This method copies all files and subdirectories from the source directory to the specified directory.
        /// </summary>
        /// <param name="sourcePath">The full path to the source</param>
        /// <param name="destPath">The full path to the destination folder</param>
        /// <param name="overwrite">Determines if existing files should be overwritten</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool CopyDirectory(string sourcePath, string destPath, bool overwrite = false)
        {
            bool result = true;
            try
            {
                var sourceDir = new DirectoryInfo(sourcePath);
                var destDir = new DirectoryInfo(destPath);

                // Both DirectoryNotFoundException throws below end in the outer catch, so callers
                // only ever see false.
                if (!sourceDir.Exists)
                {
                    throw new DirectoryNotFoundException("Source directory not found: " + sourceDir.FullName);
                }

                // Only the immediate parent must already exist. A destination under a missing
                // folder is refused, and a root destination has no parent and skips the check.
                // Recursive calls pass because the level above has just been created.
                if (destDir.Parent != null && !destDir.Parent.Exists)
                {
                    throw new DirectoryNotFoundException("Destination directory not found: " + destDir.Parent.FullName);
                }

                // A failed Create only marks the result. Copying still runs, and each file then
                // fails on its own.
                if (!destDir.Exists)
                {
                    try
                    {
                        destDir.Create();
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                }

                try
                {
                    foreach (var file in sourceDir.GetFiles())
                    {
                        try
                        {
                            // Without overwrite, an existing target file is skipped and still
                            // counts as success.
                            if (overwrite)
                            {
                                file.CopyTo(Path.Combine(destDir.FullName, file.Name), true);
                            }
                            else if (!File.Exists(Path.Combine(destDir.FullName, file.Name)))
                            {
                                file.CopyTo(Path.Combine(destDir.FullName, file.Name), false);
                            }
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                    }
                    // Subfolders are copied even after earlier failures, each under its source
                    // name.
                    foreach (var subdir in sourceDir.GetDirectories())
                    {
                        try
                        {
                            if (!CopyDirectory(subdir.FullName, Path.Combine(destDir.FullName, subdir.Name), overwrite))
                                result = false;
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The method recursively deletes a folder and all the content located under its path. 
        /// </summary>
        /// <param name="folderPath">The full path to the folder</param>
        /// <param name="rewriteAclOnFailure">If true, this flag will enforce the calling user permissions to the folder and all the file system items under it, if the first attempt to delete failed</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool DeleteFolder(string folderPath, bool rewriteAclOnFailure = false)
        {
            var folder = new DirectoryInfo(folderPath);
            var counter = 0;
            try
            {
                // A plain recursive delete is tried first. Attribute and access changes happen
                // only if it fails.
                Directory.Delete(folder.FullName, true);
            }
            catch (Exception)
            {
                try
                {
                    // Read-only items make the recursive delete fail, so attributes are cleared
                    // before the retry. Listing errors here end in the catch below.
                    if (!RemoveReadOnlyAttributes(folder.FullName))
                    {
                        counter++;
                    }
                    if (rewriteAclOnFailure && !SetFolderAndFilesRights(folder.FullName))
                    {
                        counter++;
                    }
                }
                catch (Exception)
                {
                    counter++;
                }

                // The retry always runs. A preparation failure still makes the result false, even
                // if the retry removed the folder.
                try
                {
                    Directory.Delete(folder.FullName, true);
                }
                catch (Exception)
                {
                    counter++;
                }
            }
            // Example: the first delete fails, clearing attributes fails, and the retry succeeds,
            // so counter is 1 and the result is false. A missing folder returns false because both
            // deletes throw.
            return counter == 0;
        }

        /// <summary>
        /// The method deletes a file. 
        /// </summary>
        /// <param name="filePath">The full path to the file</param>
        /// <param name="rewriteAclOnFailure">If true, this flag will enforce the calling user permissions to the file, if the first attempt to delete failed</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool DeleteFile(string filePath, bool rewriteAclOnFailure = false)
        {
            var file = new FileInfo(filePath);
            var counter = 0;
            try
            {
                // File.Delete does not throw for a missing file in an existing folder, so that
                // case returns true.
                File.Delete(file.FullName);
            }
            catch (Exception)
            {
                try
                {
                    if (!RemoveReadOnlyAttribute(file.FullName))
                    {
                        counter++;
                    }
                    if (rewriteAclOnFailure && !SetFileRights(file.FullName))
                    {
                        counter++;
                    }
                }
                catch (Exception)
                {
                    counter++;
                }

                // As in DeleteFolder, the retry always runs and any earlier failure still yields
                // false.
                try
                {
                    File.Delete(file.FullName);
                }
                catch (Exception)
                {
                    counter++;
                }
            }
            return counter == 0;
        }

        /// <summary>
        /// The method deletes all files, non-empty subdirectories and the empty subdirectories of the specified folder
        /// </summary>
        /// <param name="folderPath">The full path to the folder</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool DeleteFolderContent(string folderPath)
        {
            var result = true;
            var sourceDir = new DirectoryInfo(folderPath);

            // These DirectoryInfo overloads skip the Config.Msi filter that the string overloads
            // apply, so such items are deleted too.
            var fileInfoList = GetDirectoryFiles(sourceDir);
            var directoryInfoList = GetSubDirectories(sourceDir);

            // Subfolders are removed before files, and neither pass stops on a failure. A null
            // list means the listing was refused; that part is skipped and does not make the
            // result false.
            if (directoryInfoList != null)
                foreach (var folder in directoryInfoList)
                {
                    // No access rewrite is requested, so items that need new rights remain and
                    // make the result false.
                    if (!DeleteFolder(folder.FullName))
                    {
                        result = false;
                    }
                }

            if (fileInfoList != null)
                foreach (var file in fileInfoList)
                {
                    if (!DeleteFile(file.FullName))
                    {
                        result = false;
                    }
                }


            return result;
        }

        /// <summary>
        /// This method moves all files and subdirectories from the source directory to the specified directory.
        /// </summary>
        /// <param name="sourcePath">The full path to the source directory</param>
        /// <param name="destPath">The full path to the destination directory</param>
        /// <param name="overwrite">A boolean indicating of the already existing files should be overwritten</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool MoveDirectoryContent(string sourcePath, string destPath, bool overwrite = false)
        {
            bool result = true;

            try
            {
                var sourceDir = new DirectoryInfo(sourcePath);
                var destDir = new DirectoryInfo(destPath);

                if (!sourceDir.Exists)
                {
                    throw new DirectoryNotFoundException("Source directory not found: " + sourceDir.FullName);
                }

                // As in CopyDirectory, these throws end in the outer catch and surface only as
                // false.
                if (destDir.Parent != null && !destDir.Parent.Exists)
                {
                    throw new DirectoryNotFoundException("Destination directory not found: " + destDir.Parent.FullName);
                }

                if (!destDir.Exists)
                {
                    try
                    {
                        destDir.Create();
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                }

                try
                {

                    foreach (var file in sourceDir.GetFiles())
                    {
                        try
                        {
                            // On .NET Framework MoveTo cannot overwrite and throws when the target
                            // exists, so the target is deleted first. If that delete fails, the
                            // move throws and is caught below.
                            if (overwrite)
                            {
                                if (File.Exists(Path.Combine(destDir.FullName, file.Name)))
                                {
                                    try
                                    {
                                        File.Delete(Path.Combine(destDir.FullName, file.Name));
                                    }
                                    catch (Exception)
                                    {
                                        result = false;
                                    }
                                }
                                file.MoveTo(Path.Combine(destDir.FullName, file.Name));
                            }
                            else if (!File.Exists(Path.Combine(destDir.FullName, file.Name)))
                            {
                                file.MoveTo(Path.Combine(destDir.FullName, file.Name));
                            }
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                    }
                    // Only files move. Source folders, this one included, stay in place, and are
                    // empty if all their files moved.
                    foreach (var subdir in sourceDir.GetDirectories())
                    {
                        try
                        {
                            if (!MoveDirectoryContent(subdir.FullName, Path.Combine(destDir.FullName, subdir.Name), overwrite))
                                result = false;
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes the directory tree in case the folder is empty an all subfolders are empty too
        /// </summary>
        /// <param name="dir">The full path to the directory</param>
        /// <returns>A boolean indicating if the operation was successful</returns>
        public static bool CleanDirectoryTree(string dir)
        {
            var result = true;
            // Children are cleaned first, so a parent emptied by removing them is deleted in the
            // same pass. Any stops at the first child that fails, leaving later children
            // untouched. A missing or unreadable folder throws rather than returning false.
            if (Directory.EnumerateDirectories(dir).Any(childDir => !CleanDirectoryTree(childDir)))
            {
                result = false;
            }

            // Only an empty folder is deleted, with the non-recursive Delete. A folder with files,
            // or with a child that could not be removed, is kept.
            if (IsDirectoryEmpty(dir))
            {
                try
                {
                    Directory.Delete(dir);
                }
                catch (Exception)
                {
                    result = false;
                }
            }

            return result;
        }


        /// <summary>
        /// This method checks if a directory contains any files or folders
        /// </summary>
        /// <param name="path">A full path to a file</param>
        /// <returns>A boolean indicating if the folder is empty</returns>
        public static bool IsDirectoryEmpty(string path)
        {
            // Any reads at most one entry, so a large folder is not fully listed. A missing folder
            // throws.
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// This method calculates the size of a folder in megabytes
        /// </summary>
        /// <param name="path">A full path to the folder</param>
        /// <returns>The folder size in megabytes</returns>
        public static double DirSizeinMb(string path)
        {
            var dir = new DirectoryInfo(path);
            // Bytes become megabytes through two divisions by 1024; 5,242,880 bytes gives 5.0. A
            // long divided by a float yields a float, which is widened to double on return.
            // DirSize throws on the first unreadable folder.
            return DirSize(dir) / 1024f / 1024f;
        }

        /// <summary>
        /// This method calculates the file system items contained within the directory or any of its subdirectories
        /// and returns a size in megabytes
        /// </summary>
        /// <param name="path">A full path to the folder</param>
        /// <returns>The folder size in megabytes</returns>
        public static double SafeDirSizeinMb(string path)
        {
            var dir = new DirectoryInfo(path);
            return SafeDirSize(dir) / 1024f / 1024f;
        }

        /// <summary>
        /// This recursive method calculates the size of a given folder, including its subfolders
        /// </summary>
        /// <param name="dir">A directory info instance</param>
        /// <returns>The folder size in bytes</returns>
        public static long DirSize(DirectoryInfo dir)
        {
            // This recurses through every subfolder, and any access error aborts the whole sum.
            return dir.GetFiles().Sum(fi => fi.Length) + dir.GetDirectories().Sum(DirSize);
        }

        /// <summary>
        /// This recursive method calculates the file system items contained within the directory or any of its subdirectories
        /// and returns a size in bytes
        /// </summary>
        /// <param name="dir">A directory info instance</param>
        /// <returns>The folder size in bytes</returns>
        public static long SafeDirSize(DirectoryInfo dir)
        {
            // The string overloads leave out items inside a Config.Msi folder at a drive root, so
            // they are not counted.
            var fileList = GetDirectoryFiles(dir.FullName);
            var dirList = GetSubDirectories(dir.FullName);
            long sizeInBytes = 0;
            long sizeInSubFoldersInBytes = 0;

            // A refused listing adds zero. Entries that throw one of the three listed errors add
            // zero too, and other exceptions propagate.
            if (fileList != null)
                foreach (var file in fileList)
                {
                    try
                    {
                        var tempFile = new FileInfo(file);
                        sizeInBytes += tempFile.Length;
                    }
                    catch (UnauthorizedAccessException) { }
                    catch (InvalidOperationException) { }
                    catch (PathTooLongException) { }
                }

            if (dirList != null)
                foreach (var folder in dirList)
                {
                    try
                    {
                        var subfolder = new DirectoryInfo(folder);
                        sizeInSubFoldersInBytes += SafeDirSize(subfolder);
                    }
                    catch (UnauthorizedAccessException) { }
                    catch (InvalidOperationException) { }
                    catch (PathTooLongException) { }
                }
            return sizeInBytes + sizeInSubFoldersInBytes;
        }

        /// <summary>
        /// This method checks if two files are equal
        /// </summary>
        /// <param name="f1">A full path to the first file</param>
        /// <param name="f2">A full path to the second file</param>
        /// <returns>A boolean indicating if the files appear to be the same</returns>
        public static bool AreFilesEqual(string f1, string f2)
        {
            // Get the length of both files
            var fileLength1 = new FileInfo(f1).Length;
            // A missing file throws here rather than returning false.
            var fileLength2 = new FileInfo(f2).Length;

            // If they are not the same, the files are not equal
            if (fileLength1 != fileLength2)
            {
                return false;
            }

            // Files are compared in 4096-byte blocks, stopping at the first differing byte.
            // Example: 10,000-byte files are read as 4096, 4096 and 1808 bytes. Equal zero-length
            // files return true without any read.
            const int bytesToCompare = 4096;
            var fileData1 = new byte[bytesToCompare];
            var fileData2 = new byte[bytesToCompare];

            using (var i1 = File.OpenRead(f1))
            using (var i2 = File.OpenRead(f2))
            {
                var remaining = fileLength1;
                while (remaining > 0)
                {
                    var toRead = fileData1.Length;
                    // Narrowing only happens when remaining is below 4096, so the value fits in an
                    // int.
                    if (toRead > remaining) toRead = (int)remaining;
                    remaining -= toRead;

                    i1.Read(fileData1, 0, toRead);
                    i2.Read(fileData2, 0, toRead);
                    for (var i = 0; i < toRead; ++i)
                    {
                        if (fileData1[i] != fileData2[i])
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// This method checks if the file exists at the specified full path
        /// </summary>
        /// <param name="fpath">A full path to a file</param>
        /// <param name="timeout">The amount of time in milliseconds that the method allows the main process to wait for a response</param>
        /// <returns>A boolean indicating if the file exists at the full path</returns>
        public static bool FileExistsAsync(string fpath, int timeout)
        {
            // The lock is held for the whole wait. Concurrent callers queue, and each may be
            // delayed by up to the timeout.
            lock (FileLock)
            {
                // LongRunning gives the check its own thread instead of a pool thread, since
                // File.Exists on an unreachable network path can block for a long time.
                var task = Task.Factory.StartNew(() => File.Exists(fpath), TaskCreationOptions.LongRunning);
                // On timeout the result is false even if the file exists, and the check keeps
                // running in the background. Result is read only after Wait returned true, so it
                // never blocks.
                return task.Wait(timeout) && task.Result;
            }
        }

        /// <summary>
        /// This method checks if the file exists in one of the paths listed in the Environment variable "PATH"
        /// </summary>
        /// <param name="exe">An executable filename</param>
        /// <param name="resultPath">An output string contining the full path to the file, if found</param>
        /// <param name="aSyncTimeout">The amount of time in milliseconds that the method allows the main process to wait for a response</param>
        /// <returns>A boolean indicating if the file was found</returns>
        public static bool FindExePath(string exe, out string resultPath, int aSyncTimeout = 1000)
        {
            // This returns true exactly when a non-empty path was found.
            resultPath = FindExePath(exe, aSyncTimeout);
            return !string.IsNullOrEmpty(resultPath);
        }

        /// <summary>
        /// This method checks if the file exists in one of the paths listed in the Environment variable "PATH"
        /// </summary>
        /// <param name="exe">An executable filename</param>
        /// <param name="aSyncTimeout">The amount of time in milliseconds that the method allows the main process to wait for a response</param>
        /// <returns>A string contining the full path to the file, if found; otherwise this is an empty string</returns>
        public static string FindExePath(string exe, int aSyncTimeout = 1000)
        {
            try
            {
                if (string.IsNullOrEmpty(exe))
                {
                    return string.Empty;
                }
                // Environment variables are expanded before any check. The direct check covers
                // absolute paths and paths relative to the current directory.
                exe = Environment.ExpandEnvironmentVariables(exe);
                if (FileExistsAsync(exe, aSyncTimeout))
                {
                    return exe;
                }
                // If the given path has a directory part and failed, only its file name is
                // searched on PATH. Example: for a missing C:\Tools\git.exe, each PATH entry is
                // tried with git.exe. No extension is added, so git does not match git.exe.
                exe = string.IsNullOrEmpty(Path.GetDirectoryName(exe)) ? exe : new FileInfo(exe).Name;
                // PATH entries are trimmed, expanded and tried in order, and the first hit wins.
                // Each check may wait up to aSyncTimeout, so unreachable entries add up. An empty
                // entry combines to the bare name, which is tested against the current directory.
                foreach (var test in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(';').Select(path => path.Trim()).Where(path => FileExistsAsync(Path.Combine(Environment.ExpandEnvironmentVariables(path), exe), aSyncTimeout)))
                {
                    var resultPath = Path.Combine(Environment.ExpandEnvironmentVariables(test), exe);
                    return resultPath;
                }
                return string.Empty;
            }
            catch
            {
                // Any exception, such as invalid path characters, yields an empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// This method checks if the directory exists at the specified full path
        /// </summary>
        /// <param name="dpath">A full paht to a directory</param>
        /// <param name="timeout">The amount of time in milliseconds that the method allows the main process to wait for a response</param>
        /// <returns>A boolean indicating if the directory exists at the full path</returns>
        public static bool DirectoryExistsAsync(string dpath, int timeout)
        {
            // This follows the same pattern as FileExistsAsync with its own lock: waits are
            // serialized and a timeout reports false.
            lock (DirLock)
            {
                var task = Task.Factory.StartNew(() => Directory.Exists(dpath), TaskCreationOptions.LongRunning);
                return task.Wait(timeout) && task.Result;
            }
        }

        /// <summary>
        /// The method returns the list of files directly located in the specified folder
        /// </summary>
        /// <param name="directoryPath">A full path to a directory</param>
        /// <returns>The list of full paths to all the files</returns>
        public static IEnumerable<string> GetDirectoryFiles(string directoryPath)
        {
            // Null when the listing was refused by one of the errors the private overload catches.
            var fileInfoList = GetDirectoryFiles(new DirectoryInfo(directoryPath));
            if (fileInfoList == null)
            {
                return null;
            }
            // The entries are read here, once, so the returned sequence does not list the folder
            // again.
            var files = fileInfoList as FileInfo[] ?? fileInfoList.ToArray();
            var count = files.Count();
            // Paths containing ":\Config.Msi\" are dropped; the match is case-sensitive and
            // requires the folder at a drive root. Example: C:\Config.Msi\a.rbf is dropped, while
            // C:\Config.Msi itself, C:\CONFIG.MSI\a.rbf and D:\x\Config.Msi\a.rbf are kept.
            return Enumerable.Range(0, count).Select(index => files[index].FullName).Where(file => !file.Contains(":\\Config.Msi\\"));
        }

        /// <summary>
        /// Only errors raised by this call become null. The returned sequence is lazy, so errors
        /// while iterating it are not caught here.
        /// </summary>
        private static IEnumerable<FileInfo> GetDirectoryFiles(DirectoryInfo source)
        {
            IEnumerable<FileInfo> fileInfoList = null;
            try
            {
                fileInfoList = source.EnumerateFiles("*.*");
            }
            catch (UnauthorizedAccessException) { }
            catch (InvalidOperationException) { }
            catch (PathTooLongException) { }
            return fileInfoList;
        }

        /// <summary>
        /// Same contract as the file overload, but for subfolders.
        /// </summary>
        private static IEnumerable<DirectoryInfo> GetSubDirectories(DirectoryInfo source)
        {
            IEnumerable<DirectoryInfo> dirInfoList = null;
            try
            {
                dirInfoList = source.EnumerateDirectories("*.*");
            }
            catch (UnauthorizedAccessException) { }
            catch (InvalidOperationException) { }
            catch (PathTooLongException) { }
            return dirInfoList;
        }

        /// <summary>
        /// The method returns a list of directories directly located within the specified folder
        /// </summary>
        /// <param name="directoryPath">A full path to a folder</param>
        /// <returns>The list of full paths to all the children folders</returns>
        public static IEnumerable<string> GetSubDirectories(string directoryPath)
        {
            var dirInfoList = GetSubDirectories(new DirectoryInfo(directoryPath));
            if (dirInfoList == null)
            {
                return null;
            }
            var folders = dirInfoList as DirectoryInfo[] ?? dirInfoList.ToArray();
            var count = folders.Count();
            // Same null and Config.Msi rules as GetDirectoryFiles. A drive-root Config.Msi folder
            // is itself kept because its path has no trailing backslash.
            return Enumerable.Range(0, count).Select(index => folders[index].FullName).Where(folder => !folder.Contains(":\\Config.Msi\\"));
        }
    }
}
