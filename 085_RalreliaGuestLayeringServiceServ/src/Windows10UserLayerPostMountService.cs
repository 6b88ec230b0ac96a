/*
 * Processes a mounted Windows 10 user layer volume so that its contents match the running OS and
 * current policy. ProcessUserLayer reads the layer's stored metadata and compares the OS build,
 * format version, per-install ID and store-app reset reason against current values. It then mounts
 * the volume, loads up to three hives from it under temporary LocalMachine keys, and runs the
 * scrubs those comparisons select. The static string lists name the directories, files, delete
 * tokens, registry keys and values each scrub removes, relative to the mount point, the user's
 * profile directory, C:\ or a temporary hive key. After the move-files database step the metadata
 * is rewritten with the current values, so a later mount with nothing changed skips the one-time
 * work. A finally block unloads every hive that was loaded before unmounting, and throws if no
 * mount point was obtained.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Castle.MicroKernel.Registration;
using Microsoft.Win32;
using Uni.Core.Base;
using Uni.Core.Base.Extensions;
using Uni.Core.Base.Services;
using Uni.Core.Contract;
using Uni.Core.Contract.Results;
using Uni.Core.Exceptions;
using Uni.Core.Handlers.Exceptions;
using Uni.Core.Interfaces;
using Uni.Core.LayerAnalysis;
using Uni.Core.Persistence;
using Ralrelia.Guest.LayeringService.Installers.MachineIdentity;
using Ralrelia.Guest.LayeringService.Interfaces;
using Ralrelia.Guest.LayeringService.RegistryServices;
using Ralrelia.Guest.Core.Registry;
using Ralrelia.Guest.Core.Services;
using Ralrelia.Guest.Core.Services.Interfaces;

namespace Ralrelia.Guest.LayeringService.Services
{
    /// <summary>
    /// User layer post-mount service.  
    /// Idempotently processes a windows 10 user layer immediately after mounting.
    /// </summary>
    [SupportedOsTypes(new[] { OSType.Windows10_32, OSType.Windows10_64, OSType.Windows10LTSB2016_32, OSType.Windows10LTSB2016_64, OSType.Windows10LTSB_32, OSType.Windows10LTSB_64 })]
    [SupportedLayeringModes(new[]{ ElasticLayerMode.UserLayer })]
    public class Windows10UserLayerPostMountService : IUserLayerPostMountService
    {
        // Class-wide diagnostic logger; every step and every swallowed per-item failure is written
        // here.
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // Second logger, named with an "Event." prefix, used only for per-user milestones such as
        // version changes, store-app resets, completion and the top-level failure.
        private static readonly log4net.ILog EventLog = log4net.LogManager.GetLogger("Event." + MethodBase.GetCurrentMethod().DeclaringType);
        // Keys relative to the UsrClass temporary hive key, scrubbed on every mount whose current
        // build is at or below the 16299 cutover parsed in ProcessUserLayer.
        private static readonly string[] Win10UsrClassAnniversaryEditionKeyScrubList = new string[] { @"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository", @"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\SystemAppData", };
        // Directory relative to C:\, not to the mounted layer, scrubbed on every call before any
        // version checks.
        private static readonly string[] Win10SearchIndexerDirScrubList = new string[] { @"ProgramData\Microsoft\Search\Data\Applications\Windows", };
        // Relative to the mount point; the file is deleted only if its last-access time is
        // recognised as a delete token, and only for existing layers.
        private static readonly string[] Win10LogonDelTokenFileScrubList = new string[] { @"Windows\Procmon.pmb", };

        // Keys relative to the Registry\Machine subtree of the Rsd temporary hive, removed
        // together with the directory below whenever a store-app reset is triggered and that hive
        // loaded.
        private static readonly string[] Win10ResetStoreAppsRsdKeyScrubList = new string[] { @"SOFTWARE\Microsoft\Windows\CurrentVersion\AppModel", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Appx" };
        // Relative to the mount point and scrubbed in the store-app reset step.
        private static readonly string[] Win10ResetStoreAppsDirScrubList = new string[] { @"ProgramData\Microsoft\Windows\AppRepository", };

        // Relative to the user's profile directory; the "*" entry is expanded into one path per
        // package directory that exists. Scrubbed when BasicAADScrubEnabled is set, with the
        // optional list below excluded.
        private static readonly string[] Win10AzureActiveDirectoryDirScrubList = new string[] { @"AppData\Local\Packages\Microsoft.Windows.CloudExperienceHost_cw5n1h2txyewy", @"AppData\Local\Packages\*\AC\TokenBroker", @"AppData\Local\Microsoft\TokenBroker", @"AppData\Local\Microsoft\Windows\CloudAPCache" };
        // Excluded by prefix from the list above, and scrubbed on its own only when
        // ExtendedAADScrubEnabled is also set.
        private static readonly string[] Win10OptionalAzureActiveDirectoryDirScrubList = new string[] { @"AppData\Local\Packages\Microsoft.AAD.BrokerPlugin_cw5n1h2txyewy" };
        // Keys relative to the ntuser temporary hive key, scrubbed on every mount with
        // BasicAADScrubEnabled when NTUSER.DAT loaded.
        private static readonly string[] Win10AzureActiveDirectoryNtuserKeyScrubList = new string[] { @"SOFTWARE\Microsoft\IdentityCRL", @"SOFTWARE\Microsoft\Windows\CurrentVersion\AAD", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\WorkplaceJoin" };

        // Delete tokens under this path, relative to the mount point, are removed on any OS,
        // format, per-install ID or store-app reset change to an existing layer.
        private static readonly string[] Win10UpgradeDelTokenScrubList = new string[] { @"Program Files\WindowsApps" };
        // Relative to the mount point and scrubbed in the same one-time change block as the delete
        // tokens above.
        private static readonly string[] Win10UpgradeDirScrubList = new string[] { @"Windows\SystemApps" };
        // Each entry is split into a directory and a file-name pattern for ScrubFiles, e.g.
        // "Windows\PrintDialog" and "*.xml".
        private static readonly string[] Win10UpgradeFileScrubList = new string[] { @"Windows\PrintDialog\*.xml", @"Windows\Miracastview\*.xml", @"Windows\ImmersiveControlPanel\*.xml", @"Windows\HoloShell\*.xml" };
        // Applied twice in the change block, once under the mount point and once under C:\.
        private static readonly string[] Win10UpgradeFileScrubAllList = new string[] { @"ProgramData\Microsoft\Windows\AppRepository\StateRepository-Deployment.*" };

        // Scrubbed only in the major-transition block, on a store-app reset or when the layer
        // moves from below the 16299 cutover to at or above it.
        private static readonly string[] Win10MajorUpgradeToCreatorsFileScrubList = new string[] { @"ProgramData\Microsoft\Windows\AppRepository\StateRepository-Machine.*" };
        // Relative to the user's profile directory, removed recursively in the major-transition
        // block.
        private static readonly string[] Win10MajorUpgradeUserDirScrubList = new string[] { @"AppData\Local\Temp", @"AppData\Local\Microsoft\Windows\Explorer", @"AppData\Local\Microsoft\Windows\1033", @"AppData\Local\Microsoft\Windows\Caches", @"AppData\Local\Microsoft\Windows\IECompatCache", @"AppData\Local\Microsoft\Windows\IECompatUaCache", @"AppData\Local\Microsoft\Windows\PRICache", @"AppData\Local\Microsoft\Windows\Safety", @"AppData\Local\Microsoft\Windows\UPPS", @"AppData\Local\Microsoft\Windows\WER" };
        // Relative to the Rsd hive's Registry\Machine subtree, scrubbed when the OS version
        // changed or a store-app reset runs, but not on a format or per-install ID change alone.
        private static readonly string[] Win10UpgradeRsdKeyScrubList = new string[] { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Appx\AppxAllUserStore" };
        // Wildcard file pattern relative to the user's profile directory, deleted in the
        // major-transition block.
        private static readonly string[] Win10MajorUpgradeUserFileScrubList = new string[] { @"AppData\Local\iconCache*.db" };
        // Directories backfilled from C:\Users\Default into the user's profile in the
        // major-transition block.
        private static readonly string[] Win10MajorUpgradeUserFileReplaceList = new string[] { @"AppData\Local\Microsoft\Windows\Winx" };
        // Keys relative to the UsrClass temporary hive key, scrubbed in the major-transition
        // block.
        private static readonly string[] Win10MajorUpgradeUsrClassKeyScrubList = new string[] { @"Local Settings\MuiCache", @"Local Settings\Software\Microsoft\Windows\CurrentVersion\SyncMgr", @"Local Settings\Software\Microsoft\Windows\Shell\MuiCache" };
        // Keys relative to the Rsd hive's Registry\Machine subtree, scrubbed in the
        // major-transition block.
        private static readonly string[] Win10MajorUpgradeRsdKeyScrubList = new string[] { @"Code Coverage\Feed\Dog\Food" };
        // Keys relative to the ntuser temporary hive key, deleted with their whole subtree; two of
        // them are re-created empty afterwards from the key-add list.
        private static readonly string[] Win10MajorUpgradeNtuserKeyScrubList = new string[] { @"SOFTWARE\Microsoft\Active Setup", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\AccessPage", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Discardable", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Modules", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Package Installation", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shutdown", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Wallpapers", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Group Policy", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Prelaunch", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Search", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Security and Maintenance", @"SOFTWARE\Microsoft\Windows\CurrentVersion\SettingSync\SyncData\Namespace", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Shell Extensions\Cached", @"SOFTWARE\Microsoft\Windows\CurrentVersion\UFH", @"SOFTWARE\Microsoft\Windows\Windows Error Reporting", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\BackgroundModel", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\PrinterPorts", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\ChangeId", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", @"SOFTWARE\Wow6432Node\Microsoft\Active Setup", @"System", };
        // Two columns per row: column 0 is the key path under the ntuser temporary hive and column
        // 1 is the single value removed from it, leaving the key and its other values in place.
        private static readonly string[,] Win10MajorUpgradeNtuserKeyValueScrubList = new string[,] { { @"control panel\appearance", @"Current" }, { @"control panel\appearance", @"NewCurrent" }, { @"control panel\appearance", @"SchemeLangID" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\ContentDeliveryManager", @"ContentDeliveryAllowed" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"AppReadinessLogonComplete" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"ExplorerStartupTraceRecorded" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"FirstRunTelemetryComplete" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"GlobalAssocChangedCounter" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"LocalKnownFoldersMigrated" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"SIDUpdatedOnLibraries" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"SlowContextMenuEntries" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"TelemetrySalt" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"UpgradeOrPBRAttempts" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", @"UserSignedIn" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\LogonStats", @"FirstLogonTimeOnCurrentInstallation" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Streams\Desktop", @"Upgrade" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell\StateStore", @"FTACounter" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell\StateStore", @"ResetCacheCount" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", @"OneDrive" }, { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", @"OneDriveSetup" } };
        private static readonly string[] Win10MajorUpgradeNtuserCopyFromDefaultKeys = new string[] { @"SOFTWARE\Microsoft\Connection Manager", @"SOFTWARE\Microsoft\IME", @"SOFTWARE\Microsoft\UEV\Agent", @"SOFTWARE\Microsoft\Windows\CurrentVersion\ContentDeliveryManager", @"SOFTWARE\Microsoft\Windows\CurrentVersion\PushNotifications\Applications", @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration", };
        // Created after the ntuser scrubs, so keys that the scrub list just deleted
        // (TileDataModel\Migration, Shell Folders) exist again, empty, when the user logs on.
        private static readonly string[] Win10MajorUpgradeNtuserKeyAddList = new string[] { @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration\HolographicShell", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration\LockScreenPinnedTiles", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration\NotificationsPlatform", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration\StartNonLayoutProperties", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration\StartNonLayoutProperties_AppUsageData", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration\StartNonLayoutProperties_TargetedContentTiles", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration\StartTileGridLayout", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\TileDataModel\Migration\TileStore", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", };

        // Name of the flag file looked for beside the user's UEP volume; finding it forces the
        // move-files database step for an existing layer.
        public const string ForceProcessMoveDBFile = "UserLayer_Process_MoveDB.txt";

        /// <summary> 
        /// This facility relies on the OSK to supply the <see cref="Ralrelia.Guest.LayeringService.Interfaces.IMachineIdentityService"/> implementation.
        /// Consider this an inverted dependency.
        /// </summary>
        private readonly IMachineIdentityService _machineIdentityService;

        /// <summary> 
        /// This is a BCL abstraction and the service container will inject the default implementation
        /// </summary>
        private readonly IFileService _fileService;

        /// <summary> 
        /// This service helps by wiping out delete tokens written by the UEP
        /// </summary>
        private readonly IDeleteTokenService _deleteTokenService;

        /// <summary> 
        /// This service loads and unloads hives
        /// </summary>
        private readonly IHiveConnector _hiveConnector;

        /// <summary> 
        /// This is a PUEP abstraction for registry operations
        /// </summary>
        private readonly IBackupRegistryRoot _registryRoot;

        /// <summary> 
        /// This is a PUEP abstraction for volume services
        /// </summary>
        private readonly IVolumeService _volumeService;
        // Read once at the start of ProcessUserLayer and rewritten after the move-files database
        // decision; its values drive every change flag.
        private readonly IUserLayerMetadataService _userLayerMetadataService;
        // Called only for existing layers when the move-files database step is due.
        private readonly IMoveFilesDatabaseService _moveFilesDatabaseService;
        // Supplies the current per-install ID, the store-app reset reason and both AAD scrub
        // switches.
        private readonly ILayerSettingsService _settingsService;
        private readonly IUserServicesService _userServicesService;
        // Detects and expands wildcard paths in ScrubDirectories, listing directories through
        // QueryDirectory.
        private readonly IPathService _pathService;
        // Used only to open the manual-processing flag file and read the last Win32 error.
        private readonly INativeMethods _nativeMethods;
        // Provides the user's UEP path, whose directory holds the manual-processing flag.
        private readonly IUserInfoService _userInfoService;

        /// <summary>
        /// Injected constructor
        /// </summary>
        public Windows10UserLayerPostMountService(
            IMachineIdentityService machineIdentityService,
            IFileService fileService,
            IDeleteTokenService deleteTokenService,
            IHiveConnector hiveConnector,
            IBackupRegistryRoot registryRoot,
            IVolumeService volumeService,
            IUserLayerMetadataService userLayerMetadataService,
            IMoveFilesDatabaseService moveFilesDatabaseService,
            ILayerSettingsService settingsService,
            IUserServicesService userServicesService,
            IPathService pathService,
            INativeMethods nativeMethods,
            IUserInfoService userInfoService)
        {
            // Stores each dependency as given; the class keeps no other instance state, so all
            // per-call state lives in ProcessUserLayer's locals.
            _machineIdentityService = machineIdentityService;
            _fileService = fileService;
            _deleteTokenService = deleteTokenService;
            _hiveConnector = hiveConnector;
            _registryRoot = registryRoot;
            _volumeService = volumeService;
            _settingsService = settingsService;
            _userLayerMetadataService = userLayerMetadataService;
            _moveFilesDatabaseService = moveFilesDatabaseService;
            _userServicesService = userServicesService;
            _pathService = pathService;
            _nativeMethods = nativeMethods;
            _userInfoService = userInfoService;
        }

        // Extracts the leading numeric build from a version string and compares builds as numbers
        // rather than as text.
        private static long ParseBuildNumber(string buildLabEx)
        {
            try
            {
                // Takes everything before the first "." and parses it, so "17763.1.amd64fre"
                // yields 17763. A string with no dot makes IndexOf return -1, Substring throws,
                // and the catch below converts that failure; null fails the same way.
                return long.Parse(buildLabEx.Substring(0, buildLabEx.IndexOf(".", StringComparison.OrdinalIgnoreCase)));
            }
            catch (Exception e)
            {
                // Any parse failure is rethrown as a globalized InvalidVersionFormat error
                // carrying the offending string and the original exception.
                throw GlobalizedErrorException.Create<InvalidVersionFormatCategory>(
                    ErrorMessageId.InvalidVersionFormat,
                    new InvalidVersionFormatCategory { VersionString = buildLabEx },
                    e);
            }
        }

        /// <summary>
        /// Idempotently scrubs files
        /// </summary>
        private void ScrubFiles(string[] scrubList, string rootPath)
        {
            // Each entry is combined with the root and split into a directory and a file-name
            // pattern; a missing directory is skipped, so rerunning after deletion does nothing.
            foreach (var scrubItem in scrubList)
            {
                var filePath = Path.Combine(rootPath, scrubItem);
                var dirPath = Path.GetDirectoryName(filePath);
                Log.DebugFormat("Scrub check dirPath '{0}'", dirPath);
                if (_fileService.DirectoryExists(dirPath))
                {
                    // The last path segment is the search pattern, so
                    // "ProgramData\...\StateRepository-Deployment.*" matches every file starting
                    // with that name. Only the top directory is searched.
                    var searchPattern = Path.GetFileName(filePath);
                    foreach (var foundFile in _fileService.DirectoryGetFiles(dirPath, searchPattern, SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            Log.InfoFormat("Scrub file '{0}'", foundFile);
                            // A failed delete is logged and the loop moves to the next match, so
                            // one locked file does not stop the rest.
                            _fileService.DeleteFile(foundFile);
                        }
                        catch (Exception e)
                        {
                            Log.ErrorFormat("Exception during ScrubFiles processing for '{0}': {1}", foundFile, e);
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Idempotently scrubs directories
        /// </summary>
        private void ScrubDirectories(string[] scrubList, string rootPath, string[] excludeList = null)
        {
            // Trailing backslashes are trimmed before combining, and wildcard paths are expanded
            // into concrete directories; QueryDirectory returns nothing on error, so an unreadable
            // branch contributes no paths. The query is deferred and runs as the foreach below
            // enumerates it.
            var fullScrubList = scrubList
                .Select(dp => Path.Combine(rootPath, dp.TrimEnd('\\')))
                .SelectMany(path => _pathService.ContainsWildcards(path) ?
                    _pathService.ExpandWildcards(path, QueryDirectory) :
                    new[] { path });
            // A null or empty exclude list becomes null, which turns off the exclusion check
            // entirely.
            var fullExcludeList = excludeList
                .IsNullOrEmpty()
                ? null
                : excludeList
                .Select(dp => Path.Combine(rootPath, dp.TrimEnd('\\')));

            foreach (var scrubItem in fullScrubList)
            {
                var skip = false;
                if (fullExcludeList != null)
                {
                    foreach (var excludeItem in fullExcludeList)
                    {
                        // Exclusion is a case-insensitive text-prefix match. For example
                        // ...\Packages\Microsoft.AAD.BrokerPlugin_cw5n1h2txyewy\AC\TokenBroker
                        // starts with the excluded package path and is skipped.
                        if (scrubItem.IndexOf(excludeItem, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            skip = true;
                            break;
                        }
                    }
                }
                if (skip)
                    continue;
                try
                {
                    Log.DebugFormat("Scrub check {0}", scrubItem);
                    // Only existing directories are deleted, recursively; a failure is logged and
                    // the next item is tried.
                    if (_fileService.DirectoryExists(scrubItem))
                    {
                        Log.InfoFormat("Scrub dir {0}", scrubItem);
                        _fileService.DeleteDirectory(scrubItem, true);
                    }
                }
                catch (Exception e)
                {
                    Log.ErrorFormat("Exception during ScrubDirectories processing for {0}: {1}", scrubItem, e);
                    continue;
                }
            }
        }

        /// <summary>
        /// Idempotently scrubs delete tokens
        /// </summary>
        private void ScrubDelTokens(string[] scrubList, string rootPath)
        {
            foreach (var scrubItem in scrubList)
            {
                var filePath = Path.Combine(rootPath, scrubItem);
                // Removal is attempted only when tokens exist. The second existence check after
                // removal only logs a warning if some remain, and nothing here catches a service
                // exception.
                if (_deleteTokenService.DeleteTokensExist(filePath))
                {
                    var deletedCount = _deleteTokenService.RemoveDeleteTokens(filePath);
                    Log.InfoFormat("Removed {0} delete-tokens from {1}", deletedCount, filePath);
                    if (_deleteTokenService.DeleteTokensExist(filePath))
                    {
                        Log.WarnFormat("Failed to remove all delete-tokens from {0}", filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Idempotently scrubs delete tokens
        /// </summary>
        private void ScrubDelTokenFiles(string[] scrubList, string rootPath)
        {
            // Same directory-plus-pattern split as ScrubFiles, but matches both files and
            // directories and deletes only entries whose last-access time the delete-token service
            // recognises.
            foreach (var scrubItem in scrubList)
            {
                var filePath = Path.Combine(rootPath, scrubItem);
                var dirPath = Path.GetDirectoryName(filePath);
                Log.DebugFormat("ScrubDelTokenFile check dirPath '{0}'", dirPath);
                if (_fileService.DirectoryExists(dirPath))
                {
                    var searchPattern = Path.GetFileName(filePath);
                    foreach (var foundFile in _fileService.DirectoryInfoGetFilesAndDirectories(dirPath, searchPattern))
                    {
                        try
                        {
                            // The timestamp test picks out delete-token entries, so an ordinary
                            // file of the same name is left alone.
                            if (_deleteTokenService.TimeIsDeleteToken(foundFile.LastAccessTime))
                            {
                                Log.InfoFormat("ScrubDelTokenFiles '{0}'", foundFile.FullName);
                                _fileService.DeleteFile(foundFile.FullName);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.ErrorFormat("Exception during ScrubDelTokenFiles processing for '{0}': {1}", foundFile.FullName, e);
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backfill ULayer directories, replacing all contents
        /// </summary>
        private void BackfillULayerDirectories(string[] dirList, string sourceRoot, string targetRoot)
        {
            // A directory is backfilled only when it exists in the source root; missing source
            // entries are skipped silently.
            foreach (var dir in dirList)
            {
                // Appending "\" and then taking the directory name normalises the path without a
                // trailing separator, e.g. "Winx" under C:\Users\Default\ becomes
                // C:\Users\Default\AppData\Local\Microsoft\Windows\Winx.
                var sourceDir = Path.GetDirectoryName(Path.Combine(sourceRoot, dir + "\\"));
                if (_fileService.DirectoryExists(sourceDir))
                {
                    var targetDir = Path.GetDirectoryName(Path.Combine(targetRoot, dir + "\\"));
                    Log.InfoFormat("Backfilling '{0}'", targetDir);
                    // The service's returned count of copied files and directories is only logged.
                    var filesCopied = _fileService.BackfillDirectory(sourceDir, targetDir, true);
                    Log.InfoFormat("...Backfilled {0} files and directories", filesCopied);
                }
            }
        }

        /// <summary>
        /// Gets sub-directory names from a directory and swallows / logs exceptions
        /// </summary>
        private string[] QueryDirectory(string path)
        {
            // Starts as an empty array so both a missing path and an exception yield no
            // subdirectories, which makes wildcard expansion in ScrubDirectories drop that branch
            // rather than fail.
            var result = new string[] { };

            //on error, eat it
            try
            {
                if (_fileService.DirectoryExists(path))
                {
                    result = _fileService.GetDirectories(path);
                }
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Exception during QueryDirectory processing for '{0}': {1}", path, e);
            }
             
            return result;
        }

        // Existence is tested by opening the key under the LocalMachine root where the temporary
        // hives are loaded; a null handle means it is absent, and the using block releases any
        // handle that opened.
        private bool KeyExists(string keyPath)
        {
            var result = false;
            using (var keyHandle = _registryRoot.LocalMachine.OpenSubKey(keyPath, RegistryKeyPermissionCheck.Default))
            {
                result = keyHandle != null;
            }
            return result;
        }

        /// <summary>
        /// Idempotently scrubs a registry key
        /// </summary>
        /// <param name="keyName"></param>
        private void ScrubKey(string keyName)
        {
            // The key is deleted only if it exists, so repeated calls are no-ops. A deletion
            // failure is logged and not rethrown.
            if (KeyExists(keyName))
            {
                Log.InfoFormat("Scrub key '{0}'", keyName);
                try
                {
                    // pregressively removes subkeys including this keyName
                    _registryRoot.LocalMachine.DeleteSubKeyTree(keyName, false);
                }
                catch (Exception e)
                {
                    Log.ErrorFormat("Exception during DeleteSubKeyTree for '{0}': {1}", keyName, e);
                }
            }
        }

        /// <summary>
        /// Indicates whether a value exists in a key
        /// </summary>
        /// <param name="keyHandle"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        private bool KeyValueExists(IRegKey keyHandle, string valueName)
        {
            // Reads with a null default, so a null result means the value is absent; an existing
            // value of any kind returns non-null.
            var keyValue = keyHandle.GetValue(valueName, null, RegistryValueOptions.None);
            return keyValue != null;
        }

        /// <summary>
        /// Process a user layer after mounting
        /// </summary>
        /// <param name="volumePath"></param>
        public void ProcessUserLayer(string volumePath, IRequestContext context, bool newUserLayerCreated = false, bool repairRequested = false)
        {
            // Each flag is set only after its hive loads, so the finally block unloads exactly
            // what was loaded. hivesLoaded refers to the UsrClass hive.
            var hivesLoaded = false;
            var rsdHiveLoaded = false;
            var ntuserHiveLoaded = false;

            var mountPoint = null as string;
            // Metadata may be null for a layer that has none; every field read below then becomes
            // null, which the change checks treat as "unknown".
            var userLayerMetadata = _userLayerMetadataService.Get(volumePath);
            var osVersionMetadata = userLayerMetadata?.OsVersion;
            var formatVersionMetadata = userLayerMetadata?.FormatVersion;
            var storeAppResetNeeded = userLayerMetadata?.ResetStoreApps;
            var uplPerInstallIdMetadata = userLayerMetadata?.UplPerInstallId;
            var currUplPerInstallId = _settingsService.UplPerInstallId;
            // A fresh layer never counts as a per-install ID change; for an existing layer any
            // difference, including a missing stored ID, does.
            var uplVersionChanged = !newUserLayerCreated && uplPerInstallIdMetadata != currUplPerInstallId;

            var currWinVersion = _machineIdentityService.WindowsVersion;
            // winVersionChanged compares the full version strings, while winMajorVersionChanged
            // compares only the leading build numbers. Stored "17763.1" and current "17763.253"
            // give true and false; stored "17134.1" and current "17763.1" give true for both.
            // Missing metadata counts as a major change.
            var winVersionChanged = (osVersionMetadata != currWinVersion);
            var winMajorVersionChanged = osVersionMetadata == null || !(ParseBuildNumber(currWinVersion) == ParseBuildNumber(osVersionMetadata));
            var windowsId = context.User;

            // Here we detect if the manual processing flag. If we should manually process an existing user layer. To do so, we need to get the signaling flag out of the 'last folder' of the UPL.
            var manuallyTriggeredProcessing = GetManualCleanupFlag(context);

            long anniversaryBuildCutover;
            // Always yields 16299, the cutover used for the UsrClass early-build scrub (at or
            // below) and the Creators file scrub (crossing from below to at or above).
            long.TryParse("16299", out anniversaryBuildCutover);

            // Downgrade of user layer OS version is NOT supported
            if (osVersionMetadata != null && ParseBuildNumber(currWinVersion) < ParseBuildNumber(osVersionMetadata))
            {
                throw GlobalizedErrorException.Create<UserLayerErrorCategory>(
                    ErrorMessageId.GenericError,
                    new UserLayerErrorCategory { MessageResourceId = "ULayerUserLayerOsDowngradeDefaultMessage" });
            }

            // A layer without a recorded format is treated as format "0". Only a stored "1", which
            // the metadata update writes, makes formatVersionChanged false.
            var currFormat = "0";
            var currFormatBumped = "1";
            if (!formatVersionMetadata.IsNullOrEmpty()) currFormat = formatVersionMetadata;
            var formatVersionChanged = (currFormat != currFormatBumped);

            try
            {
                // Any leftover mount directory is deleted recursively and re-created so that the
                // mount starts from an empty directory.
                Log.InfoFormat("Mounting {0} ulayer {1} at {2}, format version {3}", newUserLayerCreated ? "New" : "Existing", volumePath, Setting.UEPMountPointPathDO, currFormat);

                // mount the user layer
                if (_fileService.DirectoryExists(Setting.UEPMountPointPathDO)) _fileService.DeleteDirectory(Setting.UEPMountPointPathDO, true);
                _fileService.CreateDirectory(Setting.UEPMountPointPathDO);
                // All later paths are built from the mount point returned by the volume service;
                // if it is null or empty, the finally block throws.
                mountPoint = _volumeService.Mount(volumePath, Setting.UEPMountPointPathDO);

                // The profile directory is looked up by canonical user name first and falls back
                // to the plain name when that directory does not exist.
                var userDir = Path.Combine(mountPoint, @"Users\" + windowsId.CanonicalName() + @"\");
                if (!_fileService.DirectoryExists(userDir))
                    userDir = Path.Combine(mountPoint, @"Users\" + windowsId.Name + @"\");
                // These paths are always built, but each hive is loaded below only if its file
                // exists and can be read.
                var usrClassDatFilePath = Path.Combine(userDir, @"AppData\Local\Microsoft\Windows\UsrClass.dat");
                var rsdUserHiveFilePath = Path.Combine(mountPoint, @"Program Files\Ralrelia\Etc\PUEPTemplate.hive");
                var ntuserDatFilePath = Path.Combine(userDir, "NTUSER.DAT");

                // load hives not under user profile, UsrClass under profile will be taken care of elsewhere
                if (_fileService.FileExistsAndCanRead(usrClassDatFilePath))
                {
                    // Each hive is attached under its own temporary LocalMachine key, so every
                    // later registry path is prefixed with that key name.
                    _hiveConnector.LoadHive(usrClassDatFilePath, Setting.UsrClassTempRegistryKeyName, RegistryHive.LocalMachine);
                    hivesLoaded = true;
                }

                if (_fileService.FileExistsAndCanRead(rsdUserHiveFilePath))
                {
                    _hiveConnector.LoadHive(rsdUserHiveFilePath, Constants.RsdTempRegistryKeyName, RegistryHive.LocalMachine);
                    rsdHiveLoaded = true;
                }

                if (_fileService.FileExistsAndCanRead(ntuserDatFilePath))
                {
                    _hiveConnector.LoadHive(ntuserDatFilePath, Constants.NtuserTempRegistryKeyName, RegistryHive.LocalMachine);
                    ntuserHiveLoaded = true;
                }

                // These paths are on the C: drive
                ScrubDirectories(Win10SearchIndexerDirScrubList, @"C:\");

                // check for GPO-reason to reset storeapps, this will happen even during new UserLayer creation
                // It has to happen here since the reason for the reset could change in the GPO and new
                // needs to match up against subsequent updates to the UserLayer. Depends on successful
                // loading of Ntuser_Temp hive.
                var resetStoreApsDueToGPOReasonChange = false;
                // Text used only in the event log entry that reports the store-app reset.
                var doResetStoreAppsForReason = "no particular reason";

                // A non-empty policy reason triggers a reset when it differs from the reason last
                // recorded as done. For example, current "B" with recorded "A" resets; once the
                // update stores "B", the next mount does not.
                var currentResetUserLayerStoreAppsReason = _settingsService.ResetUserLayerStoreAppsReason;
                if (!currentResetUserLayerStoreAppsReason.IsNullOrEmpty())
                {
                    var previousResetUserLayerStoreAppsReasonDone = userLayerMetadata?.ResetUserLayerStoreAppsReasonDone;
                    if (previousResetUserLayerStoreAppsReasonDone.IsNullOrEmpty() || (currentResetUserLayerStoreAppsReason != previousResetUserLayerStoreAppsReasonDone))
                    {
                        Log.InfoFormat("Processing GPO for store-app reset reason '{0}'", currentResetUserLayerStoreAppsReason);
                        resetStoreApsDueToGPOReasonChange = true;
                        doResetStoreAppsForReason = currentResetUserLayerStoreAppsReason;
                    }
                }

                // Trigger store-app reset for this user layer if _any_ of these conditions apply
                if (!newUserLayerCreated) // no point in trying reset store apps inside a fresh UserLayer
                {

                    // Only when no policy reason applies, a stored ResetStoreApps of true (null
                    // counts as false) marks a manually requested reset.
                    if (!resetStoreApsDueToGPOReasonChange && storeAppResetNeeded == true)
                    {
                        Log.InfoFormat("Processing manually requested store-app reset for this user");
                        doResetStoreAppsForReason = "manually requested";
                        resetStoreApsDueToGPOReasonChange = true;
                    }
                    
                    // A major build change also triggers the reset. The single flag now covers all
                    // three causes and later also forces the move-files database step and the
                    // one-time scrubs.
                    if ((resetStoreApsDueToGPOReasonChange == false) && winMajorVersionChanged)
                    {
                        Log.InfoFormat("Processing store-app reset for major OS upgrade");
                        doResetStoreAppsForReason = "major OS upgrade";
                        resetStoreApsDueToGPOReasonChange = true;
                    }
                    
                    // Scrubbing needs the Rsd hive. Without it the reset flag stays set, so the
                    // other reset-driven steps still run.
                    if (rsdHiveLoaded && resetStoreApsDueToGPOReasonChange)
                    {
                        ScrubDirectories(Win10ResetStoreAppsDirScrubList, mountPoint);
                        foreach (var item in Win10ResetStoreAppsRsdKeyScrubList)
                        {
                            ScrubKey(Constants.RsdTempRegistryKeyName + @"\Registry\Machine\" + item);
                        }

                        // Set AppReadinessRegKey value ART:UserFirstLogon to 1.
                        var appReadinessRegKeyPath = Constants.RsdTempRegistryKeyName + @"\Registry\Machine\SOFTWARE\Microsoft\Windows\CurrentVersion\AppReadiness\" + windowsId.Sid;
                        // CreateSubKey opens or creates the per-SID AppReadiness key.
                        // UserFirstLogon is set to 1, LogonCount to 0, and UserState is removed if
                        // present.
                        using (var regKey = _registryRoot.LocalMachine.CreateSubKey(appReadinessRegKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                        {
                            Log.InfoFormat("Resetting AppReadiness state at {0}", appReadinessRegKeyPath);
                            regKey.SetValue("ART:UserFirstLogon", 1U, RegistryValueKind.DWord);
                            regKey.SetValue("LogonCount", 0U, RegistryValueKind.DWord);
                            regKey.DeleteValue("UserState", false);
                        }
                    }
                }

                // The early-build scrub applies when the current build is at or below 16299, e.g.
                // 15063 qualifies and 17134 does not.
                if (usrClassDatFilePath != null && hivesLoaded)
                {
                    // early release needed anniversary update scrub of UsrClass hive
                    if (ParseBuildNumber(currWinVersion) <= anniversaryBuildCutover)
                    {
                        Log.InfoFormat("Extra scrub of UsrClass hive for early release");
                        foreach (var item in Win10UsrClassAnniversaryEditionKeyScrubList)
                        {
                            ScrubKey(Setting.UsrClassTempRegistryKeyName + @"\" + item);
                        }
                    }
                }

                if (ntuserHiveLoaded)
                {
                    // Always scrub either way
                    var stateStorePath = Constants.NtuserTempRegistryKeyName + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell\StateStore";
                    // Opened rather than created, so ResetCache=1 is written only when StateStore
                    // already exists. The major-transition block later creates the key and writes
                    // 3, which replaces this value.
                    using (var stateStoreKey = _registryRoot.LocalMachine.OpenSubKey(stateStorePath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (stateStoreKey != null)
                        {
                            Log.InfoFormat("Adding ResetCache value to {0}", stateStorePath);
                            stateStoreKey.SetValue("ResetCache", 1U, RegistryValueKind.DWord);
                        }
                    }
                    
                    // The AAD key scrub needs the ntuser hive; the AAD directory scrub below does
                    // not and runs whenever the basic switch is on.
                    if (_settingsService.BasicAADScrubEnabled)
                    {
                        foreach (var item in Win10AzureActiveDirectoryNtuserKeyScrubList)
                        {
                            ScrubKey(Constants.NtuserTempRegistryKeyName + @"\" + item);
                        }
                    }
                }

                if (_settingsService.BasicAADScrubEnabled)
                {
                    // With only the basic switch, the broker plugin package directory is protected
                    // by the exclude list; the extended switch removes it in a second pass.
                    ScrubDirectories(Win10AzureActiveDirectoryDirScrubList, userDir, Win10OptionalAzureActiveDirectoryDirScrubList);
                    if (_settingsService.ExtendedAADScrubEnabled)
                    {
                        ScrubDirectories(Win10OptionalAzureActiveDirectoryDirScrubList, userDir);
                    }
                }

                // Skipped for new layers; for existing layers it runs on every mount, not only on
                // version changes.
                if (!newUserLayerCreated)
                {
                    // this filter does not apply at first logon
                    ScrubDelTokenFiles(Win10LogonDelTokenFileScrubList, mountPoint);
                }

                // A null metadata record or a false MoveDbWasProcessed also enters this block, so
                // a first mount always records metadata.
                if (userLayerMetadata?.MoveDbWasProcessed != true || 
                    winVersionChanged || 
                    resetStoreApsDueToGPOReasonChange || 
                    formatVersionChanged ||
                    uplVersionChanged ||
                    manuallyTriggeredProcessing ||
                    repairRequested)
                {

                    var reasons = new List<string>();
                    // The move-files database is processed only for existing layers. A new layer
                    // only gets its metadata written, and a manual flag found for it is logged as
                    // a warning.
                    if (!newUserLayerCreated)
                    {
                        if (winVersionChanged)
                        {
                            reasons.Add($"OS version changed");
                        }

                        if (resetStoreApsDueToGPOReasonChange)    
                        {
                            reasons.Add($"Reset Store Apps");
                        }

                        if (formatVersionChanged)
                        {
                            reasons.Add(($"Format Changed"));
                        }

                        if (uplVersionChanged)
                        {
                            reasons.Add($"UPL Product Id Changed");
                        }

                        if (manuallyTriggeredProcessing)
                        {
                            reasons.Add($"Manual process triggered");
                        }

                        if (repairRequested)
                        {
                            reasons.Add($"User Layer repair requested");
                        }

                        Log.InfoFormat("Moved file database requires processing. Reason(s): {0}", reasons.ToStringWithSeparator());
                        // If this throws, the metadata update below is skipped and the catch logs
                        // the error, so the same triggers apply again at the next mount.
                        _moveFilesDatabaseService.ProcessMoveFilesDatabase(mountPoint);
                    }
                    else
                    {
                        if (manuallyTriggeredProcessing)
                        {
                            Log.Warn("Manual processing flag was detected for a new user layer. Nothing to do.");
                        }                        
                    }

                    // Records the current SID, per-install ID, OS version, policy reason and
                    // format "1", and clears any manual reset request. On the next mount with no
                    // changes, winVersionChanged, formatVersionChanged, uplVersionChanged and the
                    // policy check all come out false.
                    _userLayerMetadataService.Update(volumePath, data =>
                    {
                        data.Sid = windowsId.Sid;
                        data.MoveDbWasProcessed = true;
                        data.UplPerInstallId = currUplPerInstallId;
                        data.OsVersion = currWinVersion;
                        data.ResetStoreApps = false;
                        data.ResetUserLayerStoreAppsReasonDone = currentResetUserLayerStoreAppsReason;
                        data.FormatVersion = currFormatBumped;
                    });
                }
                
                // SIDE-EFFECTFUL, time to do some fresh-mount stuff that can only be done once
                if ((winVersionChanged || resetStoreApsDueToGPOReasonChange || formatVersionChanged || uplVersionChanged) && !newUserLayerCreated)
                {
                    if (winVersionChanged)
                    {
                        // "??" stands in for an unknown previous version in both log lines.
                        var previousWinVersion = osVersionMetadata.IsNullOrEmpty() ? "??" : osVersionMetadata;
                        Log.InfoFormat("Windows version changing from {0} to {1}", previousWinVersion, currWinVersion);
                        EventLog.InfoFormat("User layer Windows version change for user {0}. Change from {1} to {2}", windowsId.Name, previousWinVersion, currWinVersion);
                    }

                    if (formatVersionChanged)
                    {
                        Log.InfoFormat("ULayer format changing from {0} to {1}", currFormat, currFormatBumped);
                        EventLog.InfoFormat("User layer format version change for user {0}. Change from {1} to {2}", windowsId.Name, currFormat, currFormatBumped);
                    }

                    if (resetStoreApsDueToGPOReasonChange)
                    {
                        EventLog.InfoFormat("Performing User layer store-app reset for user {0}, reason '{1}'", windowsId.Name, doResetStoreAppsForReason);
                    }

                    if (uplVersionChanged)
                    {
                        Log.InfoFormat("User Personalization Layer reinstalled. Per-install ID changing from {0} to {1}", uplPerInstallIdMetadata, currUplPerInstallId);
                        EventLog.InfoFormat("User Personalization Layer reinstalled. Per-install ID changing for user {0}. Change from {1} to {2}", windowsId.Name, uplPerInstallIdMetadata, currUplPerInstallId);
                    }
                    
                    // Always done, store apps, OS, format and upl generation
                    ScrubDelTokens(Win10UpgradeDelTokenScrubList, mountPoint);
                    ScrubDirectories(Win10UpgradeDirScrubList, mountPoint);
                    ScrubFiles(Win10UpgradeFileScrubList, mountPoint);
                    ScrubFiles(Win10UpgradeFileScrubAllList, mountPoint);
                    ScrubFiles(Win10UpgradeFileScrubAllList, @"C:\");

                    // The AppxAllUserStore key is left alone on a format or per-install ID change
                    // alone.
                    if (rsdHiveLoaded && (winVersionChanged || resetStoreApsDueToGPOReasonChange))
                    {
                        foreach (var item in Win10UpgradeRsdKeyScrubList)
                        {
                            ScrubKey(Constants.RsdTempRegistryKeyName + @"\Registry\Machine\" + item);
                        }
                    }

                    // A same-build OS update with only a changed version suffix does not reach the
                    // heavier scrubs below unless another trigger applies.
                    if (winMajorVersionChanged || resetStoreApsDueToGPOReasonChange || formatVersionChanged || uplVersionChanged)
                    {
                        Log.InfoFormat("Major transition requires additional scrubbing...");

                        // Redstone transition extra scrub
                        if (resetStoreApsDueToGPOReasonChange || 
                            osVersionMetadata != null && 
                            ParseBuildNumber(osVersionMetadata) < anniversaryBuildCutover &&
                            ParseBuildNumber(currWinVersion) >= anniversaryBuildCutover)
                        {
                            ScrubFiles(Win10MajorUpgradeToCreatorsFileScrubList, mountPoint);
                        }
                        ScrubDirectories(Win10MajorUpgradeUserDirScrubList, userDir);
                        ScrubFiles(Win10MajorUpgradeUserFileScrubList, userDir);
                        // Replaces the user's Winx directory with the copy from the default
                        // profile so the layer picks up the current OS content.
                        BackfillULayerDirectories(Win10MajorUpgradeUserFileReplaceList, @"C:\Users\Default\", userDir);

                        // scrub UsrClass
                        if (hivesLoaded)
                        {
                            foreach (var item in Win10MajorUpgradeUsrClassKeyScrubList)
                            {
                                ScrubKey(Setting.UsrClassTempRegistryKeyName + @"\" + item);
                            }
                        }

                        // scrub from our own Rsd
                        if (rsdHiveLoaded)
                        {
                            foreach (var item in Win10MajorUpgradeRsdKeyScrubList)
                            {
                                ScrubKey(Constants.RsdTempRegistryKeyName + @"\Registry\Machine\" + item);
                            }
                        }

                        // scrub user space ntuser
                        if (ntuserHiveLoaded)
                        {
                            foreach (var item in Win10MajorUpgradeNtuserKeyScrubList)
                            {
                                ScrubKey(Constants.NtuserTempRegistryKeyName + @"\" + item);
                            }

                            // GetUpperBound(0) is the last row index, so with the current 20 rows
                            // i runs from 0 to 19 and covers every key/value pair.
                            for (int i = 0; i <= Win10MajorUpgradeNtuserKeyValueScrubList.GetUpperBound(0); i++)
                            {
                                var ntUserKeyName = Constants.NtuserTempRegistryKeyName + @"\" + Win10MajorUpgradeNtuserKeyValueScrubList[i, 0];
                                var ntUserValueName = Win10MajorUpgradeNtuserKeyValueScrubList[i, 1];
                                using (var ntUserKeyHandle = _registryRoot.LocalMachine.OpenSubKey(ntUserKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                                {
                                    // Missing keys and missing values are skipped; a value that
                                    // still exists after deletion is logged as an error and
                                    // processing continues.
                                    if (ntUserKeyHandle != null && KeyValueExists(ntUserKeyHandle, ntUserValueName))
                                    {
                                        Log.InfoFormat("Scrub value '{0}\\{1}'", ntUserKeyName, ntUserValueName);
                                        ntUserKeyHandle.DeleteValue(ntUserValueName, false);
                                        // check for failure
                                        if (KeyValueExists(ntUserKeyHandle, ntUserValueName))
                                        {
                                            Log.ErrorFormat("Failed to scrub value '{0}\\{1}'", ntUserKeyName, ntUserValueName);
                                        }
                                    }
                                }
                            }

                            foreach (var item in Win10MajorUpgradeNtuserKeyAddList)
                            {
                                var ntUserKeyName = Constants.NtuserTempRegistryKeyName + @"\" + item;
                                // Runs after the key scrubs, so keys deleted above and listed here
                                // exist again, empty. A null handle is only logged.
                                using (var ntUserKeyHandle = _registryRoot.LocalMachine.CreateSubKey(ntUserKeyName, RegistryKeyPermissionCheck.Default))
                                {
                                    if (ntUserKeyHandle != null)
                                    {
                                        Log.InfoFormat("Added key '{0}'", ntUserKeyName);
                                    }
                                    else
                                    {
                                        Log.ErrorFormat("Failed to add key '{0}'", ntUserKeyName);
                                    }
                                }
                            }

                            // Tile Collections Migration key
                            const string tileMigrationPath = Constants.NtuserTempRegistryKeyName + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\CuratedTileCollections\Migration";
                            // MigrationPending=1 is always written. The previous-OS values come
                            // from the Rsd hive's CurrentVersion key and are written only when
                            // that hive is loaded.
                            using (var regKey = _registryRoot.LocalMachine.CreateSubKey(tileMigrationPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                Log.InfoFormat("Adding values to {0}", tileMigrationPath);
                                regKey.SetValue("MigrationPending", 1U, RegistryValueKind.DWord);
                                if (rsdHiveLoaded)
                                {
                                    const string osPath = Constants.RsdTempRegistryKeyName + @"\Registry\Machine\Software\Microsoft\Windows NT\CurrentVersion";
                                    using (var osKey = _registryRoot.LocalMachine.OpenSubKey(osPath, RegistryKeyPermissionCheck.Default))
                                    {
                                        // These defaults are used whenever the CurrentVersion key
                                        // or one of its values is absent, so the previous-version
                                        // values are always written in full.
                                        var osBuildNumber = "14393";
                                        var osVersion = "6.3";
                                        var osMajorVersion = 10U;
                                        var osMinorVersion = 0U;
                                        if (osKey != null)
                                        {
                                            osBuildNumber = osKey.GetValue("CurrentBuildNumber", osBuildNumber).ToString();
                                            osVersion = osKey.GetValue("CurrentVersion", osVersion).ToString();
                                            // Convert.ToUInt32 accepts the DWORD, returned as a
                                            // signed integer, and the uint default alike, so both
                                            // paths store a DWord.
                                            osMajorVersion = Convert.ToUInt32(osKey.GetValue("CurrentMajorVersionNumber", osMajorVersion));
                                            osMinorVersion = Convert.ToUInt32(osKey.GetValue("CurrentMinorVersionNumber", osMinorVersion));
                                        }
                                        Log.InfoFormat("Migrating from '{0}|{1}.{2}|{3}'", osBuildNumber, osMajorVersion, osMinorVersion, osVersion);
                                        regKey.SetValue("PreviousBuildNumber", osBuildNumber, RegistryValueKind.String);
                                        regKey.SetValue("PreviousMajorVersionNumber", osMajorVersion, RegistryValueKind.DWord);
                                        regKey.SetValue("PreviousMinorVersionNumber", osMinorVersion, RegistryValueKind.DWord);
                                        regKey.SetValue("PreviousVersion", osVersion, RegistryValueKind.String);
                                    }
                                }
                            }
                            const string stateStorePath = Constants.NtuserTempRegistryKeyName + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell\StateStore";
                            using (var regKey = _registryRoot.LocalMachine.CreateSubKey(stateStorePath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                Log.InfoFormat("Adding values to {0}", stateStorePath);
                                // Written after the earlier ResetCache=1, so a major transition
                                // leaves 3 in place. CreateSubKey makes the key even when
                                // StateStore was missing.
                                regKey.SetValue("ResetCache", 3U, RegistryValueKind.DWord);
                            }
                            const string settingSyncPath = Constants.NtuserTempRegistryKeyName + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\SettingSync";
                            using (var regKey = _registryRoot.LocalMachine.CreateSubKey(settingSyncPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                Log.InfoFormat("Adding values to {0}", settingSyncPath);
                                regKey.SetValue("UpgradedProfile", 1U, RegistryValueKind.DWord);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when none of the four change triggers applies or the layer is new.
                    Log.InfoFormat("Windows version is {0}", currWinVersion);
                }
                // Logged only when every step above finished without an exception.
                EventLog.InfoFormat("User layer format {0} setup for user {1} has completed.", currFormatBumped, windowsId.Name);
            }
            catch (Exception e)
            {
                // Every failure inside the try is logged and swallowed, so the caller sees an
                // exception only from the downgrade check or a failed mount.
                Log.ErrorFormat("Exception during UEP processing for {0}: {1}", Setting.UEPMountPointPathDO, e);
                EventLog.ErrorFormat("User layer setup encountered exception for user {0} : {1}", windowsId.Name, e);
            }
            finally
            {
                // must unload hives to be able to unmount
                if (hivesLoaded)
                {
                    // Hives are unloaded in load order, each only if its load succeeded, and all
                    // before the unmount below.
                    _hiveConnector.UnloadHive(Setting.UsrClassTempRegistryKeyName, RegistryHive.LocalMachine);
                }
                if (rsdHiveLoaded)
                {
                    _hiveConnector.UnloadHive(Constants.RsdTempRegistryKeyName, RegistryHive.LocalMachine);
                }
                if (ntuserHiveLoaded)
                {
                    _hiveConnector.UnloadHive(Constants.NtuserTempRegistryKeyName, RegistryHive.LocalMachine);
                }

                // hives' do not have to be loaded to always be safe to unmount volume
                if (!String.IsNullOrEmpty(mountPoint))
                {
                    // An empty mount point, including when Mount itself threw, throws here from
                    // the finally block, so a mount failure still reaches the caller after the
                    // catch has logged it.
                    _volumeService.Unmount(mountPoint);
                }
                else
                {
                    throw new Exception("Failed to mount user layer volume");
                }
            }
        }

        /// <summary>
        /// Gets the value of the manualProcessingFlag
        /// </summary>
        /// <returns></returns>
        private bool GetManualCleanupFlag(IRequestContext context)
        {
            // We get here after the volume has been mounted, so the "last" directory in the path to the UEP volume holds the flag (see WI 670065)
            // e.g. the uepPath might be 'C:\Program Files\Ralrelia\Etc\uep_mount\AppData\Local\Ralrelia\Layering\uep_store.vhd'
            //       and the flag file would be 'C:\Program Files\Ralrelia\Etc\uep_mount\AppData\Local\Ralrelia\Layering\UserLayer_Process_MoveDB.txt'
            var osDir = Path.GetDirectoryName(_userInfoService.Get(context.User).UepPath);
            // The flag file sits in the same directory as the user's UEP volume, whose path comes
            // from the user info service.
            var fileName = Path.Combine(osDir, ForceProcessMoveDBFile);

            Log.InfoFormat("Checking for manual moved files db process flag: user '{0}', file name '{1}'", context.User.Name, fileName);

            // The open runs under the user's identity through the request context, so the file
            // must be reachable with that user's rights.
            return context.AsUser(() =>
            {
                // FILE_FLAG_DELETE_ON_CLOSE
                const FileAttributes fileFlagDeleteOnClose = (FileAttributes)0x04000000;
                const int errorFileNotFound = 2;

                // FileMode.Open fails if the file is absent. When it exists, the delete-on-close
                // attribute removes it once the using block disposes the handle, so each flag file
                // triggers processing only once.
                using (var fileHandle = _nativeMethods.CreateFile(fileName,
                    FileAccess.ReadWrite,
                    FileShare.Read | FileShare.Write | FileShare.Delete,
                    IntPtr.Zero,
                    FileMode.Open,
                    FileAttributes.Normal | fileFlagDeleteOnClose,
                    IntPtr.Zero))
                {
                    if (!fileHandle.IsInvalid)
                    {
                        // we found the file
                        return true;
                    }

                    // Error 2 means the file does not exist, which is the normal "no flag" case.
                    // Any other error is logged as a Win32Exception but still returns false, so
                    // processing is not forced.
                    var lastError = _nativeMethods.GetLastWin32Error();
                    if (lastError != errorFileNotFound)
                    {
                        var e = new Win32Exception(lastError);
                        Log.ErrorFormat("Exception while checking for manual moved files db processing flag. Details: {0}", e);
                    }
                    return false;
                }
            });
        }
    }
}
