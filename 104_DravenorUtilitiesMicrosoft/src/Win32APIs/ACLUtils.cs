using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs
{
    /// <summary>
    /// Access control helpers for files and folders.
    /// </summary>
    public static class ACLUtils
    {
        /// <summary>
        /// Kinds of securable objects (SE_OBJECT_TYPE); only file system objects are handled.
        /// </summary>
        public enum SE_OBJECT_TYPE
        {
            SE_UNKNOWN_OBJECT_TYPE = 0,
            SE_FILE_OBJECT = 1
        }

        private static readonly SecurityIdentifier AdministratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

        /// <summary>
        /// Gives the local Administrators group full control of a file or folder (inherited by
        /// the folder's children). False when the rights cannot be changed.
        /// </summary>
        public static bool GrantAdministratorsAccess(string path, SE_OBJECT_TYPE objectType)
        {
            if (objectType != SE_OBJECT_TYPE.SE_FILE_OBJECT || string.IsNullOrEmpty(path)) return false;
            try
            {
                if (Directory.Exists(path))
                {
                    var security = Directory.GetAccessControl(path);
                    security.AddAccessRule(new FileSystemAccessRule(AdministratorsSid, FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                    Directory.SetAccessControl(path, security);
                    return true;
                }

                if (File.Exists(path))
                {
                    var security = File.GetAccessControl(path);
                    security.AddAccessRule(new FileSystemAccessRule(AdministratorsSid, FileSystemRights.FullControl, AccessControlType.Allow));
                    File.SetAccessControl(path, security);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Limits an account to Read &amp; Execute and List Folder Contents on a folder and
        /// everything in it: the account's other allow rules there are removed, and the rule is
        /// inherited by the children. False when the rights cannot be changed.
        /// </summary>
        public static bool LimitDirectoryAndChildrenPermission(string path, string accountName)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(accountName) || !Directory.Exists(path)) return false;
            try
            {
                var account = new NTAccount(accountName);
                var security = Directory.GetAccessControl(path);
                security.PurgeAccessRules(account);
                security.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.ReadAndExecute | FileSystemRights.ListDirectory,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(path, security);

                foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    var fileSecurity = File.GetAccessControl(file);
                    fileSecurity.PurgeAccessRules(account);
                    File.SetAccessControl(file, fileSecurity);
                }

                foreach (var folder in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
                {
                    var folderSecurity = Directory.GetAccessControl(folder);
                    folderSecurity.PurgeAccessRules(account);
                    Directory.SetAccessControl(folder, folderSecurity);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
