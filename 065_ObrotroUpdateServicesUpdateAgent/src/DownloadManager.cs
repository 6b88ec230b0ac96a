/*
 * Downloads a file into a per-component folder under ProgramData and limits access to that folder.
 * DownloadFile builds the destination through CreateDestinationFolder, which creates the folder
 * and reapplies its access rules on each call through RestrictAccess. It then deletes any earlier
 * copy and fetches the URL with the process's default credentials. Failures are logged with the
 * URL's query string removed and rethrown to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Obrotro.UpdateServices.UpdateAgent
{
    internal static class DownloadManager
    {
        public static string BaseDownloadPath {
            // Example: with ProgramData at C:\ProgramData this yields
            // C:\ProgramData\Obrotro\UpgradeServices\Downloads.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotro", "UpgradeServices", "Downloads"); }
        }

        /// <summary>
        /// destFolder may be a relative path with several levels, since CreateDirectory makes each
        /// missing one; the return value is the full local file path.
        /// </summary>
        public static string DownloadFile(string source, string destFolder, string fileName)
        {
            string destFile = string.Empty;
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    destFile = Path.Combine(CreateDestinationFolder(destFolder), fileName);

                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }                    
                    webClient.UseDefaultCredentials = true;                    
                    webClient.DownloadFile(source, destFile);
                }
            }
            catch (Exception ex)
            {
                // throw rethrows the original exception with its stack; the logged source goes
                // through RemoveQuery, so nothing after '?' is written.
                CustomLogger.TraceError(string.Format("Failed to download file, source: {0}, destination: {1}, file: {2}, exception: {3}", RemoveQuery(source), destFolder, fileName, ex));
                throw;
            }
            return destFile;
        }

        private static string RemoveQuery(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;

            int index = url.IndexOf('?');
            return index < 0 ? url : url.Substring(0, index);
        }

        private static string CreateDestinationFolder(string folder)
        {
            var destfolder = Path.Combine(BaseDownloadPath, folder);
            // CreateDirectory returns the existing folder without error when it is already there,
            // so the rules below are reapplied on every download.
            var dirInfo = Directory.CreateDirectory(destfolder);
            if (dirInfo != null)
            {
                RestrictAccess(dirInfo);
            }
            return destfolder;
        }

        private static void RestrictAccess(DirectoryInfo directoryInfo)
        {
            DirectorySecurity security = directoryInfo.GetAccessControl();

            //Add System allow full control
            SecurityIdentifier systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid,null);
            // These rules apply to the folder itself and are inherited by its files and subfolders.
            security.AddAccessRule(new FileSystemAccessRule(systemSid,
                                                            FileSystemRights.FullControl,
                                                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                            PropagationFlags.None,
                                                            AccessControlType.Allow));
            //Add Administrator allow full control
            SecurityIdentifier adminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            security.AddAccessRule(new FileSystemAccessRule(adminSid,
                                                            FileSystemRights.FullControl,
                                                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                            PropagationFlags.None,
                                                            AccessControlType.Allow));

            //SetAccessRuleProtection is used here to prevent inheritance of permissions
            security.SetAccessRuleProtection(true, false);
            directoryInfo.SetAccessControl(security);
        }
    }
}
