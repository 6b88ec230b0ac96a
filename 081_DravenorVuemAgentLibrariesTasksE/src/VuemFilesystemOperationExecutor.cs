using Dravenor.Vuem.Common.Libraries;
using System;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.SymbolicLinks;
using Dravenor.Utilities.Utils;
using Dravenor.Utilities.Common;
using System.IO;
using Dravenor.Agents.Configuration;
using System.Text.RegularExpressions;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Represents a VuemFilesystemOperationExecutor object
    /// </summary>
    public class VuemFilesystemOperationExecutor : VuemTaskExecutor<VUEMUserAssignedFileSystemOp>
    {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="VuemFilesystemOperationExecutor"/> class.
        /// </summary>
        public VuemFilesystemOperationExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedFileSystemOp action, bool previouslyProcessed = false) : base(logger, agentSettings, action, previouslyProcessed)
        {
            Entity = VuemEntityType.FilesystemOp;
        }
        #endregion

        #region overridden methods
        /// <summary>
        /// Process the execution of the associated task
        /// </summary>
        /// <returns>Returns True on success, False otherwise</returns>
        protected override bool ExecuteAssociatedTaskMethod()
        {
            //needed to account for the dynamic token values.
            string srcPath = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.SourcePath);
            string dstPath = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);
            // Environment variables are expanded before dynamic tokens are replaced, so a token
            // value that happens to contain percent signs is left as it is and not expanded a
            // second time.
            srcPath = DynamicTokensController.ReplaceDynamicTokens(srcPath);
            dstPath = DynamicTokensController.ReplaceDynamicTokens(dstPath);
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor001, CurrentAction.Name, CurrentAction.IdFileSystemOp, CurrentAction.ActionType));
            }
            try
            {
                // Any action type not listed below, including an unknown value, falls through to
                // the copy branch through the default label sitting beside the copy cases.
                switch (CurrentAction.ActionType)
                {
                    case VUEMFileSystemOperationTypes.CopyFileOrFolder:
                    case VUEMFileSystemOperationTypes.CopyFolderContentOnly:
                    default:
                        return ExecuteFileFolderCopy(srcPath, dstPath);
                    // Both remove variants share one entry point; RemoveFileFolderIfAny tells them
                    // apart again by checking ActionType.
                    case VUEMFileSystemOperationTypes.RemoveFileOrFolder:
                    case VUEMFileSystemOperationTypes.RemoveFilesInFolderOnly:
                        return RemoveFileFolderIfAny(srcPath);
                    case VUEMFileSystemOperationTypes.ReplaceFileOrFolder:
                    case VUEMFileSystemOperationTypes.ReplaceFolderContentOnly:
                        return ExecuteFileFolderMove(srcPath, dstPath);
                    case VUEMFileSystemOperationTypes.CreateFileFolderSymbolicLink:
                        return ExecuteFileDirectorySymbolicLinkCreation(srcPath, dstPath);
                    case VUEMFileSystemOperationTypes.CreateFileSymbolicLink:
                        return ExecuteFileSymbolicLinkCreation(srcPath, dstPath);
                    case VUEMFileSystemOperationTypes.EnsureFolderExists:
                        return EnsureDestinationDirectoryExistence(srcPath);
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Processes the revert process for this task process
        /// </summary>
        /// <returns>Returns True on revert process task success, False otherwise</returns>
        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            //needed to account for the dynamic token values.
            string srcPath = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.SourcePath);
            string dstPath = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);
            srcPath = DynamicTokensController.ReplaceDynamicTokens(srcPath);
            dstPath = DynamicTokensController.ReplaceDynamicTokens(dstPath);
            // Only link creation has an undo step: the link at the target path is removed. Every
            // other type defers to the base revert behaviour.
            switch (CurrentAction.ActionType)
            {
                case VUEMFileSystemOperationTypes.CreateFileFolderSymbolicLink:
                case VUEMFileSystemOperationTypes.CreateFileSymbolicLink:
                    // The undo removes the link at dstPath, not the source, which is the real file
                    // or folder the link points to.
                    return RemoveFileFolderIfAny(dstPath);
            }
            return base.ProcessAssociatedRevertTaskMethod();
        }
        #endregion

        #region protected methods
        /// <summary>
        /// File symbolic link creation process execution
        /// </summary>
        /// <param name="srcPath">File source path</param>
        /// <param name="dstPath">File destination path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ExecuteFileSymbolicLinkCreation(string srcPath, string dstPath)
        {
            bool blnResult;
            // if the source directory or file doesn't exists, there's no need to execute
            if (IOHelper.FileExistsAsync(srcPath, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
            {
                try
                {
                    // The helper takes the link path first and the existing target second, which
                    // is the reverse of this method's parameter order.
                    blnResult = SymbolicLinksHelper.CreateSymbolicFileLink(dstPath, srcPath);
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    blnResult = false;
                }
            }
            else
            {
                // log situation
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor002, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
                }
                // A missing source is only logged in debug mode, yet it still returns false.
                return false;
            }
            return blnResult;
        }

        /// <summary>
        /// Directory symbolic link creation process execution
        /// </summary>
        /// <param name="srcPath">Directory source path</param>
        /// <param name="dstPath">Directory target path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ExecuteFileDirectorySymbolicLinkCreation(string srcPath, string dstPath)
        {
            bool blnResult;
            // if the source directory or file doesn't exists, there's no need to execute
            if (IOHelper.DirectoryExistsAsync(srcPath, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
            {
                try
                {
                    // Same argument order as the file link: the new link at dstPath points to
                    // srcPath.
                    blnResult = SymbolicLinksHelper.CreateSymbolicDirectoryLink(dstPath, srcPath);
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    blnResult = false;
                }
            }
            else
            {
                // log situation
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor002, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
                }
                return false;
            }
            return blnResult;
        }

        /// <summary>
        /// Copies the file/folder specified in the source path to the destination path
        /// </summary>
        /// <param name="srcPath">Source path of the file/folder to copy</param>
        /// <param name="dstPath">Destination path to which the source file/folder has to be copied</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ExecuteFileFolderCopy(string srcPath, string dstPath)
        {
            string fExt = string.Empty;
            // This must run before the existence checks, because it strips the trailing wildcard
            // segment from srcPath and leaves the folder to search.
            bool bWildcard = ProcessWildcardCheck(ref srcPath, ref fExt);
            bool bDirectory = false;
            // FindExePath is given a 1000 ms limit to resolve the path before the file existence
            // check runs.
            bool bFile = IOHelper.FileExistsAsync(IOHelper.FindExePath(srcPath, 1000), AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            // Content-only copy needs a plain folder as its source; a file source or a wildcard
            // pattern is rejected.
            if ((bFile | bWildcard) && CurrentAction.ActionType == VUEMFileSystemOperationTypes.CopyFolderContentOnly)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor003, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
                }
                return false;
            }
            if (!bFile)
            {
                bDirectory = IOHelper.DirectoryExistsAsync(srcPath, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            }
            // Folder paths are given a trailing separator, because later code appends names
            // straight onto dstPath and trims the last character from srcPath.
            if (bDirectory)
            {
                EnsureDirectoryPathIntegrity(ref srcPath);
                EnsureDirectoryPathIntegrity(ref dstPath);
            }
            if (!bFile && !bDirectory)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor002, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
                }
                return false;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor004, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
            }
            // The parent of dstPath is created first. For a folder dstPath ending in a separator,
            // GetDirectoryName returns dstPath itself without that separator.
            if (!EnsureDestinationDirectoryExistence(Path.GetDirectoryName(dstPath)))
            {
                return false;
            }
            if (bFile)
            {
                // process files copy
                return ProcessFileCopy(srcPath, dstPath);
            }
            else
            {
                // A wildcard source always arrives here, because the stripped folder path is never
                // found as a file.
                if (!bWildcard)
                {
                    // process directory copy
                    return ProcessDirectoryCopy(srcPath, dstPath);
                }
                else
                {
                    // process directory files with extension
                    return ProcessWildcardFilesCopy(srcPath, fExt, dstPath);
                }
            }
        }

        /// <summary>
        /// Removes the file/folder specified in the source path if exists
        /// </summary>
        /// <param name="srcPath">Source path of the file/folder to remove from the File system</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool RemoveFileFolderIfAny(string srcPath)
        {
            string fExt = string.Empty;
            // The same wildcard stripping used by copy applies here, so "folder\*.ext" deletes
            // only the matching files.
            bool bWildcard = ProcessWildcardCheck(ref srcPath, ref fExt);
            bool bDirectory = false;
            bool bFile = IOHelper.FileExistsAsync(IOHelper.FindExePath(srcPath, 1000), AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            // Removing only the files inside a folder requires a plain folder source; a single
            // file or a wildcard is refused.
            if ((bFile | bWildcard) && CurrentAction.ActionType == VUEMFileSystemOperationTypes.RemoveFilesInFolderOnly)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor003, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
                }
                return false;
            }
            if (!bFile)
            {
                bDirectory = IOHelper.DirectoryExistsAsync(srcPath, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            }
            if (bDirectory)
            {
                EnsureDirectoryPathIntegrity(ref srcPath);
            }
            if (!bFile && !bDirectory)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor002, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
                }
                return false;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor004, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
            }
            if (bFile)
            {
                // process file deletion
                return ProcessFileDeletion(srcPath);
            }
            else
            {
                if (!bWildcard)
                {
                    // process directory deletion
                    if (CurrentAction.ActionType != VUEMFileSystemOperationTypes.RemoveFilesInFolderOnly)
                    {
                        return ProcessDirectoryDeletion(srcPath);
                    }
                    else
                    {
                        // process files deletion within the target directory
                        return ProcessDirectoryContentDeletion(srcPath);
                    }
                }
                else
                {
                    // process directory files with extension
                    return ProcessWildcardFilesDeletion(srcPath, fExt);
                }
            }
        }

        /// <summary>
        /// Move the file/folder specified in the source path to the destination path
        /// </summary>
        /// <param name="srcPath">Source path of the file/folder to move</param>
        /// <param name="dstPath">Destination path to which the source file/folder has to be moved</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ExecuteFileFolderMove(string srcPath, string dstPath)
        {
            // Move has no wildcard handling, so a path with "*" will simply fail the existence
            // checks.
            bool bDirectory = false;
            bool bFile = IOHelper.FileExistsAsync(IOHelper.FindExePath(srcPath, 1000), AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            if (bFile && CurrentAction.ActionType == VUEMFileSystemOperationTypes.ReplaceFolderContentOnly)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor005, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
                }
                return false;
            }
            if (!bFile)
            {
                bDirectory = IOHelper.DirectoryExistsAsync(srcPath, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            }
            if (bDirectory)
            {
                EnsureDirectoryPathIntegrity(ref srcPath);
                EnsureDirectoryPathIntegrity(ref dstPath);
            }
            if (!bFile && !bDirectory)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor002, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
                }
                return false;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor004, CurrentAction.Name, CurrentAction.IdFileSystemOp, srcPath));
            }
            if (!bFile)
            {
                //process directory move
                if (CurrentAction.ActionType != VUEMFileSystemOperationTypes.ReplaceFolderContentOnly)
                {
                    return ProcessDirectoryMove(srcPath, dstPath);
                }
                else
                {
                    //process directory content move
                    return ProcessDirectoryContentMove(srcPath, dstPath);
                }
            }
            else
            {
                //process file move
                return ProcessFileMove(srcPath, dstPath);
            }
        }

        /// <summary>
        /// Process the source file copying to the destination path
        /// </summary>
        /// <param name="srcPath">Source file path</param>
        /// <param name="dstPath">Destination file path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessFileCopy(string srcPath, string dstPath)
        {
            bool result = true;
            string fileName = Path.GetFileName(srcPath);
            // When dstPath ends in a separator it names a folder, so the source file name is
            // appended. For example, "D:\Out\" plus "a.txt" gives "D:\Out\a.txt".
            if (String.IsNullOrEmpty(Path.GetFileName(dstPath)))
            {
                dstPath += fileName;
            }
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor006, CurrentAction.Name, CurrentAction.IdFileSystemOp, fileName));
                }
                // With overwrite off, File.Copy throws if the target already exists; that is
                // logged and returned as false.
                File.Copy(srcPath, dstPath, MiscUtils.IntToBool(CurrentAction.TargetOverwrite));
            }
            catch (Exception ex)
            {
                result = false;
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Process the source file deletion
        /// </summary>
        /// <param name="srcPath">Source file path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessFileDeletion(string srcPath)
        {
            bool result = true;
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor007, CurrentAction.Name, CurrentAction.IdFileSystemOp, Path.GetFileName(srcPath)));
                }
                File.Delete(srcPath);
            }
            catch (Exception ex)
            {
                result = false;
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Process the source file to destination file move
        /// </summary>
        /// <param name="srcPath">Source file path</param>
        /// <param name="dstPath">Destination file path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessFileMove(string srcPath, string dstPath)
        {
            bool result = true;
            try
            {
                // delete the destination file in case of overwrite
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor008, CurrentAction.Name, CurrentAction.IdFileSystemOp, Path.GetFileName(srcPath)));
                }
                // File.Move never overwrites, so an existing target is deleted first when
                // overwrite is on. With overwrite off, the move throws.
                if (IOHelper.FileExistsAsync(dstPath, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue) && MiscUtils.IntToBool(CurrentAction.TargetOverwrite))
                {
                    File.Delete(dstPath);
                }
                File.Move(srcPath, dstPath);
            }
            catch (Exception ex)
            {
                result = false;
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Process the source directory copying to the destination path
        /// </summary>
        /// <param name="srcPath">Source directory path</param>
        /// <param name="dstPath">Destination directory path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessDirectoryCopy(string srcPath, string dstPath)
        {
            bool result = true;
            try
            {
                // srcPath ends in a separator, so the last character is dropped before splitting.
                // For example, "C:\A\B\" gives the name "B".
                string[] dir = MiscUtils.Left(srcPath, srcPath.Length - 1).Split('\\');
                string dirName = dir[dir.Length - 1];
                // For a full-folder copy the source folder name goes under dstPath, so "C:\A\B\"
                // copied to "D:\X\" lands in "D:\X\B". Content-only copy writes into dstPath
                // itself.
                var tgPath = CurrentAction.ActionType == VUEMFileSystemOperationTypes.CopyFolderContentOnly ? dstPath : dstPath + dirName;
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor009, CurrentAction.Name, CurrentAction.IdFileSystemOp, dirName));
                }
                if (!IOHelper.CopyDirectory(srcPath, tgPath, MiscUtils.IntToBool(CurrentAction.TargetOverwrite)))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor010, CurrentAction.Name, CurrentAction.IdFileSystemOp, dirName));
                    result = false;
                }
            }
            catch (Exception ex)
            {
                result = false;
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Process the source directory deletion
        /// </summary>
        /// <param name="srcPath">Source directory path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessDirectoryDeletion(string srcPath)
        {
            bool result = true;
            try
            {
                // The same trailing-separator trim as in copy; the name is used only for log
                // messages.
                string[] dir = MiscUtils.Left(srcPath, srcPath.Length - 1).Split('\\');
                string dirName = dir[dir.Length - 1];
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor011, CurrentAction.Name, CurrentAction.IdFileSystemOp, dirName));
                }
                if (!IOHelper.DeleteFolder(srcPath, false))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor012, CurrentAction.Name, CurrentAction.IdFileSystemOp, dirName));
                    result = false;
                }
            }
            catch (Exception ex)
            {
                result = false;
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Process the source directory content deletion
        /// </summary>
        /// <param name="srcPath">Source directory path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessDirectoryContentDeletion(string srcPath)
        {
            bool result = true;
            try
            {
                // The same name extraction as above, used only for logging.
                string[] dir = MiscUtils.Left(srcPath, srcPath.Length - 1).Split('\\');
                string dirName = dir[dir.Length - 1];
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor013, CurrentAction.Name, CurrentAction.IdFileSystemOp, dirName));
                }
                if (!IOHelper.DeleteFolderContent(srcPath))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor014, CurrentAction.Name, CurrentAction.IdFileSystemOp, dirName));
                    result = false;
                }
            }
            catch (Exception ex)
            {
                result = false;
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Process the source directory to destination directory move
        /// </summary>
        /// <param name="srcPath">Source directory path</param>
        /// <param name="dstPath">Destination directory path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessDirectoryMove(string srcPath, string dstPath)
        {
            bool result = true;
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor015, CurrentAction.Name, CurrentAction.IdFileSystemOp, Path.GetDirectoryName(srcPath)));
                }
                // Directory.Move fails when the target exists, so with overwrite on the whole
                // target tree is deleted first.
                if (IOHelper.DirectoryExistsAsync(dstPath, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue) && MiscUtils.IntToBool(CurrentAction.TargetOverwrite))
                {
                    Directory.Delete(dstPath, true);
                }
                // Directory.Move works only within a single volume; moving across volumes throws
                // and ends up returning false.
                Directory.Move(srcPath, dstPath);
            }
            catch (Exception ex)
            {
                result = false;
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Process the source directory content move to destination directory
        /// </summary>
        /// <param name="srcPath">Source directory path</param>
        /// <param name="dstPath">Destination directory path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessDirectoryContentMove(string srcPath, string dstPath)
        {
            bool result = true;
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor016, CurrentAction.Name, CurrentAction.IdFileSystemOp, Path.GetDirectoryName(srcPath)));
                }
                if (!IOHelper.MoveDirectoryContent(srcPath, dstPath, MiscUtils.IntToBool(CurrentAction.TargetOverwrite)))
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                result = false;
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Process the source directory wildcarded files copying to the destination path
        /// </summary>
        /// <param name="srcPath">Source directory path</param>
        /// <param name="fExt">Extension</param>
        /// <param name="dstPath">Destination directory path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessWildcardFilesCopy(string srcPath, string fExt, string dstPath)
        {
            bool result = true;
            // The resource prefix is put in front of the extension to form the search pattern.
            // GetFiles matches only the top level, not subfolders.
            string[] files = Directory.GetFiles(srcPath, Resources.Strings.VuemFilesystemOperationExecutor017 + fExt);
            foreach (var file in files)
            {
                try
                {
                    // dstPath already ends in a separator here, so the file name is joined on
                    // directly. An existing target is skipped, not failed, when overwrite is off.
                    if (IOHelper.FileExistsAsync(IOHelper.FindExePath(dstPath + Path.GetFileName(file), 1000), AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue) && !MiscUtils.IntToBool(CurrentAction.TargetOverwrite))
                    {
                        if (AgentSettings.AgentLogs.AgentDebugMode)
                        {
                            Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor018, CurrentAction.Name, CurrentAction.IdFileSystemOp, dstPath, Path.GetFileName(file)));
                        }
                        continue;
                    }
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor019, CurrentAction.Name, CurrentAction.IdFileSystemOp, file));
                    }
                    File.Copy(file, dstPath + Path.GetFileName(file), MiscUtils.IntToBool(CurrentAction.TargetOverwrite));
                }
                catch (Exception ex)
                {
                    result = false;
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Process the directory wildcarded files deletion
        /// </summary>
        /// <param name="srcPath">Directory path</param>
        /// <param name="fExt">Extension</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool ProcessWildcardFilesDeletion(string srcPath, string fExt)
        {
            bool result = true;
            // Same search pattern as the wildcard copy: top-level files only.
            string[] files = Directory.GetFiles(srcPath, Resources.Strings.VuemFilesystemOperationExecutor017 + fExt);
            foreach (var file in files)
            {
                try
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor020, CurrentAction.Name, CurrentAction.IdFileSystemOp, file));
                    }
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    result = false;
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Check and create if necessary the target directory
        /// </summary>
        /// <param name="dstPath">Destination path to check</param>
        /// <returns>Returns True if successfully created or exists, False otherwise</returns>
        protected bool EnsureDestinationDirectoryExistence(string dstPath)
        {
            // This is also the handler for EnsureFolderExists, where it receives the source path
            // as the folder to create.
            if (!IOHelper.DirectoryExistsAsync(dstPath, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
            {
                //log situation and create target dir
                if (!CreateTargetDirectory(dstPath))
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor021, CurrentAction.Name, CurrentAction.IdFileSystemOp, dstPath));
                    }
                    return false;
                }
            }
            else
            {
                //log existence
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor022, CurrentAction.Name, CurrentAction.IdFileSystemOp, dstPath));
                }
            }
            return true;
        }

        /// <summary>
        /// Create the specified directory within the destionation path
        /// </summary>
        /// <param name="dstPath">Destination path</param>
        /// <returns>Returns True on success, False otherwise</returns>
        protected bool CreateTargetDirectory(string dstPath)
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor023, CurrentAction.Name, CurrentAction.IdFileSystemOp, dstPath));
                }
                // CreateDirectory also creates any missing parent folders, and it does nothing if
                // the folder already exists.
                Directory.CreateDirectory(dstPath);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ensure the integrity of directory paths in input
        /// </summary>
        /// <param name="srcPath">Directory path</param>
        protected void EnsureDirectoryPathIntegrity(ref string srcPath)
        {
            // The value is appended only when the last character differs from it, so applying this
            // twice leaves the path unchanged.
            if (MiscUtils.Right(srcPath, 1) != Resources.Strings.VuemFilesystemOperationExecutor024)
            {
                srcPath += Resources.Strings.VuemFilesystemOperationExecutor024;
            }
        }

        /// <summary>
        /// Process and check if the asterisk is specified within the input
        /// </summary>
        /// <param name="srcPath">Input path</param>
        /// <param name="fExt">Wildcard extension</param>
        /// <returns>Returns True if wildcard format detected, False otherwise</returns>
        protected bool ProcessWildcardCheck(ref string srcPath, ref string fExt)
        {
            Match m = Regex.Match(srcPath, Resources.Strings.VuemFilesystemOperationExecutor025);
            bool bWildcard = m.Success;
            if (bWildcard)
            {
                // Group 1 of the resource pattern is taken as the extension text that follows the
                // wildcard.
                fExt = m.Groups[1].Value;
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemFilesystemOperationExecutor026, CurrentAction.Name, CurrentAction.IdFileSystemOp, fExt));
                }
                // This removes the extension plus two more characters from the end. For example,
                // "C:\Dir\*.log" with extension "log" becomes "C:\Dir\" once "*." and "log" are
                // dropped.
                string newSrcPath = MiscUtils.Left(srcPath, srcPath.Length - (fExt.Length + 2));
                srcPath = newSrcPath;
            }
            return bWildcard;
        }
        #endregion
    }
}
