/*
 * Clears a user's session of inherited resources: network printer connections found through WMI,
 * mapped network drives and their HKCU\Network keys, .lnk shortcuts in the desktop, Start Menu,
 * Quick Launch and WinX folders, and taskbar and Start Menu pins. InitialEnvironmentCleanUp and
 * InitialDesktopUiCleanUp combine the per-area methods. Each per-area method catches and logs its
 * own exceptions and returns false instead of throwing, so the callers fold their results into one
 * success flag. File and folder removals go through TryDeleteExistingFile and TryDeleteDirectory,
 * which check existence with a timeout from the settings and retry once after clearing read-only
 * attributes. Folder paths, the debug flag and the preserve lists are read from IAgentSettings on
 * every call.
 */
#region

using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Shell;
using Dravenor.Utilities.Microsoft.Windows.Shell_Helpers;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

#endregion

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Holds no per-run state, so its public methods can be called in any order and more than once;
    /// only the settings-driven folder paths decide what gets removed.
    /// </summary>
    public class ObjectsCleanupController
    {
        /// <summary>
        /// Receives debug events when AgentDebugMode is on, and warnings or exceptions for every
        /// failure that turns a result false.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Supplies the folder locations, the preserve rules for printers, the network-check
        /// timeout and the debug switch used throughout.
        /// </summary>
        private readonly IAgentSettings _agentSettings;
        /// <summary>
        /// Used only to expand %HOMEDRIVE%, which decides the one network drive that
        /// DeleteUserNetworkDrives leaves in place.
        /// </summary>
        private readonly DynamicTokensController _dynamicTokensController;

        /// <summary>
        /// The tokens controller is built here from the same logger and settings, so token
        /// expansion sees the same configuration as the cleanup.
        /// </summary>
        public ObjectsCleanupController(ILogger logger, IAgentSettings agentSettings)
        {
            _logger = logger;
            _agentSettings = agentSettings;
            _dynamicTokensController = new DynamicTokensController(_logger, _agentSettings);
        }

        /// <summary>
        /// Runs printers, drives, standard shortcuts and pinned shortcuts in that order; a failing
        /// step does not stop the later ones, and the result is false if any step returned false.
        /// </summary>
        public bool InitialEnvironmentCleanUp()
        {
            var success = true;

            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Doing an environment cleanup: Delete user network printers.");
            if (!DeleteUserNetworkPrinters()) success = false;

            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Doing an environment cleanup: Delete user network drives.");
            if (!DeleteUserNetworkDrives()) success = false;

            // Passing false only changes the log wording to "Environment"; the folders cleaned are
            // the same as for the desktop UI cleanup.
            if (!InitialStandardShortcutsCleanup(false)) success = false;

            if (!InitialPinnedShortcutsCleanup(false)) success = false;

            return success;
        }

        /// <summary>
        /// The non-short-circuit &amp; makes the pinned cleanup run even when the standard cleanup
        /// fails; with &amp;&amp; a false first result would skip unpinning entirely.
        /// </summary>
        public bool InitialDesktopUiCleanUp()
        {
            return InitialStandardShortcutsCleanup(true) & InitialPinnedShortcutsCleanup(true);
        }

        /// <summary>
        /// The flag only selects the "Desktop UI" or "Environment" wording in debug messages; all
        /// versions clear desktop, Start Menu and Quick Launch shortcuts, and Windows 8 or later
        /// also clears the WinX folders.
        /// </summary>
        public bool InitialStandardShortcutsCleanup(bool isDesktopUi)
        {
            var success = true;

            var cleanType = (isDesktopUi ? "Desktop UI" : "Environment");

            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Doing a {cleanType} cleanup: Delete user desktop shortcuts.");
            if (!DeleteUserDesktopShortcuts()) success = false;

            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Doing a {cleanType} cleanup: Delete user start menu shortcuts.");
            if (!DeleteUserStartMenuShortcuts()) success = false;

            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Doing a " + (isDesktopUi ? "Desktop UI" : "Environment") + " cleanup: Delete user quicklaunch shortcuts.");
            if (!DeleteUserQuickLaunchShortcuts()) success = false;

            // Before Windows 8 the method returns the result of the first three steps, because the
            // WinX step is not attempted on those versions.
            if (!VersionInfo.IsWindows8OrGreater()) return success;

            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Doing a {cleanType} cleanup: Delete user start button context menu shortcuts.");
            if (!DeleteUserStartButtonContextMenuShortcuts()) success = false;

            return success;
        }

        /// <summary>
        /// Unpins taskbar shortcuts first and then Start Menu shortcuts; both run even if the first
        /// fails.
        /// </summary>
        public bool InitialPinnedShortcutsCleanup(bool isDesktopUi)
        {
            var success = true;
            var cleanType = (isDesktopUi ? "Desktop UI" : "Environment");

            // On systems older than Windows 7 nothing is attempted and the method reports success.
            if (!VersionInfo.IsWindows7OrGreater()) return true;

            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Doing a {cleanType} cleanup: Unpin user taskbar pinned shortcuts.");
            if (!UnPinUserTaskBarPinnedShortCuts()) success = false;

            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Doing a {cleanType} cleanup: Unpin user start menu pinned shortcuts.");
            if (!UnPinUserStartMenuPinnedShortCuts()) success = false;

            return success;
        }

        /// <summary>
        /// Removes per-user network printer connections unless a preserve rule from CleanupActions
        /// matches. Only a failure of the WMI query or its enumeration makes the result false; a
        /// failed removal of one printer is logged and the loop continues.
        /// </summary>
        public bool DeleteUserNetworkPrinters()
        {
            // Passed by reference to RemovePrinterConn on every call, so it carries whatever the
            // previous call left in it.
            var rc = 0;
            var success = true;

            try
            {
                // The WQL filter keeps only non-local network printers, so locally attached
                // printers are never candidates for removal.
                var wmiQuery = new ManagementObjectSearcher("select * from Win32_Printer where Local=False and Network=True");
                using (var oReturn = wmiQuery.Get())
                {
                    // An empty result skips the loop and only writes a debug event; the method
                    // still returns true.
                    if (oReturn.Count > 0)
                    {
                        foreach (var queryObj in oReturn.Cast<ManagementObject>())
                        {
                            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Printer is a Network printer.");

                            // Name is the value later handed to RemovePrinterConn and is part of
                            // the key for the specific-printer list.
                            var upn = queryObj.Properties["Name"].Value;
                            var printerDescription = queryObj.Properties["Description"].Value;
                            var printerStatus = queryObj.Properties["PrinterStatus"].Value;
                            if (_agentSettings.AgentLogs.AgentDebugMode)
                            {
                                _logger.AddEvent(MiscUtils.GetCodePath(), $"Printer found: {upn}");
                                _logger.AddEvent(MiscUtils.GetCodePath(), $"Printer found: {upn} -- Status: {printerStatus}");
                                _logger.AddEvent(MiscUtils.GetCodePath(), $"Printer found: {upn} -- Description: {printerDescription ?? string.Empty}");
                            }

                            var doNotDelete = false;
                            // Case-insensitive substring test: a description such as "HP LaserJet
                            // (Autocreated Client Printer)" lowers to text containing "autocreated
                            // client printer", so the printer is kept; a null description skips
                            // this rule.
                            if (_agentSettings.CleanupActions.PreserveAutocreatedPrinters && printerDescription != null && printerDescription.ToString().ToLower().IndexOf("Autocreated client printer".ToLower(), StringComparison.Ordinal) >= 0)
                            {
                                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), upn + " is autocreated. Not deleting this printer connection.");
                                doNotDelete = true;
                            }

                            // Entries in SpecificPreservedPrinters must equal "<Description> on
                            // <Name>" exactly and case-sensitively, e.g. description "HP LaserJet"
                            // and name "\\srv\hp1" give "HP LaserJet on \\srv\hp1"; a null
                            // description produces " on \\srv\hp1".
                            if (_agentSettings.CleanupActions.PreserveSpecificPrinters && _agentSettings.CleanupActions.SpecificPreservedPrinters.Find(x => x == printerDescription + @" on " + upn) != null)
                            {
                                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), upn + " is specific printer saved. Not deleting this printer connection.");
                                doNotDelete = true;
                            }

                            // Either preserve rule is enough to keep the printer; the two checks
                            // only set the flag, so both are evaluated and may both log.
                            if (!doNotDelete)
                            {
                                try
                                {
                                    // Each removal has its own try, so one printer that cannot be
                                    // removed does not stop the others, and it does not change the
                                    // returned result.
                                    NetworkPrinterUtils.RemovePrinterConn(upn.ToString(), ref rc);
                                }
                                catch (Exception ex)
                                {
                                    _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "No printer is found.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when creating or running the WMI query fails; no printers are processed
                // after this point.
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Disconnects every network drive except the one whose two-character name equals the
        /// expanded %HOMEDRIVE% value. Each drive has its own try block, so one bad drive does
        /// not stop the rest.
        /// </summary>
        public bool DeleteUserNetworkDrives()
        {
            // Starts true and is cleared by any failed disconnect, restore or registry step, while
            // the loop still moves on to the next drive.
            var success = true;
            try
            {
                // first mapped drvie must not be deleted
                var sFirstMappedDriveLetter = _dynamicTokensController.ExpandEnvironmentVariables("%HOMEDRIVE%");

                // The expanded value is compared as a plain string with each drive's first two
                // characters, so it only matches when it has the "H:" form in the same letter
                // case.
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "FirstMappedDrive: " + sFirstMappedDriveLetter);

                // Only drives that DriveInfo reports as network drives are considered; local and
                // removable drives are never touched.
                foreach (var item in DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Network))
                {
                    try
                    {
                        // Cuts a root such as "Z:\" down to "Z:", the form used for the
                        // %HOMEDRIVE% comparison, the disconnect calls and the registry key name.
                        var sZDrive = item.Name.Substring(0, 2);
                        if (sZDrive != sFirstMappedDriveLetter)
                        {
                            // A ready drive is disconnected at once. A drive that is not ready is
                            // first passed to RestoreConnection and then disconnected, so both
                            // branches end with the same disconnect and registry removal.
                            if (item.IsReady)
                            {
                                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Drive " + sZDrive + " IS ready");

                                try
                                {
                                    // Failure here is logged and marks the result false, but the
                                    // registry step below still runs for the same drive.
                                    NetworkDriveUtils.DisconnectDrive(sZDrive, true);
                                }
                                catch (Exception ex)
                                {
                                    _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                                    success = false;
                                }

                                try
                                {
                                    // Deletes the drive's subkey under HKCU\Network only when
                                    // OpenSubKey finds it, so a drive with no persisted entry
                                    // raises no error here.
                                    if (Registry.CurrentUser.OpenSubKey($@"Network\{MiscUtils.Left(sZDrive, 1)}") != null) Registry.CurrentUser.OpenSubKey(@"Network", true).DeleteSubKeyTree(MiscUtils.Left(sZDrive, 1));
                                }
                                catch (Exception ex)
                                {
                                    _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                                    success = false;
                                }
                            }
                            else
                            {
                                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Drive {sZDrive} IS *NOT* ready");
                                try
                                {
                                    // Each step in this branch has its own try, so a failed
                                    // restore still lets the disconnect and the registry removal
                                    // run.
                                    NetworkDriveUtils.RestoreConnection(sZDrive);
                                }
                                catch (Exception ex)
                                {
                                    _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                                    success = false;
                                }

                                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Drive {sZDrive} try to remap before remove from mapped drives");
                                try
                                {
                                    NetworkDriveUtils.DisconnectDrive(sZDrive, true);
                                }
                                catch (Exception ex)
                                {
                                    _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                                    success = false;
                                }

                                try
                                {
                                    if (Registry.CurrentUser.OpenSubKey(@"Network\" + MiscUtils.Left(sZDrive, 1) + @"") != null) Registry.CurrentUser.OpenSubKey(@"Network", true).DeleteSubKeyTree(MiscUtils.Left(sZDrive, 1));
                                }
                                catch (Exception ex)
                                {
                                    _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                                    success = false;
                                }
                            }
                        }
                        else
                        {
                            // The home drive is left mapped and does not affect the result.
                            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Skipping drive {sZDrive} as its linked to UNC path for profile access.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches errors outside the inner tries, such as a drive whose Name or
                        // IsReady cannot be read, and then continues with the next drive.
                        _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failure of the %HOMEDRIVE% expansion or of DriveInfo.GetDrives; no drive
                // is processed in that case.
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Deletes the .lnk files directly in the user's desktop folder; subfolders and other file
        /// types stay.
        /// </summary>
        public bool DeleteUserDesktopShortcuts()
        {
            var success = true;
            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Get files in desktop folder: " + _agentSettings.RuntimeValues.UserDesktopFolder);

                // GetFiles searches only the top directory here, and a three-letter extension
                // pattern such as "*.lnk" also matches longer extensions that begin with .lnk.
                foreach (var file in Directory.GetFiles(_agentSettings.RuntimeValues.UserDesktopFolder, "*.lnk"))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Checking {0}" + file);
                    // &= keeps the loop going after a failed delete while remembering that
                    // something failed.
                    success &= TryDeleteExistingFile(file);
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable desktop folder ends up here, is logged as a warning and
                // gives false.
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Makes five independent passes: root .lnk files, root subfolders except Programs, Startup
        /// .lnk files, Programs .lnk files, and Programs subfolders except Startup. Each pass has
        /// its own try, so a missing folder in one pass does not skip the later ones.
        /// </summary>
        public bool DeleteUserStartMenuShortcuts()
        {
            var success = true;
            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Checking files in Start Menu folder: {_agentSettings.RuntimeValues.UserStartMenuFolder}");
                foreach (var file in Directory.GetFiles(_agentSettings.RuntimeValues.UserStartMenuFolder, "*.lnk"))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting File: {file}");
                    success &= TryDeleteExistingFile(file);
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Deleting directories in Start Menu.");
                foreach (var directory in Directory.GetDirectories(_agentSettings.RuntimeValues.UserStartMenuFolder))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting directory: {directory}");
                    // The full paths are compared culture-aware and case-insensitive, so the
                    // configured Programs path must match the enumerated form exactly, apart from
                    // case, to be spared.
                    if (!string.Equals(directory, _agentSettings.RuntimeValues.UserStartMenuProgramsFolder, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // TryDeleteDirectory deletes recursively, so every subfolder other than
                        // Programs goes with all its contents, whatever the file types.
                        success &= TryDeleteDirectory(directory);
                    }
                    else
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Skipping Deleting directory: {directory} as it's the Programs Direcotry.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Deleting files in Start Menu\\Programs\\Startup.");
                // Startup shortcuts are deleted here even though the Startup folder itself is kept
                // by the last pass.
                foreach (var file in Directory.GetFiles(_agentSettings.RuntimeValues.UserStartMenuStartupFolder, "*.lnk"))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting File: {file}");
                    success &= TryDeleteExistingFile(file);
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Deleting files in Start Menu\\Programs");
                // Runs after the Startup pass, but Programs is not searched recursively, so the
                // files in Startup are not reached again here.
                foreach (var file in Directory.GetFiles(_agentSettings.RuntimeValues.UserStartMenuProgramsFolder, "*.lnk"))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting File: {file}");
                    success &= TryDeleteExistingFile(file);
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "Deleting directories in Start Menu\\Programs");
                foreach (var file in Directory.GetDirectories(_agentSettings.RuntimeValues.UserStartMenuProgramsFolder))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting directory: {file}");
                    // Do NOT delete Startup folder.
                    if (!string.Equals(file, _agentSettings.RuntimeValues.UserStartMenuStartupFolder, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Removes whole program-group folders under Programs with everything in
                        // them; only the Startup folder is excluded.
                        success &= TryDeleteDirectory(file);
                    }
                    else
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Skipping Deleting directory: {file} as it's the Startup Folder.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Works on the subfolders of &lt;LocalAppData&gt;\Microsoft\Windows\WinX and deletes only
        /// the .lnk files inside them; the folders themselves stay, and loose files at the WinX
        /// root are not touched.
        /// </summary>
        public bool DeleteUserStartButtonContextMenuShortcuts()
        {
            var success = true;
            try
            {
                var location = string.Format(@"{0}\Microsoft\Windows\WinX", _agentSettings.RuntimeValues.UserLocalAppDataFolder);
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting Files and Folders in directory {location}");
                foreach (var file in Directory.GetDirectories(location))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting directory: {file}");
                    // EndsWith is tested on the full path, so any subfolder whose name ends in
                    // "x86" is left alone whatever the letter case.
                    if (!file.EndsWith(@"x86", StringComparison.CurrentCultureIgnoreCase))
                    {
                        foreach (var subFile in Directory.GetFiles(file, "*.lnk"))
                        {
                            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting File: {subFile}");
                            success &= TryDeleteExistingFile(subFile);
                        }
                    }
                    else
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"The folder is a x86, will not be deleted {file}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Prunes empty folder trees instead of deleting shortcuts. Folders that still hold any
        /// file survive, and only their empty descendants are removed.
        /// </summary>
        public bool DeleteUserOrphanedStartMenuShortcuts()
        {
            var success = true;
            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting directories in Start Menu folder: {_agentSettings.RuntimeValues.UserStartMenuFolder}");
                foreach (var file in Directory.GetDirectories(_agentSettings.RuntimeValues.UserStartMenuFolder))
                {
                    // Programs is excluded both by its configured path and by the literal
                    // <StartMenu>\Programs path, so a configured path written in another form
                    // still cannot be pruned.
                    if (!string.Equals(file, _agentSettings.RuntimeValues.UserStartMenuProgramsFolder, StringComparison.CurrentCultureIgnoreCase)
                        && !string.Equals(file, _agentSettings.RuntimeValues.UserStartMenuFolder + @"\Programs", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting directory: {file}");
                        // Subfolders with nothing in them are removed, so a group folder whose
                        // shortcuts were deleted earlier disappears here.
                        success &= TryCleanEmptyDirectories(file);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
            }

            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting directories in Start Menu Programs folder: {_agentSettings.RuntimeValues.UserStartMenuProgramsFolder}");
                // The second pass goes one level down into Programs, skipping Startup so that the
                // folder survives even when it is empty.
                foreach (var file in Directory.GetDirectories(_agentSettings.RuntimeValues.UserStartMenuProgramsFolder))
                {
                    if (!string.Equals(file, _agentSettings.RuntimeValues.UserStartMenuStartupFolder, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting directory: {file}");
                        success &= TryCleanEmptyDirectories(file);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Deletes Quick Launch .lnk files except those whose names match the Internet Explorer or
        /// Show Desktop patterns.
        /// </summary>
        public bool DeleteUserQuickLaunchShortcuts()
        {
            var success = true;
            try
            {
                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting Files in QuickLaunch Folder: {_agentSettings.RuntimeValues.UserQuickLaunchFolder}");
                foreach (var file in Directory.GetFiles(_agentSettings.RuntimeValues.UserQuickLaunchFolder, "*.lnk"))
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Checking for quicklanuch lnk: {file}");
                    var fileName = Path.GetFileName(file);
                    if (fileName != null)
                    {
                        // The patterns are unanchored and case-insensitive, so "Launch Internet
                        // Explorer Browser.lnk" or "internet explorer (2).lnk" is also kept.
                        var internetExplorer = Regex.Match(fileName, @"Internet Explorer.*?lnk", RegexOptions.IgnoreCase).Success;
                        var showDesktop = Regex.Match(fileName, @"Show Desktop.*?lnk", RegexOptions.IgnoreCase).Success;
                        if (!internetExplorer && !showDesktop)
                        {
                            success &= TryDeleteExistingFile(file);
                        }
                        else
                        {
                            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Not Deleting: {file}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Collects .lnk files from two places,
        /// &lt;AppData&gt;\&lt;PinnedShortcutsCachesLocation&gt;\TaskBar and the user's taskbar
        /// pinned-icons folder, then unpins and deletes each one.
        /// </summary>
        public bool UnPinUserTaskBarPinnedShortCuts()
        {
            var success = true;

            try
            {
                // Both GetFiles calls run inside one statement, so if either folder is missing the
                // outer catch fires and neither list is processed.
                var allTaskBarPinnedShortcutsFiles = Directory.GetFiles(string.Format(@"{0}\{1}\TaskBar", _agentSettings.RuntimeValues.UserAppDataFolder, _agentSettings.AgentValues.PinnedShortcutsCachesLocation), "*.lnk")
                        .Concat(Directory.GetFiles(_agentSettings.RuntimeValues.UserTaskBarPinnedIconsFolder, "*.lnk"))
                        .ToArray();

                foreach (var folder in allTaskBarPinnedShortcutsFiles)
                {
                    try
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Start TASKBAR delete {folder}");
                        // The link is opened only to check that it has a target. It is disposed
                        // before unpinning, and continue inside the using still disposes it.
                        using (ShellLink shortcut = new ShellLink())
                        {
                            try
                            {
                                shortcut.Open(folder);
                            }
                            catch (Exception ex)
                            {
                                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                                // A link that cannot be opened is skipped without unpinning or
                                // deleting it and without making the result false.
                                continue;
                            }
                            // Links with an empty target are skipped the same way, so they stay on
                            // disk.
                            if (string.IsNullOrEmpty(shortcut.Target))
                            {
                                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddWarning(MiscUtils.GetCodePath(), $"Shortcut has no target -- skipping {folder}");
                                continue;
                            }
                        }
                        // A failed unpin is only logged; the .lnk file is still deleted below, and
                        // only the delete decides the result.
                        if (!IconsPinUnPin.UnpinFromTaskbar(folder))
                        {
                            _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to Unpin from TaskBar {folder}");
                        }
                        success &= TryDeleteExistingFile(folder);
                    }
                    catch (Exception ex)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Mirrors the taskbar method for the Start Menu. It collects .lnk files from
        /// &lt;AppData&gt;\&lt;PinnedShortcutsCachesLocation&gt;\StartMenu and the Start Menu
        /// pinned-icons folder, skips links that cannot be opened or have no target, and unpins and
        /// deletes the rest.
        /// </summary>
        public bool UnPinUserStartMenuPinnedShortCuts()
        {
            var success = true;
            try
            {
                // As with the taskbar, a missing source folder makes GetFiles throw, and the whole
                // method then returns false without processing the other folder.
                var allStartMenuPinnedShortcutsFiles =
                        Directory.GetFiles(string.Format(@"{0}\{1}\StartMenu", _agentSettings.RuntimeValues.UserAppDataFolder, _agentSettings.AgentValues.PinnedShortcutsCachesLocation), "*.lnk")
                        .Concat(Directory.GetFiles(_agentSettings.RuntimeValues.UserStartMenuPinnedIconsFolder, "*.lnk"))
                        .ToArray();

                foreach (var folder in allStartMenuPinnedShortcutsFiles)
                {
                    try
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Start STARTMENU delete {folder}");
                        using (ShellLink shortcut = new ShellLink())
                        {
                            try
                            {
                                shortcut.Open(folder);
                            }
                            catch (Exception ex)
                            {
                                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                                continue;
                            }
                            if (string.IsNullOrEmpty(shortcut.Target))
                            {
                                if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddWarning(MiscUtils.GetCodePath(), $"Shortcut has no target -- skipping {folder}");
                                continue;
                            }
                        }
                        // The unpin result only produces a warning; the delete that follows runs
                        // either way.
                        if (!IconsPinUnPin.UnpinFromStartMenu(folder))
                        {
                            _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to Unpin from Start Menu {folder}");
                        }
                        success &= TryDeleteExistingFile(folder);
                    }
                    catch (Exception ex)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Deletes the .lnk files in the implicit-app pinned folder directly, with no unpin call
        /// and no target check.
        /// </summary>
        public bool UnPinUserImplicitAppsPinnedShortCuts()
        {
            var success = true;
            try
            {
                var allImplicitPinnedShortcutsFiles = Directory.GetFiles(_agentSettings.RuntimeValues.UserImplicitAppShortcutsPinnedIconsFolder, "*.lnk");

                foreach (var file in allImplicitPinnedShortcutsFiles)
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"Deleting Implicit Shortcut Pin: {file}");
                    success &= TryDeleteExistingFile(file);
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }
        
        /// <summary>
        /// Recurses depth-first, so children are pruned before the parent is checked. For empty
        /// nested folders A\B\C, C is deleted, then B becomes empty and is deleted, then A. If A
        /// holds a file, A stays but B and C still go.
        /// </summary>
        public bool TryCleanEmptyDirectories(string dir)
        {
            var success = true;

            try
            {
                // Process all subdirectories
                foreach (var subDir in Directory.EnumerateDirectories(dir))
                {
                    // The recursive call catches its own errors, so this catch only sees failures
                    // raised outside it; either way the sibling loop continues.
                    try
                    {
                        if (!TryCleanEmptyDirectories(subDir))
                        {
                            success = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                        success = false;
                    }
                }

                // Delete only if still empty
                if (!Directory.EnumerateFileSystemEntries(dir).Any())
                {
                    // Folders that still have entries are left without counting as a failure; only
                    // a failed delete of an empty folder makes the result false.
                    success &= TryDeleteDirectory(dir);
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Returns true only when the file was found and deleted. A file that the existence check
        /// reports missing, or that cannot be checked within the configured timeout, counts as a
        /// failure.
        /// </summary>
        public bool TryDeleteExistingFile(string sFile)
        {
            try
            {
                // The timeout from ExtraFeatures bounds the existence check, so a file on an
                // unreachable network path returns false instead of stalling the cleanup.
                if (!IOHelper.FileExistsAsync(sFile, _agentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue)) return false;
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

            try
            {
                // If the first delete throws, its exception is discarded and one retry follows
                // after clearing the read-only attribute; only the retry's error is logged.
                File.Delete(sFile);
            }
            catch (Exception ex)
            {
                // Try repetitiveDelete
                try
                {
                    IOHelper.RemoveReadOnlyAttribute(sFile);
                    File.Delete(sFile);
                }
                catch (Exception error)
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), error.Message);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same flow as TryDeleteExistingFile but for folders. A missing folder gives false, and
        /// the delete is recursive, so all contents go with the folder.
        /// </summary>
        public bool TryDeleteDirectory(string sFolder)
        {
            try
            {
                if (!IOHelper.DirectoryExistsAsync(sFolder, _agentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue)) return false;
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

            try
            {
                // Recursive deletion removes the whole tree, so callers that must keep a
                // subfolder, such as Programs or Startup, check for it before calling.
                Directory.Delete(sFolder, recursive: true);
            }
            catch (Exception ex)
            {
                try
                {
                    // Attributes are cleared on the folder before the single retry; if the retry
                    // also throws, its message is logged and false is returned.
                    IOHelper.RemoveReadOnlyAttributes(sFolder);
                    Directory.Delete(sFolder, recursive: true);
                }
                catch (Exception error)
                {
                    _logger.AddWarning(MiscUtils.GetCodePath(), error.Message);
                    return false;
                }
            }

            return true;
        }
    }
}
