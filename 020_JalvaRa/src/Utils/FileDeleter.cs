/*
 * Deletes files and directories, either permanently or to the recycle bin, optionally granting
 * full-control permissions first. DeleteFilePermanently and DeleteFilePermanentlyRecursiveMethod
 * both go through DeleteFile, asking for permanent deletion and full permissions. On Windows,
 * DeleteFile runs a shell file operation and briefly retries it on sharing or lock violations.
 * Under Mono it calls a native delete instead. Failures are logged through the function trace and
 * returned as false rather than thrown; the recursive method only logs them.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.IO;
using JalvaRa.Interop.Windows;
using JalvaRa.Diagnostics;
using System.Reflection;
using JalvaRa.SyncEngine;
using JalvaRa.FileSystem;
using System.Threading;
namespace JalvaRa.Utils
{
    public static class FileDeleter
    {
        /// <summary>
        /// Extra attempts allowed after the first, so a locked file is tried at most three times.
        /// </summary>
        const int MAX_LOCKFILE_RETRY = 2;
        /// <summary>
        /// Win32 sharing- and lock-violation codes; only these return values from SHFileOperation
        /// lead to a retry.
        /// </summary>
        const int ERROR_SHARING_VIOLATION = 32;
        const int ERROR_LOCK_VIOLATION = 33;

        const uint FO_DELETE = 0x0003;
        const ushort FOF_SILENT = 0x0004;
        const ushort FOF_NOCONFIRMATION = 0x0010;
        const ushort FOF_ALLOWUNDO = 0x0040;
        const ushort FOF_FILESONLY = 0x0080;
        const ushort FOF_NOERRORUI = 0x0400;
        const ushort FOF_WANTNUKEWARNING = 0x4000;

        /// <summary>
        /// Used instead of the shell call under Mono; any result other than SfResult.Success counts
        /// as failure.
        /// </summary>
        [DllImport("libSFFileMonitor.I", EntryPoint = "SfFileMonitorDeleteFile")]
        internal extern static SfResult SfFileMonitorDeleteFile([In] string fullFileName);

        /// <summary>
        /// A path that is neither a file nor a directory counts as success, since nothing is left
        /// to delete.
        /// </summary>
        public static bool DeleteFilePermanently(string fullFileName)
        {
            FunctionTrace ftrace = FunctionTrace.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            if (File.Exists(fullFileName) || Directory.Exists(fullFileName))
            {
                ftrace.Log("Root folder exists after remote wipe");
                if (DeleteFile(fullFileName, true, true) == false)
                {
                    ftrace.Error("Unable to delete file {0}", fullFileName);
                    ftrace.Exit();
                    return false;
                }
                else
                {
                    ftrace.Log("Successfully deleted file {0}", fullFileName);
                }
            }
            else
            {
                ftrace.Log("File {0} does not exist", fullFileName);
            }

            ftrace.Exit();
            return true;
        }
        
        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="fullFileName">PathName of the file to delete</param>
        /// <param name="permanentDeletion">True to delete permanently, false to send it to the recycle bin</param>
        /// <param name="fullPermissionRequired">True to grant full control permissions before deleting</param>
        /// <returns>True if successful</returns>
        public static bool DeleteFile(string fullFileName, Boolean permanentDeletion, Boolean fullPermissionRequired)
        {
            FunctionTrace ftrace = FunctionTrace.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            IntPtr bbHandle = IntPtr.Zero;

            // If setting permissions fails, nothing is deleted and false is returned.
            if (fullPermissionRequired)
            {
                if (!PermissionManagerFactory.GetPermissionManager().SetFolderPermissions(Permissions.FullControlPermissions, fullFileName))
                {
                    ftrace.Exit();
                    return false;
                }
            }

            try
            {
                if (CommonUtils.IsMono == false)
                {
                    // pFrom must be a path list ended by a double null, so two null characters are
                    // appended before UTF-16 encoding. The bytes go into unmanaged memory that the
                    // finally block frees.
                    string fileName = fullFileName + "\0\0";
                    byte[] fileBuffer = UnicodeEncoding.Unicode.GetBytes(fileName);
                    bbHandle = Marshal.AllocHGlobal(fileBuffer.Length);

                    Marshal.Copy(fileBuffer, 0, bbHandle, fileBuffer.Length);

                    Shell32.SHFILEOPSTRUCT shFileOpStruct = new Shell32.SHFILEOPSTRUCT();
                    shFileOpStruct.hwnd = IntPtr.Zero;
                    shFileOpStruct.wFunc = FO_DELETE;
                    shFileOpStruct.pFrom = bbHandle;
                    shFileOpStruct.pTo = IntPtr.Zero;
                    // Permanent deletion only suppresses error dialogs. Otherwise undo is allowed,
                    // so the item goes to the recycle bin, with a warning if it cannot. Both modes
                    // add silent, files-only and no-confirmation.
                    shFileOpStruct.fFlags = (permanentDeletion == true) ? FOF_NOERRORUI : (ushort)(FOF_ALLOWUNDO | FOF_WANTNUKEWARNING);
                    shFileOpStruct.fFlags |= (ushort)(FOF_SILENT | FOF_FILESONLY | FOF_NOCONFIRMATION);
                    shFileOpStruct.fAnyOperationsAborted = false;
                    shFileOpStruct.hNameMappings = IntPtr.Zero;
                    shFileOpStruct.lpszProgressTitle = null;

                    int count = 0;
                    while (true)
                    {
                        int returnStatus = Shell32.SHFileOperation(ref shFileOpStruct);

                        if (0 == returnStatus)
                            break;

                        // Example: three sharing violations in a row. After the second, count
                        // reaches 2, so the third is not retried and false is returned. Any other
                        // nonzero code fails at once.
                        if ((returnStatus == ERROR_SHARING_VIOLATION || returnStatus == ERROR_LOCK_VIOLATION) && count < MAX_LOCKFILE_RETRY)
                        {
                            ftrace.Log("SHFileOperation returned {0} for file {1}. Retrying", returnStatus.ToString(), fullFileName);
                            count++;
                            Thread.Sleep(20);
                            continue;
                        }

                        ftrace.Error("SHFileOperation returned {0} for file {1}", returnStatus.ToString(), fullFileName);
                        ftrace.Exit();
                        return false;
                    }
                }
                else
                {
                    // The permanentDeletion flag has no effect on this branch.
                    SfResult result = SfFileMonitorDeleteFile(fullFileName);
                    if (result != SfResult.Success)
                    {
                        ftrace.Error("Error Deleting File {0} on Mac OS. SfResult: {1}", fullFileName, result);
                        ftrace.Exit();
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the interop calls, is logged and turned into
                // false.
                ftrace.Error("When trying to delete file {0} an exception took place: ", fullFileName);
                ftrace.Except(ex);
                ftrace.Exit();
                return false;
            }
            finally
            {
                // Only the Windows branch allocates the buffer; the IntPtr.Zero check covers an
                // exception thrown before allocation.
                if (CommonUtils.IsMono == false)
                {
                    if (IntPtr.Zero != bbHandle)
                    {
                        Marshal.FreeHGlobal(bbHandle);
                    }
                }
            }
            ftrace.Log("File {0} deleted successfully.", fullFileName);
            ftrace.Exit();

            return true;

        }


        /// <summary>
        /// This is a recursive function to delete all of the sub files and subfolders of the argument
        /// </summary>
        public static void DeleteFilePermanentlyRecursiveMethod(string fullFileName)
        {
            FunctionTrace ftrace = FunctionTrace.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            try
            {
                // Each subdirectory's own files are made writable and deleted before recursing
                // into it, and that call deletes the subdirectory last. fullFileName itself is
                // deleted after all its subdirectories. A false result from DeleteFile does not
                // stop the walk.
                string[] fileList = Directory.GetDirectories(fullFileName);
                foreach (string subDirName in fileList)
                {
                    string[] fileList2 = Directory.GetFiles(subDirName);
                    // we have to remove the file attribute otherwise the delete fails if the subdirectory has
                    // read only files.
                    foreach (string fileName in fileList2)
                    {
                        System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Normal);
                        DeleteFile(fileName, true, true);
                    }
                    DeleteFilePermanentlyRecursiveMethod(subDirName);
                }
                DeleteFile(fullFileName, true, true);
            }
            catch (Exception ex)
            {
                // Each recursive call has its own catch, so an exception ends only the level where
                // it happened, and outer levels carry on.
                ftrace.Except(ex);
                ftrace.Error("Error while deleting file/directory {0}", fullFileName);
            }
            ftrace.Exit();
        }

    }
}
