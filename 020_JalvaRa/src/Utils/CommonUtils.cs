/*
 * Gathers static helpers for the desktop sync client: platform and Windows version checks, a
 * cached registry probe that is combined with a policy setting to decide on-demand mode, drive and
 * file-system lookups for a path, folder icon setup through Desktop.ini, account name splitting, a
 * display name for the machine, and DPAPI-protected string encoding. The icon methods share
 * private helpers. GetTextFileContents reads Desktop.ini, picking the encoding from its byte-order
 * mark, and the text is then edited in memory. WriteHiddenUnicodeFile writes it back as UTF-16
 * with a BOM and hidden system attributes, after which the folder is marked as a system folder.
 * Several lookups catch exceptions, trace them and fall back to a neutral value such as Unknown,
 * an empty string or false.
 */
using System;
using System.Security.Principal;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Data;
using System.Linq;
using System.Windows;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using JalvaRa.Diagnostics;
using JalvaRa.Interop.Windows;
using JalvaRa.MacDefaults;
using JalvaRa.Policies;
using System.Text;
using System.Threading;
using ThreadState = System.Threading.ThreadState;
using System.Security.Cryptography;

namespace JalvaRa.Utils
{
    public class CommonUtils
    {
        /// <summary>
        /// Calls an export of the native ShellLibraryHelper.dll with Unicode strings; the DLL is
        /// found through the normal DLL search, which starts in the application directory.
        /// </summary>
        [DllImport("ShellLibraryHelper.dll", CharSet = CharSet.Unicode, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        extern public static bool CreateShortcut(string pTarget, string pWorkDir, string pDesc, string pIconFile, int iconIndex, string pShortcutLoc);

        /// <summary>
        /// Filled lazily by IsMono; null means the platform has not been checked yet.
        /// </summary>
        private static bool? _isMono;
        
        /// <summary>
        /// Provides a way of determining if the plugin is being run on Mac or Windows. 
        /// NOTE: This is not the best way to determine the OS, but it works until somebody from Novell/Xamarin can give us a better solution.
        /// </summary>
        public static bool IsMono
        {
            get
            {
                // only retrieve this value once.
                if (!_isMono.HasValue)
                {
                    try
                    {
                        // Any Unix platform ID, which is what Mono reports on macOS, sets the
                        // flag; Windows platform IDs clear it.
                        if (Environment.OSVersion.Platform == PlatformID.Unix)
                        {
                            _isMono = true;
                        }
                        else
                        {
                            _isMono = false;
                        }
                    }
                    catch
                    {
                        // just incase any of the above methods fail
                        _isMono = false;
                    }
                }
                return _isMono.Value;
            }
        }

        public static bool IsWindows7
        {
            get
            {
                Version Win7Version = new Version(6, 1);

                // Version comparison is component-wise, so 6.1, 6.2, 6.3 and 10.0 all pass while
                // 6.0 fails.
                return Environment.OSVersion.Version >= Win7Version;
            }
        }

        public static bool IsWindows10
        {
            get
            {
                Version Win7Version = new Version(10, 0);

                // Passes for OS version 10.0 and above; 6.3 and lower fail.
                return Environment.OSVersion.Version >= Win7Version;
            }
        }

        public static bool IsCurrentThreadImpersonating()
        {
            if (IsMono)
            {
                // No impersonation on MAC.
                return false;
            }

            bool result = false;
            // With ifImpersonating set to true, GetCurrent returns null unless the thread holds an
            // impersonation token, so a non-null identity means exactly the impersonating case.
            // The identity is disposed at once because only its presence matters.
            using (WindowsIdentity id = WindowsIdentity.GetCurrent(true))
            {
                if (id != null)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// These volatile statics cache the registry probe across calls. The initialized flag is
        /// written only after the installed flag, so a thread that reads it as true also sees the
        /// probe result.
        /// </summary>
        protected static volatile bool _bIsWinSyncInstalledInitialized = false;
        protected static volatile bool _bIsWinSyncInstalled = false;

        /// <summary>
        /// Returns true only on Windows, and only when the registry key exists and the policy holds
        /// a non-empty JIT sync drive letter.
        /// </summary>
        internal static bool IsOnDemandSync()
        {
            if (!IsMono)
            {
                // Only check the registry if it has not yet been checked.
                if (!_bIsWinSyncInstalledInitialized)
                {
                    // Open the SOFTWARE Registry hive and look for the Sync key.
                    // The Sync key's existence is an indicator that Sync is installed
                    // on this machine.
                    try
                    {
                        // The registry view is picked to match OS bitness, so a 32-bit process on
                        // 64-bit Windows reads the native 64-bit hive rather than the redirected
                        // WOW6432Node one.
                        using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                        {
                            using (RegistryKey softwareKey = localMachineKey.OpenSubKey(@"SOFTWARE\Obrotro\ShareFile\Sync"))
                            {
                                if (softwareKey != null)
                                {
                                    _bIsWinSyncInstalled = true;
                                }
                                else
                                {
                                    _bIsWinSyncInstalled = false;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed open counts as not installed and still marks the probe as done,
                        // so later calls do not retry the registry.
                        Trace.WriteLine(String.Format("Failed to open registry key 'HKLM\\SOFTWARE\\Obrotro\\ShareFile\\Sync' with exception: '{0}'", e.ToString()));
                        _bIsWinSyncInstalled = false;
                    }
                    _bIsWinSyncInstalledInitialized = true;
                }

                // Only the registry probe is cached; the drive-letter policy is read again on
                // every call, so a change to it takes effect on the next call.
                if (_bIsWinSyncInstalled)
                {
                    // In order for the client to be considered to be in On-Demand mode, both Sync must be installed
                    // And the JitSyncDriveLetter setting must be set correctly.
                    // If the JustInTime SyncDriveLetter is set to None (which is the case when Sync is not being used,
                    // then we are not in On-Demand Sync mode
                    if (String.IsNullOrEmpty(Policy.GetJitSyncDriveLetter()))
                    {
                        // Sync is installed but the drive letter is not set - so we are not in On-Demand
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // Sync is not installed - so we can't be in On-Demand Sync mode
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// These limits drive the truncation in GetUserFriendlyMachineName; the suffixes below are
        /// appended in parentheses after a space.
        /// </summary>
        public const int UserFriendlyMachineNameMaxLength = 80;
        public const int UserFriendlyMachineNameFirstPartMaxLength = 60;
        public const String WindowsSyncSuffix = "Windows Sync";
        public const String MacSyncSuffix = "Mac Sync";

        public static String UrlEncode(String urlToEncode)
        {
            if (urlToEncode == null)
            {
                return null;
            }
            // EscapeDataString percent-encodes every character outside the unreserved set, so a
            // space becomes %20 and a slash %2F; null input returns null instead of throwing.
            return Uri.EscapeDataString(urlToEncode);
        }

        /// <summary>
        /// Builds the path from the directory of the running process's main executable, so the DLL
        /// must sit next to that executable.
        /// </summary>
        public static string GetShellLibraryHelperPath()
        {
            // "Sync.exe" is the process of the plugin
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\ShellLibraryHelper.dll";
        }

        /// <summary>
        /// This method will return the path to the ShellLibraryHelper dll
        /// plus ",", plus the index of the icon in the resource table. Note that
        /// this will not work with Mac (we will always report Normal Sync mode on Mac).
        /// </summary>
        /// <returns>The string of the shell library file plus the index.</returns>
        public static string GetLibraryIconPath()
        {
            // In a shell icon location, a negative number after the comma names an icon resource
            // ID rather than a position in the file's icon list.
            return GetShellLibraryHelperPath() + ",-101";
        }

        public static DriveType GetDriveTypeForPath(String path)
        {
            // On Windows Server you can have "mount points" that host drives on a location in the file system
            // We need to account for that because the user's folder is going to be located somewhere in the file system
            // and we have to determine what kind of drive that particular item resides on

            if (Policy.GetIgnoreDriveTypeCheck())
            {
                // Return fixed so the check always passes.
                return DriveType.Fixed;
            }

            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(path);

                // This returns the drive portion of the path in a DOS drive format: "C:\"
                DirectoryInfo rootFolder = dirInfo.Root;

                // A root that does not exist, such as an unmapped drive letter, yields Unknown
                // without enumerating drives.
                if (!rootFolder.Exists)
                {
                    return DriveType.Unknown;
                }

                DriveInfo[] drives = DriveInfo.GetDrives();

                foreach (DriveInfo drive in drives)
                {
                    // The DOS drive portion of the local Sync Folder Path goes all upper case
                    // In the DriveInfo.GetDrives() we get back the DOS drive path in all lower case. We therefore convert it to
                    // lower case as well before comparing
                    if (rootFolder.FullName.ToLower() == drive.RootDirectory.FullName.ToLower())
                    {
                        return drive.DriveType;
                    }
                }

                return DriveType.Unknown;
            }
            catch (Exception ex)
            {
                // Any exception from path parsing or drive enumeration maps to Unknown.
                Trace.WriteLine("Unable to determine drive type: {0}", ex.ToString());
                return DriveType.Unknown;
            }
        }

        public static String GetFileSystemTypeForPath(String path)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                if (di.Root.Exists)
                {
                    // The root is matched against each drive root ignoring case. DriveFormat gives
                    // the file system name, such as NTFS or FAT32, and when no drive matches the
                    // result is an empty string.
                    DriveInfo dInfo = DriveInfo.GetDrives().FirstOrDefault(d => d.RootDirectory.FullName.Equals(di.Root.FullName, StringComparison.OrdinalIgnoreCase));
                    return dInfo != null ? dInfo.DriveFormat : String.Empty;
                }
                else
                {
                    return String.Empty;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Unable to determine file system type: {0}", ex.ToString());
                return String.Empty;
            }
        }

        public static bool IsPathInProgramFilesOrSystemFolder(string path)
        {
            // PROCESSOR_ARCHITEW6432 is set only for a 32-bit process running on 64-bit Windows,
            // where ProgramFiles points at the (x86) folder.
            var processorArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
            var programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles");
            var systemRoot = Environment.GetEnvironmentVariable("SystemRoot");

            if (!String.IsNullOrEmpty(processorArchitecture) && processorArchitecture == "AMD64")
            {
                // Cuts at the last "(x86)" minus one more character to drop the preceding space,
                // so C:\Program Files (x86) becomes C:\Program Files. Paths under either folder
                // then pass the prefix test below.
                programFilesPath = programFilesPath.Substring(0, programFilesPath.LastIndexOf("(x86)") - 1);
            }

            // This is a plain string prefix comparison, so the path must use the same case and
            // form as the environment values.
            if (path.StartsWith(programFilesPath)
                || path.StartsWith(systemRoot))
            {
                return true;
            }

            return false;
        }

        public static bool IsFolderEmpty(string path)
        {
            // Starts as true, so a missing folder counts as empty; the loop can only clear it.
            bool result = true;
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(path);

                if (dInfo.Exists)
                {
                    var items = new List<FileSystemInfo>();
                    items.AddRange(dInfo.GetDirectories());
                    items.AddRange(dInfo.GetFiles());

                    foreach (var item in items)
                    {
                        // Hidden entries, such as a Desktop.ini written by WriteHiddenUnicodeFile,
                        // are ignored, so a folder that holds only hidden items still counts as
                        // empty.
                        if ((item.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error checking for empty folder. " + ex.Message);
                // A folder that cannot be listed is reported as not empty.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Each member's numeric value is written into Desktop.ini as the icon index within the
        /// icon file.
        /// </summary>
        public enum ShareFileFolderIcon
        {
            Root = 2,
            Favorite = 3,
            Shared = 4,
            Personal = 5
        }

        public static void SetShareFileFolderIcon(string folderName, string iconFile, ShareFileFolderIcon icon)
        {
            if (IsMono)
            {
                return;
            }

            int iconIndex = (int) icon;
            
            try
            {
                bool bCreateDesktopIni = false;
                var desktopIni = new FileInfo(folderName + @"\Desktop.ini");

                if (desktopIni.Exists)
                {
                    var iniContents = GetTextFileContents(desktopIni.FullName);

                    if (!String.IsNullOrEmpty(iniContents))
                    {
                        // A new entry is inserted only when neither icon key is present. Otherwise
                        // the existing entry's index is rewritten in the else branch, and its file
                        // path is left untouched.
                        if (iniContents.Contains("IconResource=") == false && iniContents.Contains("IconFile=") == false)
                        {
                            // Add the settings to the file.
                            var iconSection = "[.ShellClassInfo]";
                            var nextIndex = 0;

                            if (iniContents.Contains(iconSection))
                            {
                                // nextIndex lands just past the section header; the two checks
                                // below step over a following CR and LF, so the new key starts at
                                // the beginning of the next line.
                                nextIndex = iniContents.IndexOf(iconSection) + iconSection.Length;

                                // When the header ends the text, a line break is appended so the
                                // character reads below stay inside the string. For example, with
                                // contents "[.ShellClassInfo]" (17 characters), nextIndex is 17,
                                // the added CRLF fills positions 17 and 18, and the entry is
                                // inserted at 19.
                                if (nextIndex >= iniContents.Length - 1)
                                {
                                    iniContents += "\r\n";
                                }

                                if (iniContents[nextIndex] == '\r')
                                    nextIndex++;

                                if (iniContents[nextIndex] == '\n')
                                    nextIndex++;
                            }
                            else
                            {
                                // Insert the section if it is missing
                                iniContents = iniContents.Insert(0, iconSection + "\r\n");
                                nextIndex = iconSection.Length + 1;
                            }
                            
                            // Windows 7 and later get the single IconResource=file,index key;
                            // older versions get the IconFile and IconIndex pair.
                            if (IsWindows7)
                            {
                                iniContents = iniContents.Insert(nextIndex, "IconResource=" + iconFile + "," + iconIndex.ToString() + "\r\n");
                            }
                            else
                            {
                                iniContents = iniContents.Insert(nextIndex, "IconFile=" + iconFile + "\r\nIconIndex=" + iconIndex.ToString() + "\r\n");
                            }

                            WriteHiddenUnicodeFile(desktopIni.FullName, iniContents);
                        }
                        else
                        {
                            // Just modify the index
                            var startIndex = 0;
                            Match match;

                            if (IsWindows7)
                            {
                                var iconResIdx = iniContents.IndexOf("IconResource");
                                // The digit search starts at the comma after IconResource, so
                                // digits inside the icon file path are skipped. For example,
                                // IconResource=C:\app\icons.dll,3 set to Personal has its 3
                                // replaced by 5.
                                startIndex = iniContents.IndexOf(',', iconResIdx);
                            }
                            else
                            {
                                // On older Windows, the first run of digits after the IconIndex
                                // key is the one that gets replaced.
                                startIndex = iniContents.IndexOf("IconIndex");
                            }

                            Regex regex = new Regex("[0-9]+");

                            match = regex.Match(iniContents, startIndex);

                            if (match.Success)
                            {
                                // Only the first run of digits is swapped; if there is none, the
                                // text is written back unchanged.
                                iniContents = iniContents.Remove(match.Index, match.Length).Insert(match.Index, iconIndex.ToString());
                            }

                            WriteHiddenUnicodeFile(desktopIni.FullName, iniContents);
                        }
                    }
                    else
                    {
                        // An existing but empty Desktop.ini is overwritten with a fresh one.
                        bCreateDesktopIni = true;
                    }
                }
                else
                {
                    bCreateDesktopIni = true;
                }

                if (bCreateDesktopIni)
                {
                    string newIni;

                    if (IsWindows7)
                    {
                        newIni = "[.ShellClassInfo]\r\nIconResource=" + iconFile + "," + iconIndex.ToString() + "\r\n";
                    }
                    else
                    {
                        newIni = "[.ShellClassInfo]\r\nIconFile=" + iconFile + "\r\nIconIndex=" + iconIndex.ToString() + "\r\n";
                    }

                    WriteHiddenUnicodeFile(desktopIni.FullName, newIni);
                }

                // Marking the folder as a system folder is what makes the shell read its
                // Desktop.ini; this runs after every branch above that wrote the file.
                Shlwapi.PathMakeSystemFolder(folderName);
            }
            catch (Exception ex)
            {
                // Failures are only traced, so callers cannot tell whether the icon was applied.
                Trace.WriteLine("An error occurred trying to set up the ShareFile folder icon: " + ex.ToString());
            }
        }

        public static void UnsetShareFileFolderIcon(string folderName, string iconFile, ShareFileFolderIcon icon)
        {
            // Removes only an entry that matches, character for character, the text the
            // icon-setting method above would create for this file and index, including its CRLF.
            int iconIndex = (int)icon;

            try
            {
                var desktopIni = new FileInfo(folderName + @"\Desktop.ini");

                if (desktopIni.Exists)
                {
                    var iniContents = GetTextFileContents(desktopIni.FullName);

                    if (!String.IsNullOrEmpty(iniContents))
                    {
                        String iconFileAndIndex;

                        if (IsWindows7)
                        {
                            iconFileAndIndex = "IconResource=" + iconFile + "," + iconIndex.ToString() + "\r\n";
                        }
                        else
                        {
                            iconFileAndIndex = "IconFile=" + iconFile + "\r\nIconIndex=" + iconIndex.ToString() + "\r\n";
                        }

                        if (iniContents.Contains(iconFileAndIndex))
                        {
                            int index = iniContents.IndexOf(iconFileAndIndex);
                            // length holds the end position, so Remove deletes exactly
                            // iconFileAndIndex.Length characters starting at the match.
                            int length = index + iconFileAndIndex.Length;
                            iniContents = iniContents.Remove(index, length - index);
                            WriteHiddenUnicodeFile(desktopIni.FullName, iniContents);
                        }

                        // The folder is unmarked whenever Desktop.ini has content, even when no
                        // matching entry was found.
                        Shlwapi.PathUnmakeSystemFolder(folderName);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                Trace.WriteLine("This folder never had an icon set.");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("An error occurred trying to set up the ShareFile folder icon: " + ex.ToString());
            }
        }

        static private Encoding GetFileContentEncoding(byte[] contents)
        {
            // The encoding is chosen from the byte-order mark: EF BB BF for UTF-8, FF FE for
            // UTF-16 little endian and FE FF for big endian, with Encoding.Default when there is
            // no mark.
            if (contents.Length >= 3 && contents[0] == 0xef && contents[1] == 0xbb && contents[2] == 0xbf)
            {
                return Encoding.UTF8;
            }
            else if (contents.Length >= 2 && contents[0] == 0xff && contents[1] == 0xfe)
            {
                return Encoding.Unicode;
            }
            else if (contents.Length >= 2 && contents[0] == 0xfe && contents[1] == 0xff)
            {
                return Encoding.BigEndianUnicode;
            }
            else
            {
                return Encoding.Default;
            }
        }

        /// <summary>
        /// Writes the text as UTF-16 little endian with a leading FF FE mark and leaves the file
        /// marked hidden, system and archive.
        /// </summary>
        static private void WriteHiddenUnicodeFile(string fileName, string contents)
        {
            FileStream fs = null;

            try
            {
                var fileInfo = new FileInfo(fileName);

                if (!fileInfo.Exists)
                {
                    // A new file gets its attributes right after creation; the SetAttributes call
                    // at the end applies them again, which also covers existing files.
                    fs = fileInfo.Create();
                    fileInfo.Attributes = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive;
                }
                else
                {
                    // We don't need to truncate since we set the length below
                    fs = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                }

                // Encoding.Unicode.GetBytes emits no BOM itself. Text read from a file that had a
                // BOM keeps a leading U+FEFF character, which UTF-16 LE encodes as FF FE, so the
                // mark is added only when it is not already there, avoiding a doubled BOM.
                var bytes = new List<byte>(Encoding.Unicode.GetBytes(contents));

                // Check for the BOM marker
                if (bytes[0] != 0xff || bytes[1] != 0xfe)
                {
                    bytes.Insert(0, 0xfe);
                    bytes.Insert(0, 0xff);
                }

                // Set the position to the beginning of the file
                fs.Seek(0, SeekOrigin.Begin);

                fs.Write(bytes.ToArray(), 0, bytes.Count);
                // Truncating after the write drops leftover bytes when the new content is shorter
                // than the old file, since the existing file was opened without truncation.
                fs.SetLength(bytes.Count);

                // Force changes to be written to disk
                fs.Flush();

                // Close the FileStream before setting the attributes to avoid 
                // locking issues. 
                fs.Close();

                // Attributes are set only after Close, so the open handle cannot block the change;
                // the Dispose in finally is then a no-op.
                File.SetAttributes(fileName, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
            }
            finally
            {
                if (fs != null)
                    fs.Dispose();
            }
        }

        static private string GetTextFileContents(string fileName)
        {
            string fileContents = String.Empty;
            FileInfo fileinfo = new FileInfo(fileName);

            // A missing file yields an empty string, which the icon methods handle the same way as
            // an empty Desktop.ini.
            if (fileinfo.Exists)
            {
                using (FileStream fs = fileinfo.Open(FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
                {
                    byte[] contents = new byte[fs.Length];
                    // A single Read can return fewer bytes than requested, so reading repeats
                    // until the whole file is in.
                    int offset = 0, read;
                    while (offset < contents.Length && (read = fs.Read(contents, offset, contents.Length - offset)) > 0)
                        offset += read;

                    // Decoding keeps any BOM as a leading U+FEFF character, and
                    // WriteHiddenUnicodeFile relies on that to avoid writing a second mark.
                    fileContents = GetFileContentEncoding(contents).GetString(contents);
                    fs.Close();
                }
            }

            return fileContents;
        }

        public static bool DeleteShortcut(string pathToShortcut)
        {
            var result = false;

            try
            {
                // Quick check - does a file exist at the shortcut path provided and it has the shortcut extension
                var shortcutInfo = new FileInfo(pathToShortcut);

                // Only an existing file with a .lnk extension, compared ignoring case, is deleted;
                // anything else returns false without touching the file.
                if (shortcutInfo.Exists && shortcutInfo.Extension.ToLower() == ".lnk")
                {
                    shortcutInfo.Delete();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("There was a problem trying to delete the file {0}. Exception {1}", pathToShortcut, ex.ToString()));
                result = false;
            }

            return result;
        }

        public static void GetShareFileAccountComponents(String account, out String subdomain, out String topLevelDomain)
        {
            // Splits at the first dot: "acme.example.com" gives subdomain "acme" and top-level
            // domain "example.com", while a name without dots gives an empty top-level domain.
            var nameParts = account.Split('.');

            subdomain = nameParts[0];
            topLevelDomain = String.Empty;

            if (nameParts.Length > 0)
            {
                // Rejoins every part after the first with dots, so deeper names keep all their
                // remaining labels.
                for (var idx = 1; idx < nameParts.Length; idx++)
                {
                    if (String.IsNullOrEmpty(topLevelDomain))
                    {
                        topLevelDomain = nameParts[idx];
                    }
                    else
                    {
                        topLevelDomain += "." + nameParts[idx];
                    }
                }
            }
        }

        protected static void GetWindowsHardwareInfo(out string systemFamily, out string systemProductName,
            out string systemManufacturer)
        {
            FunctionTrace ftHardware = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);

            systemFamily = String.Empty;
            systemProductName = String.Empty;
            systemManufacturer = String.Empty;

            try
            {
                // Opening the view that matches OS bitness lets a 32-bit process read the native
                // BIOS key.
                using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    using (var biosKey = localMachineKey.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                    {
                        if (biosKey != null)
                        {
                            // GetValue returns null for a missing value, so an output can end up
                            // null rather than empty.
                            systemFamily = (string) biosKey.GetValue("SystemFamily");
                            systemProductName = (string) biosKey.GetValue("SystemProductName");
                            systemManufacturer = (string) biosKey.GetValue("SystemManufacturer");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The error is logged through the trace, and the outputs keep whatever was
                // assigned before the failure.
                ftHardware.Except(e);
            }

            ftHardware.Exit("SystemFamily: '{0}' SystemProductName: '{1}' SystemManufacturer: '{2}'", systemFamily, systemProductName, systemManufacturer);
        }



        public static string GetUserFriendlyMachineName()
        {
            FunctionTrace ft = FunctionTrace.Enter(MethodBase.GetCurrentMethod());

            String result = String.Empty;
            String machineName = String.Empty;

            if (IsMono)
            {
                machineName = DefaultsHelper.GetLocalizedComputerName();
            }
            else
            {
                try
                {
                    // Environment.MachineName is read first so it remains the result if reading
                    // the network properties throws.
                    machineName = Environment.MachineName;

                    IPGlobalProperties compProperties = IPGlobalProperties.GetIPGlobalProperties();
                    // HostName plus DomainName gives the fully qualified name; for example, host
                    // "pc1" in domain "corp.local" becomes "pc1.corp.local".
                    machineName = compProperties.HostName;

                    String domainName = compProperties.DomainName;
                    if (!String.IsNullOrEmpty(domainName))
                    {
                        machineName += ".";
                        machineName += domainName;
                    }
                }
                catch (Exception ex)
                {
                    ft.Except(ex);
                }
            }

            // A name over 60 characters keeps its first 57 characters plus "..." to make exactly
            // 60. A 70-character name therefore becomes 60, and adding " (Windows Sync)" (15
            // characters) gives 75, inside the 80-character limit checked below.
            if (machineName.Length > UserFriendlyMachineNameFirstPartMaxLength)
            {
                machineName = machineName.Substring(0, UserFriendlyMachineNameFirstPartMaxLength - 3);
                machineName += "...";
            }

            String syncName = "(" + (IsMono ? MacSyncSuffix : WindowsSyncSuffix) + ")";
            String userFriendlyMachineName = machineName + " " + syncName;

            // When the combined text exceeds 80 characters, the suffix is dropped and the bare
            // name is returned.
            if (userFriendlyMachineName.Length > UserFriendlyMachineNameMaxLength)
            {
                result = machineName;
            }
            else
            {
                result = userFriendlyMachineName;
            }

            ft.Exit("Result: '{0}'", result);

            return result;
        }

        public static String Base64EncryptString(string s)
        {
            // To overcome the issue of losing non-ascii characters, we first convert the
            // string to UTF16 so that we can get 2 bytes for every character.
            byte[] utfBytes = Encoding.Unicode.GetBytes(s);

            // We add 2 zero bytes as a terminating null character.
            byte[] bytesToEncrypt = new byte[utfBytes.Length + 2];
            // The new array is zero-filled, so copying the UTF-16 bytes leaves the last two bytes
            // zero; "ab" becomes 4 bytes plus 2 zero bytes.
            utfBytes.CopyTo(bytesToEncrypt, 0);

            // DPAPI with CurrentUser scope and empty entropy means only the same Windows user
            // account can unprotect the result; Base64 then turns the ciphertext into plain ASCII
            // text for storage.
            byte[] encryptedBytes = ProtectedData.Protect(bytesToEncrypt, new byte[0], DataProtectionScope.CurrentUser);

            return Convert.ToBase64String(encryptedBytes);
        }
    }
}
