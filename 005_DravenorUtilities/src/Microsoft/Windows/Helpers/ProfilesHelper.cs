/*
 * Reads user-profile data from the local machine registry and removes profiles that are not in
 * use. CleanProfiles drives the removal. It takes SIDs from GetProfilesSIDList and checks each one
 * with IsProfileLoaded, which is backed by the hivelist scan in GetLoadedHivesList, and with
 * IsProfileRoaming. It then calls cleanProfileSPFolder, which finds the folder through
 * GetProfilePath, and profileCleanupRegKeys, which uses GetProfileGUID. CleanShadowDirectory
 * separately clears subfolders of a given directory that lack profile marker files. Nearly every
 * method catches its own exceptions and returns "", false or a failure flag instead of throwing.
 * Both cleaners hand back a plain-text report through an out parameter.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    public static class ProfilesHelper
    {
        #region Profiles methods

        /// <summary>
        /// Checks whether the SID appears, ignoring case, among the last path segments returned by
        /// GetLoadedHivesList. Any exception counts as loaded, so CleanProfiles reports that
        /// profile as [IN USE] and leaves it alone instead of deleting it.
        /// </summary>
        public static bool IsProfileLoaded(string ProfileSID)
        {
            bool ProflIsLoaded = false;
            try
            {
                if (GetLoadedHivesList().Contains(ProfileSID, StringComparer.OrdinalIgnoreCase))
                {
                    ProflIsLoaded = true;
                }
            }
            catch (Exception ex)
            {
                ProflIsLoaded = true;
            }
            return ProflIsLoaded;
        }
        
        /// <summary>
        /// Reads ProfileImagePath from the SID's ProfileList key; GetValue expands environment
        /// variables in the stored path by default. A missing key makes OpenSubKey return null, and
        /// a missing value makes GetValue return null. Either one throws on the next call, and the
        /// catch returns "", which cleanProfileSPFolder counts as a failure.
        /// </summary>
        public static string GetProfilePath(string ProfileSID)
        {
            string ProflPath = string.Empty;
            try
            {
                var pKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + ProfileSID;
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(pKey);

                if (!string.IsNullOrEmpty(regKey.GetValue("ProfileImagePath").ToString()))
                {
                    ProflPath = regKey.GetValue("ProfileImagePath").ToString();
                }
                regKey.Close();
            }
            catch (Exception ex)
            {
                ProflPath = string.Empty;
            }
            return ProflPath;
        }

        /// <summary>
        /// Reads the Guid value in the same way and returns "" for a missing key or value.
        /// profileCleanupRegKeys uses the result to find the GUID-named keys it deletes.
        /// </summary>
        public static string GetProfileGUID(string ProfileSID)
        {
            string ProflGUID = string.Empty;
            try
            {
                var pKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + ProfileSID;
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(pKey);

                if (!string.IsNullOrEmpty(regKey.GetValue("Guid").ToString()))
                {
                    ProflGUID = regKey.GetValue("Guid").ToString();
                }
                regKey.Close();
            }
            catch (Exception ex)
            {
                ProflGUID = string.Empty;
            }
            return ProflGUID;
        }
        
        /// <summary>
        /// Treats the profile as roaming when its ProfileLocalPath value exists and is non-empty. A
        /// missing key or value throws inside the try and yields false.
        /// </summary>
        public static bool IsProfileRoaming(string ProfileSID)
        {
            bool ProflIsRoaming = false;
            try
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + ProfileSID))
                {
                    if (!string.IsNullOrEmpty(regKey.GetValue("ProfileLocalPath").ToString()))
                    {
                        ProflIsRoaming = true;
                    }
                    regKey.Close();
                }
            }
            catch (Exception ex)
            {
                ProflIsRoaming = false;
            }
            return ProflIsRoaming;
        }

        public delegate void UtilitiesEventHandler(object sender, Library_Events.UtilitiesEventArgs e);

        /// <summary>
        /// Collects the last path segment of each value name under hivelist. Names equal to
        /// PROFILE, _CLASSES, KEY or CONV are skipped case-insensitively. A name containing
        /// "Classes" anywhere after its first character is also skipped.
        /// </summary>
        public static List<string> GetLoadedHivesList()
        {
            string[] KeysToExclude = "PROFILE|_CLASSES|".Split('|');
            string[] SuffixKeysToExclude = "KEY|CONV".Split('|');
            var SuffixSubKeys = new List<string>();
            try
            {
                using (var VueKeys = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\hivelist"))
                {
                    // With no values the list stays empty, so every IsProfileLoaded check returns
                    // false.
                    if (VueKeys.ValueCount != 0)
                    {
                        foreach (var key in VueKeys.GetValueNames())
                        {
                            bool found = false;
                            foreach (var Exkey in KeysToExclude)
                            {
                                // The last segment is the text after the final backslash, or the
                                // whole name when there is none. For example,
                                // \REGISTRY\USER\S-1-5-18 gives S-1-5-18.
                                if (key.Substring(key.LastIndexOf(@"\") + 1).ToUpper() == Exkey.ToUpper())
                                {
                                    found = true;
                                }
                            }
                            foreach (var SExKey in SuffixKeysToExclude)
                            {
                                if (key.Substring(key.LastIndexOf(@"\") + 1).ToUpper() == SExKey.ToUpper())
                                {
                                    found = true;
                                }
                            }
                            // For example, a value named \REGISTRY\USER\X_Classes contains CLASSES
                            // at a positive index and is dropped, so per-user class hives are not
                            // mistaken for loaded profiles.
                            if ((key.ToUpper().IndexOf("Classes".ToUpper(), 0)) > 0)
                            {
                                found = true;
                            }
                            if (!found)
                            {
                                SuffixSubKeys.Add(key.Substring(key.LastIndexOf(@"\") + 1));
                            }
                        }
                    }
                    VueKeys.Close();
                }
                return SuffixSubKeys;
            }
            catch (Exception ex)
            {
                // On any exception, such as a missing or unreadable hivelist key, the list keeps
                // the names gathered so far and gets one fixed SID-shaped string appended. After a
                // failure the list is therefore never empty.
                SuffixSubKeys.Add(@"S-0-0-00-0000000000-0000000000-000000000-000");
                return SuffixSubKeys;
            }
            
        }

        /// <summary>
        /// Lists the subkey names under ProfileList and skips names equal to PROFILE or _CLASSES,
        /// ignoring case; the duplicate check, by contrast, is case-sensitive. On failure the same
        /// fixed string as in GetLoadedHivesList is appended, and CleanProfiles then iterates it
        /// like any other entry.
        /// </summary>
        public static List<string> GetProfilesSIDList()
        {
            string[] KeysToExclude = "PROFILE|_CLASSES|".Split('|');
            var SubKeys = new List<string>();
            try
            {
                using (var ProfileKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList"))
                {
                    // A SubKeyCount of zero skips enumeration and returns an empty list. A missing
                    // ProfileList key makes ProfileKeys null and lands in the catch.
                    if (ProfileKeys.SubKeyCount != 0)
                    {
                        foreach (var key in ProfileKeys.GetSubKeyNames())
                        {
                            var iskeyFound = false;
                            foreach (var Exkey in KeysToExclude)
                            {
                                if (key.ToUpper() == Exkey.ToUpper())
                                {
                                    iskeyFound = true;
                                }
                            }
                            if (!iskeyFound)
                            {
                                if (!SubKeys.Contains(key))
                                {
                                    SubKeys.Add(key);
                                }
                            }
                        }

                    }
                    ProfileKeys.Close();
                }
                return SubKeys;
            }
            catch (Exception ex)
            {
                SubKeys.Add(@"S-0-0-00-0000000000-0000000000-000000000-000");
                return SubKeys;
            }
            
        }
        
        /// <summary>
        /// The next four getters read HKLM values. Registry.GetValue returns null
        /// for a missing value, so ToString throws, and the catch returns an empty string.
        /// </summary>
        public static string GetAllUsersFolder()
        {
            try
            {
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion", "CommonDocuments", null).ToString();
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        public static string GetPublicUsersFolder()
        {
            try
            {
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", "Public", null).ToString();
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }
        
        public static string GetProgramDataUsersFolder()
        {
            try
            {
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion", "CommonApplicationData", null).ToString();
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Pre-Vista systems store the default profile under "DefaultUserProfile" and later ones under
        /// "Default".
        /// </summary>
        public static string GetDefaultUserFolder()
        {
            try
            {
                string DefaultProfilePath = string.Empty;
                if (!Utilities.Utils.VersionInfo.IsWindowsVistaOrGreater())
                {
                    DefaultProfilePath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", "DefaultUserProfile", null).ToString();
                }
                else
                {
                    DefaultProfilePath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", "Default", null).ToString();
                }

                return DefaultProfilePath;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }
        
        public static string GetProflDirectory()
        {
            try
            {
                // Same pattern for the ProfilesDirectory value: "" when the value is missing or
                // unreadable.
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", "ProfilesDirectory", null).ToString();
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }


        #endregion
        #region Clean Profiles

        #region Full Profiles clean

        /// <summary>
        /// Walks every SID from GetProfilesSIDList. For each one that is neither loaded nor listed
        /// in ExcludedSIDs, it deletes the profile's folder and registry entries, but only when
        /// CleanLocal is true or the profile is roaming. cleanReport gets a header and one line per
        /// SID: the quoted account name followed by [IN USE], [ USER ], [ SKIP ], [PASSED] or
        /// [FAILED]. The method returns true only if no profile failed and no exception was caught;
        /// skipped, excluded and loaded profiles do not make it false.
        /// </summary>
        public static bool CleanProfiles(bool CleanLocal, out string cleanReport, List<string> ExcludedSIDs = null)
        {
            string profilesreport;
            var cleanSuccess = true;
            profilesreport = string.Empty;
            profilesreport += string.Format(@"* FSLogix Profiles Removal Report:{0}", Environment.NewLine);
            try
            {
                var subKeys = GetProfilesSIDList();
                // resolvedAccounts is read by the same index as subKeys, so it must hold one entry
                // per SID in the same order. A shorter list throws outside the inner try, which
                // ends the loop through the outer catch and returns false.
                var resolvedAccounts = Dravenor.Utilities.Common.UserSidHelper.GetNtAccountsFromStringSids(subKeys);
                for (var i = 0; i <= subKeys.Count - 1; i++)
                {
                    var subKey = subKeys[i];
                    var resolvedSubKey = resolvedAccounts[i];
                    try
                    {
                        var isExcluded = false;
                        // ExcludedSIDs is optional; null means no exclusions, and matching ignores
                        // case.
                        if ((ExcludedSIDs != null) && (ExcludedSIDs.Contains(subKey, StringComparer.OrdinalIgnoreCase)))
                        {
                            isExcluded = true;
                        }

                        // A resolved name equal to the SID itself is taken to mean that resolution
                        // failed, and the report shows a fixed message instead.
                        var resolvedaccount = (!subKey.Equals(resolvedSubKey, StringComparison.OrdinalIgnoreCase)) ? resolvedSubKey : "Cannot Resolve! Possibly a member of another domain";

                        profilesreport += string.Format(@"{0}{1}{0}", '"', resolvedaccount);

                        // The order of the checks decides the status: loaded beats excluded, and
                        // excluded beats the local/roaming test. For example, an excluded SID
                        // whose hive is loaded is reported as [IN USE], not [ USER ].
                        if (!(IsProfileLoaded(subKey)))
                        {
                            if (!isExcluded)
                            {
                                if ((CleanLocal || IsProfileRoaming(subKey)))
                                {
                                    // Both steps run even if the folder delete fails, so registry
                                    // cleanup still happens. A failure in either step gives
                                    // [FAILED] and makes the whole run return false.
                                    var cleanProfileSuccess = true;
                                    if (!(cleanProfileSPFolder(subKey)))
                                    {
                                        cleanProfileSuccess = false;
                                    }
                                    if (!(profileCleanupRegKeys(subKey)))
                                    {
                                        cleanProfileSuccess = false;
                                    }
                                    if (cleanProfileSuccess)
                                    {
                                        profilesreport += @"................................[PASSED]" + Environment.NewLine;
                                    }
                                    else
                                    {
                                        cleanSuccess = false;
                                        profilesreport += @"................................[FAILED]" + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    profilesreport += @"................................[ SKIP ]" + Environment.NewLine;
                                }
                            }
                            else
                            {
                                profilesreport += @"................................[ USER ]" + Environment.NewLine;
                            }
                        }
                        else
                        {
                            profilesreport += @"................................[IN USE]" + Environment.NewLine;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception after the name was written leaves that report line without
                        // a status and marks the whole run as failed, but the loop continues with
                        // the next SID.
                        cleanSuccess = false;
                    }
                }
            }
            catch (Exception ex)
            {
                cleanSuccess = false;
            }
            cleanReport = profilesreport;
            return cleanSuccess;
        }

        /// <summary>
        /// Deletes the profile folder recursively. If the first delete throws, it resets rights and
        /// read-only attributes through IOHelper and tries once more, adding one failure for each
        /// step that throws. An empty profile path counts as a failure, while a folder that does
        /// not exist counts as success. Returns true only when there are zero failures.
        /// </summary>
        static bool cleanProfileSPFolder(string subKey)
        {
            int cleanfailures = 0;
            try
            {
                if (!string.IsNullOrEmpty(ProfilesHelper.GetProfilePath(subKey)))
                {
                    DirectoryInfo dlinfo = new DirectoryInfo(ProfilesHelper.GetProfilePath(subKey));
                    if (dlinfo.Exists)
                    {
                        try
                        {
                            System.IO.Directory.Delete(dlinfo.FullName, true);
                        }
                        catch (Exception ex)
                        {
                            if (dlinfo.Exists)
                            {
                                try
                                {
                                    IOHelper.SetFolderAndFilesRights(dlinfo.FullName);
                                    IOHelper.RemoveReadOnlyAttributes(dlinfo.FullName);
                                }
                                catch (Exception exAcl)
                                {
                                    cleanfailures += 1;
                                }
                                try
                                {
                                    System.IO.Directory.Delete(dlinfo.FullName, true);
                                }
                                catch (Exception exFinal)
                                {
                                    cleanfailures += 1;
                                }
                            }
                            else
                            {
                                cleanfailures += 1;
                            }
                        }
                    }
                }
                else
                {
                    cleanfailures += 1;
                }
            }
            catch (Exception ex)
            {
                cleanfailures += 1;
            }
            if (cleanfailures == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the SID-named subkeys under ProfileList, AppReadiness, Uninstall and
        /// ProfileGuid, then the GUID-named subkeys under GroupPolicy\State and the UserProfile
        /// policy key. Each location has its own try, so one failure, such as no write access or a
        /// missing parent key, sets the result to false without stopping the rest. An empty subKey
        /// skips everything and returns true.
        /// </summary>
        static bool profileCleanupRegKeys(string subKey)
        {
            bool cleanSuccess = true;
            try
            {
                string profileGUID = string.Empty;
                if (!string.IsNullOrEmpty(subKey))
                {
                    // The GUID must be read before the ProfileList subkey for this SID is deleted
                    // below, since that subkey holds the Guid value. An empty GUID later skips the
                    // two GUID-keyed deletions.
                    profileGUID = ProfilesHelper.GetProfileGUID(subKey);

                    try
                    {
                        RegistryKey cleanKey1 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", true);
                        // The && short-circuits, so the child is opened only when the parent has
                        // subkeys, and an absent child is not an error. A missing parent makes
                        // cleanKey1 null, which throws into the catch.
                        if (((cleanKey1.SubKeyCount != 0))
                                    && (cleanKey1.OpenSubKey(subKey, false) != null))
                        {
                            cleanKey1.DeleteSubKeyTree(subKey);
                        }
                        cleanKey1.Close();
                    }
                    catch (Exception ex)
                    {
                        cleanSuccess = false;
                    }

                    try
                    {
                        RegistryKey cleanKey2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppReadiness", true);
                        if (((cleanKey2.SubKeyCount != 0))
                                    && (cleanKey2.OpenSubKey(subKey, false) != null))
                        {
                            cleanKey2.DeleteSubKeyTree(subKey);
                        }
                        cleanKey2.Close();
                    }
                    catch (Exception ex)
                    {
                        cleanSuccess = false;
                    }


                    try
                    {
                        RegistryKey cleanKey3 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true);
                        if (((cleanKey3.SubKeyCount != 0))
                                    && (cleanKey3.OpenSubKey(subKey, false) != null))
                        {
                            cleanKey3.DeleteSubKeyTree(subKey);
                        }
                        cleanKey3.Close();
                    }
                    catch (Exception ex)
                    {
                        cleanSuccess = false;
                    }
                    try
                    {
                        RegistryKey cleanKey4 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileGuid", true);
                        if (((cleanKey4.SubKeyCount != 0))
                                    && (cleanKey4.OpenSubKey(subKey, false) != null))
                        {
                            cleanKey4.DeleteSubKeyTree(subKey);
                        }
                        cleanKey4.Close();
                    }
                    catch (Exception ex)
                    {
                        cleanSuccess = false;
                    }
                    
                }

                if (!string.IsNullOrEmpty(profileGUID))
                {
                    try
                    {
                        RegistryKey cleanKey5 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\GroupPolicy\State", true);
                        if (((cleanKey5.SubKeyCount != 0))
                                    && (cleanKey5.OpenSubKey(profileGUID, false) != null))
                        {
                            cleanKey5.DeleteSubKeyTree(profileGUID);
                        }
                        cleanKey5.Close();
                    }
                    catch (Exception ex)
                    {
                        cleanSuccess = false;
                    }
                    try
                    {
                        RegistryKey cleanKey6 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Windows\System\UserProfile", true);
                        if (((cleanKey6.SubKeyCount != 0))
                                    && (cleanKey6.OpenSubKey(profileGUID, false) != null))
                        {
                            cleanKey6.DeleteSubKeyTree(profileGUID);
                        }
                        cleanKey6.Close();
                    }
                    catch (Exception ex)
                    {
                        cleanSuccess = false;
                    }

                }
            }
            catch (Exception ex)
            {
               cleanSuccess = false;
            }
            return cleanSuccess;
        }

        #endregion

        #region Shadow profiles clean

        /// <summary>
        /// Scans each immediate subfolder of ProflDir and deletes it when it holds neither
        /// .profile.mem nor .registry.HDE and is not a default, public, all-users or service
        /// folder. Folders that hold marker files or are protected are reported but not deleted. A
        /// missing ProflDir throws from GetDirectories, so the method returns false with only the
        /// header in the report.
        /// </summary>
        public static bool CleanShadowDirectory(string ProflDir, out string cleanReport)
        {
            bool cleanSuccess = true;
            bool hasVaildFiles = true;
            string profilesreport;
            var cleanDirSuccess = false;
            var folderSuccess = true;
            profilesreport = string.Empty;
            bool CanDelete = false;
            try
            {
                DirectoryInfo diTemp = new DirectoryInfo(ProflDir);
                profilesreport = string.Format(@"* FSLogix Shadow Profiles Removal Report:{0}", Environment.NewLine);
                foreach (DirectoryInfo sp in diTemp.GetDirectories())
                {
                    profilesreport += string.Format(@"{0}{1}{0}", '"', sp.FullName.Substring(sp.FullName.LastIndexOf(@"\") + 1));

                    try
                    {
                        // The per-folder flags are declared outside the loop, so they must be
                        // reset here. Without the reset, one protected folder would leave
                        // CanDelete false for every folder after it.
                        CanDelete = true;
                        cleanDirSuccess = false;
                        folderSuccess = true;
                        // Either marker file is enough to treat the folder as holding live profile
                        // data and keep it.
                        if ((!System.IO.File.Exists(string.Format(@"{0}\{1}", sp.FullName, ".profile.mem"))) && (!System.IO.File.Exists(string.Format(@"{0}\{1}", sp.FullName, ".registry.HDE"))))
                        {
                            hasVaildFiles = false;
                        }
                        else
                        {
                            hasVaildFiles = true;
                        }
                        // Before Vista, the AllUsersProfile and DefaultUserProfile values are
                        // compared with the folder name. On later systems, the Default and Public
                        // values are compared with the full path, and any path containing
                        // for-service or default-service is protected. Both sides are lower-cased
                        // before comparing.
                        if (!Dravenor.Utilities.Utils.VersionInfo.IsWindowsVistaOrGreater())
                        {
                            if (sp.Name.ToLower() == Convert.ToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", "AllUsersProfile", string.Empty)).ToLower())
                            {
                                CanDelete = false;
                            }
                            if (sp.Name.ToLower() == ProfilesHelper.GetDefaultUserFolder().ToLower())
                            {
                                CanDelete = false;
                            }

                        }
                        else
                        {
                            if (sp.FullName.ToLower() == ProfilesHelper.GetDefaultUserFolder().ToLower())
                            {
                                CanDelete = false;
                            }
                            if (sp.FullName.ToLower() == ProfilesHelper.GetPublicUsersFolder().ToLower())
                            {
                                CanDelete = false;
                            }
                            if (sp.FullName.ToLower().Contains(@"for-service".ToLower()))
                            {
                                CanDelete = false;
                            }
                            if (sp.FullName.ToLower().Contains(@"default-service".ToLower()))
                            {
                                CanDelete = false;
                            }
                        }
                        // Rights and read-only attributes are reset first so the delete can reach
                        // protected files. A reset failure marks the folder as failed, but the
                        // delete is still attempted.
                        if ((!hasVaildFiles && CanDelete))
                        {
                            try
                            {
                                IOHelper.SetFolderAndFilesRights(sp.FullName);
                                IOHelper.RemoveReadOnlyAttributes(sp.FullName);
                            }
                            catch (Exception ex)
                            {
                                cleanSuccess = false;
                                folderSuccess = false;
                            }
                            // A delete that throws goes to the outer catch, and the folder is then
                            // reported as [FAILED].
                            System.IO.Directory.Delete(sp.FullName, true);
                        }
                        else
                        {
                            cleanDirSuccess = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        cleanSuccess = false;
                        folderSuccess = false;
                    }
                    finally
                    {
                        // Worked cases: a deletable folder without marker files is [PASSED] only
                        // if both the reset and the delete succeeded. If either throws,
                        // folderSuccess is false and cleanDirSuccess is still false, so it is
                        // [FAILED]. A folder kept for its marker files is [IN USE], and a
                        // protected folder is [OSDIR USER OR CONTROL].
                        if ((folderSuccess && !hasVaildFiles && CanDelete))
                        {
                            profilesreport += @"................................[PASSED]" + Environment.NewLine;
                        }
                        else
                        {
                            if (cleanDirSuccess)
                            {
                                if (hasVaildFiles && CanDelete)
                                {
                                    profilesreport += @"................................[IN USE]" + Environment.NewLine;
                                }
                                else if (!CanDelete)
                                {
                                    profilesreport += @"................[OSDIR USER OR CONTROL]" + Environment.NewLine;
                                }
                                else
                                {
                                    profilesreport += @"................................[ SKIP ]" + Environment.NewLine;
                                }
                            }
                            else
                            {
                                profilesreport += @"................................[FAILED]" + Environment.NewLine;
                            }
                        }
                    }
                }
                // The trailer is appended whenever the report text so far does not contain the
                // word Nothing.
                if ((!profilesreport.Contains(@"Nothing")))
                {
                    profilesreport += @"* Nothing found to remove!" + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                cleanSuccess = false;
            }
            cleanReport = profilesreport;
            return cleanSuccess;
        }

        #endregion

        #endregion

    }
}
