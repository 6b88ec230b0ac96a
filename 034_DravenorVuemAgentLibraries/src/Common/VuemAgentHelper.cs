/*
 * Prepares and maintains the per-user state the agent relies on. It waits on a named mutex held by
 * a cache refresh service, and builds registry and folder caches under the current user hive and
 * the user's application data. It also cleans and syncs pinned shortcut caches, and reads
 * name/value properties from XML files, values from INI files and registry values addressed by
 * string paths. Every method reads its paths and flags from the injected settings at call time and
 * reports through the injected logger, most of them adding events only in debug mode. The cache
 * creators and cleaners catch their own exceptions and return false, while LoadXmlFile and the XML
 * pair helpers let errors reach the caller. The XML helpers build on one another:
 * GetNodeNameValuePairs assembles the pair list through GetNodeNameValuePair, GetXmlNameNode and
 * GetXmlValueNode, and the search methods filter that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Xml;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Obrotro;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Shell;
using Dravenor.Utilities.Microsoft.Windows.Shell_Helpers;
using Dravenor.Utilities.Utils;
using Microsoft.Win32;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Libraries.Common
{
    /// <summary>
    /// General purpose methods helper
    /// </summary>
    public class VuemAgentHelper
    {
        #region "Members"

        /// <summary>
        /// Shared by every method for events, warnings and exceptions; only the exception message
        /// text is passed on, never the exception object itself.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Read on every call rather than copied into locals at construction, so each method sees
        /// the paths, timeouts and debug flag this settings object holds at that moment.
        /// </summary>
        private readonly IAgentSettings _agentSettings;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="agentSettings"></param>
        public VuemAgentHelper(ILogger logger, IAgentSettings agentSettings)
        {
            // Both dependencies are stored as given with no null check; a null one surfaces as a
            // NullReferenceException in the first method that logs or reads a setting.
            _logger = logger;
            _agentSettings = agentSettings;
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Check if the cache refresh service is already running
        /// </summary>
        /// <param name="waitTimeout"></param>
        public void CheckSvcCacheRefreshMutex(int waitTimeout)
        {
            // Logged before the lookup, so it appears even when no refresh service is running and
            // the method returns right after.
            _logger.AddEvent(MiscUtils.GetCodePath(),
                Strings.Event_WaitingForCacheRefreshService);
            // Declared outside the first try so that the second try and its finally block can use
            // the handle opened there.
            Mutex myMtx;
            try
            {
                // Synchronize rights are requested to wait on the mutex, and Modify rights to
                // release it afterwards. If no mutex with that name exists, the cache refresh
                // service is taken as not running and the method returns at once.
                myMtx = Mutex.OpenExisting(ToolsAndDefs.MtxCacheRefreshSvc, MutexRights.Synchronize | MutexRights.Modify);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // mutex doesn't exist
                return;
            }
            // Reached only when a mutex with that name exists.
            _logger.AddEvent(MiscUtils.GetCodePath(),
                Strings.Event_WaitingForCacheRefreshServiceElapsed);
            // WaitOne returns false on timeout, but the result is ignored: whether the service let
            // go or the wait expired, the method just returns, and the void signature gives the
            // caller no way to tell which. An AbandonedMutexException from WaitOne is not among
            // the caught types and passes to the caller after the finally block runs.
            try
            {
                // waiting for service to complete its task
                myMtx.WaitOne(waitTimeout, true);

                return;
            }
            catch (WaitHandleCannotBeOpenedException) // shouldn't happen between process crash between OpenExisting and mtx.WaitOne
            {
                return;
            }
            catch (UnauthorizedAccessException) // shouldn't happen
            {
                return;
            }
            finally
            {
                // Runs on every exit after the mutex was opened. After a timeout this thread does
                // not own the mutex, so the release throws and the helper below swallows it. After
                // a successful wait, ownership is handed back at once, as the wait serves only to
                // block until the service is done.
                ReleaseMutex(myMtx);
            }
        }

        /// <summary>
        /// Release a running mutex
        /// </summary>
        /// <param name="myMutex"></param>
        public void ReleaseMutex(System.Threading.Mutex myMutex)
        {
            // A null handle is ignored, so callers can pass a mutex variable that was never
            // opened.
            if (myMutex == null)
                return;
            try
            {
                // Mutex.ReleaseMutex throws ApplicationException when the calling thread does not
                // own the mutex, and ObjectDisposedException on a disposed handle; the empty catch
                // turns every such case into a no-op, so this method never throws.
                myMutex.ReleaseMutex();
            }
            catch
            {
                // ignored somehow, unhandled exception among: synchronization, io, abandonned
            }
        }

        /// <summary>
        /// Creates root of the tasks cache
        /// </summary>
        public bool CreateTasksCacheRoot()
        {
            // Never set to false; every failure path returns false directly, so reaching the end
            // always means true.
            var rslt = true;
            try
            {
                // First pass, read-only: creates the cache root under HKEY_CURRENT_USER when it is
                // missing. The location is relative to the current user hive, and CreateSubKey
                // also builds any missing intermediate keys.
                using (var myAgentRootReg = Registry.CurrentUser.OpenSubKey(_agentSettings.AgentValues.TasksExecCacheLocation))
                {
                    if (myAgentRootReg == null)
                    {
                        Registry.CurrentUser.CreateSubKey(_agentSettings.AgentValues.TasksExecCacheLocation);
                    }
                }

                // Reopened writable because creating the subkeys below needs write access; a null
                // here means the root still cannot be opened, and the method reports failure.
                using (var myRootReg = Registry.CurrentUser.OpenSubKey(_agentSettings.AgentValues.TasksExecCacheLocation, true))
                {
                    if (myRootReg == null)
                        return false;

                    // 19 is the number of task-type subkeys created below, so a root holding
                    // exactly that many is taken as initialized and left untouched. Any other
                    // count reruns all 19 CreateSubKey calls, and CreateSubKey opens a key that
                    // already exists, keeping its values. Example: a root holding 5 of these
                    // subkeys reruns the block, which opens those 5 and adds the 14 missing ones,
                    // giving 19.
                    if (myRootReg.SubKeyCount == 19)
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode)
                        {
                            _logger.AddEvent(MiscUtils.GetCodePath(),
                                Strings.Event_AgentDebugTaskRegistryCacheInitialized);
                        }
                        return true;
                    }
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugTaskRegistryCacheInitializationStarts);
                    }
                    // Each subkey is named after the enum member's ToString text, so renaming a
                    // VuemAgentTaskType member changes the key created here and leaves the old key
                    // in place. Adding or removing a line here also changes the count that the
                    // check of 19 above relies on.
                    myRootReg.CreateSubKey(VuemAgentTaskType.drives.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.library_include.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.file_assoc.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.file_copy.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.reg_copy.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.reg_import.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.reg_update.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.iniFileOperations_copy.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.iniFileOperations_update.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.envVars_create.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.envVars_assign.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.envVars_append.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.envVars_prepend.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.envVars_substract.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.rmapp.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.rmfiles.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.folder_create.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.folder_empty.ToString());
                    myRootReg.CreateSubKey(VuemAgentTaskType.printers_set_default.ToString());
                    myRootReg.Close();
                }
            }
            catch (Exception ex)
            {
                // Any registry error, such as denied access or an invalid location, is logged by
                // message and reported as false; subkeys created before the failure stay in place.
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            return rslt;
        }

        /// <summary>
        /// Creates App Icons cache folder
        /// </summary>
        public bool CreateAppIconsCache()
        {
            // Returns true both when the folder already existed and when it was just created; only
            // an exception gives false.
            var rslt = true;
            try
            {
                // The cache path is UserAppDataFolder and IconCacheLocation joined by a backslash;
                // the existence check uses this joined string, while creation below passes the
                // same two settings separately to DirectoryInfo.
                var myIconCacheFolder = String.Format("{0}\\{1}",
                    _agentSettings.RuntimeValues.UserAppDataFolder,
                    _agentSettings.AgentValues.IconCacheLocation);
                if (!Directory.Exists(myIconCacheFolder))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugIconsCacheFolderInitializationStarts);
                    }
                    // CreateSubdirectory creates the location under the app data folder, including
                    // any missing nested levels the location names; an invalid or unreachable app
                    // data path throws and ends in false.
                    var myAgentDataFolder =
                        new DirectoryInfo(_agentSettings.RuntimeValues.UserAppDataFolder);
                    myAgentDataFolder.CreateSubdirectory(_agentSettings.AgentValues.IconCacheLocation);
                }
                else
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugIconsCacheFolderInitialized);
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rslt = false;
            }

            return rslt;
        }

        /// <summary>
        /// Creates Custom Background cache folder
        /// </summary>
        public bool CreateCustomBackgroundCache()
        {
            // Same pattern as CreateAppIconsCache, applied to CustomBackgroundCacheLocation:
            // existence check, debug event, creation under UserAppDataFolder, false only on an
            // exception.
            var rslt = true;
            try
            {
                var myCBCacheFolder = String.Format("{0}\\{1}",
                    _agentSettings.RuntimeValues.UserAppDataFolder,
                    _agentSettings.AgentValues.CustomBackgroundCacheLocation);
                if (!Directory.Exists(myCBCacheFolder))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugCustomBackgroundCacheInitializationStarts);

                    var myAgentDataFolder =
                        new DirectoryInfo(_agentSettings.RuntimeValues.UserAppDataFolder);
                    myAgentDataFolder.CreateSubdirectory(_agentSettings.AgentValues.CustomBackgroundCacheLocation);
                }
                else
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugCustomBackgroundCacheInitialized);
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rslt = false;
            }
            return rslt;
        }

        /// <summary>
        /// Creates Screen Captures cache folder
        /// </summary>
        public bool CreateScreenCapturesCache()
        {
            // Same pattern again, applied to ScreenCapturesCacheLocation under UserAppDataFolder.
            var rslt = true;
            try
            {
                var myCBCacheFolder = String.Format("{0}\\{1}",
                    _agentSettings.RuntimeValues.UserAppDataFolder,
                    _agentSettings.AgentValues.ScreenCapturesCacheLocation);
                if (!Directory.Exists(myCBCacheFolder))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugScreenCapturesCacheInitializationStarts);

                    var myAgentDataFolder =
                        new DirectoryInfo(_agentSettings.RuntimeValues.UserAppDataFolder);
                    myAgentDataFolder.CreateSubdirectory(_agentSettings.AgentValues.ScreenCapturesCacheLocation);
                }
                else
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugScreenCapturesCacheInitialized);
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rslt = false;
            }
            return rslt;
        }

        /// <summary>
        /// Creates Pinned Shortcuts cache folder
        /// </summary>
        public bool CreatePinnedShortcutsCaches()
        {
            var rslt = true;
            try
            {
                var myPSCPath = String.Format("{0}\\{1}",
                    _agentSettings.RuntimeValues.UserAppDataFolder,
                    _agentSettings.AgentValues.PinnedShortcutsCachesLocation);
                // A missing cache is built fresh with both subfolders and no cleanup, since it
                // holds no shortcuts yet.
                if (!Directory.Exists(myPSCPath))
                {
                    #region update allowed : nothing to update

                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugPinnedIconsCacheFolderInitializationStarts);

                    var myAgentDataFolder =
                        new DirectoryInfo(_agentSettings.RuntimeValues.UserAppDataFolder);
                    myAgentDataFolder.CreateSubdirectory(_agentSettings.AgentValues.PinnedShortcutsCachesLocation);

                    // The two subfolders are created inside the new cache folder, one named by
                    // ImplicitAppShortcutsPinnedIconsFolder and one by StartMenuPinnedIconsFolder.
                    var myAgentIPFolder = new DirectoryInfo(myPSCPath);
                    myAgentIPFolder.CreateSubdirectory(ToolsAndDefs.ImplicitAppShortcutsPinnedIconsFolder);
                    myAgentIPFolder.CreateSubdirectory(ToolsAndDefs.StartMenuPinnedIconsFolder);

                    #endregion
                }
                else
                {
                    #region update to do : deletion of every icon if the cache object already exists

                    // in newer versions, no need to do that, this piece of code should be left for upgrades from version < 6.3
                    // the issue is when a cache object is already created on another host and no icon exists;
                    // when another host ask to load the cache, if we don't check if the folders exist, we can't pin any argument
                    if (!Directory.Exists(String.Format("{0}\\{1}\\{2}",
                        _agentSettings.RuntimeValues.UserAppDataFolder,
                        _agentSettings.AgentValues.PinnedShortcutsCachesLocation,
                        ToolsAndDefs.ImplicitAppShortcutsPinnedIconsFolder)))
                    {
                        var myIAPFolder = new DirectoryInfo(String.Format("{0}\\{1}",
                            _agentSettings.RuntimeValues.UserAppDataFolder,
                            _agentSettings.AgentValues.PinnedShortcutsCachesLocation));
                        myIAPFolder.CreateSubdirectory(ToolsAndDefs.ImplicitAppShortcutsPinnedIconsFolder);

                        foreach (var existingFilePath in Directory.GetFiles(String.Format("{0}\\{1}",
                                _agentSettings.RuntimeValues.UserAppDataFolder,
                                _agentSettings.AgentValues.PinnedShortcutsCachesLocation), "*.lnk"))
                        {
                            // Only .lnk files at the cache root are unpinned, since GetFiles with
                            // no search option lists the top level alone; each unpin failure is
                            // ignored so one bad shortcut does not stop the rest.
                            try
                            {
                                IconsPinUnPin.UnpinFromTaskbar(existingFilePath);
                            }
                            catch (Exception) { }
                        }
                    }
                    // Checked independently of the first subfolder: a cache missing both
                    // subfolders runs both loops, so each root shortcut is unpinned from the
                    // taskbar and then from the start menu.
                    if (!Directory.Exists(String.Format("{0}\\{1}\\{2}",
                        _agentSettings.RuntimeValues.UserAppDataFolder,
                        _agentSettings.AgentValues.PinnedShortcutsCachesLocation,
                        ToolsAndDefs.StartMenuPinnedIconsFolder)))
                    {
                        var mySMFolder = new DirectoryInfo(String.Format("{0}\\{1}",
                            _agentSettings.RuntimeValues.UserAppDataFolder,
                            _agentSettings.AgentValues.PinnedShortcutsCachesLocation));
                        
                        mySMFolder.CreateSubdirectory(ToolsAndDefs.StartMenuPinnedIconsFolder);
                        foreach (var existingFilePath in Directory.GetFiles(String.Format("{0}\\{1}",
                            _agentSettings.RuntimeValues.UserAppDataFolder,
                            _agentSettings.AgentValues.PinnedShortcutsCachesLocation), "*.lnk"))
                        {
                            try
                            {
                                IconsPinUnPin.UnpinFromStartMenu(existingFilePath);
                            }
                            catch (Exception) { }
                        }
                    }

                    // common for both case of earlier if branches
                    foreach (var existingFilePath in Directory.GetFiles(String.Format("{0}\\{1}",
                        _agentSettings.RuntimeValues.UserAppDataFolder,
                        _agentSettings.AgentValues.PinnedShortcutsCachesLocation), "*.lnk"))
                    {
                        // Runs whenever the cache already existed, whether or not a subfolder was
                        // missing: every root .lnk file is deleted, and any deletion that fails is
                        // silently skipped, leaving that file in place.
                        try
                        {
                            File.Delete(existingFilePath);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Logged even when some deletions failed, because those errors are swallowed
                    // above.
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugPinnedShortcutsFolderInitialized);

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-file loops, for example from CreateSubdirectory or
                // GetFiles, ends in false; unpins and deletions done before it are not undone.
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rslt = false;
            }
            return rslt;
        }

        /// <summary>
        /// Creates local Pinned Shortcuts cache folder
        /// </summary>
        public bool CreateLocalPinnedShortcutsCaches()
        {
            var rslt = true;
            try
            {
                // Uses the local app data special folder instead of UserAppDataFolder, so this
                // cache lives on the machine itself; SyncPinnedShortcutCaches copies roaming
                // shortcuts into it.
                var localAppData = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.LocalAppData);
                var myPSCPath = String.Format("{0}\\{1}", localAppData, _agentSettings.AgentValues.PinnedShortcutsCachesLocation);
                // Unlike CreatePinnedShortcutsCaches, an existing local cache is left as it is: no
                // unpinning and no deletion, only a debug event.
                if (!Directory.Exists(myPSCPath))
                {
                    #region update allowed : nothing to update

                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugPinnedShortcutsFolderInitializationStarts);

                    var myAgentDataFolder = new DirectoryInfo(localAppData);
                    myAgentDataFolder.CreateSubdirectory(_agentSettings.AgentValues.PinnedShortcutsCachesLocation);

                    var myAgentIPFolder = new DirectoryInfo(myPSCPath);
                    myAgentIPFolder.CreateSubdirectory(ToolsAndDefs.ImplicitAppShortcutsPinnedIconsFolder);
                    myAgentIPFolder.CreateSubdirectory(ToolsAndDefs.StartMenuPinnedIconsFolder);

                    #endregion
                }
                else
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugPinnedShortcutsFolderInitialized);
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rslt = false;
            }
            return rslt;
        }

        /// <summary>
        /// Replaces local Pinned Shortcuts cache folder with roaming one
        /// </summary>
        public bool SyncPinnedShortcutCaches()
        {
            var rslt = true;
            try
            {
                var localAppData = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.LocalAppData);
                var roamingAppData = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.RoamingAppData);
                // Both paths use the same PinnedShortcutsCachesLocation, one under roaming and one
                // under local app data, so the local copy mirrors the roaming layout.
                var roamingCacheFolder = string.Format("{0}\\{1}", roamingAppData, _agentSettings.AgentValues.PinnedShortcutsCachesLocation);
                string localCacheFolder = string.Format("{0}\\{1}", localAppData, _agentSettings.AgentValues.PinnedShortcutsCachesLocation);

                // syncing caches

                foreach (var existingShortcutPath in Directory.GetFiles(String.Format("{0}", roamingCacheFolder), "*.lnk"))
                {
                    try
                    {
                        // Copies with overwrite, so a roaming shortcut replaces the local one of
                        // the same name; local shortcuts with no roaming counterpart are not
                        // removed. The local folder must already exist, normally through
                        // CreateLocalPinnedShortcutsCaches, or every copy fails with a warning and
                        // the result becomes false.
                        File.Copy(existingShortcutPath, string.Format(@"{0}\{1}", localCacheFolder, Path.GetFileName(existingShortcutPath)), true);
                    }
                    catch (Exception ex)
                    {
                        // A failed file sets the result to false, but the loop carries on with the
                        // remaining shortcuts.
                        rslt = false;
                        _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                    }
                }

                // Besides the root, only the implicit-app subfolder is copied here; shortcuts in
                // the start-menu subfolder are not handled by this method.
                foreach (var existingShortcutPath in Directory.GetFiles(String.Format(@"{0}\{1}", roamingCacheFolder, ToolsAndDefs.ImplicitAppShortcutsPinnedIconsFolder), "*.lnk"))
                {
                    try
                    {
                        File.Copy(existingShortcutPath, string.Format(@"{0}\{1}\{2}", localCacheFolder, ToolsAndDefs.ImplicitAppShortcutsPinnedIconsFolder, Path.GetFileName(existingShortcutPath)), true);
                    }
                    catch (Exception ex)
                    {
                        rslt = false;
                        _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when a roaming folder is missing or unreadable: GetFiles throws
                // DirectoryNotFoundException, and a missing roaming root stops the method before
                // the subfolder loop runs.
                rslt = false;
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return rslt;
        }

        /// <summary>
        /// Cleans the AppIcons cache folder
        /// </summary>
        public bool CleanAppIconsCache()
        {
            var rslt = true;
            try
            {
                var myIconCacheFolder = string.Format("{0}\\{1}",
                        _agentSettings.RuntimeValues.UserAppDataFolder,
                        _agentSettings.AgentValues.IconCacheLocation);
                // A missing icon cache is not an error: only a debug event is logged and the
                // result stays true.
                if (!Directory.Exists(myIconCacheFolder))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugIconsCacheIsMissing);
                }
                else
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugRemoveUnusedIcons);
                    // Deletes every .png at the cache root, not only some of them. A failed
                    // deletion is logged as an exception and makes the result false, while the
                    // remaining files are still tried.
                    foreach (var myFile in Directory.GetFiles(
                        myIconCacheFolder, "*.png"))
                    {
                        try
                        {
                            if (_agentSettings.AgentLogs.AgentDebugMode)
                                _logger.AddEvent(MiscUtils.GetCodePath(),
                                    "Removing unused icon from cache: " + myFile);
                            File.Delete(myFile);
                        }
                        catch (Exception ex)
                        {
                            _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                            rslt = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rslt = false;
            }
            return rslt;
        }

        /// <summary>
        /// Cleans the Pinned Shortcuts cache folder
        /// </summary>
        public bool CleanPinnedShortcutsCache()
        {
            var rslt = true;
            try
            {
                // When IsUserSpecialFolderLocal reports true for roaming app data, the cache under
                // UserAppDataFolder is cleaned. Otherwise the cache under local app data is
                // cleaned, which is the folder CreateLocalPinnedShortcutsCaches builds.
                var pinnedIconsCacheFolder = String.Format("{0}\\{1}",
                    SpecialFoldersHelper.IsUserSpecialFolderLocal(FolderIdentifiers.RoamingAppData)
                        ? _agentSettings.RuntimeValues.UserAppDataFolder
                        : SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.LocalAppData),
                    _agentSettings.AgentValues.PinnedShortcutsCachesLocation);

                // A missing folder yields true with a debug event, as in CleanAppIconsCache.
                if (!Directory.Exists(pinnedIconsCacheFolder))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugPinnedShortcutsCacheDoesntExist);
                }
                else
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugRemoveUnusedPinnedShortcuts);
                    // Removes only root-level .lnk files; the subfolders and their shortcuts are
                    // kept. Per-file failures are logged and make the result false without
                    // stopping the loop.
                    foreach (var myFile in Directory.GetFiles(
                        pinnedIconsCacheFolder, "*.lnk"))
                    {
                        try
                        {
                            if (_agentSettings.AgentLogs.AgentDebugMode)
                                _logger.AddEvent(MiscUtils.GetCodePath(),
                                    Strings.Event_AgentDebugRemoveUnusedPinnedShortcuts + @" : " + myFile);
                            File.Delete(myFile);
                        }
                        catch (Exception ex)
                        {
                            _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                            rslt = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rslt = false;
            }
            return rslt;
        }

        /// <summary>
        /// Creates "User printers management" key path
        /// </summary>
        public bool CreateUserPrintersManagementRoot()
        {
            var rslt = true;
            try
            {
                // An existing key is treated as complete: the method returns true without checking
                // or resetting the default printer value inside it.
                using (RegistryKey myRootReg =
                    Registry.CurrentUser.OpenSubKey(_agentSettings.AgentValues.UserPrintersManagementLocation))
                {
                    if (myRootReg != null)
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode)
                        {
                            _logger.AddEvent(MiscUtils.GetCodePath(),
                                Strings.Event_AgentDebugUserPrinterManagementKeyAlreadyExists);
                        }
                        return true;
                    }
                }

                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        Strings.Event_AgentDebugUserPrinterManagementKeyCreation);
                }

                // Creates the key path with any missing parents; the writable handle used to set
                // the value comes from the OpenSubKey call that follows.
                Registry.CurrentUser.CreateSubKey(_agentSettings.AgentValues.UserPrintersManagementLocation);
                using (RegistryKey myRootReg =
                    Registry.CurrentUser.OpenSubKey(_agentSettings.AgentValues.UserPrintersManagementLocation, true))
                {
                    if (myRootReg != null)
                    {
                        // The default printer value is created as an empty REG_SZ, so after first
                        // creation the value exists but is blank.
                        myRootReg.SetValue(_agentSettings.AgentValues.UserPrintersManagementDefaultPrnValueName, string.Empty, RegistryValueKind.String);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                rslt = false;
            }
            // True here also covers the case where the writable reopen returned null and no value
            // was written; false only follows an exception.
            return rslt;
        }

        /// <summary>
        /// Creates quick launch, taskbar icons, start menu icons, implicit icons folders
        /// </summary>
        public bool CreateQuickLaunchAndPinnedIconsFolders()
        {
            // Each folder is handled on its own: a failure is logged as a warning and clears bok,
            // and the next folder is still attempted, so the result is true only when every
            // missing folder was created.
            bool bok = true;

            if(!Directory.Exists(_agentSettings.RuntimeValues.UserQuickLaunchFolder))
            {
                try
                {
                    Directory.CreateDirectory(_agentSettings.RuntimeValues.UserQuickLaunchFolder);
                }
                catch (Exception ex) 
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                    bok = false;
                }
                
            }

            // The taskbar, start menu and implicit-app pin folders are handled only on Windows 7
            // or later; on older systems only the quick launch folder is created.
            if (VersionInfo.IsWindows7OrGreater())
            {
                // The Taskbar folder sits inside the quick launch folder;
                // Directory.CreateDirectory builds the whole path, so this works even if the quick
                // launch folder failed above for a transient reason.
                if (!Directory.Exists(_agentSettings.RuntimeValues.UserQuickLaunchFolder + @"\Taskbar"))
                {
                    try
                    {
                        DirectoryInfo di = Directory.CreateDirectory(_agentSettings.RuntimeValues.UserQuickLaunchFolder + @"\Taskbar");
                        // Hidden is set only when this method creates the folder; an already
                        // existing Taskbar folder keeps whatever attributes it has.
                        di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                    }
                    catch (Exception ex)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                        bok = false;
                    }

                }

                // Checked on its own setting; if it names the same path as the Taskbar folder
                // above, Directory.Exists is already true and nothing more happens.
                if (!Directory.Exists(_agentSettings.RuntimeValues.UserTaskBarPinnedIconsFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(_agentSettings.RuntimeValues.UserTaskBarPinnedIconsFolder);
                    }
                    catch (Exception ex)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                        bok = false;
                    }
                    
                }

                if (!Directory.Exists(_agentSettings.RuntimeValues.UserStartMenuPinnedIconsFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(_agentSettings.RuntimeValues.UserStartMenuPinnedIconsFolder);
                    }
                    catch (Exception ex)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                        bok = false;
                    }
                    
                }

                if (!Directory.Exists(_agentSettings.RuntimeValues.UserImplicitAppShortcutsPinnedIconsFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(_agentSettings.RuntimeValues.UserImplicitAppShortcutsPinnedIconsFolder);
                    }
                    catch (Exception ex)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                        bok = false;
                    }
                    
                }
            }

            return bok;
        }

        /// <summary>
        /// Checks if an xml file exists
        /// </summary>
        public bool TestXmlFileExistence(string xmlFile)
        {
            //Test for file existence
            if (IOHelper.FileExistsAsync(xmlFile,
                _agentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
            {
                return true;
            }

            // A false result from the timed check, which is bounded by
            // AgentNetworkResourceCheckTimeoutValue, lands here. The failure is logged through
            // AddException only in debug mode; otherwise the return value is the only signal.
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddException(MiscUtils.GetCodePath(),
                    Strings.Event_AgentDebugIOXmlFileExistenceCheckFailure);

            return false;
        }

        /// <summary>
        /// Returns an XML document from an XML file
        /// </summary>
        /// <param name="xmlFile"></param>
        public XmlDocument LoadXmlFile(string xmlFile)
        {
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(),
                    Strings.Event_AgentDebugXmlLoad);

            // XmlDocument.Load is not wrapped: a missing file, an access error or malformed XML
            // throws to the caller, and the success event below is then not logged.
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(xmlFile);

            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(),
                    Strings.Event_AgentDebugXmlLoadSucceed);

            return xmlDocument;
        }

        /// <summary>
        /// Retrieves a specific node
        /// </summary>
        public IList<KeyValuePair<XmlNode, XmlNode>> GetValuePairsByName(XmlDocument objXml, string name)
        {
            // Returns null when the document has no root element, but an empty list when there is
            // a root and nothing matches. Names here compare under the invariant culture ignoring
            // case, while the Does… helpers below use the current culture.
            var result = GetNodeNameValuePairs(objXml);
            if (result != null)
                return result.Where(p => p.Key.InnerText.Equals(name, StringComparison.InvariantCultureIgnoreCase)).ToList(); ;
            return null;
        }

        /// <summary>
        /// Checks whether testedValue is included in objXml node key-value set 
        /// </summary>
        public bool DoesXmlDocumentContainsTestedNameOrValue(XmlDocument objXml, string testedValue)
        {
            // Names are searched before values; a document with no root gives false. Every
            // XmlDocument overload rebuilds the pair list, so callers running several checks can
            // build it once with GetNodeNameValuePairs and use the list overloads.
            var keyValuePairs = GetNodeNameValuePairs(objXml);

            return keyValuePairs != null && (DoesXmlDocumentContainsTestedName(keyValuePairs, testedValue)
                || DoesXmlDocumentContainsTestedValue(keyValuePairs, testedValue));
        }

        /// <summary>
        /// Checks whether testedValue is included in objXml node name set 
        /// </summary>
        public bool DoesXmlDocumentContainsTestedName(XmlDocument objXml, string testedValue)
        {
            var keyValuePairs = GetNodeNameValuePairs(objXml);

            return keyValuePairs != null && DoesXmlDocumentContainsTestedName(keyValuePairs, testedValue);
        }

        /// <summary>
        /// Checks whether testedValue is included in objXml node value set 
        /// </summary>
        public bool DoesXmlDocumentContainsTestedValue(XmlDocument objXml, string testedValue)
        {
            var keyValuePairs = GetNodeNameValuePairs(objXml);

            return keyValuePairs != null && DoesXmlDocumentContainsTestedValue(keyValuePairs, testedValue);
        }

        /// <summary>
        /// Checks whether testedValue is included in keyValuePairs node name set 
        /// </summary>
        public bool DoesXmlDocumentContainsTestedName(IList<KeyValuePair<XmlNode, XmlNode>> objXml, string testedValue)
        {
            // Any stops at the first match; an empty list gives false, and a null list makes Any
            // throw ArgumentNullException.
            return objXml.Any(pair => DoesXmlNodeContainsTestedString(pair.Key, testedValue));
        }

        /// <summary>
        /// Checks whether testedValue is included in keyValuePairs node value set 
        /// </summary>
        public bool DoesXmlDocumentContainsTestedValue(IList<KeyValuePair<XmlNode, XmlNode>> objXml, string testedValue)
        {
            // Same as the name search, but tested against the value node of each pair.
            return objXml.Any(pair => DoesXmlNodeContainsTestedString(pair.Value, testedValue));
        }

        /// <summary>
        /// checks whether a specific node is equals a specific string
        /// </summary>
        public bool DoesXmlNodeContainsTestedString(XmlNode node, string testedValue)
        {
            // Despite Contains in its name, this is a whole-string comparison ignoring case under
            // the current culture: with testedValue "Path", node text "PATH" matches but "MyPath"
            // does not. A null node throws NullReferenceException.
            return string.Equals(node.InnerText, testedValue, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Extracts a node with a specific index
        /// </summary>
        public XmlNode GetXmlNameNode(XmlDocument objXml, int i)
        {
            // GetElementsByTagName searches the whole document, not only the root's direct
            // children, and lists matches in document order; Item returns null when i is past the
            // last match.
            return objXml.GetElementsByTagName(ToolsAndDefs.WemXmlNode).Item(i);
        }

        /// <summary>
        /// Extracts a node value with a specific index
        /// </summary>
        public XmlNode GetXmlValueNode(XmlDocument objXml, int i)
        {
            // This index and the one in GetXmlNameNode refer to separate lists, so the i-th name
            // pairs with the i-th value by position alone, not by a shared parent element.
            return objXml.GetElementsByTagName(ToolsAndDefs.WemXmlValue).Item(i);
        }

        /// <summary>
        /// Retrieves all <properties> of an XML document
        /// </summary>
        public IList<KeyValuePair<XmlNode, XmlNode>> GetNodeNameValuePairs(XmlDocument objXml)
        {
            // A document that was never loaded has no DocumentElement, which gives null here and a
            // warning in debug mode.
            var xmlRootEle = objXml.DocumentElement;
            if (xmlRootEle == null)
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    _logger.AddWarning(MiscUtils.GetCodePath(),
                        Strings.Event_AgentDebugXmlDocumentIsEmpty);
                return null;
            }

            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(),
                    xmlRootEle.ChildNodes.Count + Strings.Event_AgentDebugPropertiesFound);

            var keyValuePairs = new List<KeyValuePair<XmlNode, XmlNode>>();
            // The loop runs once per child node of the root, while the nodes come from
            // document-wide name and value lists. Example: three property children, each with one
            // name and one value, give three pairs. If the second property lacks its value, index
            // 1 pairs the second name with the third value, and index 2 finds no value and is
            // dropped.
            for (var i = 0; i < xmlRootEle.ChildNodes.Count; i++)
            {
                var keyValuePair = GetNodeNameValuePair(objXml, i);
                var key = keyValuePair.Key;
                var value = keyValuePair.Value;
                // Indexes with a missing name or value come back as a pair of nulls and are
                // skipped, so the returned list never holds a null node.
                if (key != null && value != null)
                {
                    keyValuePairs.Add(keyValuePair);
                }
            }
            return keyValuePairs;
        }

        /// <summary>
        /// Retrieves a <property> of an XML document
        /// </summary>
        public KeyValuePair<XmlNode, XmlNode> GetNodeNameValuePair(XmlDocument objXml, int i)
        {
            var nodeXmlNode = GetXmlNameNode(objXml, i);
            var nodeXmlValue = GetXmlValueNode(objXml, i);
            // Either node missing yields a pair of two nulls, which GetNodeNameValuePairs drops.
            if (nodeXmlNode == null || nodeXmlValue == null)
            {
                return new KeyValuePair<XmlNode, XmlNode>(null, null);
            }

            // The debug event carries the index and both inner texts, so each property's name and
            // value text appear in the log in debug mode.
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format(Strings.Event_AgentDebugPropertyFound,
                    i, nodeXmlNode.InnerText, nodeXmlValue.InnerText));

            return new KeyValuePair<XmlNode, XmlNode>(nodeXmlNode, nodeXmlValue);
        }

        /// <summary>
        /// Checks if an INI file exists
        /// </summary>
        public bool TestIniFileExistence(string iniTgPath)
        {
            //Test for file existence
            if (IOHelper.FileExistsAsync(iniTgPath,
                    _agentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
            {
                return true;
            }

            // Same timed check and debug-only failure log as TestXmlFileExistence, applied to INI
            // paths.
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddException(MiscUtils.GetCodePath(),
                    Strings.Event_AgentDebugIOIniFileExistenceCheckFailure);

            return false;
        }

        /// <summary>
        /// Gets a value from an INI file
        /// </summary>
        public string GetValueFromIniFile(string iniTgPath, string iniTgSection, string iniTgValue)
        {
            var myIniFile = new INIHelper(iniTgPath);
            return myIniFile.ReadString(iniTgSection, iniTgValue, string.Empty);
        }

        /// <summary>
        /// Copies shortcuts(.lnk) from a specific directory
        /// </summary>
        public void ProcessLnkCopy(string previousFolderPath, string newFolderPath)
        {
            // The target is checked with the timed existence test bounded by
            // AgentNetworkResourceCheckTimeoutValue. If creating it fails, a warning is logged and
            // no copy is attempted.
            if(!IOHelper.DirectoryExistsAsync(newFolderPath, _agentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
            {
                try
                {
                    Directory.CreateDirectory(newFolderPath);
                }
                catch (Exception ex)
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), string.Format(Strings.Event_FailToCreateDirectory, newFolderPath, ex.Message));
                    return;
                }
                
            }

            // A missing source folder ends the method silently, after the target folder may
            // already have been created above.
            if (!Directory.Exists(previousFolderPath))
                return;
            foreach (var existingFilePath in Directory.GetFiles(previousFolderPath, "*.lnk"))
            {
                try
                {
                    // Copies without overwrite: a shortcut of the same name already in the target
                    // makes File.Copy throw IOException, which is logged as a warning and leaves
                    // that target file unchanged, while other files are still copied.
                    File.Copy(existingFilePath, String.Format(@"{0}\{1}", newFolderPath,
                        Path.GetFileName(existingFilePath)));
                }
                catch (Exception ex)
                {
                    // at first connection, lnk may not exist in any way
                    _logger.AddWarning(MiscUtils.GetCodePath(),
                        string.Format(Strings.Event_FailLnkCopyExecution, existingFilePath, ex.Message));
                }
            }
        }

        /// <summary>
        /// Copies desktop shortcuts(.lnk) into a specific folder
        /// </summary>
        public void ProcessDesktopLnkCopy(string newFolderPath)
        {
            // The single source is Desktop.lnk in the common programs folder. It is copied with
            // overwrite into newFolderPath, which must already exist, since this method creates no
            // folder.
            String desktopLnkPath = String.Format(@"{0}\Desktop.lnk", SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.CommonPrograms));
            try
            {
                File.Copy(desktopLnkPath, String.Format(@"{0}\{1}", newFolderPath,
                            Path.GetFileName(desktopLnkPath)), true);
            }
            catch (Exception ex)
            {
                // at first connection, lnk may not exist in any way
                _logger.AddWarning(MiscUtils.GetCodePath(),
                    string.Format(Strings.Event_FailDesktopLnkCopyExecution, desktopLnkPath, ex.Message));
            }
        }

        /// <summary>
        /// Check if an agent is running in desktop environment (1) vs in an application environment
        /// </summary>
        public bool IsRunningInaDesktop()
        {
            try
            {
                // The session counts as a desktop only when neither RDS nor the Obrotro session for
                // this session ID reports an initial program. A published application sets one of
                // them.
                if ((string.IsNullOrEmpty(RdsHelper.GetCurrentRdsInitialProgram()))
                    && (string.IsNullOrEmpty(ObrotroProductsInfos.XdInitialProgram(_agentSettings.RuntimeValues.RdsSessionId))))
                    return true;
            }
            catch (Exception ex)
            {
                // Any exception while querying the session is logged, and the session is then
                // treated as a desktop.
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return true;
            }

            // Reached when either source reports an initial program.
            return false;

        }

        /// <summary>
        /// Retrieves a registry value path from its string
        /// </summary>
        public string GetRegistryValueNameFromString(string[] myRegValuePath)
        {
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(),
                    Strings.Event_AgentDebugRegValueNameFetch);
            // The value name is the last path segment: "HKCU\Software\Vendor\Setting" split on
            // backslashes gives four parts, and this returns "Setting". An empty array throws
            // IndexOutOfRangeException, and a path ending in a backslash gives an empty name,
            // which RegistryKey.GetValue reads as the key's default value.
            var myRegValue = myRegValuePath[myRegValuePath.Length - 1];

            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(),
                    Strings.Event_AgentDebugRegValueNameValue + myRegValue);
            return myRegValue;
        }

        /// <summary>
        /// Retrieves a registry path formatted data from its string formatted path
        /// </summary>
        public string GetRegistryValueRootFromString(string[] myRegValuePath)
        {
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(),
                    Strings.Event_AgentDebugRegValueParentKeyFetch);
            var myRegValueRoot = string.Empty;
            // Joins the segments between the hive (index 0) and the value name (last index), each
            // followed by a backslash: [HKCU, Software, Vendor, Setting] gives "Software\Vendor\".
            // With two or fewer segments the loop does not run and the result is empty.
            for (var i = 1; i < myRegValuePath.Length - 1; i++)
            {
                myRegValueRoot += myRegValuePath[i] + @"\";
            }

            // When the loop appended anything, the last character is always a backslash, and this
            // removes it, so the example becomes "Software\Vendor".
            if (MiscUtils.Right(myRegValueRoot, 1) == @"\")
                myRegValueRoot = MiscUtils.Left(myRegValueRoot, myRegValueRoot.Length - 1);
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(),
                    Strings.Event_AgentDebugRegValueParentKeyValue + myRegValueRoot);
            return myRegValueRoot;
        }

        /// <summary>
        /// Retrieves a registry path root key object from its string formatted path
        /// </summary>
        public RegistryKey GetRegistryValueRootKey(string[] myRegValuePath)
        {
            // Only the first segment, upper-cased, selects the hive, so "hklm" and
            // "HKEY_LOCAL_MACHINE" both match. Any hive other than these three, HKEY_USERS
            // included, gives null.
            var key = myRegValuePath[0].ToUpper();
            if ((key == @"HKEY_LOCAL_MACHINE") || (key == @"HKLM"))
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        Strings.Event_AgentDebugRegValueLMKeyRecognized);
                return Registry.LocalMachine;
            }
            if ((key == @"HKEY_CURRENT_USER") || (key == @"HKCU"))
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        Strings.Event_AgentDebugRegValueCUKeyRecognized);
                return Registry.CurrentUser;
            }
            if ((key == @"HKEY_CLASSES_ROOT") || (key == @"HKCR"))
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        Strings.Event_AgentDebugRegValueCKeyRecognized);
                return Registry.ClassesRoot;
            }
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddException(MiscUtils.GetCodePath(),
                    Strings.Event_AgentDebugRegValueCROOTKeyUnrecognized);
            return null;
        }

        /// <summary>
        /// Retrieves a registry value data from its string formatted path
        /// </summary>
        public string GetRegistryValueFromStringPath(string rPath)
        {
            try
            {
                // Null or empty input is returned unchanged. Throughout this method the input
                // string is the fallback result, so a failed lookup cannot be told apart from a
                // value whose data equals the path. That covers an unknown hive, a missing key, a
                // missing value and any exception.
                if (string.IsNullOrEmpty(rPath) || string.IsNullOrEmpty(rPath))
                {
                    return rPath;
                }

                // Splits on single backslashes. For example, "HKLM\Software\Vendor\InstallDir"
                // gives hive LocalMachine, parent key "Software\Vendor" and value name
                // "InstallDir".
                var myRegPath = rPath.Split('\\');

                var myRegRootKey = GetRegistryValueRootKey(myRegPath);
                if (myRegRootKey == null)
                    return rPath;

                var myRegParentKey = GetRegistryValueRootFromString(myRegPath);
                var myRegValue = GetRegistryValueNameFromString(myRegPath);

                if (_agentSettings.AgentLogs.AgentDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        Strings.Event_AgentDebugRegValueQueryKeyWithName + myRegParentKey);
                // Opened read-only; a missing key returns null and the input comes back, while a
                // permission error throws into the catch below, which also returns the input.
                RegistryKey keyParent = myRegRootKey.OpenSubKey(myRegParentKey, false);
                if (keyParent == null)
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format(Strings.Event_AgentDebugRegValueQueryKeyWithNameError, myRegParentKey));
                    return rPath;
                }

                // The using block disposes the parent key on every way out, including the early
                // return of the value text.
                using (keyParent)
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            Strings.Event_AgentDebugRegValueValueQuery + myRegValue);
                    // The value is read twice, once to test for null and once to convert. GetValue
                    // with default options expands environment variables in expand-string data;
                    // other kinds are turned into text by ToString.
                    if (keyParent.GetValue(myRegValue, null) != null)
                    {
                        return keyParent.GetValue(myRegValue).ToString();
                    }
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            String.Format(Strings.Event_AgentDebugRegValueValueQueryFailsParsingRegValue, myRegValue));
                }
            }
            catch (Exception ex)
            {
                // Logged through AddException whether or not debug mode is on, unlike the other
                // failure paths here, before falling through to return the unchanged input.
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return rPath;
        }

        #endregion
    }
}
