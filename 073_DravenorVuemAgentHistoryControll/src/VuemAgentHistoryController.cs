/*
 * Keeps the agent's per-user record of previously processed tasks in the current user's registry
 * hive, under the cache root that the agent settings name. Each task type gets a subkey named
 * after its enum value, and some calls nest a further subkey per item name. A list is stored there
 * as serialized XML in a value named by HistoryTypeDictionary. Setters create missing subkeys,
 * readers turn a missing subkey or blank value into an empty list, and clearing writes an empty
 * string. Nearly every method first checks that the cache root exists, so the root must be created
 * elsewhere beforehand.
 */
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Dravenor.Vuem.Agent.History.Controllers
{
    /// <summary>
    /// One lock instance is shared by the methods here. GetPreviousTasksItems and the history get,
    /// set and clear methods take it through GetReadLock. The cache-state methods,
    /// ClearRemovedWorkingSetItemHistory and ClearPreviouslyUserKnownDirectoryServiceType open keys
    /// without it.
    /// </summary>
    public class VuemAgentHistoryController
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Supplies TasksExecCacheLocation, the path relative to HKEY_CURRENT_USER that every
        /// registry access builds on, plus the debug-mode flag and the data repository used for log
        /// text.
        /// </summary>
        private readonly IAgentSettings _agentSettings;
        /// <summary>
        /// The lock belongs to this controller instance, so two controllers over the same cache
        /// location do not coordinate with each other.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        /// <summary>
        /// Stores the dependencies as given with no null checks, so a null settings object only
        /// surfaces later, on the first registry path built from it.
        /// </summary>
        public VuemAgentHistoryController(ILogger logger, IAgentSettings agentSettings)
        {
            this._logger = logger;
            this._agentSettings = agentSettings;
        }

        #region RegistryHelpers

        /// <summary>
        /// Maps each task type to the value name that holds its serialized list. The value lives
        /// inside a subkey named after the task type itself, so StartMenu and ApplicationActions
        /// share one value name but still write to different keys. A task type missing from this
        /// map makes every set, get and clear call for it throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<VuemAgentTaskType, string> HistoryTypeDictionary =
            new Dictionary<VuemAgentTaskType, string>()
            {
                {VuemAgentTaskType.FolderRedirection, "PreviouslyRedirectedFolders"},
                {VuemAgentTaskType.ShortcutAction, "PreviouslyProcessedShortcutActions"},
                {VuemAgentTaskType.UIActions, "PreviouslyProcessedUIActions"},
                {VuemAgentTaskType.UIAccess, "PreviouslyProcessedUIAccess"},
                {VuemAgentTaskType.StartMenu, "PreviouslyProcessedApplicationActions"},
                {VuemAgentTaskType.ApplicationActions, "PreviouslyProcessedApplicationActions"},
                {VuemAgentTaskType.Printers, "PreviouslyProcessedPrinters"},
                {VuemAgentTaskType.VDIAssignment, "PreviouslyVDIAssignments"},
                {VuemAgentTaskType.AppSenseDataMigration, "PreviouslyProcessedAppSenseDataMigration"},
                {VuemAgentTaskType.AppSenseActions, "PreviouslyProcessedAppSenseActions"},
                {VuemAgentTaskType.DynamicEnvironmentVariables, "PreviouslyProcessedDynamicEnvironmentVariables"},
                {VuemAgentTaskType.RunOnceActions, "PreviouslyProcessedRunOnceActions"},
                {VuemAgentTaskType.IniFileActions, "PreviouslyProcessedIniFileActions"},
                {VuemAgentTaskType.CustomActionExecutionCommand, "PreviouslyProcessedCustomActions"},
                {VuemAgentTaskType.VirtualDesktopsAssignment, "PreviouslyVirtualDesktopsAssignments"},
                {VuemAgentTaskType.MachineGroups, "PreviouslyProcessedMachineGroups"},
                {VuemAgentTaskType.UserGroups, "PreviouslyProcessedUserGroups"},
                {VuemAgentTaskType.UserGroupResultantSids, "PreviouslyProcessedResultantSids"},
                {VuemAgentTaskType.ApplicationHistory, "PreviouslyProcessedApplicationHistory"},
                {VuemAgentTaskType.Application, "PreviouslyProcessedApplications"},
                {VuemAgentTaskType.UsvSettingsProcessing, "PreviouslyProcessedUsvSettings"},
                {VuemAgentTaskType.EnvironmentalSettings, "PreviouslyProcessedEnvironmentalSettings"},
                {VuemAgentTaskType.SystemUtilitiesSettings, "PreviouslyProcessedSystemUtilitiesSettings"},
                {VuemAgentTaskType.AppLockerConfigurationSettings, "PreviouslyProcessedAppLockerSettings"},
                {VuemAgentTaskType.ProcessNetworkDrive, "PreviouslyProcessedNetworkDrives"},
                {VuemAgentTaskType.VirtualDrive, "PreviouslyProcessedVirtualDrives"},
                {VuemAgentTaskType.RegistryData, "PreviouslyProcessedRegistryValues"},
                {VuemAgentTaskType.EnvVariablesTask, "PreviouslyProcessedEnvironmentVariables"},
                {VuemAgentTaskType.PortMapping, "PreviouslyProcessedPorts"},
                {VuemAgentTaskType.ProcessIniFileOperation, "PreviouslyProcessedIniFileOperations"},
                {VuemAgentTaskType.DirectoryOperation, "PreviouslyProcessedFileSystemOperations"},
                {VuemAgentTaskType.VuemUserDsn, "PreviouslyProcessedUserDsns"},
                {VuemAgentTaskType.FileAssociation, "PreviouslyProcessedFileAssociations"},
                {VuemAgentTaskType.VuemExtTasks, "PreviouslyProcessedExternalTasks"}
            };

        /// <summary>
        /// Readable names used only in debug log messages. The map is indexed directly, so a task
        /// type it lacks makes a debug-mode call throw while logging, even when the registry work
        /// would have succeeded.
        /// </summary>
        private static readonly
            Dictionary<VuemAgentTaskType, string> HistoryTypeDictionaryForAgentLogs = new Dictionary
                <VuemAgentTaskType, string>
                {
                    {VuemAgentTaskType.FolderRedirection, "Folder Redirection Actions"},
                    {VuemAgentTaskType.ShortcutAction, "Application Shortcut Actions"},
                    {VuemAgentTaskType.UIActions, "User Interface Actions"},
                    {VuemAgentTaskType.UIAccess, "User Interface Access Actions"},
                    {VuemAgentTaskType.StartMenu, "Start Menu Actions"},
                    {VuemAgentTaskType.ApplicationActions, "Ongoing Application Actions"},
                    {VuemAgentTaskType.Printers, "Printers Actions"},
                    {VuemAgentTaskType.VDIAssignment, "VDI Assignments Actions"},
                    {VuemAgentTaskType.AppSenseDataMigration, "AppSense Data Migration Actions"},
                    {VuemAgentTaskType.AppSenseActions, "AppSense Actions"},
                    {VuemAgentTaskType.DynamicEnvironmentVariables, "Dynamic Environment Variables Actions"},
                    {VuemAgentTaskType.RunOnceActions, "Run Once Actions"},
                    {VuemAgentTaskType.IniFileActions, "Ini File Actions"},
                    {VuemAgentTaskType.CustomActionExecutionCommand, "Custom Action Execution Actions"},
                    {VuemAgentTaskType.VirtualDesktopsAssignment, "Virtual Desktops Assignments Actions"},
                    {VuemAgentTaskType.MachineGroups, "Computer Attributes Groups Actions"},
                    {VuemAgentTaskType.UserGroups, "User Attributes Groups Actions"},
                    {VuemAgentTaskType.UserGroupResultantSids, "User Resultant Sid Actions"},
                    {VuemAgentTaskType.ApplicationHistory, "Application History Actions"},
                    {VuemAgentTaskType.Application, "Applications Actions"},
                    {VuemAgentTaskType.UsvSettingsProcessing, "User State Virtualization Settings"},
                    {VuemAgentTaskType.EnvironmentalSettings, "Environmental Settings"},
                    {VuemAgentTaskType.SystemUtilitiesSettings, "System Utilities Settings"},
                    {VuemAgentTaskType.AppLockerConfigurationSettings, "AppLocker Settings"},
                    {VuemAgentTaskType.ProcessNetworkDrive, "Network Drives Actions"},
                    {VuemAgentTaskType.VirtualDrive, "Virtual Drives Actions"},
                    {VuemAgentTaskType.RegistryData, "Registry Values Actions"},
                    {VuemAgentTaskType.EnvVariablesTask, "Environment Variables Actions"},
                    {VuemAgentTaskType.PortMapping, "Ports Actions"},
                    {VuemAgentTaskType.ProcessIniFileOperation, "Ini File Operations Actions"},
                    {VuemAgentTaskType.DirectoryOperation, "File System Operations Actions"},
                    {VuemAgentTaskType.VuemUserDsn, "User DSNs Actions"},
                    {VuemAgentTaskType.FileAssociation, "File Associations Actions"},
                    {VuemAgentTaskType.VuemExtTasks, "External Tasks Actions"},
                };

        /// <summary>
        /// Clears the resultant SID list stored directly on the UserGroupResultantSids subkey. The
        /// return value follows the type-level ClearTaskHistory.
        /// </summary>
        public bool ClearPreviouslyUserKnownGroups()
        {
            return ClearTaskHistory(VuemAgentTaskType.UserGroupResultantSids);
        }

        /// <summary>
        /// Removes the DirectoryPathUsed value from the cache root itself, not from a task-type
        /// subkey, and returns silently when the root is missing.
        /// </summary>
        public void ClearPreviouslyUserKnownDirectoryServiceType()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation, true))
            {
                if (key == null)
                {
                    return;
                }

                // RegistryKey.DeleteValue(string) throws when the value does not exist, so its
                // presence is checked first.
                if (key.GetValue("DirectoryPathUsed") != null)
                    key.DeleteValue("DirectoryPathUsed");
            }
        }

        /// <summary>
        /// Self-assigned applications use the ApplicationActions slot: the
        /// PreviouslyProcessedApplicationActions value under that type's subkey.
        /// </summary>
        public bool SetPreviouslyUserSelfAssignedApplications(List<VUEMUserAssignedApplication> assignedActions)
        {
            return SetTaskHistory<VUEMUserAssignedApplication>(VuemAgentTaskType.ApplicationActions, assignedActions);
        }

        /// <summary>
        /// Reads the list written by SetPreviouslyUserSelfAssignedApplications. A missing subkey or
        /// a cleared value gives true and an empty list.
        /// </summary>
        public bool GetPreviouslyUserSelfAssignedApplications(out List<VUEMUserAssignedApplication> assignedActions)
        {
            return GetTaskHistory<VUEMUserAssignedApplication>(VuemAgentTaskType.ApplicationActions,
                out assignedActions);
        }

        public bool ClearPreviouslyUserSelfAssignedApplications()
        {
            return ClearTaskHistory(VuemAgentTaskType.ApplicationActions);
        }

        /// <summary>
        /// Deletes the whole item subkey, with all its values and children, for an item no longer
        /// in the working set. Returns false only when the cache root is missing; an item that was
        /// never recorded still returns true.
        /// </summary>
        public bool ClearRemovedWorkingSetItemHistory(string itemName, VuemAgentTaskType vuemAgentTaskType)
        {
            if (Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation) == null)
            {
                return false;
            }

            // The existence check matters because DeleteSubKeyTree(string) throws when the subkey
            // is absent.
            if (Registry.CurrentUser.OpenSubKey($"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}\\{itemName}") != null)
            {
                Registry.CurrentUser.DeleteSubKeyTree($"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}\\{itemName}");
            }

            return true;
        }

        /// <summary>
        /// Reads a per-task flag from a value named after taskId in invariant digits, so task 42
        /// reads the value named 42 under the type subkey. A missing value defaults to 0 before
        /// MiscUtils.IntToBool is applied. A missing type subkey yields false, while a missing
        /// cache root yields true.
        /// </summary>
        public bool GetTaskCacheState(VuemAgentTaskType vuemAgentTaskType, long taskId)
        {
            bool cacheState;

            if (Registry.CurrentUser.OpenSubKey(
                    this._agentSettings.AgentValues
                        .TasksExecCacheLocation) !=
                null)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(
                           $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}", true))
                {
                    // The stored value is turned into text and then parsed, so a value that is not
                    // an integer string makes int.Parse throw FormatException rather than return
                    // false.
                    cacheState = key != null && MiscUtils.IntToBool(
                        int.Parse(key.GetValue(taskId.ToString(CultureInfo.InvariantCulture), 0).ToString()));
                }

                return cacheState;

            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Writes the flag as a DWORD through MiscUtils.BoolToInt, under the value named after
        /// taskId. Unlike the history setters it does not create the type subkey, so it returns
        /// false when that subkey is missing. When the cache root is missing it returns true
        /// without writing anything.
        /// </summary>
        public bool SetTaskCacheState(bool state, VuemAgentTaskType vuemAgentTaskType, long taskId)
        {
            if (Registry.CurrentUser.OpenSubKey(
                    this._agentSettings.AgentValues
                        .TasksExecCacheLocation) !=
                null)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(
                           $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}", true))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    key.SetValue(taskId.ToString(CultureInfo.InvariantCulture), MiscUtils.BoolToInt(state),
                        RegistryValueKind.DWord);
                }
            }

            return true;
        }

        /// <summary>
        /// Treats every subkey under the task type as one processed item, and carries its name in
        /// Name. It returns false only when the cache root is absent. A missing or empty type
        /// subkey still returns true with an empty list.
        /// </summary>
        public bool GetPreviousTasksItems(VuemAgentTaskType vuemAgentTaskType, out List<VUEMItem> processedItems)
        {
            using (_lock.GetReadLock())
            {
                // The list is assigned before any early return, so the out parameter is never
                // null, even when the method returns false.
                processedItems = new List<VUEMItem>();
                string[] registryFoldersSubKeys = null;

                if (Registry.CurrentUser.OpenSubKey(
                        this._agentSettings.AgentValues
                            .TasksExecCacheLocation) ==
                    null)
                {
                    return false;
                }

                using (var key = Registry.CurrentUser.OpenSubKey(
                           $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}", true))
                {
                    // Only subkey names are read here; values stored directly on the type key,
                    // such as a type-level history list, are not listed.
                    registryFoldersSubKeys = key?.GetSubKeyNames();
                }

                if (registryFoldersSubKeys != null && registryFoldersSubKeys.Length != 0)
                    processedItems.AddRange(registryFoldersSubKeys.Select(itemsSub => new VUEMItem()
                    {
                        Name = itemsSub
                    }));
                else if (this._agentSettings.AgentLogs.AgentDebugMode)
                {
                    // Logged only in debug mode. An empty type subkey and a missing one produce
                    // the same message.
                    this._logger.AddEvent(MiscUtils.GetCodePath(),
                        $"There are no previous record of {HistoryTypeDictionaryForAgentLogs[vuemAgentTaskType]}.");
                }

                return true;
            }
        }

        /// <summary>
        /// Stores the list under a per-item subkey, TasksExecCacheLocation\Type\itemName, so each
        /// item keeps its own history. The log text elsewhere treats the item name as a key into
        /// the items/SIDs dictionary. Returns false when the cache root is missing, or when the
        /// subkey cannot be opened for writing after it is created.
        /// </summary>
        public bool SetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, string itemName,
            IList<T> assignedActions)
        {
            using (_lock.GetReadLock())
            {
                if (Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation) == null)
                {
                    return false;
                }

                var registryKeyName =
                    $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}\\{itemName}";
                // Opened read-only just to test whether it exists. CreateSubKey also creates a
                // missing type subkey along the way, and the key is then reopened with write
                // access in the next step.
                using (var key = Registry.CurrentUser.OpenSubKey(registryKeyName))
                {
                    if (key == null)
                        Registry.CurrentUser.CreateSubKey(registryKeyName);
                }

                using (var key = Registry.CurrentUser.OpenSubKey(registryKeyName, true))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    // ToList yields a List<T>, the same shape GetTaskHistory<T> deserializes. A
                    // null input list throws ArgumentNullException at this call.
                    var serializedResult =
                        XmlSerialization.SerializeObject(assignedActions.ToList());
                    RegistryHelper.WriteRegValue(key, HistoryTypeDictionary[vuemAgentTaskType], serializedResult);
                }

                return true;
            }
        }

        /// <summary>
        /// Same steps as the item overload, but the value sits directly on the task-type subkey. It
        /// pairs with the GetTaskHistory&lt;T&gt; overload that takes no item name.
        /// </summary>
        public bool SetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, IList<T> assignedActions)
        {
            using (_lock.GetReadLock())
            {
                if (Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation) == null)
                {
                    return false;
                }

                var registryKeyName =
                    $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}";
                using (var key = Registry.CurrentUser.OpenSubKey(registryKeyName))
                {
                    if (key == null)
                        Registry.CurrentUser.CreateSubKey(registryKeyName);
                }

                using (var key = Registry.CurrentUser.OpenSubKey(registryKeyName, true))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    var serializedResult =
                        XmlSerialization.SerializeObject(assignedActions.ToList());
                    RegistryHelper.WriteRegValue(key, HistoryTypeDictionary[vuemAgentTaskType], serializedResult);
                }

                return true;
            }
        }

        /// <summary>
        /// String-list form of the type-level setter. A call passing a List&lt;string&gt; binds to
        /// this non-generic overload rather than the generic one, and it pairs with the non-generic
        /// GetTaskHistory.
        /// </summary>
        public bool SetTaskHistory(VuemAgentTaskType vuemAgentTaskType, IList<string> assignedActions)
        {
            using (_lock.GetReadLock())
            {
                if (Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation) == null)
                {
                    return false;
                }

                var registryKeyName =
                    $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}";
                using (var key = Registry.CurrentUser.OpenSubKey(registryKeyName))
                {
                    if (key == null)
                        Registry.CurrentUser.CreateSubKey(registryKeyName);
                }

                using (var key = Registry.CurrentUser.OpenSubKey(registryKeyName, true))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    var serializedResult =
                        XmlSerialization.SerializeObject(assignedActions.ToList());
                    RegistryHelper.WriteRegValue(key, HistoryTypeDictionary[vuemAgentTaskType], serializedResult);
                }

                return true;
            }
        }

        /// <summary>
        /// Returns false only when the cache root is missing. A missing item subkey, or a value
        /// that is absent or cleared to an empty string, gives true with an empty list, so callers
        /// cannot tell never-recorded history from cleared history.
        /// </summary>
        public bool GetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, string itemName, out List<T> assignedActions)
        {
            using (_lock.GetReadLock())
            {
                assignedActions = new List<T>();
                if (Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation) == null)
                {
                    return false;
                }

                using (var key =
                       Registry.CurrentUser.OpenSubKey(
                           $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}\\{itemName}"))
                {
                    if (key == null)
                    {
                        return true;
                    }

                    var serializedResult =
                        RegistryHelper.ReadRegValue(key, HistoryTypeDictionary[vuemAgentTaskType]);

                    // This emptiness check is what makes the blank value written by
                    // ClearTaskHistory read back as no history instead of being passed to the
                    // deserializer.
                    if (!string.IsNullOrEmpty(serializedResult))
                        assignedActions = XmlSerialization.DeserializeObject<List<T>>(serializedResult);
                    else if (this._agentSettings.AgentLogs.AgentDebugMode)
                    {
                        this._logger.AddEvent(MiscUtils.GetCodePath(),
                            $"There are no previous record of {HistoryTypeDictionaryForAgentLogs[vuemAgentTaskType]} to user \"{this._agentSettings.DataRepository.GetNameFromItemsSidsDictionary(itemName)}[{itemName}]\".");
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Type-level read that matches the generic type-level setter. The XML is deserialized as
        /// List&lt;T&gt;, so it reads back what SetTaskHistory&lt;T&gt; wrote for the same task
        /// type.
        /// </summary>
        public bool GetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, out List<T> assignedActions)
        {
            using (_lock.GetReadLock())
            {
                assignedActions = new List<T>();
                if (Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation) == null)
                {
                    return false;
                }

                using (var key =
                       Registry.CurrentUser.OpenSubKey(
                           $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}"))
                {
                    if (key == null)
                    {
                        return true;
                    }

                    var serializedResult =
                        RegistryHelper.ReadRegValue(key, HistoryTypeDictionary[vuemAgentTaskType]);

                    if (!string.IsNullOrEmpty(serializedResult))
                        assignedActions = XmlSerialization.DeserializeObject<List<T>>(serializedResult);
                    else if (this._agentSettings.AgentLogs.AgentDebugMode)
                    {
                        this._logger.AddEvent(MiscUtils.GetCodePath(),
                            $"There are no previous record of {HistoryTypeDictionaryForAgentLogs[vuemAgentTaskType]}.");
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// String-list read of the type-level value. It returns lists in the form written by the
        /// SetTaskHistory overload that takes IList&lt;string&gt;.
        /// </summary>
        public bool GetTaskHistory(VuemAgentTaskType vuemAgentTaskType, out List<string> assignedActions)
        {
            using (_lock.GetReadLock())
            {
                assignedActions = new List<string>();
                if (Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation) == null)
                {
                    return false;
                }

                using (var key =
                       Registry.CurrentUser.OpenSubKey(
                           $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}"))
                {
                    if (key == null)
                    {
                        return true;
                    }

                    var serializedResult =
                        RegistryHelper.ReadRegValue(key, HistoryTypeDictionary[vuemAgentTaskType]);

                    if (!string.IsNullOrEmpty(serializedResult))
                        assignedActions = XmlSerialization.DeserializeObject<List<string>>(serializedResult);
                    else if (this._agentSettings.AgentLogs.AgentDebugMode)
                    {
                        this._logger.AddEvent(MiscUtils.GetCodePath(),
                            $"There are no previous record of {HistoryTypeDictionaryForAgentLogs[vuemAgentTaskType]}.");
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Blanks the item's history value rather than deleting it, so the item subkey stays in
        /// place and GetPreviousTasksItems still lists the item. Returns false when the cache root
        /// or the item subkey is missing, so clearing an item that was never recorded reports
        /// failure, unlike ClearRemovedWorkingSetItemHistory.
        /// </summary>
        public bool ClearTaskHistory(VuemAgentTaskType vuemAgentTaskType, string itemName)
        {
            using (_lock.GetReadLock())
            {
                if (Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation) == null)
                {
                    return false;
                }

                using (var key =
                       Registry.CurrentUser.OpenSubKey(
                           $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}\\{itemName}",
                           true))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    if (this._agentSettings.AgentLogs.AgentDebugMode)
                    {
                        this._logger.AddEvent(MiscUtils.GetCodePath(),
                            $"Clearing {HistoryTypeDictionaryForAgentLogs[vuemAgentTaskType]} Targeting results to user \"{this._agentSettings.DataRepository.GetNameFromItemsSidsDictionary(itemName)}[{itemName}]\".");
                    }

                    RegistryHelper.WriteRegValue(key, HistoryTypeDictionary[vuemAgentTaskType], string.Empty);
                }

                return true;
            }
        }

        /// <summary>
        /// Type-level counterpart that blanks the value on the task-type subkey. Because this level
        /// has no item name, the debug log names the current Windows user from Environment.
        /// </summary>
        public bool ClearTaskHistory(VuemAgentTaskType vuemAgentTaskType)
        {
            using (_lock.GetReadLock())
            {
                if (Registry.CurrentUser.OpenSubKey(this._agentSettings.AgentValues.TasksExecCacheLocation) == null)
                {
                    return false;
                }

                using (var key =
                       Registry.CurrentUser.OpenSubKey(
                           $"{this._agentSettings.AgentValues.TasksExecCacheLocation}\\{vuemAgentTaskType}", true))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    if (this._agentSettings.AgentLogs.AgentDebugMode)
                    {
                        this._logger.AddEvent(MiscUtils.GetCodePath(),
                            $"Clearing {HistoryTypeDictionaryForAgentLogs[vuemAgentTaskType]} Targeting results to user \"{Environment.UserDomainName}\\{Environment.UserName}\".");
                    }

                    // Only the type-level value is blanked; item subkeys below this key and their
                    // own history values are left untouched.
                    RegistryHelper.WriteRegValue(key, HistoryTypeDictionary[vuemAgentTaskType], string.Empty);
                }

                return true;
            }
        }

        #endregion
    }
}
