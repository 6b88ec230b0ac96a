/*
 * Records, per task type, the list of items the agent last assigned, and reads those lists back.
 * The lists live in one of three places: machine-wide under HKEY_LOCAL_MACHINE at
 * VuemValues.ServiceTasksExecCacheLocation, per user under HKEY_USERS\<sid>, or, for picture cache
 * settings, in an XML file under the agent cache folder. Each task type maps to one fixed registry
 * value name. Lists are serialized to XML, except in the per-user AppLocker-history pair of
 * methods, which use JSON, so each reader must be paired with the writer of the same layout.
 * Writers create missing task subkeys, but most require the cache root key to exist already
 * (CreateUserTasksCacheRoot makes the per-user root). Readers return false when the hive or root
 * is missing, and true with an empty or default result when only the task key or value is absent.
 */
namespace Dravenor.Vuem.Agent.History.Controllers
{
    using Obrotro.Wem.JsonUtilities;
    using Microsoft.Win32;
    using Dravenor.Agents.Configuration;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Extensions.Threading;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Common.Libraries;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;

    public class VuemAgentServiceHistoryController
    {
        /// <summary>
        /// Every history Set, Get and Clear method enters this lock through GetReadLock for the
        /// span of its using block. The directory-service-type accessors, CreateUserTasksCacheRoot
        /// and SetAppLockerHistoryAcl do not use it.
        /// </summary>
        private readonly ReaderWriterLockSlim _rwLocker = new ReaderWriterLockSlim();
        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly ConfigurationDataSourcesHelper _configurationDataSourcesHelper;

        /// <summary>
        /// Maps each task type to the registry value name that holds its serialized history. Every
        /// Set, Get and Clear method indexes this dictionary, so a task type not listed here throws
        /// KeyNotFoundException. In the writers this can happen after the subkeys have already been
        /// created.
        /// </summary>
        private static readonly Dictionary<VuemAgentTaskType, string> TaskRegistryCacheValueDictionary =
            new Dictionary<VuemAgentTaskType, string>
            {
                { VuemAgentTaskType.FoldersRedirection, "LastAssignedFoldersRedirection" },
                { VuemAgentTaskType.ObrotroUpmScheduledTask, "LastAssignedUpmSettings" },
                { VuemAgentTaskType.VmwareSettings, "LastAssignedPersonaSettings" },
                { VuemAgentTaskType.UsvSettings, "LastAssignedUsvSettings" },
                { VuemAgentTaskType.UsvListPoliciesByUser, "LastAssignedUserUsvSettings" },
                { VuemAgentTaskType.PollForSettings, "LastAssignedEnvironmentalSettings" },
                { VuemAgentTaskType.AppsPublishing, "LastAssignedAppsPublishing" },
                { VuemAgentTaskType.AppsRemoval, "LastAssignedAppsRemoval" },
                { VuemAgentTaskType.DriveMappings, "LastAssignedDriveMappings" },
                { VuemAgentTaskType.ServicesManagement, "LastAssignedServicesManagement" },
                { VuemAgentTaskType.VirtualDrives, "LastAssignedVirtualDrives" },
                { VuemAgentTaskType.FileSystemLockdown, "LastAssignedFileSystemLockdown" },
                { VuemAgentTaskType.RegistryRules, "LastAssignedRegistryRules" },
                { VuemAgentTaskType.PrintMappings, "LastAssignedPrintMappings" },
                { VuemAgentTaskType.OutlookSettings, "LastAssignedOutlookSettings" },
                { VuemAgentTaskType.PictureCacheSettings, "LastAssignedPictureCacheSettings" },
                { VuemAgentTaskType.ProcessOptimization, "LastAssignedProcessOptimization" },
                { VuemAgentTaskType.ExecutableTask, "LastAssignedExecutableTask" },
                { VuemAgentTaskType.AppLocker, "LastAssignedAppLocker" },
                { VuemAgentTaskType.RegistryData, "PreviouslyProcessedRegistryValues" },
            };

        /// <summary>
        /// Same keys as the value-name map; used only to build debug log messages. An unlisted task
        /// type throws here too, but only on the logging paths.
        /// </summary>
        private static readonly Dictionary<VuemAgentTaskType, string> TaskFriendlyNamesDictionary =
            new Dictionary<VuemAgentTaskType, string>
            {
                { VuemAgentTaskType.FoldersRedirection, "Folders redirection" },
                { VuemAgentTaskType.ObrotroUpmScheduledTask, "Profile management settings" },
                { VuemAgentTaskType.VmwareSettings, "Persona settings" },
                { VuemAgentTaskType.UsvSettings, "USV settings" },
                { VuemAgentTaskType.UsvListPoliciesByUser, "User USV settings" },
                { VuemAgentTaskType.PollForSettings, "Environmental settings" },
                { VuemAgentTaskType.AppsPublishing, "App publishings" },
                { VuemAgentTaskType.AppsRemoval, "App removals" },
                { VuemAgentTaskType.DriveMappings, "Drive Mappings" },
                { VuemAgentTaskType.ServicesManagement, "Services management" },
                { VuemAgentTaskType.VirtualDrives, "Virtual drives" },
                { VuemAgentTaskType.FileSystemLockdown, "File system lockdown" },
                { VuemAgentTaskType.RegistryRules, "Registry rules" },
                { VuemAgentTaskType.PrintMappings, "Print mappings" },
                { VuemAgentTaskType.OutlookSettings, "Outlook settings" },
                { VuemAgentTaskType.PictureCacheSettings, "Picture cacher settings" },
                { VuemAgentTaskType.ProcessOptimization, "Process optimization" },
                { VuemAgentTaskType.ExecutableTask, "Executable tasks" },
                { VuemAgentTaskType.AppLocker, "AppLocker rules" },
                { VuemAgentTaskType.RegistryData, "Registry values" },
            };

        public VuemAgentServiceHistoryController(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;
            // The helper is used only to find the agent cache root for the file-based picture
            // cache history.
            _configurationDataSourcesHelper = new ConfigurationDataSourcesHelper(_logger);
        }

        /// <summary>
        /// Writes a REG_SZ value named PreviouslyAssignedADServiceType under the machine cache
        /// root. If that key does not exist, the call does nothing and does not create it.
        /// </summary>
        public void SetPreviouslyUserKnownDirectoryServiceType(string value)
        {
            using (var rKey = Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation, true))
            {
                if (rKey == null) return;
                rKey.SetValue("PreviouslyAssignedADServiceType", value, RegistryValueKind.String);
            }
        }

        public string GetPreviouslyUserKnownDirectoryServiceType()
        {
            using (var rKey = Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation, true))
            {
                // Returns an empty string when either the key or the value is missing. Otherwise
                // it returns the stored value converted with ToString.
                return rKey == null ? string.Empty : rKey.GetValue("PreviouslyAssignedADServiceType", string.Empty).ToString();
            }
        }

        /// <summary>
        /// Ensures HKEY_USERS\&lt;sid&gt;\TasksExecCacheLocation exists, which the per-item user
        /// SetTaskHistory and GetTaskHistory overloads require. It returns false when the SID has
        /// no key under HKEY_USERS or when creation throws (the exception is logged). It returns
        /// true when the key already existed or was created.
        /// </summary>
        public bool CreateUserTasksCacheRoot(string sidString)
        {
            var retVal = true;
            using (var rKey = Registry.Users.OpenSubKey(sidString, true))
            {
                if (rKey == null) return false;
                // If the key already exists, the method returns early with true and does not try
                // to create it.
                if (rKey.OpenSubKey(_agentServiceSettings.AgentValues.TasksExecCacheLocation) != null) return retVal;
                try
                {
                    rKey.CreateSubKey(_agentServiceSettings.AgentValues.TasksExecCacheLocation);
                }
                catch (Exception e)
                {
                    _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                    retVal = false;
                }
            }

            return retVal;
        }

        private string TranslateSid(string sid)
        {
            return _agentServiceSettings.RuntimeValues.GetNameFromItemsNamesDictionary(sid);
        }

        /// <summary>
        /// Replaces the key's security descriptor. SYSTEM and BUILTIN\Administrators get full
        /// control, and the given user gets ExecuteKey (read) rights. The rules use
        /// ContainerInherit so that subkeys pick them up. Any failure, including in name lookup or
        /// SetAccessControl, is logged and returns false; a null key returns false without logging.
        /// </summary>
        public bool SetAppLockerHistoryAcl(RegistryKey rKey, string sidString)
        {
            var retVal = true;
            if (rKey == null) return false;
            try
            {
                var rs = new RegistrySecurity();
                // Protecting the descriptor and passing false discards the inherited entries, so
                // only the three rules added below remain on the key.
                rs.SetAccessRuleProtection(true, false);
                var sid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                // Accounts are passed to RegistryAccessRule by name, so each well-known SID is
                // first resolved through the runtime names dictionary rather than used as a
                // SecurityIdentifier.
                var name = TranslateSid(sid.ToString());
                rs.AddAccessRule(new RegistryAccessRule(name, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                name = TranslateSid(sid.ToString());
                rs.AddAccessRule(new RegistryAccessRule(name, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                name = TranslateSid(sidString);
                rs.AddAccessRule(new RegistryAccessRule(name, RegistryRights.ExecuteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                rKey.SetAccessControl(rs);
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Per-user history stored as JSON at
        /// HKEY_USERS\&lt;sid&gt;\UserAppLockerRuleAppliedHistory\&lt;taskType&gt;. Unlike the
        /// other user overload, it creates the parent key if it is missing. For example, AppLocker
        /// writes the value LastAssignedAppLocker under
        /// ...\UserAppLockerRuleAppliedHistory\AppLocker. It pairs only with the JSON-reading
        /// GetTaskHistory(type, sid, out).
        /// </summary>
        public bool SetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, string sidString, IList<T> assignedActions)
        {
            using (_rwLocker.GetReadLock())
            {
                using (var rKey = Registry.Users.OpenSubKey(sidString, true))
                {
                    if (rKey == null) return false;
                    if (rKey.OpenSubKey(_agentServiceSettings.AgentValues.UserAppLockerRuleAppliedHistory) == null)
                    {
                        rKey.CreateSubKey(_agentServiceSettings.AgentValues.UserAppLockerRuleAppliedHistory);
                    }
                    var keyMainPath = string.Format(@"{0}\{1}", _agentServiceSettings.AgentValues.UserAppLockerRuleAppliedHistory, vuemAgentTaskType);
                    // The ACL is applied only when the per-type key is first created; later writes
                    // reuse the existing key and its permissions. The return value of
                    // SetAppLockerHistoryAcl is not checked.
                    using (var keyx = rKey.OpenSubKey(keyMainPath))
                    {
                        if (keyx == null)
                        {
                            SetAppLockerHistoryAcl(rKey.CreateSubKey(keyMainPath), sidString);
                        }
                    }
                    // The key is reopened writable after creation and ACL setup. The method
                    // returns false if it cannot be opened.
                    using (var key = rKey.OpenSubKey(keyMainPath, true))
                    {
                        if (key == null) return false;
                        var itemsString = JsonHelper.Serialize(assignedActions.ToList(), false);
                        RegistryHelper.WriteRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType], itemsString);
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Per-user XML history at
        /// HKEY_USERS\&lt;sid&gt;\TasksExecCacheLocation\&lt;taskType&gt;\&lt;sid&gt;, where the
        /// SID serves as both the hive and the leaf subkey name. It returns false rather than
        /// creating the root when TasksExecCacheLocation is absent, so CreateUserTasksCacheRoot
        /// must run first. itemName does not take part in the path.
        /// </summary>
        public bool SetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, string itemName, string sidString, IList<T> assignedActions)
        {
            using (_rwLocker.GetReadLock())
            {
                using (var rKey = Registry.Users.OpenSubKey(sidString, true))
                {
                    if (rKey == null) return false;
                    if (rKey.OpenSubKey(_agentServiceSettings.AgentValues.TasksExecCacheLocation) == null) return false;
                    var keyMainPath = string.Format(@"{0}\{1}\{2}", _agentServiceSettings.AgentValues.TasksExecCacheLocation, vuemAgentTaskType, sidString);
                    using (var keyx = rKey.OpenSubKey(keyMainPath))
                    {
                        if (keyx == null)
                        {
                            rKey.CreateSubKey(keyMainPath);
                        }
                    }
                    using (var key = rKey.OpenSubKey(keyMainPath, true))
                    {
                        if (key == null) return false;
                        var itemsString = XmlSerialization.SerializeObject(assignedActions.ToList());
                        RegistryHelper.WriteRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType], itemsString);
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Machine-wide XML history at ServiceTasksExecCacheLocation\&lt;taskType&gt; under
        /// HKEY_LOCAL_MACHINE. When UseNonPersistentCompliantHistory is set, PictureCacheSettings
        /// goes to the file store instead, and that branch exits before this method takes the lock,
        /// because the file method takes it itself.
        /// </summary>
        public bool SetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, IList<T> assignedActions)
        {
            if (vuemAgentTaskType == VuemAgentTaskType.PictureCacheSettings && _agentServiceSettings.UseNonPersistentCompliantHistory)
            {
                return SetNonPersistentCompliantTaskHistory(vuemAgentTaskType, assignedActions);
            }
            using (_rwLocker.GetReadLock())
            {
                // The machine root must already exist; only the per-type subkey below it is
                // created on demand.
                if (Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation) == null) return false;
                var keyMainPath = string.Format(@"{0}\{1}", VuemValues.ServiceTasksExecCacheLocation, vuemAgentTaskType);
                using (var keyx = Registry.LocalMachine.OpenSubKey(keyMainPath))
                {
                    if (keyx == null)
                    {
                        Registry.LocalMachine.CreateSubKey(keyMainPath);
                    }
                }
                using (var key = Registry.LocalMachine.OpenSubKey(keyMainPath, true))
                {
                    if (key == null) return false;
                    var itemsString = XmlSerialization.SerializeObject(assignedActions.ToList());
                    RegistryHelper.WriteRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType], itemsString);
                }
                return true;
            }
        }

        /// <summary>
        /// Stores a single object rather than a list at
        /// ServiceTasksExecCacheLocation\&lt;taskType&gt;\&lt;itemName&gt;. The value name is still
        /// the task's entry in the value-name map. It pairs with GetTaskHistory(type, itemName, out
        /// T).
        /// </summary>
        public bool SetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, string itemName, T itemValue)
        {
            using (_rwLocker.GetReadLock())
            {
                if (Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation) == null) return false;
                var keyMainPath = string.Format(@"{0}\{1}\{2}", VuemValues.ServiceTasksExecCacheLocation, vuemAgentTaskType, itemName);
                using (var keyx = Registry.LocalMachine.OpenSubKey(keyMainPath))
                {
                    if (keyx == null)
                    {
                        Registry.LocalMachine.CreateSubKey(keyMainPath);
                    }
                }
                using (var key = Registry.LocalMachine.OpenSubKey(keyMainPath, true))
                {
                    if (key == null) return false;
                    // The object is serialized as it is, so the reader must deserialize it with
                    // the same T, not as a list.
                    var itemsString = XmlSerialization.SerializeObject(itemValue);
                    RegistryHelper.WriteRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType], itemsString);
                }
                return true;
            }
        }

        /// <summary>
        /// Writes the list as XML to &lt;agent cache root&gt;\&lt;taskType&gt;\PictureCache.xml.
        /// The file name is fixed whatever task type is passed. The folder is not created here, so
        /// a missing folder makes WriteAllText throw, and the method then logs and returns false.
        /// </summary>
        public bool SetNonPersistentCompliantTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, IList<T> assignedActions)
        {
            using (_rwLocker.GetReadLock())
            {
                var path = string.Format(@"{0}\{1}\{2}", _configurationDataSourcesHelper.AgentCacheRoot(_agentServiceSettings.RuntimeValues.ComponentsPath), vuemAgentTaskType, "PictureCache.xml");
                // An existing file is deleted first. If the delete fails, the method returns false
                // without writing, so the previous file stays in place.
                if (File.Exists(path))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                        return false;
                    }
                }
                var itemsString = XmlSerialization.SerializeObject(assignedActions.ToList());
                try
                {
                    File.WriteAllText(path, itemsString);
                }
                catch (Exception e)
                {
                    _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reads the JSON list written by the AppLocker-history SetTaskHistory overload. It returns
        /// false when the user hive or the UserAppLockerRuleAppliedHistory key is missing. It
        /// returns true with an empty list when the per-type key is missing or the value is empty.
        /// </summary>
        public bool GetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, string sidString, out List<T> assignedActions)
        {
            using (_rwLocker.GetReadLock())
            {
                // The out list is initialized before any early return, so callers always receive a
                // non-null list even on false.
                assignedActions = new List<T>();
                using (var rKey = Registry.Users.OpenSubKey(sidString, true))
                {
                    if (rKey == null) return false;
                    if (rKey.OpenSubKey(_agentServiceSettings.AgentValues.UserAppLockerRuleAppliedHistory) == null) return false;
                    using (var key = rKey.OpenSubKey(string.Format(@"{0}\{1}", _agentServiceSettings.AgentValues.UserAppLockerRuleAppliedHistory, vuemAgentTaskType)))
                    {
                        if (key == null) return true;
                        var xmlValue = RegistryHelper.ReadRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType]);
                        // A null or empty value leaves the list empty and, in debug mode, logs
                        // that the history is empty.
                        if (!string.IsNullOrEmpty(xmlValue)) assignedActions = JsonHelper.Deserialize<List<T>>(xmlValue);
                        else if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            _logger.AddEvent(MiscUtils.GetCodePath(),
                                $"Configured {TaskFriendlyNamesDictionary[vuemAgentTaskType]} execution history for user {sidString} is empty.");
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Reads the XML list at
        /// HKEY_USERS\&lt;sid&gt;\TasksExecCacheLocation\&lt;taskType&gt;\&lt;sid&gt;, which is the
        /// same layout the per-item user SetTaskHistory writes. itemName appears only in the debug
        /// message.
        /// </summary>
        public bool GetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, string itemName, string sidString, out List<T> assignedActions)
        {
            using (_rwLocker.GetReadLock())
            {
                assignedActions = new List<T>();
                using (var rKey = Registry.Users.OpenSubKey(sidString, true))
                {
                    if (rKey == null) return false;
                    if (rKey.OpenSubKey(_agentServiceSettings.AgentValues.TasksExecCacheLocation) == null) return false; using (var key = rKey.OpenSubKey(string.Format(@"{0}\{1}\{2}", _agentServiceSettings.AgentValues.TasksExecCacheLocation, vuemAgentTaskType, sidString)))
                    {
                        if (key == null) return true;
                        var xmlValue = RegistryHelper.ReadRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType]);
                        if (!string.IsNullOrEmpty(xmlValue)) assignedActions = XmlSerialization.DeserializeObject<List<T>>(xmlValue);
                        else if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            _logger.AddEvent(MiscUtils.GetCodePath(),
                                $"Configured {TaskFriendlyNamesDictionary[vuemAgentTaskType]} execution history for item {itemName} is empty.");
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Opens the hive named by itemName and then the leaf subkey named by sidString, so the
        /// path is
        /// HKEY_USERS\&lt;itemName&gt;\TasksExecCacheLocation\&lt;taskType&gt;\&lt;sidString&gt;.
        /// The hive and the leaf can therefore differ, whereas the matching writer uses one SID for
        /// both. Results follow the same rules as the other per-user readers.
        /// </summary>
        public bool GetActionTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, string itemName, string sidString, out List<T> assignedActions)
        {
            using (_rwLocker.GetReadLock())
            {
                assignedActions = new List<T>();
                using (var rKey = Registry.Users.OpenSubKey(itemName, true))
                {
                    if (rKey == null) return false;
                    if (rKey.OpenSubKey(_agentServiceSettings.AgentValues.TasksExecCacheLocation) == null) return false; using (var key = rKey.OpenSubKey(string.Format(@"{0}\{1}\{2}", _agentServiceSettings.AgentValues.TasksExecCacheLocation, vuemAgentTaskType, sidString)))
                    {
                        if (key == null) return true;
                        var xmlValue = RegistryHelper.ReadRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType]);
                        if (!string.IsNullOrEmpty(xmlValue)) assignedActions = XmlSerialization.DeserializeObject<List<T>>(xmlValue);
                        else if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            _logger.AddEvent(MiscUtils.GetCodePath(),
                                $"Configured {TaskFriendlyNamesDictionary[vuemAgentTaskType]} execution history for item {itemName} is empty.");
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Machine-wide reader, the counterpart of SetTaskHistory(type, list). It sends
        /// PictureCacheSettings to the file store under the same setting that the writer checks. It
        /// returns false only when the machine root key is missing.
        /// </summary>
        public bool GetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, out List<T> assignedActions)
        {
            if (vuemAgentTaskType == VuemAgentTaskType.PictureCacheSettings && _agentServiceSettings.UseNonPersistentCompliantHistory)
            {
                return GetNonPersistentCompliantTaskHistory(vuemAgentTaskType, out assignedActions);
            }
            using (_rwLocker.GetReadLock())
            {
                assignedActions = new List<T>();
                if (Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation) == null) return false;
                using (var key = Registry.LocalMachine.OpenSubKey(string.Format(@"{0}\{1}", VuemValues.ServiceTasksExecCacheLocation, vuemAgentTaskType)))
                {
                    // A missing per-type key means nothing has been recorded yet, so the method
                    // returns true with an empty list rather than false.
                    if (key == null) return true;
                    var xmlValue = RegistryHelper.ReadRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType]);
                    if (!string.IsNullOrEmpty(xmlValue)) assignedActions = XmlSerialization.DeserializeObject<List<T>>(xmlValue);
                    else if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            $"Configured {TaskFriendlyNamesDictionary[vuemAgentTaskType]} execution history is empty.");
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Reads a single object stored by SetTaskHistory(type, itemName, itemValue). itemValue
        /// stays default(T), for example null for reference types, when the item key or value is
        /// absent. Only a missing machine root returns false.
        /// </summary>
        public bool GetTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, string itemName, out T itemValue)
        {
            using (_rwLocker.GetReadLock())
            {
                itemValue = default(T);
                if (Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation) == null) return false;
                using (var key = Registry.LocalMachine.OpenSubKey(string.Format(@"{0}\{1}\{2}", VuemValues.ServiceTasksExecCacheLocation, vuemAgentTaskType, itemName)))
                {
                    if (key == null) return true;
                    var xmlValue = RegistryHelper.ReadRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType]);
                    if (!string.IsNullOrEmpty(xmlValue)) itemValue = XmlSerialization.DeserializeObject<T>(xmlValue);
                    else if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            $"Configured {TaskFriendlyNamesDictionary[vuemAgentTaskType]} execution history is empty.");
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Reads &lt;agent cache root&gt;\&lt;taskType&gt;\PictureCache.xml. A missing file gives
        /// true with an empty list. Exceptions from ReadAllText or deserialization are not caught
        /// and reach the caller.
        /// </summary>
        public bool GetNonPersistentCompliantTaskHistory<T>(VuemAgentTaskType vuemAgentTaskType, out List<T> assignedActions)
        {
            using (_rwLocker.GetReadLock())
            {
                assignedActions = new List<T>();
                var path = string.Format(@"{0}\{1}\{2}", _configurationDataSourcesHelper.AgentCacheRoot(_agentServiceSettings.RuntimeValues.ComponentsPath), vuemAgentTaskType, "PictureCache.xml");
                if (!File.Exists(path))
                {
                    return true;
                }
                var xmlValue = File.ReadAllText(path);
                if (!string.IsNullOrEmpty(xmlValue))
                {
                    assignedActions = XmlSerialization.DeserializeObject<List<T>>(xmlValue);
                }
                else if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Configured {TaskFriendlyNamesDictionary[vuemAgentTaskType]} execution history is empty.");
                }
                return true;
            }
        }

        /// <summary>
        /// Blanks the per-user XML history at TasksExecCacheLocation\&lt;taskType&gt;\&lt;sid&gt;
        /// by writing an empty string, not by deleting the value. A later read then returns an
        /// empty list. Unlike the readers, this returns false when the per-type key is missing.
        /// </summary>
        public bool ClearTaskHistory(VuemAgentTaskType vuemAgentTaskType, string itemName, string sidString)
        {
            using (_rwLocker.GetReadLock())
            {
                using (var rKey = Registry.Users.OpenSubKey(sidString, true))
                {
                    if (rKey == null) return false;
                    // The key is opened writable here because the value is overwritten below.
                    if (rKey.OpenSubKey(_agentServiceSettings.AgentValues.TasksExecCacheLocation) == null) return false; using (var key = rKey.OpenSubKey(string.Format(@"{0}\{1}\{2}", _agentServiceSettings.AgentValues.TasksExecCacheLocation, vuemAgentTaskType, sidString), true))
                    {
                        if (key == null) return false;
                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            _logger.AddEvent(MiscUtils.GetCodePath(),
                                $"Clearing Configured {TaskFriendlyNamesDictionary[vuemAgentTaskType]} execution history for item {itemName}.");
                        }
                        RegistryHelper.WriteRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType], string.Empty);
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Blanks the machine-wide value at ServiceTasksExecCacheLocation\&lt;taskType&gt;. This
        /// method has no file branch, so for PictureCacheSettings it touches only the registry
        /// value, even when the file store is in use.
        /// </summary>
        public bool ClearTaskHistory(VuemAgentTaskType vuemAgentTaskType)
        {
            using (_rwLocker.GetReadLock())
            {
                if (Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation) == null) return false;
                using (var key = Registry.LocalMachine.OpenSubKey(string.Format(@"{0}\{1}", VuemValues.ServiceTasksExecCacheLocation, vuemAgentTaskType), true))
                {
                    // A missing per-type key returns false, unlike the matching reader, which
                    // treats that case as an empty history.
                    if (key == null) return false;
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            $"Clearing Configured {TaskFriendlyNamesDictionary[vuemAgentTaskType]} execution history.");
                    }
                    RegistryHelper.WriteRegValue(key, TaskRegistryCacheValueDictionary[vuemAgentTaskType], string.Empty);
                }
                return true;
            }
        }
    }
}
