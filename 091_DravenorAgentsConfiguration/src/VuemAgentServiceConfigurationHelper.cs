/*
 * Reads the agent's settings from policy and machine registry values. Refreshes the central
 * configuration held in the settings' DataRepository and applies it. Exchanges registration data,
 * statistics, logs and reports with the broker through AgentBrokerClient. Every method reads and
 * writes one shared IAgentServiceSettings object. ReadRegistryConfig fills host, ports and SiteId;
 * ReadRepositorySettings refreshes the repository, and ReadCentralConfiguration turns those rows
 * into typed settings. TryUpdateAgentRegistration sets RuntimeValues.IsAgentRegistered, which the
 * other upload methods check first. Most failures are logged through ILogger and returned as false
 * or null instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Obrotro.Wem.Common.Data.Shared;
using Obrotro.Wem.JsonUtilities;
using Microsoft.Win32;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Faults;
using Dravenor.Utilities.Obrotro;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Dravenor.Vuem.Common.Libraries.Report;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// The class keeps no state of its own beyond the three fields below. Every result is written
    /// into the shared IAgentServiceSettings instance, so several methods depend on others having
    /// run before them: SiteId must be loaded before anything that sends it, and registration must
    /// succeed before statistics, user data, logs or reports are uploaded.
    /// </summary>
    public class VuemAgentServiceConfigurationHelper
    {
        /// <summary>
        /// Sink for every event, warning and exception in this class. Most methods report a failure
        /// by logging it here and returning false, null or a default value, rather than throwing to
        /// the caller.
        /// </summary>
        private readonly ILogger _logWriter;
        /// <summary>
        /// Shared settings object that this class both reads and fills. It holds registry values,
        /// runtime values such as SiteId, HardwareId and IsAgentRegistered, the processed central
        /// settings groups, two wait events, and the queues that AddNewAgentReport writes to.
        /// </summary>
        private readonly IAgentServiceSettings _agentServiceSettings;
        /// <summary>
        /// Registry accessor created here rather than injected. It reads policy settings and writes
        /// and reads the machine values Name, IdSite, AgentPath, UseCacheEvenIfOnlineInternal and
        /// AgentUpgrade, plus the three boolean machine flags.
        /// </summary>
        private readonly SettingsHelper _settingsHelper;

        /// <summary>
        /// Stores the logger and settings object as given, with no null checks, so a null argument
        /// only fails later, at the first member that uses it. The SettingsHelper is created once
        /// per instance and reused by every registry read and write.
        /// </summary>
        public VuemAgentServiceConfigurationHelper(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            _logWriter = logger;
            _agentServiceSettings = agentServiceSettings;
            _settingsHelper = new SettingsHelper();
        }

        /// <summary>
        /// If Cache is recently updated
        /// It's very important since we must be sure the cache is updated before sending stats rows.
        /// We use agent cache refresh delay
        /// </summary>
        public bool IsAgentCacheRecentlyUpdated
        {
            get
            {
                // The last sync time comes from AgentCacheHelper on each read of the property, not
                // from a value cached here, so the answer can change between two reads.
                var lastCacheUpdate = AgentCacheHelper.GetAgentCacheLastSyncTime();
                var now             = DateTime.UtcNow;

                // True only when a sync time exists, is not after UtcNow, and is no older than
                // twice AgentCacheRefreshDelay read as minutes. Example: a delay of 15 gives a
                // 30-minute window, so a sync 20 minutes ago passes and one 40 minutes ago fails.
                // A sync time later than now also fails. The comparisons with null use lifted
                // nullable operators, so a missing time simply yields false.
                return lastCacheUpdate != null
                    && lastCacheUpdate <= now
                    && now - lastCacheUpdate <= TimeSpan.FromMinutes(_agentServiceSettings.ServiceAdvancedOptions.AgentCacheRefreshDelay * 2);
            }
        }

        /// <summary>
        /// Function used to read agent system configuration from registry
        /// </summary>
        public void ReadRegistryConfig()
        {
            // Both reads share one try block, so an exception while reading policy values skips
            // ReadMachineRegistry entirely and leaves SiteName, SiteId and the machine flags
            // holding whatever they held before. The error is only logged, never rethrown, so the
            // caller cannot tell that the configuration was not read.
            try
            {
                ReadDravenorPolicyRegistry();
                ReadMachineRegistry();
            }
            catch (Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Sends RSAEncryptionHelper.AgentPublicKey to the broker. An empty or whitespace key is
        /// turned into an ArgumentException so that it lands in the same log path as a failed
        /// broker call. Nothing is rethrown, so UpdateConfigurationSet carries on whatever the
        /// outcome.
        /// </summary>
        private void UpdateRegisteredPubKey(AgentBrokerClient client)
        {
            try
            {
                // The key is read from RSAEncryptionHelper on every call rather than kept in this
                // class, so each site check sends whatever key that helper currently holds.
                var pubKey = RSAEncryptionHelper.AgentPublicKey;
                if (string.IsNullOrWhiteSpace(pubKey))
                {
                    throw new ArgumentException($@"No Agent Public Key");
                }

                client.SetAgentPublicKey(pubKey);
            }
            catch(Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), $@"[Agent PubKey - Failed to set public key] {ex.Message}");
            }
        }

        /// <summary>
        /// Asks the broker for this agent's site. When the call returns, the agent is marked
        /// RegisteredWithSite and its public key is sent again on every call. The site name and id
        /// are stored in runtime values and the machine registry only when the id differs from the
        /// current SiteId. An AgentSiteBindingFault marks the state UnknownSite. Any other
        /// exception is only logged and leaves the state as it was at that moment.
        /// </summary>
        public void UpdateConfigurationSet(AgentBrokerClient brokerClient)
        {
            try
            {
                // GetVuemSite decides the outcome. If it throws, nothing below runs, including the
                // key update and the registration-state change.
                VUEMSite site = brokerClient.GetVuemSite();
                // Set before the key step and the site comparison, so the state already reads
                // RegisteredWithSite if a later registry write throws into the general handler.
                _agentServiceSettings.RuntimeValues.RegistrationState = AgentRegistrationState.RegisteredWithSite;

                UpdateRegisteredPubKey(brokerClient);

                // The early return keeps repeated calls from rewriting the registry and logging a
                // registration event when the site has not changed. The key update above has
                // already run by this point.
                if (_agentServiceSettings.RuntimeValues.SiteId == site.IdSite)
                {
                    return;
                }

                _agentServiceSettings.RuntimeValues.SiteName = site.Name;
                // SiteId changes only here and in ReadMachineRegistry. The user methods,
                // TryUpdateAgentLogs, TryUpdateAgentRegistration and
                // GetCurrentInstanceAgentStatistic all copy it from runtime values when they build
                // what they send.
                _agentServiceSettings.RuntimeValues.SiteId   = site.IdSite;

                _logWriter.AddEvent(MiscUtils.GetCodePath(), String.Format(@"Agent successfully registered with Site {0}", site.Name));
                // Name is stored as plain text, while IdSite is stored through
                // ProtectedDataHelper.GetEncryptedString with the "IdSite" label and a null third
                // argument. ReadMachineRegistry decrypts it with the same label and null argument,
                // so both sides must change together.
                _settingsHelper.SetMachineSavedStringRegistryValue(@"Name", site.Name);
                _settingsHelper.SetMachineSavedStringRegistryValue(@"IdSite", ProtectedDataHelper.GetEncryptedString(site.IdSite.ToString(), @"IdSite", null));
            }
            catch (FaultException<AgentSiteBindingFault> ex)
            {
                // A site-binding fault is caught before the general handler and is the only path
                // here that sets UnknownSite. Its detail text is logged as a warning rather than
                // as an exception.
                _agentServiceSettings.RuntimeValues.RegistrationState = AgentRegistrationState.UnknownSite;
                _logWriter.AddWarning(MiscUtils.GetCodePath(), ex.Detail.Details);
            }
            catch (Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }
        
        /// <summary>
        /// Called after ReadDravenorPolicyRegistry from ReadRegistryConfig. SiteId must be set here
        /// before any configuration query runs.
        /// </summary>
        private void ReadMachineRegistry()
        {
            // Order is important !
            // IdSite RunTime Variable is needed by the following configuration queries.
            // Step 1 - Read registry servers configuration
            var value = _settingsHelper.GetMachineSavedStringRegistryValue(@"Name");
            // This placeholder means SiteName is never null or empty after this step. An empty
            // registry value and a missing one both become "NoName".
            _agentServiceSettings.RuntimeValues.SiteName = string.IsNullOrEmpty(value) ? @"NoName" : value;

            // Step 2 -  IdSite registry server configuration
            var encryptedIdSite = _settingsHelper.GetMachineSavedStringRegistryValue(@"IdSite");
            // The decrypted IdSite text must parse as a long of at least 1. Text such as "0", "-3"
            // or anything unparsable falls to the warning branch. SiteId then keeps whatever value
            // it already had; it is not reset.
            var decryptedIdSite = ProtectedDataHelper.GetDecryptedString(encryptedIdSite, @"IdSite", null);
            if (long.TryParse(decryptedIdSite, out var idSite) && idSite >= 1)
            {
                _agentServiceSettings.RuntimeValues.SiteId = idSite;
            }
            else
            {
                // UpdateConfigurationSet is the place where a new IdSite is written to the
                // registry, after the broker reports a site whose id differs from the current one.
                _logWriter.AddWarning(MiscUtils.GetCodePath(), "No valid site id was registered, to use a cache you should generate a new one.");
            }

            // Step 3 - Other infos
            _agentServiceSettings.RuntimeValues.AgentPath = _settingsHelper.GetMachineSavedStringRegistryValue(@"AgentPath");
            // Machine values here are copied without validation. DoCfgReport later prints the
            // user-centric optimization flag and the non-persistent compliant-history flag; the
            // process-list debug flag is not reported.
            _agentServiceSettings.EnableUserCentricIntelligentOptimization = _settingsHelper.GetMachineSavedBooleanRegistryValue(@"UserCentricIntelligentOptimization");
            _agentServiceSettings.EnableOptimizationProcessListDebug = _settingsHelper.GetMachineSavedBooleanRegistryValue(@"OptimizationProcessListDebug");
            _agentServiceSettings.UseNonPersistentCompliantHistory = _settingsHelper.GetMachineSavedBooleanRegistryValue(@"UseNonPersistentCompliantHistory");
        }

        /// <summary>
        /// Copies the broker host and three port strings from policy settings. Each is read with a
        /// literal second argument: an empty host, and the port texts "443", "1017" and "8080".
        /// Ports stay strings here. Only BrokerSvcPort is later parsed and range-checked, in
        /// TryRefreshNetworkInformation, and an empty host makes ValidateDataSources fail for a
        /// non-cloud agent.
        /// </summary>
        private void ReadDravenorPolicyRegistry()
        {
            _agentServiceSettings.BrokerSvcName         = _settingsHelper.GetDravenorPolicySetting(@"ReferenceServerHost", String.Empty);
            _agentServiceSettings.BrokerSvcPort         = _settingsHelper.GetDravenorPolicySetting(@"ReferenceServerPort", @"443");
            _agentServiceSettings.BrokerSvcSyncPort     = _settingsHelper.GetDravenorPolicySetting(@"SynchronizationServerPort", @"1017");
            _agentServiceSettings.CachedDataSyncPort    = _settingsHelper.GetDravenorPolicySetting(@"CachedDataSynchronizerPort", @"8080");
        }

        /// <summary>
        /// Checks only that the agent has somewhere to connect, with one rule per mode. A cloud
        /// agent using connector hosts needs a non-empty VuemValues.CloudConnectorList; any other
        /// cloud agent needs FMATrustHelper.HasValidFMATrustData; a non-cloud agent needs non-empty
        /// BrokerSvcName and BrokerSvcPort. No connection is attempted and the port text is not
        /// parsed, so "abc" passes here and only fails later.
        /// </summary>
        private bool ValidateDataSources()
        {
            if (VuemValues.IsCloudAgent)
            {
                if (_agentServiceSettings.RuntimeValues.ServiceKeyAuth == ServiceKeyAuthMode.UseConnectorHost)
                {
                    // -> Only need to check access to a random connector instance
                    var cachedConnectors = VuemValues.CloudConnectorList;
                    if (cachedConnectors == null || cachedConnectors.Count == 0)
                    {
                        _logWriter.AddException(MiscUtils.GetCodePath(), @"No cached connectors found where continuing otherwise is impossible.");
                        return false;
                    }
                }
                else if (!FMATrustHelper.HasValidFMATrustData)
                {
                    _logWriter.AddException(MiscUtils.GetCodePath(), @"FMA Trust data are invalid or corruptted.");
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(_agentServiceSettings.BrokerSvcName) || string.IsNullOrEmpty(_agentServiceSettings.BrokerSvcPort))
                {
                    _logWriter.AddException(MiscUtils.GetCodePath(), @"Broker Service Host or Port is invalid.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Function used to validate cache
        /// </summary>
        public bool CheckDataSourcesIntegrity()
        {
            // Fails first on missing connection data and then on the cache rule. When
            // UseCacheEvenIfOnline is set, the cache must already be ready. With that option off,
            // a cache that is not ready still gives true. The debug line logs CacheLocation before
            // the cache check, so it is written even when the check then fails.
            if (!ValidateDataSources())
            {
                return false;
            }

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                _logWriter.AddEvent(MiscUtils.GetCodePath(), String.Format(@"Cache is located at : {0}", _agentServiceSettings.CacheLocation));
            }
            // Cache integrity check
            if (_agentServiceSettings.ServiceAdvancedOptions.UseCacheEvenIfOnline &&
                !AgentCacheHelper.IsAgentCacheReady)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"The cache was not ready, cannot committed to user cache usage.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Function used to create and add executable as an administrator
        /// </summary>
        /// <param name="IsAdd">True to add the shell item, false to remove it</param>
        /// <param name="itemName">Name of the shell item</param>
        public void AddRemoveRunWithAdministratorPrivilegesItem(bool IsAdd, string itemName)
        {
            // Path to file association registry keys, keyed off of Extension
            string[] registryRoots = {
                @"Directory", //Right clicking on a directory, not right clicking in a directory
                @".exe",
                @".bat",
                @"batfile",
                @"cmdfile",
                @".com"
            };

            // Create sub-keys to give administrators a shortcut to start the editor

            if (IsAdd)
            {

                // Adding opens or creates each key along
                // HKEY_CLASSES_ROOT\<root>\shell\<itemName>\command with write access. Running it
                // twice reuses the existing keys and overwrites the command value instead of
                // failing. It runs for each of the six roots in the array. Writing under
                // HKEY_CLASSES_ROOT needs administrative rights, and exceptions are not caught in
                // this method, so they reach the caller.
                RegistryKey key;
                RegistryKey subKey;
                RegistryKey modifiedItemKey;
                RegistryKey modifiedItemKeyCommand;

                // The same four key variables are reused on every pass. Each pass works on its own
                // root, so a later root does not depend on an earlier one having succeeded.
                foreach (string extensionName in registryRoots)
                {
                    key = Registry.ClassesRoot.OpenSubKey(extensionName, true);
                    if (key == null)
                    {
                        key = Registry.ClassesRoot.CreateSubKey(extensionName, true);
                    }

                    subKey = key.OpenSubKey(@"shell", true);
                    if (subKey == null)
                    {
                        subKey = key.CreateSubKey(@"shell", true);
                    }

                    modifiedItemKey = subKey.OpenSubKey(itemName, true);
                    if (modifiedItemKey == null)
                    {
                        modifiedItemKey = subKey.CreateSubKey(itemName, true);
                    }

                    modifiedItemKeyCommand = modifiedItemKey.OpenSubKey(@"command", true);
                    if (modifiedItemKeyCommand == null)
                    {
                        modifiedItemKeyCommand = modifiedItemKey.CreateSubKey(@"command", true);
                    }

                    string Command01 = @"cscript.exe """;
                    string Command03 = @"\WemAdmxInstall.js"" ""%1""";

                    // Command02 is the folder of the running executable, taken from the first
                    // command-line argument. Example: an argument of C:\Agent\Svc.exe gives the
                    // value cscript.exe "C:\Agent\WemAdmxInstall.js" "%1". The shell replaces %1
                    // with the path of the item that was clicked.
                    String Command02 = Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]);

                    // Passing null as the value name writes the key's default value, which is
                    // where the Windows shell reads a verb's command line.
                    modifiedItemKeyCommand.SetValue(null, Command01 + Command02 + Command03);

                    // All four keys are closed at the end of every pass, before the variables are
                    // reassigned for the next root.
                    key.Close();
                    subKey.Close();
                    modifiedItemKey.Close();
                    modifiedItemKeyCommand.Close();
                }
                return;
            }

            // Remove sub-keys to remove the run as option from the desktop
            foreach (string extensionName in registryRoots)
            {
                // Removal only touches roots whose shell key already exists; roots without one are
                // skipped. DeleteSubKeyTree removes the item key together with its command subkey.
                var fileAssociationKeyName = $@"{extensionName}\shell";

                // Opened writable because deleting a subkey tree needs write access on the parent
                // key.
                var fileAssociationKey = Registry.ClassesRoot.OpenSubKey(fileAssociationKeyName, true);
                if (fileAssociationKey != null)
                {
                    fileAssociationKey.DeleteSubKeyTree(itemName);
                    fileAssociationKey.Close();
                }
            }
        }

        /// <summary>
        /// Refreshes the repository, then converts its raw rows into the typed settings groups.
        /// Some steps read values set by earlier ones: Kiosk processing uses the RawValues assigned
        /// during the refresh, and the delays copied near the end come from ServiceAdvancedOptions.
        /// The bool from ReadRepositorySettings is not checked, so processing runs on whatever the
        /// repository holds after a partial refresh. One try block covers every step, so an
        /// exception stops all later groups while earlier ones keep their new values.
        /// </summary>
        public void ReadCentralConfiguration()
        {
            try
            {
                ReadRepositorySettings();

                // Fetch some settings that need to be processed before everything else
                ProcessConfigurationFetchingDelay();

                // Agent Service Actions
                _agentServiceSettings.AgentServiceActions.ProcessFromRawValues(_agentServiceSettings.DataRepository.AgentConfigurationSettings, false);
                // Advanced Service Options
                _agentServiceSettings.ServiceAdvancedOptions.ProcessFromRawValues(_agentServiceSettings.DataRepository.AgentConfigurationSettings, false);
                // Runs right after ServiceAdvancedOptions is rebuilt from raw values, on every
                // refresh, so whatever this call adjusts is applied again after the reprocessing
                // above.
                _agentServiceSettings.ServiceAdvancedOptions.RefreshAgentServiceDebugModeLocalOverride();
                // Offline Mode Options
                _agentServiceSettings.OfflineMode.ProcessFromRawValues(_agentServiceSettings.DataRepository.AgentConfigurationSettings, false);
                // Extra Features Options
                _agentServiceSettings.ExtraFeatures.ProcessFromRawValues(_agentServiceSettings.DataRepository.AgentConfigurationSettings, false);
                // Writes the offline-mode UseCacheEvenIfOnlineInternal flag to the machine
                // registry on every refresh, after OfflineMode and ExtraFeatures have been
                // processed from the same rows.
                _settingsHelper.SetMachineSavedBooleanRegistryValue(@"UseCacheEvenIfOnlineInternal", _agentServiceSettings.OfflineMode.UseCacheEvenIfOnlineInternal);
                
                // Flag if is necessary to know if Service Environment Settings exist or not
                _agentServiceSettings.EnvironmentalSettings.ProcessFromRawValues(_agentServiceSettings.DataRepository.EnvironmentalSettings, false);
                
                // UPM configuration
                _agentServiceSettings.ObrotroUpm.ProcessFromRawValues(_agentServiceSettings.DataRepository.UpmConfigurationSettings, false);

                //Obrotro Optimizer configuration
                _agentServiceSettings.ObrotroOptimizer.ObrotroOptimizerFeatureToggleEnabled = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.ObrotroOptimizerActive.ToString());
                // The toggle set just before this line is true when any global parameter's Setting
                // equals the enum name ObrotroOptimizerActive. Every FeatureToggle flag in this
                // method uses the same presence test, so removing the parameter row switches the
                // feature off on the next refresh. Optimizer settings are read from
                // SystemUtilitiesSettings rather than from a collection of their own.
                _agentServiceSettings.ObrotroOptimizer.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemUtilitiesSettings, false);

                // VMware Persona configuration
                _agentServiceSettings.VmwarePersona.ProcessFromRawValues(_agentServiceSettings.DataRepository.PersonaConfigurationSettings, false);
                
                // Microsoft User State Virtualization settings
                _agentServiceSettings.MicrosoftUsv.ProcessFromRawValues(_agentServiceSettings.DataRepository.UsvConfigurationSettings, false);

                // Executable tasks
                _agentServiceSettings.ExecutableTaskGlobalConfiguration.ExecutableTaskFeatureToggleEnabled = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.ExecutableTasks.ToString());

                // Group Policy Settings
                _agentServiceSettings.GroupPolicyGlobalSettings.ProcessFromRawValues(_agentServiceSettings.DataRepository.GroupPolicyGlobalSettings);
                // The event follows the latest EnableGroupPolicyEnforcement value on every
                // refresh: it is Set when enforcement is on and Reset otherwise. Code waiting on
                // it therefore sees a switch-off as well as a switch-on.
                if (_agentServiceSettings.GroupPolicyGlobalSettings.EnableGroupPolicyEnforcement)
                {
                    _agentServiceSettings.GroupPolicyEnabledEvent.Set();
                }
                else
                {
                    _agentServiceSettings.GroupPolicyEnabledEvent.Reset();
                }

                // System Utilities
                //  - Memory Management
                _agentServiceSettings.MemoryManagement.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemUtilitiesSettings, false);
                // The memory threshold toggle is assigned after its group is processed, while the
                // optimizer and upgrade toggles are assigned before theirs. Keep each order if
                // these lines move, since ProcessFromRawValues may read the toggle.
                _agentServiceSettings.MemoryManagement.MemoryOptThresholdFeatureToggleEnabled = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.MemEnforcementFeatureToggle.ToString());
                //  - CPU Management
                _agentServiceSettings.CpuManagement.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemUtilitiesSettings, false);
                // DisableProcessPriorityInheritanceToggle follows the presence of the
                // CpuEnforcementFeatureToggleNoDPI global parameter. It is separate from the
                // DisableProcessPriorityInheritance setting that DoCentralCfgReport prints.
                _agentServiceSettings.CpuManagement.DisableProcessPriorityInheritanceToggle = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.CpuEnforcementFeatureToggleNoDPI.ToString());
                // - Process Priority
                //      - Processes CPU Priority
                _agentServiceSettings.CpuPriority.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemUtilitiesSettings, false);
                //      - Processes I/O Priority
                _agentServiceSettings.IoPriority.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemUtilitiesSettings, false);
                //      - Processes Affinity
                _agentServiceSettings.Affinity.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemUtilitiesSettings, false);
                // - Fast LogOff
                _agentServiceSettings.FastLogoff.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemUtilitiesSettings, false);

                // System Monitoring
                _agentServiceSettings.SystemMonitoring.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemMonitoringSettings, false);
                _agentServiceSettings.SystemMonitoring.UsageAndOptReportToggleEnabled = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.ReportsProcessIntelligenceFeatureToggle.ToString());
                
                // Kiosk Settings
                _agentServiceSettings.KioskSettings.ProcessFromRawValues(_agentServiceSettings.KioskSettings.RawValues, false);

                //Clamping
                _agentServiceSettings.Clamping.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemUtilitiesSettings, false);
                // Clamping values and the two refresh delays are copied onto top-level properties
                // of the settings object. They are copied only here, so the copies stay at their
                // old values until this method runs again after a change in the source groups.
                _agentServiceSettings.ProcessClampingEnabled       = _agentServiceSettings.Clamping.ProcessClampingEnabled;
                _agentServiceSettings.ProcessClampingListStringValue = _agentServiceSettings.Clamping.ProcessClampingListStringValue;
                // The cache delay copied here is the same number that IsAgentCacheRecentlyUpdated
                // doubles, although that property reads it from ServiceAdvancedOptions directly.
                _agentServiceSettings.AgentCacheRefreshDelay       = _agentServiceSettings.ServiceAdvancedOptions.AgentCacheRefreshDelay;
                _agentServiceSettings.AgentSqlSettingsRefreshDelay = _agentServiceSettings.ServiceAdvancedOptions.AgentSqlSettingsRefreshDelay;
                // Agent Upgrade
                _agentServiceSettings.AgentUpgrade.AgentUpgradeFeatureToggleOn = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.AgentAutoUpgradeActive.ToString());
                // Upgrade settings are processed after their toggle is set. Only the toggle is
                // written to the machine registry, as the text "true" or "false".
                _agentServiceSettings.AgentUpgrade.ProcessFromRawValues(_agentServiceSettings.DataRepository.AgentConfigurationSettings, false);
                _settingsHelper.SetMachineSavedStringRegistryValue(@"AgentUpgrade", _agentServiceSettings.AgentUpgrade.AgentUpgradeFeatureToggleOn ? @"true" : @"false");

                // Two more presence toggles from global parameters.
                // UserProfileContainerMonitorEnabled is also printed in the UPM section of
                // DoCentralCfgReport.
                _agentServiceSettings.AgentServiceActions.IsProcessLogoffScriptToggledOn = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.LogOffScripts.ToString());
                _agentServiceSettings.AgentServiceActions.UserProfileContainerMonitorEnabled = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.ObrotroUserProfileContainerMonitorEnabled.ToString());

                // Privilege Management
                bool previousPrivilegeMgtIsEnabled = _agentServiceSettings.PrivilegeData.Settings.Any(x => x.Setting == PrivilegeMgmtRules.ToggleOn);
                // Both flags are read before the new rows are processed, so that the change test
                // below can compare old with new. If PrivilegeData has no rows yet, both old flags
                // are false, and a first load with both rules present adds the shell item.
                bool previousManagedApplicationWithVirtualGroup = _agentServiceSettings.PrivilegeData.Settings.Any(x => x.Setting == PrivilegeMgmtRules.ManagedApplicationWithVirtualGroup);

                // Privilege settings and then elevation rules go through the same
                // ProcessFromRawValues call. The ToggleOn and ManagedApplicationWithVirtualGroup
                // checks below look only at the resulting Settings.
                _agentServiceSettings.PrivilegeData.ProcessFromRawValues(_agentServiceSettings.DataRepository.PrivilegeSettings);
                _agentServiceSettings.PrivilegeData.ProcessFromRawValues(_agentServiceSettings.DataRepository.GetElevationRules());

                var privilegeMgtIsEnabled = _agentServiceSettings.PrivilegeData.Settings.Any(x => x.Setting == PrivilegeMgmtRules.ToggleOn);
                var managedApplicationWithVirtualGroup = _agentServiceSettings.PrivilegeData.Settings.Any(x => x.Setting == PrivilegeMgmtRules.ManagedApplicationWithVirtualGroup);

                // The shell item changes only when either flag changed, and it is added only when
                // both are now present. Example: old ToggleOn true and virtual group false, then
                // both true, adds the item. A later refresh with ToggleOn gone deletes it from
                // every root. Refreshes with no change leave the registry alone.
                if (previousPrivilegeMgtIsEnabled != privilegeMgtIsEnabled ||
                    previousManagedApplicationWithVirtualGroup != managedApplicationWithVirtualGroup)
                {
                    if (privilegeMgtIsEnabled && managedApplicationWithVirtualGroup)
                    {
                        // The same literal item name is used for adding and removing, so both act
                        // on the same key under every root.
                        AddRemoveRunWithAdministratorPrivilegesItem(true, @"Install Dravenor Managed Application");
                    }
                    else
                    {
                        AddRemoveRunWithAdministratorPrivilegesItem(false, @"Install Dravenor Managed Application");
                    }
                }

                // Process Hierarchy Control
                _agentServiceSettings.ProcHierData.ProcessHierarchyControlToggleOn = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.ProcessHierachyControl.ToString());
                // Hierarchy control settings and then its rules are processed. The event below is
                // Set only when both the global-parameter toggle and the processed
                // EnableProcessHierarchyControl are true; if either is false, it is Reset.
                _agentServiceSettings.ProcHierData.ProcessFromRawValues(_agentServiceSettings.DataRepository.ProcessHierarchyControlSettings);
                _agentServiceSettings.ProcHierData.ProcessFromRawValues(_agentServiceSettings.DataRepository.GetProcessHierarchyControlRules());
                if (_agentServiceSettings.ProcHierData.ProcessHierarchyControlToggleOn
                    && _agentServiceSettings.ProcHierData.EnableProcessHierarchyControl)
                {
                    _agentServiceSettings.ProcHierEnabledEvent.Set();
                }
                else
                {
                    _agentServiceSettings.ProcHierEnabledEvent.Reset();
                }

                //Wake on Lan
                _agentServiceSettings.WakeOnLAN.WakeOnLANFeatureToggleEnabled = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.WakeOnLAN.ToString());
                // Agent-side Wake on LAN is on only when some AgentConfigurationSettings row is
                // named SendWakeOnLANPackets and its value converts to true through
                // MiscUtils.StringToBool. TryRefreshNetworkInformation needs both this flag and
                // the feature toggle above before it logs gateway and DNS data.
                _agentServiceSettings.WakeOnLAN.AgentEnableWakeOnLAN          = _agentServiceSettings.DataRepository.AgentConfigurationSettings.Any(p => (p.Name == AgentConfigurationSettingType.SendWakeOnLANPackets.ToString() && MiscUtils.StringToBool(p.Value)));

                //Multi Session Optimization
                _agentServiceSettings.MultiSessionOptimization.MultiSessionOptimizationFeatureToggleEnabled = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.MutliSessionOptimization.ToString());
                _agentServiceSettings.MultiSessionOptimization.ProcessFromRawValues(_agentServiceSettings.DataRepository.SystemUtilitiesSettings, false);

                //Event Trigger Settings
                _agentServiceSettings.EventTriggerSettings.UserProcessEventTriggerEnabled = _agentServiceSettings.DataRepository.GlobalParameters.Any(p => p.Setting == GlobalParameterType.UserProcessEventTrigger.ToString());
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends here. Only the message is logged, without
                // the stack trace, and the caller is not told that processing stopped part way.
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Processes ExtraFeatures ahead of the other groups, so that the broker timeout it carries
        /// reaches the process-wide VuemValues.AgentBrokerServiceTimeoutValue before the remaining
        /// groups are processed. ReadCentralConfiguration processes ExtraFeatures a second time
        /// later from the same rows.
        /// </summary>
        private void ProcessConfigurationFetchingDelay()
        {
            _agentServiceSettings.ExtraFeatures.ProcessFromRawValues(_agentServiceSettings.DataRepository.AgentConfigurationSettings, false);

            var agentBrokerServiceTimeoutValue = _agentServiceSettings.ExtraFeatures.AgentBrokerServiceTimeoutValue;
            // The shared static is written only when the value differs. Example: a stored value
            // equal to the processed one returns early; any other value replaces it.
            if (agentBrokerServiceTimeoutValue == VuemValues.AgentBrokerServiceTimeoutValue)
            {
                return;
            }

            VuemValues.AgentBrokerServiceTimeoutValue = agentBrokerServiceTimeoutValue;
        }

        /// <summary>
        /// Refreshes each part of the repository in a fixed order, one try block per part, and
        /// returns false at the first part that fails, so later parts keep their earlier contents.
        /// An AgentSiteBindingFault is logged as a warning with the fault's detail text; any other
        /// exception is logged as an exception. Returns true only when every part refreshed, apart
        /// from the plain-FaultException case of the host encrypted data, which is logged and
        /// passed over.
        /// </summary>
        public bool ReadRepositorySettings()
        {
            try
            {
                // Global parameters come first. Every feature toggle in ReadCentralConfiguration
                // tests this list, and a failure here stops the refresh before any other part is
                // tried.
                _agentServiceSettings.DataRepository.RefreshGlobalParameters();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), $@"Failed to refresh global parameter: {exception.Message}");
                return false;
            }

            try
            {
                // The catch order matters: FaultException<AgentSiteBindingFault> derives from
                // FaultException, and C# rejects a catch for a derived type placed after its base.
                // A plain FaultException from this call is the one failure in the method that
                // neither returns false nor stops the refresh.
                _agentServiceSettings.DataRepository.RefreshAgentHostEncryptedData();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (FaultException faultEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), $@"Server returned fault exception: {faultEx.Message}");
            }
            catch (Exception exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), $@"Previous known version loaded: {exception.Message}");
                return false;
            }
            
            try
            {
                // Agent configuration and general configuration refresh in one block, so a failure
                // in either returns false and skips every later part.
                _agentServiceSettings.DataRepository.RefreshAgentConfigurationSettings();
                _agentServiceSettings.DataRepository.RefreshConfigurationSettings();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known Configuration loaded.");
                return false;
            }

            //UPM settings 
            try
            {
                _agentServiceSettings.DataRepository.RefreshUpmConfigurationSettings();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known Upm configuration Settings loaded.");
                return false;
            }

            // VMware Persona settings 
            try
            {
                _agentServiceSettings.DataRepository.RefreshPersonaConfigurationSettings();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known Upm configuration Settings loaded.");
                return false;
            }

           
            // Microsoft User State Virtualization settings
            try
            {
                _agentServiceSettings.DataRepository.RefreshUsvConfigurationSettings();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known Usv configuration Settings loaded.");
                return false;
            }
           
            // VUEM System Utilities settings 
            try
            {
                // SystemUtilitiesSettings refreshed here feeds many groups in
                // ReadCentralConfiguration: optimizer, memory, CPU, CPU and I/O priority,
                // affinity, fast logoff, clamping and multi-session optimization.
                _agentServiceSettings.DataRepository.RefreshSystemUtilitiesSettings();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known system utilities configuration Settings loaded.");
                return false;
            }

            //Obrotro Optimizer settings 
            try
            {
                // Optimizer configuration and its template hash refresh in one block, so a failure
                // in either fails the whole method.
                _agentServiceSettings.DataRepository.RefreshObrotroOptimizerConfigurationSettings();
                _agentServiceSettings.DataRepository.RefreshObrotroOptimizerTemplateHash();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known Obrotro Optimizer configuration Settings loaded.");
                return false;
            }

            // Service Environmental Settings 
            try
            {
                _agentServiceSettings.DataRepository.RefreshEnvironmentalSettings();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known Service Environmental Settings loaded.");
                return false;
            }

            // Service Group Policy Settings 
            try
            {
                _agentServiceSettings.DataRepository.RefreshGroupPolicyGlobalSettings();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known Service Environmental Settings loaded.");
                return false;
            }

            // Service System Monitoring Settings 
            try
            {
                _agentServiceSettings.DataRepository.RefreshSystemMonitoringSettings();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known System Utilities Settings loaded.");
                return false;
            }

            // Service Kiosk Settings 
            try
            {
                // RawValues is assigned only after RefreshKioskSettings returns. If the refresh
                // throws, KioskSettings keeps its previous raw values, and
                // ReadCentralConfiguration processes those again.
                _agentServiceSettings.DataRepository.RefreshKioskSettings();

                _agentServiceSettings.KioskSettings.RawValues = _agentServiceSettings.DataRepository.KioskSettings;
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), @"Previous known Kiosk items information loaded.");
                return false;
            }

           
            // Privilege management settings
            try
            {
                _agentServiceSettings.DataRepository.RefreshPrivilegeData();

                // The debug-only count logging sits inside the try, so an exception from
                // GetElevationRules or PrivilegeSettings here is reported as a
                // RefreshPrivilegeData failure and returns false.
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), string.Format(@"refreshPrivilegeData - getElevationRules: (count = {0}), PrivilegeMgmtSettings: (count = {1})", _agentServiceSettings.DataRepository.GetElevationRules().Count, _agentServiceSettings.DataRepository.PrivilegeSettings.Count));
                }
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception exception)
            {
                // This block and the ones after it log the whole exception, whose ToString
                // includes the stack trace, where most earlier blocks log only a fixed text.
                _logWriter.AddException(MiscUtils.GetCodePath(), $@"Failed to RefreshPrivilegeData: {exception}");
                return false;
            }

            // Service Process Hierarchical Control settings
            try
            {
                _agentServiceSettings.DataRepository.RefreshProcessHierarchyControlData();

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), string.Format(@"refreshProcessHierarchyControlData - getProcessHierarchyControlRules: (count = {0}), ProcessHierarchyControlSettings: (count = {1})", _agentServiceSettings.DataRepository.GetProcessHierarchyControlRules().Count, _agentServiceSettings.DataRepository.ProcessHierarchyControlSettings.Count));
                }
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), $@"Failed to RefreshProcessHierarchyControlData: {exception}");
                return false;
            }

            // Service Executable tasks settings
            try
            {
                // Executable task settings and definitions are refreshed here.
                // ReadCentralConfiguration does not process them; it only sets the ExecutableTasks
                // toggle from global parameters.
                _agentServiceSettings.DataRepository.RefreshExecutableTaskSettingsAndDefinitions();

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), string.Format(@"refreshExecutableTaskSettingsAndDefinitions - ExecutableTaskSetting: (count = {0}), ExecutableTaskDefinition: (count = {1})", _agentServiceSettings.DataRepository.ExecutableTaskSetting.Count, _agentServiceSettings.DataRepository.ExecutableTaskDefinition.Count));
                }
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), $@"Failed to RefreshExecutableTaskSettingsAndDefinitions: {exception}");
                return false;
            }

            // Service Event triggers settings
            try
            {
                // Event triggers and their associations refresh together, as the last part.
                // Reaching the return below means every earlier block completed.
                _agentServiceSettings.DataRepository.RefreshEventTriggers();
                _agentServiceSettings.DataRepository.RefreshEventTriggerAssociations();
            }
            catch (FaultException<AgentSiteBindingFault> soapEx)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), soapEx.Detail.Details);
                return false;
            }
            catch (Exception exception)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), $@"Failed to RefreshEventTriggers/RefreshEventTriggerAssociations: {exception}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a ';'-separated SID list into a ','-separated list of account names through
        /// UserSidHelper, for DoCentralCfgReport. Example: "a;b" is split into two entries, and the
        /// names returned for them are joined with a comma. Null, empty or whitespace input returns
        /// an empty string without calling the helper.
        /// </summary>
        private static string TranslateStringSidsToStringAccountName(string stringSidList)
        {
            if (string.IsNullOrWhiteSpace(stringSidList))
            {
                return string.Empty;
            }

            var translatedList = UserSidHelper.GetUserNamesFromStringSids(stringSidList.Split(';').ToList());
            return string.Join(",", translatedList);
        }

        /// <summary>
        /// Same as the string overload, but for a sequence that is already split. A null sequence
        /// returns an empty string, while an empty sequence is still passed to the helper.
        /// </summary>
        private static string TranslateStringSidsToStringAccountName(IEnumerable<string> stringSidList)
        {
            if (stringSidList == null)
            {
                return string.Empty;
            }

            var translatedList = UserSidHelper.GetUserNamesFromStringSids(stringSidList.ToList());
            return string.Join(",", translatedList);
        }

        /// <summary>
        /// Builds the name list by appending each translated account with a trailing comma;
        /// MiscUtils.Left then keeps all but the last character. Example: accounts A and B give
        /// "A,B," and then "A,B".
        /// </summary>
        private static string TranslateStringSidsToStringAccountName(IdentityReferenceCollection stringSidList)
        {
            var accountNamesString = string.Empty;
            var translatedIdentitiesCollection = UserSidHelper.TranslateSidsCollectionToNtAccountsCollection(stringSidList);

            translatedIdentitiesCollection.ToList().ForEach(account => { accountNamesString += $@"{account},"; });

            return MiscUtils.Left(accountNamesString, accountNamesString.Length - 1);
        }

        /// <summary>
        /// AgentRegistration- Used to retrive and agent properties - Host name / Last connection time / network interface / operating system / agent version
        /// </summary>
        public bool TryRetrieveAgentProperties()
        {
            // Hardware id and computer model are read in separate try blocks, so a failed first
            // read does not skip the second. The result is false if either read failed, and a
            // failed read leaves its runtime value as it was. HardwareId is the text of
            // SystemHelper's MAC address and is sent with statistics, user data, callbacks and
            // reports.
            var successState = true;

            try
            {
                _agentServiceSettings.RuntimeValues.HardwareId = SystemHelper.GetMacAddress().ToString();
            }
            catch (Exception ex)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), $@"Get HardwareId failed. {ex.Message}");
                successState = false;
            }

            try
            {
                _agentServiceSettings.RuntimeValues.ComputerModel = SystemHelper.GetComputerModel();
            }
            catch (Exception ex)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), $@"Get ComputerModel failed. {ex.Message}");
                successState = false;
            }

            return successState;
        }

        /// <summary>
        /// Sends this agent's identity to the broker in a fixed order. It collects hardware id and
        /// model, refreshes network information, and extends that network object with Wake on LAN
        /// and domain data. It then serializes the object to JSON, records the agent, and tries to
        /// deliver one stored callback. A step that fails logs and returns early. The broker's
        /// answer sets IsAgentRegistered, which gates the other upload methods.
        /// </summary>
        public void TryUpdateAgentRegistration(AgentBrokerClient brokerClient)
        {
            // Both gathering steps run on every registration attempt, so hardware id, model and
            // network information are current before each send.
            if (!TryRetrieveAgentProperties())
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), "Cannot send agent informations to server. Some agent information are missing.");
                return;
            }

            if (!TryRefreshNetworkInformation())
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), "Cannot send agent network informations to server. Was your network available?");
                return;
            }

            try
            {
                // The network object stored by TryRefreshNetworkInformation is used through
                // dynamic. Its members are bound at run time, so a missing member throws into the
                // outer catch instead of failing the build.
                dynamic callbackRelayPoint = _agentServiceSettings.RuntimeValues.NetworkInformation;
                if (callbackRelayPoint == null)
                {
                    _logWriter.AddException(MiscUtils.GetCodePath(), "Cannot pass callback informations to server. Cannot get network information.");
                    return;
                }

                if (_agentServiceSettings.WakeOnLAN.WakeOnLANFeatureToggleEnabled)
                {
                    // With the Wake on LAN feature toggle on, LocalAddress is replaced by the
                    // address SystemHelper reports for the interface id. An empty result keeps the
                    // address found by the connection lookup.
                    var interfaceIpAddress = SystemHelper.GetNetworkInterfaceByInterfaceId(callbackRelayPoint.FriendlyInterfaceGuid);
                    if (!string.IsNullOrEmpty(interfaceIpAddress))
                    {
                        callbackRelayPoint.LocalAddress = interfaceIpAddress;
                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            _logWriter.AddEvent(MiscUtils.GetCodePath(), $"After merge callback list {callbackRelayPoint.LocalAddress}");
                        }
                    }
                }

                dynamic idsOfDomain = null;
                // Only a machine whose join status is NetSetupDomainName gets the Interface
                // member. GetAgentFmaRegistrationInformation returns null on any failure; the
                // member is then left unset and registration continues without it.
                if (_agentServiceSettings.RuntimeValues.ComputerDomainJoinStatus == NetJoinStatus.NetSetupDomainName)
                {
                    idsOfDomain = GetAgentFmaRegistrationInformation();
                    if (idsOfDomain != null)
                    {
                        callbackRelayPoint.Interface = idsOfDomain;
                    }
                }

                // The object is serialized after both additions above, so ExtendableDataString
                // includes the replaced address and the Interface member when they were set.
                string extendedDataString = JsonHelper.ToJson(callbackRelayPoint, false);

                // AgentInformation takes SiteId from runtime values, so ReadMachineRegistry or
                // UpdateConfigurationSet must already have set it. LastIpAddress is the possibly
                // replaced LocalAddress, and LastConnection is stamped in UTC at build time.
                var agentInformation = new AgentInformation
                {
                    AgentVersion         = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    DeviceModel          = _agentServiceSettings.RuntimeValues.ComputerModel,
                    DeviceName           = Environment.MachineName,
                    IdSite               = _agentServiceSettings.RuntimeValues.SiteId,
                    LastConnection       = DateTime.UtcNow,
                    HardwareId           = _agentServiceSettings.RuntimeValues.HardwareId,
                    OperatingSystem      = $@"{SystemHelper.getOSInfo()}",
                    LastIpAddress        = callbackRelayPoint.LocalAddress,
                    LastInstanceGuid     = _agentServiceSettings.RuntimeValues.InstanceGuid,
                    UPMHealthStatus      = _agentServiceSettings.RuntimeValues.UPMConfigurationStatus.Value,

                    ExtendableDataString = extendedDataString
                };

                var registered                                     = brokerClient.RecordOrUpdateAgentInformation(agentInformation);
                // A false answer is stored too, so a failed registration clears IsAgentRegistered
                // and blocks the upload methods until a later call succeeds. The callback step
                // below is skipped in that case.
                _agentServiceSettings.RuntimeValues.IsAgentRegistered = registered;

                if (!registered)
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logWriter.AddException(MiscUtils.GetCodePath(),
                                                $@"An error occured while trying to record agent on host (SID {agentInformation.HardwareId}) of instance {agentInformation.LastInstanceGuid}.");
                    }
                    return;
                }

                // At most one stored callback is handled per call. For the FmaOnPremCallback type,
                // a missing Location or AgentEndpoint is filled from the current forest name and
                // the computer FQDN. If either lookup comes back empty, the callback is set to
                // null and nothing is sent.
                var agentCallback = AgentCallbackDataStore.Pop();
                if(agentCallback != null && agentCallback.Type == AgentCallbackRelay.FmaOnPremCallback)
                {
                    if(string.IsNullOrEmpty(agentCallback.Location) || string.IsNullOrEmpty(agentCallback.AgentEndpoint))
                    {
                        string domainName = string.Empty;
                        DirectoryServicesHelper.GetCurrentForestName(out domainName);

                        string fqdn = string.Empty;
                        DirectoryServicesHelper.GetComputerFQDN(out fqdn);

                        if(string.IsNullOrEmpty(domainName) || string.IsNullOrEmpty(fqdn))
                        {
                            _logWriter.AddException(MiscUtils.GetCodePath(),$@"Failed to retrieve necesssary domain data, invalidating data for upload.");
                            agentCallback = null;
                        }
                        else
                        {
                            agentCallback.Location = domainName;
                            agentCallback.AgentEndpoint = fqdn;
                        }
                    }
                }

                if(agentCallback != null)
                {
                    // The callback type, location and endpoint are logged on every attempt, not
                    // only in debug mode.
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), $"Trying to send over a callback:");
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), $"type:{agentCallback.Type}");
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), $"loc:{agentCallback.Location}");
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), $"ep:{agentCallback.AgentEndpoint}");
                    
                    // The flag starts false, so an exception from the broker call counts as a
                    // failure. The finally block then hands the callback to
                    // AgentCallbackDataStore.TrySave before the exception reaches the outer catch.
                    // A success only logs.
                    var IsCallbackRecordSucceeded = false;

                    try
                    {
                        IsCallbackRecordSucceeded = brokerClient.RecordOrUpdateAgentCallback(agentCallback, _agentServiceSettings.RuntimeValues.HardwareId);
                    }
                    finally
                    {
                        if(!IsCallbackRecordSucceeded)
                        {
                            AgentCallbackDataStore.TrySave(agentCallback);
                        }
                        else
                        {
                            _logWriter.AddEvent(MiscUtils.GetCodePath(), "Callback Relay data sent successfully");
                        }
                    }
                }

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), $@"Agent successfully registered on host with registration sid {agentInformation.HardwareId} and configuration data SID {agentInformation.LastInstanceGuid}.");
                }
            }
            catch (Exception ex)
            {
                // This covers everything from the network object onward, including a failed
                // callback send. The message is logged, and IsAgentRegistered keeps whatever value
                // was set above, if any.
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Builds the FMA registration information of the agent (agent identifier and desktop catalog name)
        /// </summary>
        private dynamic GetAgentFmaRegistrationInformation()
        {
            // Builds an ExpandoObject with IdAgentFMA and DesktopCatalogName for the registration
            // JSON. It throws, then logs a warning and returns null, when ServiceKeyAuth is not
            // UseFMATrust or FMATrustHelper.AgentIdentifier is empty. A missing catalog name
            // becomes an empty string instead of a failure.
            try
            {
                if (_agentServiceSettings.RuntimeValues.ServiceKeyAuth != ServiceKeyAuthMode.UseFMATrust)
                {
                    throw new NotSupportedException("Invalid configuration for FMA, gathering"); // better safe than sorry in case of a crash in the service 
                }

                var agentId = FMATrustHelper.AgentIdentifier;

                if(string.IsNullOrEmpty(agentId))
                {
                    throw new ArgumentException("the corresponding configuration item was either not set or invalid");
                }

                var catalog = ObrotroProductsInfos.GetDesktopCatalogName() ?? string.Empty;

                dynamic idsOfDomain = new ExpandoObject();
                idsOfDomain.IdAgentFMA = agentId;
                idsOfDomain.DesktopCatalogName = catalog;

                return idsOfDomain;
            }
            catch (Exception e)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(),$"Failed to retrieve FMA configuration  data. Details: {e.Message}");
            }

            return null;
        }


        /// <summary>
        /// Picks the host the agent talks to, asks SystemHelper which local interface connects to
        /// it, and stores that object in RuntimeValues.NetworkInformation. A cloud agent using
        /// connector hosts takes the first connector on port 8080; any other cloud agent uses
        /// FMATrustHelper.CloudServiceFQDN on port 443; a non-cloud agent uses BrokerSvcName with
        /// BrokerSvcPort. Any failure throws inside the try, is logged as a warning, and gives
        /// false.
        /// </summary>
        public bool TryRefreshNetworkInformation()
        {
            try
            {
                dynamic networkInformation;

                string targetIp = null;
                int brokerPort = 0;

                if(VuemValues.IsCloudAgent)
                {
                    if(_agentServiceSettings.RuntimeValues.ServiceKeyAuth == ServiceKeyAuthMode.UseConnectorHost)
                    {
                        // A null or empty connector list is signalled by throwing, so it ends in
                        // the same logged warning and false result as every other failure in this
                        // method.
                        var connectorHosts = ConnectorHelper.GetShuffledAvailable();

                        if (connectorHosts == null || !connectorHosts.Any())
                        {
                            throw new ArgumentException($@"No potential candidate for connection choosen randomly.");
                        }

                        // Only the first connector returned is used; the others are not tried if
                        // that one gives no connecting interface.
                        targetIp = connectorHosts.First();
                        brokerPort = 8080;
                    }
                    else
                    {
                        var cloudService = FMATrustHelper.CloudServiceFQDN;

                        if (string.IsNullOrEmpty(cloudService))
                        {
                            throw new ArgumentException("No cloud service resolved, is FMA trust configured correctly?");
                        }

                        targetIp = cloudService;
                        brokerPort = 443;
                    }
                }
                else
                {
                    targetIp = _agentServiceSettings.BrokerSvcName;
                    // The port text must parse as an int from 1 to 65535. Example: "443" passes,
                    // while "0", "70000" or "abc" throw, and the method returns false.
                    if (!int.TryParse(_agentServiceSettings.BrokerSvcPort, out brokerPort) || brokerPort <= 0 || brokerPort > 65535)
                    {
                        throw new ArgumentException($@"Invalid port number was assigned : {_agentServiceSettings.BrokerSvcPort}");
                    }
                }

                // This also rejects an empty BrokerSvcName or an empty connector entry, whichever
                // branch produced the target.
                if(string.IsNullOrWhiteSpace(targetIp))
                {
                    throw new ArgumentException($@"Failed to resolve callback data - associated IP was NULL.");
                }
                
                // The lookup receives the target and port chosen above. A null answer is treated
                // as a failure, just like an exception.
                networkInformation = SystemHelper.GetConnectingInterface(targetIp, brokerPort);

                if (networkInformation == null)
                {
                    throw new InvalidOperationException(@"No connecting interfaces were returned by hostname.");
                }

                _agentServiceSettings.RuntimeValues.NetworkInformation = networkInformation;

                // Each value in this log line is read from the dynamic object. If one of these
                // members is missing, the refresh returns false even though NetworkInformation has
                // already been stored above.
                _logWriter.AddEvent(MiscUtils.GetCodePath(), $@"Agent NetworkInformation
{networkInformation.FqdnHostname}{Environment.NewLine}
{string.Format(@"Interface ""{0}""", networkInformation.InterfaceName)}{Environment.NewLine}
{string.Format(@"IP ""{0}""", networkInformation.LocalAddress)}{Environment.NewLine}
{string.Format(@"Netmask ""{0}""", networkInformation.SubnetMask)}{Environment.NewLine}
{string.Format(@"MAC ""{0}""", networkInformation.OsReportedMacAddress)}{Environment.NewLine}
{string.Format(@"InterfaceId ""{0}""", networkInformation.FriendlyInterfaceGuid)}{Environment.NewLine}"
                                   );

                // Gateway and DNS logging runs only when both the Wake on LAN toggle and the agent
                // policy are on, in a separate long-running task whose result is discarded. The
                // method returns true without waiting, and an exception inside the task is not
                // seen by the catch below.
                if (_agentServiceSettings.WakeOnLAN.WakeOnLANFeatureToggleEnabled &&
                    _agentServiceSettings.WakeOnLAN.AgentEnableWakeOnLAN)
                {
                    _ = Task.Factory.StartNew(() =>
                    {
                        var networkInterface = SystemHelper.GetPhysicalNetworkInterfaceById(networkInformation.FriendlyInterfaceGuid);
                        var ipProperties     = networkInterface.GetIPProperties();

                        if (ipProperties.GatewayAddresses.Count > 0)
                        {
                            foreach(var address in ipProperties.GatewayAddresses)
                            {
                                if(!address.Address.Equals(0))
                                {
                                    _logWriter.AddEvent(MiscUtils.GetCodePath(), $"Gateway address : {address.Address}");
                                }
                            }
                        }

                        var dnsAddresses = ipProperties.DnsAddresses;
                        foreach(var dnsAddress in dnsAddresses)
                        {
                            _logWriter.AddEvent(MiscUtils.GetCodePath(), $"DNS address : {dnsAddress}");                            
                        }

                    }, TaskCreationOptions.LongRunning);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), $@"Refresh Agent's network information failed. {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Returns false without a call when the agent is not registered. Returns true without a
        /// call when the statistic's IdSite is below 1, so such a statistic is reported as done.
        /// Otherwise the result is the broker's answer, and exceptions are logged and give false.
        /// </summary>
        public bool TryUpdateAgentStatistic(AgentBrokerClient brokerClient, AgentStatistic agentStatistic)
        {
            if (!_agentServiceSettings.RuntimeValues.IsAgentRegistered)
            {
                return false;
            }

            if (agentStatistic.IdSite < 1)
            {
                return true;
            }

            try
            {
                if (!brokerClient.RecordOrUpdateAgentStatistic(agentStatistic, _agentServiceSettings.RuntimeValues.HardwareId))
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logWriter.AddException(MiscUtils.GetCodePath(),
                                                $@"Update AgentStatistic failed. Instance GUID:{agentStatistic.InstanceGuid}");
                    }

                    return false;
                }

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logWriter.AddEvent(MiscUtils.GetCodePath(),
                                        $@"AgentStatistic( Success) Instance GUID:{agentStatistic.InstanceGuid}");
                }
            }
            catch (Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds UserInformation with the current SiteId. Its last-connection time is the first
        /// value present among LogonStartTime, AgentStartTime and UtcNow; a statistic with no logon
        /// time but an agent start time uses the agent start time. An empty UserName returns false
        /// after the object is built and before any broker call.
        /// </summary>
        public bool TryUpdateUserRegistration(AgentBrokerClient brokerClient, UserStatistic userStatistic)
        {
            if (!_agentServiceSettings.RuntimeValues.IsAgentRegistered)
            {
                return false;
            }

            try
            {
                var lastConnection = userStatistic.LogonStartTime ?? userStatistic.AgentStartTime ?? DateTime.UtcNow;

                var userInformation = new UserInformation
                {
                    Name           = userStatistic.UserName,
                    IdSite         = _agentServiceSettings.RuntimeValues.SiteId,
                    LastConnection = lastConnection
                };

                // Reserved01 is copied only when non-empty, so an empty value leaves the new
                // object's default in place.
                if (!string.IsNullOrEmpty(userStatistic.Reserved01))
                {
                    userInformation.Reserved01 = userStatistic.Reserved01;
                }

                if (string.IsNullOrEmpty(userStatistic.UserName))
                {
                    return false;
                }

                // The record is sent with HardwareId, which TryRetrieveAgentProperties set during
                // registration; the registration check above makes sure that step has succeeded at
                // least once.
                if (!brokerClient.RecordOrUpdateUserInformation(userInformation, _agentServiceSettings.RuntimeValues.HardwareId))
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logWriter.AddException(MiscUtils.GetCodePath(), $@"Failed to register user into database: {userInformation.Name}");
                    }

                    return false;
                }

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), $@"Sucessful user registration of user: {userInformation.Name}");
                }
            }
            catch (Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the caller's userStatistic.IdSite with the current SiteId before sending, so
        /// the passed object is changed even when the send then fails or throws.
        /// </summary>
        public bool TryUpdateUserStatistic(AgentBrokerClient brokerClient, UserStatistic userStatistic)
        {
            if (!_agentServiceSettings.RuntimeValues.IsAgentRegistered)
            {
                return false;
            }

            try
            {
                userStatistic.IdSite = _agentServiceSettings.RuntimeValues.SiteId;

                if (!brokerClient.RecordOrUpdateUserStatistic(userStatistic, _agentServiceSettings.RuntimeValues.HardwareId))
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logWriter.AddException(MiscUtils.GetCodePath(),
                                                $@"Update userStatistic failed. Hardware ID:{_agentServiceSettings.RuntimeValues.HardwareId} - User name:{userStatistic.UserName} - SessionGUID{userStatistic.SessionGuid}");
                    }

                    return false;
                }

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logWriter.AddEvent(MiscUtils.GetCodePath(),
                                        $@"userStatistic (success) Hardware ID:{_agentServiceSettings.RuntimeValues.HardwareId} - User name:{userStatistic.UserName} - SessionGUID{userStatistic.SessionGuid}");
                }
            }
            catch (Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stamps every log item with the current SiteId, which changes the caller's items, then
        /// sends the whole list in one broker call, so the result is all or nothing. An empty list
        /// is still sent. A null list throws in the loop and is logged, giving false.
        /// </summary>
        public bool TryUpdateAgentLogs(AgentBrokerClient brokerClient, List<VUEMAgentLogItem> logs)
        {
            if (!_agentServiceSettings.RuntimeValues.IsAgentRegistered)
            {
                return false;
            }

            try
            {
                foreach (VUEMAgentLogItem log in logs)
                {
                    log.IdSite = _agentServiceSettings.RuntimeValues.SiteId;
                }

                // All OK so far, send.
                if (!brokerClient.RecordOrUpdateAgentLogs(logs))
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        _logWriter.AddException(MiscUtils.GetCodePath(),
                                                $@"Unable to record agent log items: agent hosts logs may be missing!");
                    }

                    return false;
                }

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    _logWriter.AddEvent(MiscUtils.GetCodePath(), @"Successfully sent logs back to the Agent service.");
                }
            }
            catch (Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Return the current instance startup agent statistic
        /// </summary>
        public AgentStatistic GetCurrentInstanceAgentStatistic()
        {
            // Estimates boot and end-of-startup times from the processes named Bootstrap,
            // Dravenor.Computer.Agent and fmapp, then returns an AgentStatistic filled with the
            // current runtime values. The process lookups, the nullable boot time and the two
            // derived times are worked through below.
            var lastBootUpTime = SystemHelper.GetSystemLastBootUpTime();

            // Each lookup takes the first process of that name whose SessionId equals this
            // process's session. Processes of the same name in other sessions are ignored.
            var parentProcess = Process.GetProcessesByName(@"Bootstrap")
                .FirstOrDefault(p => p.SessionId == Process.GetCurrentProcess().SessionId);

            var childProcess = Process.GetProcessesByName(@"Dravenor.Computer.Agent")
                .FirstOrDefault(p => p.SessionId == Process.GetCurrentProcess().SessionId);

            var initialisationProcess = Process.GetProcessesByName(@"fmapp")
                .FirstOrDefault(p => p.SessionId == Process.GetCurrentProcess().SessionId);

            // When a Bootstrap process exists and the reported boot time is not earlier than its
            // UTC start, BootTime is that start minus five seconds. Example: boot 08:00:10 and
            // Bootstrap start 08:00:05 give 08:00:00. Otherwise the reported boot time is used;
            // when it is null, that gives DateTime.MinValue if Bootstrap exists and null if it
            // does not.
            DateTime? lastKnownBootTime = parentProcess != null
                ? (DateTime.Compare(lastBootUpTime.GetValueOrDefault(), parentProcess.StartTime.ToUniversalTime()) >= 0
                    ? parentProcess.StartTime.Subtract(TimeSpan.FromSeconds(5)).ToUniversalTime()
                    : lastBootUpTime.GetValueOrDefault())
                : lastBootUpTime;

            // BootEndTime is ten seconds after the start of Dravenor.Computer.Agent, converted to
            // UTC, or after fmapp's start when the agent process is absent. With neither running
            // it equals BootTime, or DateTime.MinValue when BootTime is null. Example: fmapp
            // started at 08:01:00 UTC with no agent process gives 08:01:10.
            DateTime? lastKnownInitialisationEndTime;

            if (childProcess == null)
            {
                if (initialisationProcess == null)
                {
                    lastKnownInitialisationEndTime = lastKnownBootTime.GetValueOrDefault();
                }
                else
                {
                    // The Desktop process must have started after we launched fmapp by design (plus 10s say!)
                    lastKnownInitialisationEndTime = initialisationProcess.StartTime.AddSeconds(10).ToUniversalTime();
                }
            }
            else
            {
                // The Desktop process must have started after we launched fmapp (plus 10s say!)
                lastKnownInitialisationEndTime = childProcess.StartTime.AddSeconds(10).ToUniversalTime();
            }

            // LastSynchronizationTime comes from runtime values only when LastSynchronizationState
            // equals 1. Any other state uses the cache's own last sync time from AgentCacheHelper.
            return new AgentStatistic
            {
                IdSite                 = _agentServiceSettings.RuntimeValues.SiteId,
                InstanceGuid           = _agentServiceSettings.RuntimeValues.InstanceGuid,
                InstanceStartTime      = _agentServiceSettings.RuntimeValues.InstanceStartTime,
                BootTime               = lastKnownBootTime,
                BootEndTime            = lastKnownInitialisationEndTime,
                SynchronizationState   = _agentServiceSettings.RuntimeValues.LastSynchronizationState,
                LastSynchronizationTime = _agentServiceSettings.RuntimeValues.LastSynchronizationState == 1
                    ? _agentServiceSettings.RuntimeValues.LastSynchronizationTime
                    : AgentCacheHelper.GetAgentCacheLastSyncTime(),
                UPMHealthStatus        = _agentServiceSettings.RuntimeValues.UPMConfigurationStatus
            };
        }

        /// <summary>
        /// Return the Last successfull cache synchronization time
        /// </summary>
        public DateTime GetLastSuccessfullCacheSynchronization()
        {
            // Returns the last write time, in UTC, of the local cache file whose path
            // ConfigurationDataSourcesHelper builds from ComponentsPath. Any exception, for
            // example from an invalid path, is logged and gives DateTime.MinValue.
            try
            {
                var configurationDataSourcesHelper = new ConfigurationDataSourcesHelper(this._logWriter);
                return File.GetLastWriteTimeUtc(configurationDataSourcesHelper.AgentCacheLocalFile(_agentServiceSettings.RuntimeValues.ComponentsPath));
            }
            catch (Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Queues a report rather than sending it. RealTime reports go to
        /// SessionsMonitoringValues.StatisticsQueue and LocalDatabase reports to
        /// LocalDatabaseWriteQueue, each wrapped in a StrongBox&lt;object&gt;. A null report is
        /// ignored. A schedule that matches neither case is dropped by the switch without any log.
        /// </summary>
        public void AddNewAgentReport(AgentReportData data,
                                      AgentReportUploadSchedule schedule = AgentReportUploadSchedule.RealTime)
        {
            if (data == null)
            {
                return;
            }

            // The user SID is mapped through AgentLocalMappedAccountHelper before queueing, so
            // both queues receive the mapped value.
            data.UserSid = AgentLocalMappedAccountHelper.Instance.TryGetUniversalClaimOidOfLocalAccount(data.UserSid);

            // A real-time report from an agent whose RegistrationState is not RegisteredWithSite
            // is moved to the local database queue, with a warning. This test uses
            // RegistrationState, set by UpdateConfigurationSet, rather than IsAgentRegistered.
            if (_agentServiceSettings.RuntimeValues.RegistrationState != AgentRegistrationState.RegisteredWithSite &&
                schedule == AgentReportUploadSchedule.RealTime)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(),
                                      @"Agent is not registered to a site, you will not be able to push this report to VUEM server.");
                schedule = AgentReportUploadSchedule.LocalDatabase;
            }

            switch (schedule)
            {
                case AgentReportUploadSchedule.RealTime:
                    _agentServiceSettings.SessionsMonitoringValues.StatisticsQueue.Enqueue(new StrongBox<object>(data));
                    break;

                case AgentReportUploadSchedule.LocalDatabase:
                    _agentServiceSettings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Add(
                        new StrongBox<object>(data));
                    break;
            }
        }

        /// <summary>
        /// Returns null when the agent is not registered or the broker answers null. Otherwise it
        /// returns one flag per position in the broker's answer, copied into a new list. Callers
        /// must handle null separately from a list of false flags. Example: an answer of true,
        /// false, true logs a final state of 2 in debug mode.
        /// </summary>
        public List<bool> TryUploadAgentReports(List<AgentReportData> reports, AgentBrokerClient client)
        {
            if (!_agentServiceSettings.RuntimeValues.IsAgentRegistered)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), @"Agent is not registered - reports will not be uploaded");
                return null;
            }

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                _logWriter.AddEvent(MiscUtils.GetCodePath(), string.Format(@"Trying to upload {0} reports to VUEM server ***", reports.Count));
            }

            // There is no try block in this method, so an exception from
            // RecordOrUpdateAgentReports reaches the caller.
            var results = client.RecordOrUpdateAgentReports(reports, _agentServiceSettings.RuntimeValues.HardwareId);

            if (results == null)
            {
                _logWriter.AddWarning(MiscUtils.GetCodePath(), @"Agent broker service return a null value to this upload report request.");
                return null;
            }

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                int countTrueFlags = results.Count(flag => flag);
                _logWriter.AddEvent(MiscUtils.GetCodePath(), string.Format(@"Upload report return final state = {0} ***", countTrueFlags));
            }

            return results.ToList();
        }

        /// <summary>
        /// Formats the connection values and a few local flags into one text block and logs it only
        /// in debug mode, although the text is built either way. An exception while formatting is
        /// logged, and the partial text is still logged afterwards in debug mode.
        /// </summary>
        public void DoCfgReport()
        {
            var report = new StringBuilder();

            report.AppendFormat(@"*** Agent Configuration ***");            

            // The agent box
            try
            {
                report.AppendFormat(@"BrokerSvcName Value: ""{0}""", _agentServiceSettings.BrokerSvcName);
                report.AppendFormat(@"BrokerSvcPort Value: ""{0}""{1}", _agentServiceSettings.BrokerSvcPort, Environment.NewLine);
                report.AppendFormat(@"CachedDataSyncPort Value: ""{0}""{1}", _agentServiceSettings.CachedDataSyncPort, Environment.NewLine);
                report.AppendFormat(@"Siteid Value: ""{0}""{1}", _agentServiceSettings.RuntimeValues.SiteId, Environment.NewLine);
                report.AppendFormat(@"AgentPath Value: ""{0}""{1}", _agentServiceSettings.RuntimeValues.AgentPath, Environment.NewLine);
                report.AppendFormat(@"Processed as workstation Value: ""{0}""{1}", _agentServiceSettings.RuntimeValues.IsRdsHost, Environment.NewLine);
                report.AppendFormat(@"Enable Local Machine optimizations Value: ""{0}""{1}", _agentServiceSettings.EnableUserCentricIntelligentOptimization, Environment.NewLine);
                report.AppendFormat(@"Use Non Persistent Computers Compliant State Value: ""{0}""{1}", _agentServiceSettings.UseNonPersistentCompliantHistory, Environment.NewLine);

            }
            catch (Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                _logWriter.AddEvent(MiscUtils.GetCodePath(), report.ToString());
            }
        }

        /// <summary>
        /// Writes one line per processed central setting, group by group, and logs the whole text
        /// as a single event only when AgentServiceDebugMode is on. Group lists print only when
        /// their include or exclude option is on, and process lists only when their feature is
        /// enabled. A formatting exception ends the report at that point, and the part already
        /// built is still logged in debug mode.
        /// </summary>
        public void DoCentralCfgReport()
        {
            var report = new StringBuilder(@"*** Agent server side Configuration ***");
            report.AppendLine();
            report.AppendLine();

            // Agent Service Actions
            try
            {
                report.AppendFormat(@"Launch Agent on user logon Value: ""{0}""{1}", _agentServiceSettings.AgentServiceActions.LaunchAgentOnLogon, Environment.NewLine);
                report.AppendFormat(@"Agent type Value: ""{0}""{1}", _agentServiceSettings.AgentServiceActions.AgentType, Environment.NewLine);

                // Offline Mode Options
                report.AppendFormat(@"Always use cache for policies Value: ""{0}""{1}", _agentServiceSettings.ServiceAdvancedOptions.UseCacheEvenIfOnline, Environment.NewLine);
                report.AppendFormat(@"Process cached policy if can't connect VUEM server Value: ""{0}""{1}", _agentServiceSettings.OfflineMode.UseCacheForActionsProcessing, Environment.NewLine);
                report.AppendFormat(@"Process policies in administrator account Value: ""{0}""{1}", _agentServiceSettings.AgentServiceActions.ProcessAgentLaunchForAdmins, Environment.NewLine);

                report.AppendFormat(@"Launch Agent on session reconnect Value: ""{0}""{1}", _agentServiceSettings.AgentServiceActions.LaunchAgentOnReconnect, Environment.NewLine);
                // Include and exclude group details print only when the agent launches on logon or
                // on reconnect. Within that, the SID list is translated to account names only when
                // the option is on and the list has entries; otherwise a fixed note is printed.
                if (_agentServiceSettings.AgentServiceActions.LaunchAgentOnLogon || _agentServiceSettings.AgentServiceActions.LaunchAgentOnReconnect)
                {
                    report.AppendFormat(@"Exclude Group Value: ""{0}""{1}", _agentServiceSettings.ServiceAdvancedOptions.AgentLaunchExcludeGroups, Environment.NewLine);
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentLaunchExcludeGroups)
                    {
                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentLaunchExcludedGroups.Count > 0)
                        {
                            // The TranslateStringSidsToStringAccountName overload is chosen by the
                            // list's static type. The UPM group lists further down are strings and
                            // go through the ';'-split overload.
                            string groupsNames = TranslateStringSidsToStringAccountName(_agentServiceSettings.ServiceAdvancedOptions.AgentLaunchExcludedGroups);
                            report.AppendFormat(@"Exclude Groups Value: ""{0}""{1}", groupsNames, Environment.NewLine);
                        }
                        else
                        {
                            report.AppendFormat(@"No exclude group enabled, ignore groups !{0}", Environment.NewLine);
                        }
                    }

                    report.AppendFormat(@"Include Groups Value: ""{0}""{1}", _agentServiceSettings.ServiceAdvancedOptions.AgentLaunchIncludeGroups, Environment.NewLine);
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentLaunchIncludeGroups)
                    {
                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentLaunchIncludedGroups.Count > 0)
                        {
                            string groupsNames =
                                TranslateStringSidsToStringAccountName(_agentServiceSettings
                                                                           .ServiceAdvancedOptions
                                                                           .AgentLaunchIncludedGroups);
                            report.AppendFormat(@"Include Groups Value: ""{0}""{1}", groupsNames, Environment.NewLine);
                        }
                        else
                        {
                            report.AppendFormat(@" No include group enabled, ignore all groups !{0}", Environment.NewLine);
                        }
                    }
                }

                report.AppendFormat(@"Delay to load Agent Value: ""{0}""{1}", _agentServiceSettings.ServiceAdvancedOptions.AgentDesktopsExtraLaunchDelay, Environment.NewLine);
                report.AppendFormat(@"Optimize virtual desktop environment Value: ""{0}""{1}", _agentServiceSettings.AgentServiceActions.EnableVirtualDesktopCompatibility, Environment.NewLine);
                report.AppendFormat(@"Combotst all users compatibility Value: ""{0}""{1}", _agentServiceSettings.AgentServiceActions.ExecuteOnlyCmdAgentInPublishedApplications, Environment.NewLine);

                // Advanced Service Options
                report.AppendFormat(@"Cache Refresh Interval Delay Value: ""{0}""{1}", _agentServiceSettings.ServiceAdvancedOptions.AgentCacheRefreshDelay, Environment.NewLine);
                report.AppendFormat(@"Task Refresh Interval Delay Value: ""{0}""{1}", _agentServiceSettings.ServiceAdvancedOptions.AgentSqlSettingsRefreshDelay, Environment.NewLine);
                report.AppendFormat(@"Collect Debug Data Value: ""{0}""{1}", _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode, Environment.NewLine);
                report.AppendFormat(@"ByPassUinitCheck Value: ""{0}""{1}", _agentServiceSettings.ServiceAdvancedOptions.ByPassie4UinitCheck, Environment.NewLine);

                report.AppendLine();

                // Environmental Settings - Personal Desktop
                report.AppendFormat(@"Apply Desktop Experience settings without Distributed Scenario Support Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.ProcessEnvironmentalSettings, Environment.NewLine);
                report.AppendFormat(@"Apply Desktop Experience settings to administrators Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.ProcessEnvironmentalSettingsForAdmins, Environment.NewLine);

                report.AppendFormat(@"Hide Network Icon on Desktop Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.HideNetworkIcon, Environment.NewLine);
                report.AppendFormat(@"Hide My Computer Icon on Desktop Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.NoMyComputerIcon, Environment.NewLine);
                report.AppendFormat(@"Hide Recycle Bin Icon on Desktop Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.NoRecycleBinIcon, Environment.NewLine);
                report.AppendFormat(@"Hide My Documents Icon on Desktop Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.NoMyDocumentsIcon, Environment.NewLine);
                report.AppendFormat(@"Desktop Mode - hide start screen Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.BootToDesktopInsteadOfStart, Environment.NewLine);
                report.AppendFormat(@"Disable status bottom corner taskbar clean up Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.Turnoffnotificationareacleanup, Environment.NewLine);
                report.AppendFormat(@"Lock TaskBar Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.LockTaskbar, Environment.NewLine);
                report.AppendFormat(@"Disable menu personalization Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.TurnOffpersonalizedmenus, Environment.NewLine);
                report.AppendFormat(@"Clear History on Exit Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.ClearRecentprogramslist, Environment.NewLine);
                report.AppendFormat(@"Specify theme - *.theme Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.SetSpecificThemeFile, Environment.NewLine);                
                report.AppendFormat(@"Theme File Path Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.SpecificThemeFileValue, Environment.NewLine);
                report.AppendFormat(@"Specify color style - *.msstyles Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.SetVisualStyleFile, Environment.NewLine);
                report.AppendFormat(@"Color style file path Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.VisualStyleFileValue, Environment.NewLine);
                
                report.AppendFormat(@"Hide Specified drives from Computer in Explorer Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.HideSpecifiedDrivesFromExplorer, Environment.NewLine);
                report.AppendFormat(@"Hide specified drive in explorer value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.ExplorerHiddenDrives, Environment.NewLine);

                report.AppendFormat(@"Restrict specified drives from accessing Computer with Explorer Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.RestrictSpecifiedDrivesFromExplorer, Environment.NewLine);
                report.AppendFormat(@"Block drives with explorer value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.ExplorerRestrictedDrives, Environment.NewLine);

                report.AppendFormat(@"Force desktop background to specified value Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.SetWallpaper, Environment.NewLine);
                report.AppendFormat(@"Wallpaper path Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.Wallpaper, Environment.NewLine);
                report.AppendFormat(@"Wallpaper style Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.WallpaperStyle, Environment.NewLine);
                report.AppendFormat(@"Hide Libraries in explorer Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.HideLibrairiesInExplorer, Environment.NewLine);
                report.AppendFormat(@"Disable network folder in Explorer Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.HideNetworkInExplorer, Environment.NewLine);
                report.AppendFormat(@"Disabled Special Folders Value: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.DisableSpecifiedKnownFolders, Environment.NewLine);
                report.AppendFormat(@"Special Special Folders Disabled: ""{0}""{1}", _agentServiceSettings.EnvironmentalSettings.DisabledKnownFolders, Environment.NewLine);
                
                // 'SBC\HVD tuning
                report.AppendFormat(@"Disable Drag Full Windows Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.DisableDragFullWindows, Environment.NewLine);
                report.AppendFormat(@"Disable Smooth Scroll Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.DisableSmoothScroll, Environment.NewLine);
                report.AppendFormat(@"Disable Cursor Blink Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.DisableCursorBlink, Environment.NewLine);
                report.AppendFormat(@"Disable Min Animate Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.DisableMinAnimate, Environment.NewLine);
                report.AppendFormat(@"Enable Interactive delay Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.SetInteractiveDelay, Environment.NewLine);
                report.AppendFormat(@"Interactive delay Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.InteractiveDelayValue, Environment.NewLine);
                report.AppendFormat(@"Enable Auto end Task Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.EnableAutoEndTasks, Environment.NewLine);
                report.AppendFormat(@"Wait to kill Apps Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.WaitToKillAppTimeout, Environment.NewLine);
                report.AppendFormat(@"Enable Cursor Blink Rate Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.SetCursorBlinkRate, Environment.NewLine);
                report.AppendFormat(@"Cursor Blink Rate Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.CursorBlinkRateValue, Environment.NewLine);
                report.AppendFormat(@"Enable Menu Show Delay Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.SetMenuShowDelay, Environment.NewLine);
                report.AppendFormat(@"Set Menu Show Delay Value: ""{0}""{1}", _agentServiceSettings.SbcHvdTuning.MenuShowDelayValue, Environment.NewLine);

                report.AppendLine();

                // UPM settings
                report.AppendFormat(@"Obrotro UPM Management Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ManagementEnabled, Environment.NewLine);
                report.AppendFormat(@"VUEM's ObrotroUserProfileContainerMonitorEnabled flag: ""{0}""{1}", _agentServiceSettings.AgentServiceActions.UserProfileContainerMonitorEnabled, Environment.NewLine);

                report.AppendFormat(@"Service Active Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ServiceActive, Environment.NewLine);
                report.AppendFormat(@"Set Processed Groups Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetProcessedGroups, Environment.NewLine);
                if (!string.IsNullOrEmpty(_agentServiceSettings.ObrotroUpm.ProcessedGroupsList))
                {
                    string groupsNames =
                        TranslateStringSidsToStringAccountName(_agentServiceSettings.ObrotroUpm.ProcessedGroupsList);
                    report.AppendFormat(@"Processed Groups Value: ""{0}""{1}", groupsNames, Environment.NewLine);
                }

                report.AppendFormat(@"Set Excluded Groups Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetExcludedGroups, Environment.NewLine);
                if (!string.IsNullOrEmpty(_agentServiceSettings.ObrotroUpm.ExcludedGroupsList))
                {
                    string groupsNames =
                        TranslateStringSidsToStringAccountName(_agentServiceSettings.ObrotroUpm.ExcludedGroupsList);
                    report.AppendFormat(@"Excluded Groups Value: ""{0}""{1}", groupsNames, Environment.NewLine);
                }

                report.AppendFormat(@"Process Admins Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ProcessAdmins, Environment.NewLine);

                report.AppendFormat(@"Path To User Store - set Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetPathToUserStore, Environment.NewLine);
                report.AppendFormat(@"Migrate User Store Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.MigrateUserStore, Environment.NewLine);
                report.AppendFormat(@"Path To User Store Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PathToUserStore, Environment.NewLine);
                report.AppendFormat(@"Migrate User Store path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.MigrateUserStorePath, Environment.NewLine);

                report.AppendFormat(@"Profile Streaming - Write Back At Logoff Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PsMidSessionWriteBack, Environment.NewLine);
                report.AppendFormat(@"Requires users to log off before logging in to a new session (when session sharing is enabled) Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.OfflineSupport, Environment.NewLine);
                report.AppendFormat(@"Profile Streaming - Write Back At Logoff Registry Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PsMidSessionWriteBackReg, Environment.NewLine);

                report.AppendFormat(@"Set MultipleRemoteStoreReplication Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetMultipleRemoteStoreReplication, Environment.NewLine);
                report.AppendFormat(@"AlternativeRemoteStoreList Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.AlternativeRemoteStoreList, Environment.NewLine);

                report.AppendFormat(@"Delete Cached Profiles On Logoff Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.DeleteCachedProfilesOnLogoff, Environment.NewLine);
                report.AppendFormat(@"Set Profile Delete Delay Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetProfileDeleteDelay, Environment.NewLine);
                report.AppendFormat(@"Profile Delete Delay Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ProfileDeleteDelay, Environment.NewLine);
                report.AppendFormat(@"Set Migrate Windows Profiles To User Store Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetMigrateWindowsProfilesToUserStore, Environment.NewLine);
                report.AppendFormat(@"Migrate Windows Profiles To User Store Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.MigrateWindowsProfilesToUserStore, Environment.NewLine);
                report.AppendFormat(@"Automatic Migration Enabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.AutomaticMigrationEnabled, Environment.NewLine);
                report.AppendFormat(@"Set Local Profile Conflict Handling Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetLocalProfileConflictHandling, Environment.NewLine);
                report.AppendFormat(@"Local Profile Conflict Handling Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.LocalProfileConflictHandling, Environment.NewLine);

                report.AppendFormat(@"Set Template Profile Path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetTemplateProfilePath, Environment.NewLine);
                report.AppendFormat(@"Template Profile Path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.TemplateProfilePath, Environment.NewLine);
                report.AppendFormat(@"Template Profile Overrides Local Profile Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.TemplateProfileOverridesLocalProfile, Environment.NewLine);
                report.AppendFormat(@"Template Profile Overrides Roaming Profile Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.TemplateProfileOverridesRoamingProfile, Environment.NewLine);
                report.AppendFormat(@"Template Profile Is Mandatory Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.TemplateProfileIsMandatory, Environment.NewLine);

                report.AppendFormat(@"Set Load Retries Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetLoadRetries, Environment.NewLine);
                report.AppendFormat(@"Load Retries Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.LoadRetries, Environment.NewLine);
                report.AppendFormat(@"Set Usndb Path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetUsndbPath, Environment.NewLine);
                report.AppendFormat(@"Usndb Path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.UsndbPath, Environment.NewLine);

                report.AppendFormat(@"XenApp Optimization Enabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.XenAppOptimizationEnabled, Environment.NewLine);
                report.AppendFormat(@"XenApp Optimization Path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.XenAppOptimizationPath, Environment.NewLine);
                report.AppendFormat(@"Process Cookie Files Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ProcessCookieFiles, Environment.NewLine);
                report.AppendFormat(@"Delete Redirected Folders Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.DeleteRedirectedFolders, Environment.NewLine);
                report.AppendFormat(@"Disable Dynamic Config Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.DisableDynamicConfig, Environment.NewLine);
                report.AppendFormat(@"Logoff Rather Than Temp Profile Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.LogoffRatherThanTempProfile, Environment.NewLine);

                report.AppendFormat(@"CEIP Enabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.CeipEnabled, Environment.NewLine);
                report.AppendFormat(@"Outlook Search Roaming Enabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.OutlookSearchRoamingEnabled, Environment.NewLine);
                report.AppendFormat(@"Search Backup Restore Enabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SearchBackupRestoreEnabled, Environment.NewLine);

                report.AppendFormat(@"FSLogix Support Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.FSLogixSupport, Environment.NewLine);
                report.AppendFormat(@"Set Path To Vhd Store Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetPathToVhdStore, Environment.NewLine);
                report.AppendFormat(@"Path To Vhd Store Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PathToVhdStore, Environment.NewLine);

                report.AppendFormat(@"Logging Enabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.LoggingEnabled, Environment.NewLine);
                report.AppendFormat(@"Set Log Levels Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetLogLevels, Environment.NewLine);
                report.AppendFormat(@"Log Levels Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.LogLevels, Environment.NewLine);
                report.AppendFormat(@"Set Max Log Size Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetMaxLogSize, Environment.NewLine);
                report.AppendFormat(@"Max Log Size Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.MaxLogSize, Environment.NewLine);
                report.AppendFormat(@"Set Path To Log File Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetPathToLogFile, Environment.NewLine);
                report.AppendFormat(@"Path To Log File Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PathToLogFile, Environment.NewLine);
                
                report.AppendFormat(@"Last Known Good Registry Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.LastKnownGoodRegistry, Environment.NewLine);
                report.AppendFormat(@"Enable Default Exclusion List Registry Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.EnableDefaultExclusionListRegistry, Environment.NewLine);
                // The three default registry exclusions, and the thirty default directory
                // exclusions further down, print only when their default list is enabled.
                if (_agentServiceSettings.ObrotroUpm.EnableDefaultExclusionListRegistry)
                {
                    report.AppendFormat(@"Exclusion Default Registry - 1 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultRegistry01, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Registry - 2 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultRegistry02, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Registry - 3 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultRegistry03, Environment.NewLine);
                }

                report.AppendFormat(@"Set Exclusion ListRegistry Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetExclusionListRegistry, Environment.NewLine);
                report.AppendFormat(@"Exclusion ListRegistry Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionListRegistry, Environment.NewLine);
                report.AppendFormat(@"Set Inclusion ListRegistry Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetInclusionListRegistry, Environment.NewLine);
                report.AppendFormat(@"Inclusion ListRegistry Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.InclusionListRegistry, Environment.NewLine);

                report.AppendFormat(@"Enable Logon Exclusion Check Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.EnableLogonExclusionCheck, Environment.NewLine);
                report.AppendFormat(@"Logon Exclusion Check Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.LogonExclusionCheck, Environment.NewLine);

                report.AppendFormat(@"Enable Default Exclusion List Directories Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.EnableDefaultExclusionListDirectories, Environment.NewLine);
                if (_agentServiceSettings.ObrotroUpm.EnableDefaultExclusionListDirectories)
                {
                    report.AppendFormat(@"Exclusion Default Dir - 1 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir01, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 2 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir02, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 3 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir03, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 4 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir04, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 5 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir05, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 6 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir06, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 7 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir07, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 8 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir08, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 9 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir09, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 10 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir10, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 11 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir11, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 12 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir12, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 13 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir13, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 14 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir14, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 15 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir15, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 16 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir16, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 17 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir17, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 18 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir18, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 19 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir19, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 20 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir20, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 21 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir21, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 22 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir22, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 23 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir23, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 24 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir24, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 25 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir25, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 26 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir26, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 27 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir27, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 28 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir28, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 29 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir29, Environment.NewLine);
                    report.AppendFormat(@"Exclusion Default Dir - 30 Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ExclusionDefaultDir30, Environment.NewLine);
                }

                report.AppendFormat(@"Set Sync Exclusion List Files Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetSyncExclusionListFiles, Environment.NewLine);
                report.AppendFormat(@"Sync Exclusion List Files Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SyncExclusionListFiles, Environment.NewLine);
                report.AppendFormat(@"Set Sync Exclusion List Dir Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetSyncExclusionListDir, Environment.NewLine);
                report.AppendFormat(@"Sync Exclusion List Dir Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SyncExclusionListDir, Environment.NewLine);

                report.AppendFormat(@"Set Sync Dir List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetSyncDirList, Environment.NewLine);
                report.AppendFormat(@"Sync Dir List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SyncDirList, Environment.NewLine);
                report.AppendFormat(@"Set Sync File List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetSyncFileList, Environment.NewLine);
                report.AppendFormat(@"Sync File List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SyncFileList, Environment.NewLine);

                report.AppendFormat(@"Set Mirror Folders List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetMirrorFoldersList, Environment.NewLine);
                report.AppendFormat(@"Mirror Folders List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.MirrorFoldersList, Environment.NewLine);
                report.AppendFormat(@"Accelerate Folder Mirroring Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.AccelerateFolderMirroring, Environment.NewLine);

                report.AppendFormat(@"Set Large File Handling List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetLargeFileHandlingList, Environment.NewLine);
                report.AppendFormat(@"Large File Handling List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.LargeFileHandlingList, Environment.NewLine);

                report.AppendFormat(@"PsEnabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PsEnabled, Environment.NewLine);
                report.AppendFormat(@"PsAlwaysCache Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PsAlwaysCache, Environment.NewLine);
                report.AppendFormat(@"PsAlwaysCacheSize Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PsAlwaysCacheSize, Environment.NewLine);

                report.AppendFormat(@"PsForFolders Enabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PsForFoldersEnabled, Environment.NewLine);
                report.AppendFormat(@"Set PsPendingLockTimeout Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetPsPendingLockTimeout, Environment.NewLine);
                report.AppendFormat(@"PsPendingLockTimeout Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.PsPendingLockTimeout, Environment.NewLine);

                report.AppendFormat(@"Set PsUserGroupsList Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetPsUserGroupsList, Environment.NewLine);
                if (!string.IsNullOrEmpty(_agentServiceSettings.ObrotroUpm.PsUserGroupsList))
                {
                    string groupsNames =
                        TranslateStringSidsToStringAccountName(_agentServiceSettings.ObrotroUpm.PsUserGroupsList);
                    report.AppendFormat(@"PsUserGroupsList Value: ""{0}""{1}", groupsNames, Environment.NewLine);
                }

                report.AppendFormat(@"Streaming Exclusion List Enabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.EnableStreamingExclusionList, Environment.NewLine);
                report.AppendFormat(@"Streaming Exclusion List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.StreamingExclusionList, Environment.NewLine);

                report.AppendFormat(@"CpEnabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.CpEnabled, Environment.NewLine);
                report.AppendFormat(@"Set Cp User Group List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetCpUserGroupList, Environment.NewLine);
                if (!string.IsNullOrEmpty(_agentServiceSettings.ObrotroUpm.CpUserGroupList))
                {
                    string groupsNames =
                        TranslateStringSidsToStringAccountName(_agentServiceSettings.ObrotroUpm.CpUserGroupList);
                    report.AppendFormat(@"CpUserGroupList Value: ""{0}""{1}", groupsNames, Environment.NewLine);
                }

                report.AppendFormat(@"Set Cp Schema Path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetCpSchemaPath, Environment.NewLine);
                report.AppendFormat(@"Cp Schema Path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.CpSchemaPath, Environment.NewLine);

                report.AppendFormat(@"Set Cp Path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetCpPath, Environment.NewLine);
                report.AppendFormat(@"Cp Path Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.CpPath, Environment.NewLine);

                report.AppendFormat(@"Cp Migration From Base Profile To Cp Store Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.CpMigrationFromBaseProfileToCpStore, Environment.NewLine);

                report.AppendFormat(@"CredBasedAccessEnabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.CredBasedAccessEnabled, Environment.NewLine);
                report.AppendFormat(@"Set Profile Container List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetProfileContainerList, Environment.NewLine);
                report.AppendFormat(@"Profile Container List Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ProfileContainerList, Environment.NewLine);
                report.AppendFormat(@"Set Profile Container Exclusion List Dir Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetProfileContainerExclusionListDir, Environment.NewLine);
                report.AppendFormat(@"Profile Container Exclusion List Dir Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ProfileContainerExclusionListDir, Environment.NewLine);
                report.AppendFormat(@"Set Profile Container Inclusion List Dir Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetProfileContainerInclusionListDir, Environment.NewLine);
                report.AppendFormat(@"Profile Container Inclusion List Dir Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ProfileContainerInclusionListDir, Environment.NewLine);
                report.AppendFormat(@"Set Profile Container Exclusion List File Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetProfileContainerExclusionListFile, Environment.NewLine);
                report.AppendFormat(@"Profile Container Exclusion List File Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ProfileContainerExclusionListFile, Environment.NewLine);
                report.AppendFormat(@"Set Profile Container Inclusion List file Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.SetProfileContainerInclusionListFile, Environment.NewLine);
                report.AppendFormat(@"Profile Container Inclusion List file  Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ProfileContainerInclusionListFile, Environment.NewLine);
                report.AppendFormat(@"Profile Container Local Cache Value: ""{0}""{1}", _agentServiceSettings.ObrotroUpm.ProfileContainerLocalCache, Environment.NewLine);
                
                report.AppendLine();

                // VMware Persona Management settings
                report.AppendFormat(@"VMware Persona Management Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.PersonaManagementEnabled, Environment.NewLine);
                report.AppendFormat(@"VpEnabled flag Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.VpEnabled, Environment.NewLine);
                report.AppendFormat(@"Upload Profile Interval flag Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.UploadProfileInterval, Environment.NewLine);

                report.AppendFormat(@"Central Profile Store - Set Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetCentralProfileStore, Environment.NewLine);
                report.AppendFormat(@"Central Profile Store Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.CentralProfileStore, Environment.NewLine);
                report.AppendFormat(@"Central Profile Store Override Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.CentralProfileOverride, Environment.NewLine);

                report.AppendFormat(@"Deletes the local user profile store Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DeleteLocalProfile, Environment.NewLine);
                report.AppendFormat(@"Deletes the local settings cache Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DeleteLocalSettings, Environment.NewLine);
                report.AppendFormat(@"Roam the local user profile settings at logoff Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RoamLocalSettings, Environment.NewLine);
                report.AppendFormat(@"Enable CentralProfile Background Download Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.EnableBackgroundDownload, Environment.NewLine);
                report.AppendFormat(@"Remove invalid CLFS transaction files Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.CleanupClfsFiles, Environment.NewLine);
                report.AppendFormat(@"Set Dynamic Roaming Files Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetDynamicRoamingFiles, Environment.NewLine);
                report.AppendFormat(@"Dynamic Roaming Files Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DynamicRoamingFiles, Environment.NewLine);
                report.AppendFormat(@"Set Dynamic Roaming Files Exceptions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetDynamicRoamingFilesExceptions, Environment.NewLine);
                report.AppendFormat(@"Dynamic Roaming Files Exceptions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DynamicRoamingFilesExceptions, Environment.NewLine);
                report.AppendFormat(@"Set Basic Roaming Files Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetBasicRoamingFiles, Environment.NewLine);
                report.AppendFormat(@"Basic Roaming Files Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.BasicRoamingFiles, Environment.NewLine);
                report.AppendFormat(@"Set Basic Roaming Files Exceptions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetBasicRoamingFilesExceptions, Environment.NewLine);
                report.AppendFormat(@"Basic Roaming Files Exceptions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.BasicRoamingFilesExceptions, Environment.NewLine);
                report.AppendFormat(@"Set Dont Roam Files Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetDontRoamFiles, Environment.NewLine);
                report.AppendFormat(@"Dont Roam Files Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DontRoamFiles, Environment.NewLine);
                report.AppendFormat(@"Set Dont Roam Files Exceptions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetDontRoamFilesExceptions, Environment.NewLine);
                report.AppendFormat(@"Dont Roam Files Exceptions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DontRoamFilesExceptions, Environment.NewLine);
                report.AppendFormat(@"Set Background Load Folders Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetBackgroundLoadFolders, Environment.NewLine);
                report.AppendFormat(@"Background Load Folders Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.BackgroundLoadFolders, Environment.NewLine);
                report.AppendFormat(@"Set Background Load Folders Exceptions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetBackgroundLoadFoldersExceptions, Environment.NewLine);
                report.AppendFormat(@"Background Load Folders Exceptions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.BackgroundLoadFoldersExceptions, Environment.NewLine);
                report.AppendFormat(@"Set Excluded Processes Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetExcludedProcesses, Environment.NewLine);
                report.AppendFormat(@"Excluded Processes Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.ExcludedProcesses, Environment.NewLine);

                report.AppendFormat(@"Disable display of CentralProfile Offline Icon Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.HideOfflineIcon, Environment.NewLine);
                report.AppendFormat(@"Disable display of Centralized File Copy Progress Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.HideFileCopyProgress, Environment.NewLine);
                report.AppendFormat(@"Centralized File Copy Progress Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.FileCopyMinSize, Environment.NewLine);

                report.AppendFormat(@"Enable Tray Icon Error Alerts Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.EnableTrayIconErrorAlerts, Environment.NewLine);
                report.AppendFormat(@"Set Log File Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetLogPath, Environment.NewLine);
                report.AppendFormat(@"Log File Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.LogPath, Environment.NewLine);
                report.AppendFormat(@"Set Logging Destination Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetLoggingDestination, Environment.NewLine);
                report.AppendFormat(@"Log to File Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.LogToFile, Environment.NewLine);
                report.AppendFormat(@"Log to Debug Port Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.LogToDebugPort, Environment.NewLine);
                report.AppendFormat(@"Set Logging Flags Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetLoggingFlags, Environment.NewLine);
                report.AppendFormat(@"Log Error Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.LogError, Environment.NewLine);
                report.AppendFormat(@"Log Information Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.LogInformation, Environment.NewLine);
                report.AppendFormat(@"Log Debug Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.LogDebug, Environment.NewLine);
                report.AppendFormat(@"Set Debug Flags Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetDebugFlags, Environment.NewLine);
                report.AppendFormat(@"Debug Error Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DebugError, Environment.NewLine);
                report.AppendFormat(@"Debug Information Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DebugInformation, Environment.NewLine);
                report.AppendFormat(@"Debug Ports Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DebugPorts, Environment.NewLine);

                report.AppendFormat(@"Add Administrators to redirected folders Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.AddAdminGroupToRedirectedFolders, Environment.NewLine);
                report.AppendFormat(@"Redirect Application Data Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectApplicationData, Environment.NewLine);
                report.AppendFormat(@"Application Data Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.ApplicationDataRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Contacts Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectContacts, Environment.NewLine);
                report.AppendFormat(@"Contacts Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.ContactsRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Cookies Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectCookies, Environment.NewLine);
                report.AppendFormat(@"Cookies Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.CookiesRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Desktop Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectDesktop, Environment.NewLine);
                report.AppendFormat(@"Desktop Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DesktopRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Downloads Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectDownloads, Environment.NewLine);
                report.AppendFormat(@"Downloads Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.DownloadsRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Favorites Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectFavorites, Environment.NewLine);
                report.AppendFormat(@"Favorites Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.FavoritesRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect History Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectHistory, Environment.NewLine);
                report.AppendFormat(@"History Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.HistoryRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Links Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectLinks, Environment.NewLine);
                report.AppendFormat(@"Links Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.LinksRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect My Documents Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectMyDocuments, Environment.NewLine);
                report.AppendFormat(@"My Documents Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.MyDocumentsRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect My Music Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectMyMusic, Environment.NewLine);
                report.AppendFormat(@"My Music Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.MyMusicRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect My Pictures Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectMyPictures, Environment.NewLine);
                report.AppendFormat(@"My Pictures Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.MyPicturesRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect My Videos Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectMyVideos, Environment.NewLine);
                report.AppendFormat(@"My Videos Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.MyVideosRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Network Neighborhood Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectNetworkNeighborhood, Environment.NewLine);
                report.AppendFormat(@"Network Neighborhood Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.NetworkNeighborhoodRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Printer Neighborhood Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectPrinterNeighborhood, Environment.NewLine);
                report.AppendFormat(@"Printer Neighborhood Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.PrinterNeighborhoodRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Recent Items Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectRecentItems, Environment.NewLine);
                report.AppendFormat(@"Recent Items Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RecentItemsRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Saved Games Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectSavedGames, Environment.NewLine);
                report.AppendFormat(@"Saved Games Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SavedGamesRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Searches Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectSearches, Environment.NewLine);
                report.AppendFormat(@"Searches Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SearchesRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Send To Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectSendTo, Environment.NewLine);
                report.AppendFormat(@"Send To Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SendToRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Start Menu Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectStartMenu, Environment.NewLine);
                report.AppendFormat(@"Start Menu Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.StartMenuRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Startup Items Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectStartupItems, Environment.NewLine);
                report.AppendFormat(@"Startup Items Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.StartupItemsRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Templates Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectTemplates, Environment.NewLine);
                report.AppendFormat(@"Templates Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.TemplatesRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Redirect Temporary Internet Files Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.RedirectTemporaryInternetFiles, Environment.NewLine);
                report.AppendFormat(@"Temporary Internet Files Redirected Path Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.TemporaryInternetFilesRedirectedPath, Environment.NewLine);
                report.AppendFormat(@"Set Frx Exclusions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetFrExclusions, Environment.NewLine);
                report.AppendFormat(@"Special Folder Redirection Exclusions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.FrExclusions, Environment.NewLine);
                report.AppendFormat(@"Set Frx Exclusions Exceptions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.SetFrExclusionsExceptions, Environment.NewLine);
                report.AppendFormat(@"Folders excepted from Redirection Exclusions Value: ""{0}""{1}", _agentServiceSettings.VmwarePersona.FrExclusionsExceptions, Environment.NewLine);

                report.AppendLine();

                // Microsoft User Shell Variables

                report.AppendFormat(@"Microsoft User State Virtualization Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.ProcessUsvConfiguration, Environment.NewLine);
                report.AppendFormat(@"Process UserShell Settings for Administrators Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.ProcessUsvConfigurationForAdmins, Environment.NewLine);

                report.AppendFormat(@"Set Windows Roaming Profiles Path Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.SetWindowsRoamingProfilesPath, Environment.NewLine);
                report.AppendFormat(@"Windows Roaming Profiles Path Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.WindowsRoamingProfilesPath, Environment.NewLine);
                report.AppendFormat(@"Set RDS Roaming Profiles Path Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.SetRdsRoamingProfilesPath, Environment.NewLine);
                report.AppendFormat(@"RDS Roaming Profiles Path Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.RdsRoamingProfilesPath, Environment.NewLine);
                report.AppendFormat(@"Set RDS Home Drive Path Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.SetRdsHomeDrivePath, Environment.NewLine);
                report.AppendFormat(@"RDS Home Drive Path Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.RdsHomeDrivePath, Environment.NewLine);
                report.AppendFormat(@"RDS Home Drive Letter Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.RdsHomeDriveLetter, Environment.NewLine);

                report.AppendFormat(@"Set Roaming Profiles Folders Exclusions Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.SetRoamingProfilesFoldersExclusions, Environment.NewLine);
                report.AppendFormat(@"Roaming Profiles Folders Exclusions Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.RoamingProfilesFoldersExclusions, Environment.NewLine);
                report.AppendFormat(@"Delete Roaming Cached Profiles Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.DeleteRoamingCachedProfiles, Environment.NewLine);
                report.AppendFormat(@"Add Administrators To RUP Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.AddAdminGroupToRup, Environment.NewLine);
                report.AppendFormat(@"Compatible RUP Security Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.CompatibleRupSecurity, Environment.NewLine);
                report.AppendFormat(@"Set Disable Slow Link Detect Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.DisableSlowLinkDetect, Environment.NewLine);
                report.AppendFormat(@"Set Slow Link Profile Default Value: ""{0}""{1}", _agentServiceSettings.MicrosoftUsv.SlowLinkProfileDefault, Environment.NewLine);

                report.AppendLine();

                // Group Policy Service Settings Debug LOG

                report.AppendFormat(@"Group Policy Enforcement Enabled Value: ""{0}""{1}", _agentServiceSettings.GroupPolicyGlobalSettings.EnableGroupPolicyEnforcement, Environment.NewLine);

                report.AppendLine();

                // Obrotro Optimizer Global Settings 
                report.AppendFormat(@"Obrotro Optimizer Enabled Value: ""{0}""{1}", _agentServiceSettings.ObrotroOptimizer.ProcessObrotroOptimizerEnabled, Environment.NewLine);
                report.AppendFormat(@"Obrotro Optimizer Run On A Weekly Basis Value: ""{0}""{1}", _agentServiceSettings.ObrotroOptimizer.ProcessObrotroOptimizerRunWeeklyEnabled, Environment.NewLine);
                report.AppendLine();

                // Wake On Lan Settings Debug LOG
                report.AppendFormat(@"Agent ""Send Wake On Lan Packets"" Policy Enabled Value: ""{0}""{1}", _agentServiceSettings.WakeOnLAN.AgentEnableWakeOnLAN, Environment.NewLine);

                report.AppendLine();

                // Fast Lof Off Settings Debug LOG
                report.AppendFormat(@"Fast LogOff enabled Value: ""{0}""{1}", _agentServiceSettings.FastLogoff.FastLogoffEnabled, Environment.NewLine);
                // Fast logoff group details print only when fast logoff itself is enabled. They
                // then follow the same exclude-option and list-count checks as the launch groups.
                if (_agentServiceSettings.FastLogoff.FastLogoffEnabled)
                {
                    report.AppendFormat(@"Fast LogOff exclude group Value: ""{0}""{1}", _agentServiceSettings.FastLogoff.FastLogoffExcludeGroups, Environment.NewLine);
                    if (_agentServiceSettings.FastLogoff.FastLogoffExcludeGroups)
                    {
                        if (_agentServiceSettings.FastLogoff.FastLogoffExcludedGroups.Count > 0)
                        {
                            string groupsNames =
                                TranslateStringSidsToStringAccountName(_agentServiceSettings.FastLogoff
                                                                           .FastLogoffExcludedGroups);
                            report.AppendFormat(@"Fast LogOff excluded groups Value: ""{0}""{1}", groupsNames, Environment.NewLine);
                        }
                        else
                        {
                            report.AppendFormat(@"Fast LogOff excluded group enabled, no groups.{0}", Environment.NewLine);
                        }
                    }
                }

                report.AppendLine();

                //  System Utilities Settings Debug LOG

                report.AppendFormat(@"CPU Optimization Enabled Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.CpuOptimizationEnabled, Environment.NewLine);
                report.AppendFormat(@"Spikes Protection Limit CPU Core Number Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.SpikesProtectionLimitCpuCoreNumber, Environment.NewLine);
                // The core limit value prints only when core-number limiting is on.
                if (_agentServiceSettings.CpuManagement.SpikesProtectionLimitCpuCoreNumber)
                {
                    report.AppendFormat(@"Spikes Protection Limit CPU Core Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.SpikesProtectionCpuCoreLimit, Environment.NewLine);
                }
                report.AppendFormat(@"Intelligent CPU Optimization Enabled Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.IntelligentCpuOptimizationEnabled, Environment.NewLine);
                report.AppendFormat(@"Intelligent IO Optimization Enabled Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.IntelligentIoOptimizationEnabled, Environment.NewLine);

                // With AutoCpuOptimization on, a fixed note is printed and the
                // ProcessHighCpuThreshold value is not shown.
                if (_agentServiceSettings.CpuManagement.AutoCpuOptimization)
                {
                    report.AppendFormat(@"Enforce CPU optimization automatically enabled{0}", Environment.NewLine);
                }
                else
                {
                    report.AppendFormat(@"Enforce CPU optimization automatically Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.ProcessHighCpuThreshold, Environment.NewLine);
                }
                report.AppendFormat(@"ProcessHighCPUThresholdSampleTime Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.ProcessHighCpuThresholdSampleTime, Environment.NewLine);
                report.AppendFormat(@"ProcessHighCPUThresholdPcTime Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.ProcessHighCpuThresholdPriorityChangeTime, Environment.NewLine);
                if (_agentServiceSettings.CpuManagement.CpuOptimizationExcludeProcesses)
                {
                    report.AppendFormat(@"Idle state powered processes Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.CpuOptimizationExcludeProcesses, Environment.NewLine);
                    if (_agentServiceSettings.CpuManagement.CpuOptimizationExcludedProcesses.Count > 0)
                    {
                        // Excluded process names are joined with a trailing ';', and
                        // MiscUtils.Left drops the last character. Example: a.exe and b.exe give
                        // "a.exe;b.exe;" and then "a.exe;b.exe". The Count check beforehand keeps
                        // an empty list out of this path.
                        string cpuOptExcProcessesString = _agentServiceSettings.CpuManagement.CpuOptimizationExcludedProcesses.Aggregate(string.Empty, (current, process) => current + (process + @";"));
                        report.AppendFormat(@"CPU Idle powered processes Value: ""{0}""{1}", MiscUtils.Left(cpuOptExcProcessesString, cpuOptExcProcessesString.Length - 1), Environment.NewLine);
                    }
                    else
                    {
                        report.AppendFormat(@"CPU Optimization excluded processes Enabled but no processes found.{0}", Environment.NewLine);
                    }
                }

                if (_agentServiceSettings.CpuManagement.DisableProcessPriorityInheritance)
                {
                    report.AppendFormat(@"Process priority inheritance processes Disabled Value: ""{0}""{1}", _agentServiceSettings.CpuManagement.DisableProcessPriorityInheritance, Environment.NewLine);
                    if (_agentServiceSettings.CpuManagement.ParentProcessesToDisablePriorityInheritance.Count > 0)
                    {
                        // Same join and trim as the CPU exclusion list, applied to the parent
                        // processes whose priority inheritance is disabled.
                        string processConcatName = _agentServiceSettings.CpuManagement.ParentProcessesToDisablePriorityInheritance.Aggregate(string.Empty, (current, process) => current + (process + @";"));
                        report.AppendFormat(@"Process priority inheritance Disabled for processes Value: ""{0}""{1}", MiscUtils.Left(processConcatName, processConcatName.Length - 1), Environment.NewLine);
                    }
                    else
                    {
                        report.AppendFormat(@"Process priority inheritance Disabled for processes Enabled but no processes found.{0}", Environment.NewLine);
                    }
                }
                report.AppendLine();

                report.AppendFormat(@"Memory Optimization Enabled Value: ""{0}""{1}", _agentServiceSettings.MemoryManagement.MemoryOptimizationEnabled, Environment.NewLine);

                report.AppendFormat(@"Processes idle state delay Value: ""{0}""{1}", _agentServiceSettings.MemoryManagement.ProcessIdleStateDelay, Environment.NewLine);

                report.AppendFormat(@"Processes idle state consumption Value: ""{0}""{1}", _agentServiceSettings.MemoryManagement.ProcessIdleStateLimitPercent, Environment.NewLine);
                if (_agentServiceSettings.MemoryManagement.MemoryOptimizationExcludeProcesses)
                {
                    report.AppendFormat(@"Processes working set excluded processes Value: ""{0}""{1}", _agentServiceSettings.MemoryManagement.MemoryOptimizationExcludeProcesses, Environment.NewLine);
                    if (_agentServiceSettings.MemoryManagement.MemoryOptimizationExcludedProcesses.Count > 0)
                    {
                        string processConcatName = _agentServiceSettings.MemoryManagement.MemoryOptimizationExcludedProcesses.Aggregate(string.Empty, (current, process) => current + (process + @";"));
                        report.AppendFormat(@"Memory Optimization excluded processes Enabled Value: ""{0}""{1}", MiscUtils.Left(processConcatName, processConcatName.Length - 1), Environment.NewLine);
                    }
                    else
                    {
                        report.AppendLine(@"Processes working set excluded processes Enabled - But no processes are excluded !");
                    }
                }

                // The available-memory threshold lines print whether or not the threshold is
                // enabled.
                report.AppendFormat(@"Processes Mem Opt Available Mem Threshold enabled Value: ""{0}""{1}", _agentServiceSettings.MemoryManagement.MemOptAvailableMemThresholdEnabled, Environment.NewLine);
                report.AppendFormat(@"Processes Mem Opt Available Mem Threshold value: ""{0}""{1}", _agentServiceSettings.MemoryManagement.ProcessMemOptAvailableMemThreshold, Environment.NewLine);

                report.AppendFormat(@"Specify Working Set per application Value: ""{0}""{1}", _agentServiceSettings.MemoryManagement.MemoryLimitPerApplicationEnabled, Environment.NewLine);
                if (_agentServiceSettings.MemoryManagement.MemoryLimitPerApplicationEnabled)
                {
                    if (_agentServiceSettings.MemoryManagement.ProcessWorkingSetList.Count > 0)
                    {
                        // Only the Key of each ProcessWorkingSetList entry is printed, joined with
                        // commas; the per-process limits are not shown.
                        report.AppendFormat(@"Memory Limit Per Process Value : ""{0}""{1}", string.Join(",", _agentServiceSettings.MemoryManagement.ProcessWorkingSetList.Select(p => p.Key)), Environment.NewLine);
                    }
                    else
                    {
                        report.AppendLine(@"Memory Limit Per Process Value - Enabled but no processes values !");
                    }
                }
                report.AppendLine();

                // Privileges Management (file association hkey) Settings Debug LOG
                if (_agentServiceSettings.DataRepository.PrivilegeSettings.Any(x => x.Setting == PrivilegeMgmtRules.EnableWorkflow))
                {
                    // This section reads the raw DataRepository.PrivilegeSettings rows for
                    // EnableWorkflow, not the processed PrivilegeData that
                    // ReadCentralConfiguration uses for the shell item.
                    report.AppendFormat(@"Application Enhance privilege handling (file association HKLM) Value: ""True""{0}", Environment.NewLine);
                }
                else
                {
                    report.AppendFormat(@"Application Enhance privilege handling (file association HKLM) Value: ""False""{0}", Environment.NewLine);
                }

                // Process Hierarchical Control Settings Debug LOG
                var processHierarchyControlToggleOn = _agentServiceSettings.ProcHierData.Settings.Any(p => p.Setting == ProcessHierarchyControlSettingsType.EnablePHC.ToString());
                // Both hierarchy-control lines test the processed Settings for rows named
                // EnablePHC and EnableFeature. They are separate from
                // ProcessHierarchyControlToggleOn, which comes from global parameters.
                report.AppendFormat(@"PH control process hierarchy toggle on Value: ""{0}""{1}", processHierarchyControlToggleOn, Environment.NewLine);
                var enableProcessHierarchyControl = _agentServiceSettings.ProcHierData.Settings.Any(p => p.Setting == ProcessHierarchyControlSettingsType.EnableFeature.ToString());
                report.AppendFormat(@"PH control process hierarchy UI on Value: ""{0}""{1}", enableProcessHierarchyControl, Environment.NewLine);
                report.AppendLine();

                // Executable tasks
                bool ExecutableTaskToggleEnabled = _agentServiceSettings.ExecutableTaskGlobalConfiguration.ExecutableTaskFeatureToggleEnabled;
                // Only the executable task toggle is reported; the task settings and definitions
                // are not listed.
                report.AppendFormat(@"Executable Tasks toggle on Value: ""{0}""{1}", ExecutableTaskToggleEnabled, Environment.NewLine);
                report.AppendLine();

                // Clammping settings
                report.AppendFormat(@"Enforce Processes' Memory Ceiling Value: ""{0}""{1}", _agentServiceSettings.Clamping.ProcessClampingEnabled, Environment.NewLine);
                if (_agentServiceSettings.Clamping.ProcessClampingEnabled)
                {
                    if (_agentServiceSettings.Clamping.ProcessClampingList.Count > 0)
                    {
                        // As with the working-set list, only the Key of each entry is listed for
                        // clamping, CPU priority, affinity and I/O priority.
                        report.AppendFormat(@"Processes Memory Ceiling List Value : ""{0}""{1}", string.Join(",", _agentServiceSettings.Clamping.ProcessClampingList.Select(p => p.Key)), Environment.NewLine);
                    }
                    else
                    {
                        report.AppendLine(@"Processes Memory Ceiling List Value - Enabled but no processes values !");
                    }
                }

                // Processes priorities, affinity and ioprio settings
                report.AppendFormat(@"Processes Cpu priority Value: ""{0}""{1}", _agentServiceSettings.CpuPriority.ProcessCpuPriorityEnabled, Environment.NewLine);
                if (_agentServiceSettings.CpuPriority.ProcessCpuPriorityEnabled)
                {
                    if (_agentServiceSettings.CpuPriority.ProcessCpuPriorityList.Count > 0)
                    {
                        report.AppendFormat(@"Processes Cpu Priority List Value : ""{0}""{1}", string.Join(",", _agentServiceSettings.CpuPriority.ProcessCpuPriorityList.Select(p => p.Key)), Environment.NewLine);
                    }
                    else
                    {
                        report.AppendLine(@"Processes Cpu Priority List Value - Enabled but no processes values !");
                    }
                }

                report.AppendFormat(@"Processes Affinity Value: ""{0}""{1}", _agentServiceSettings.Affinity.ProcessAffinityEnabled, Environment.NewLine);
                if (_agentServiceSettings.Affinity.ProcessAffinityEnabled)
                {
                    if (_agentServiceSettings.Affinity.ProcessAffinityList.Count > 0)
                    {
                        report.AppendFormat(@"Processes Cpu Affinity List Value : ""{0}""{1}", string.Join(",", _agentServiceSettings.Affinity.ProcessAffinityList.Select(p => p.Key)), Environment.NewLine);
                    }
                    else
                    {
                        report.AppendLine(@"Processes Affinity List Value - Enabled but no processes values !");
                    }
                }

                report.AppendFormat(@"Processes Io priority Value: ""{0}""{1}", _agentServiceSettings.IoPriority.ProcessIoPriorityEnabled, Environment.NewLine);
                if (_agentServiceSettings.IoPriority.ProcessIoPriorityEnabled)
                {
                    if (_agentServiceSettings.IoPriority.ProcessIoPriorityList.Count > 0)
                    {
                        report.AppendFormat(@"Processes Io Priority List Value : ""{0}""{1}", string.Join(",", _agentServiceSettings.IoPriority.ProcessIoPriorityList.Select(p => p.Key)), Environment.NewLine);
                    }
                    else
                    {
                        report.AppendLine(@"Processes Io Priority List Value - Enabled but no processes values !");
                    }
                }

                report.AppendLine();

                // System Monitoring Settings
                report.AppendFormat(@"System Monitoring Enabled Value: ""{0}""{1}", _agentServiceSettings.SystemMonitoring.SystemMonitoringEnabled, Environment.NewLine);
                report.AppendFormat(@"Process Activity Monitoring Enabled Value: ""{0}""{1}", _agentServiceSettings.SystemMonitoring.ProcessActivityMonitoringEnabled, Environment.NewLine);

                // Retention period and upload frequency print only when system monitoring is
                // enabled; process activity monitoring prints either way.
                if (_agentServiceSettings.SystemMonitoring.SystemMonitoringEnabled)
                {
                    report.AppendFormat(@"Global System Monitoring Enabled Value: ""{0}""{1}", _agentServiceSettings.SystemMonitoring.GlobalSystemMonitoringEnabled, Environment.NewLine);
                    report.AppendFormat(@"Local database retention period between data uploads Value: ""{0}""{1}", _agentServiceSettings.SystemMonitoring.LocalDatabaseRetentionPeriod, Environment.NewLine);
                    report.AppendFormat(@"Local data upload to console frequency Value: ""{0}""{1}", _agentServiceSettings.SystemMonitoring.LocalDataUploadFrequency, Environment.NewLine);
                }

                report.AppendFormat(@"Large File Scan (Local Disk Analyzer) Enabled Value: ""{0}""{1}", _agentServiceSettings.SystemMonitoring.LargeFileScanEnabled, Environment.NewLine);
                if (_agentServiceSettings.SystemMonitoring.LargeFileScanEnabled)
                {
                    report.AppendFormat(@"Large File Scan (Local Disk Analyzer) Minimum File Size Value: ""{0}""{1}", _agentServiceSettings.SystemMonitoring.LargeFileScanSizeMinimum, Environment.NewLine);
                    report.AppendFormat(@"Large File Scan (Local Disk Analyzer) Minimum Disk Use Value: ""{0}""{1}", _agentServiceSettings.SystemMonitoring.LargeFileScanDiskUsageMinimum, Environment.NewLine);
                }

                report.AppendLine();

                // Kiosk Settings 
                report.AppendFormat(@"Enable Kiosk Mode - Policy Value: ""{0}""{1}", _agentServiceSettings.KioskSettings.Enabled, Environment.NewLine);
                report.AppendFormat(@"Enable Kiosk Mode - Automatic ""Login as"" user - Policy Value: ""{0}""{1}", _agentServiceSettings.KioskSettings.Autologon.Enabled, Environment.NewLine);
                report.AppendFormat(@"Enable Kiosk Mode - ""Fullscreen "" Value: ""{0}""{1}", _agentServiceSettings.KioskSettings.Advanced.SetObrotroReceiverFsoMode, Environment.NewLine);
            }
            catch (Exception ex)
            {
                _logWriter.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            // The report goes out as one event, so the debug log holds the whole configuration in
            // a single entry rather than one entry per setting.
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                _logWriter.AddEvent(MiscUtils.GetCodePath(), report.ToString());
            }
        }
    }
}
