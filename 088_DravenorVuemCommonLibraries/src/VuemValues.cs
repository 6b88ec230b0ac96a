/*
 * Collects shared constants, lookup tables and registry-backed settings, plus text helpers for
 * progress steps, filter conditions and enum descriptions. Most settings properties open a key
 * under HKEY_LOCAL_MACHINE on each read and turn a missing key or value into a default such as
 * false, 0, an empty string or an empty list, so registry edits show on the next read. The
 * cloud-agent flag is the exception: the static constructor reads it once, and the two agent
 * timeout getters build on that cached value. The path properties and constants near the top name
 * the keys those readers open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;
using Dravenor.Utilities;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// All members are static. Field initializers run before the static constructor, and an
    /// exception in either leaves the type unusable for the rest of the process. One example is a
    /// duplicate key added to one of the dictionaries below. After that, every access to any member
    /// throws TypeInitializationException. Because the class is top-level and static,
    /// GetDescriptionFromEnumValue can be declared in it as an extension method.
    /// </summary>
    public static class VuemValues
    {
        public const string DefaultSid = "S-0-0";

        /// <summary>
        /// These key paths carry no hive; each reader below opens them under Registry.LocalMachine.
        /// They are const, so other assemblies compile the literal text into themselves and keep
        /// the old text until they are rebuilt after a change.
        /// </summary>
        public const string WEMSoftwareSettingsKey = "SOFTWARE\\Obrotro\\WEM\\";
        /// <summary>
        /// Read by VdaHostId, VdaPrivateKey, VdaCustomerId and VdaPrivateKeyTimeStamp through
        /// ReadRegistry, each with a different value name from DaasValues.
        /// </summary>
        public const string CloudSettingsKey = "SOFTWARE\\Obrotro\\WEM\\CloudSettings";
        /// <summary>
        /// Opened read-only by IsFipsModeEnabled, which checks the value named by
        /// LsaValues.FipsModeValueName beneath it.
        /// </summary>
        public const string FipsModeKey = "System\\CurrentControlSet\\Control\\Lsa\\FipsAlgorithmPolicy";
        /// <summary>
        /// Opened by ReceiverUploadFolder; a missing key there yields an empty string rather than
        /// an error.
        /// </summary>
        public const string UploadFolderKey = "SOFTWARE\\Obrotro\\FileTransfer";
        /// <summary>
        /// Built from WEMSoftwareSettingsKey at compile time. The trailing backslash on that
        /// constant is what separates it from "Agents"; without it the two path segments would run
        /// together into one key name.
        /// </summary>
        public const string VuemRootAgentsRegPath = WEMSoftwareSettingsKey + "Agents";
        public const string DravenorSoftwareCompanyName = "Dravenor";

        /// <summary>Advanced option names of an action (VUEMActionAdvancedOption.SettingName).</summary>
        public static class ActionAdvSettings
        {
            /// <summary>
            /// Being const, each name is copied into calling code at compile time, so changing the
            /// text here needs those callers rebuilt to see it.
            /// </summary>
            public const string LogonEvt = "LogonEvt";
            public const string LogoffEvt = "LogoffEvt";
            public const string RefreshEvt = "RefreshEvt";
            public const string ReconnectEvt = "ReconnectEvt";
            public const string NxtGenApplyOnNxtLogon = "NxtGenApplyOnNxtLogon";
        }

        /// <summary>Names of the user process events: a watched process started, a watched process stopped.</summary>
        public static class Registry
        {
            /// <summary>
            /// This nested class hides Microsoft.Win32.Registry inside VuemValues, so an
            /// unqualified Registry here means this class. That is why every registry read in this
            /// file spells out Microsoft.Win32.Registry.LocalMachine in full.
            /// </summary>
            public const string OnStartedHive = "TriggerManagedLogon";
            public const string OnStoppedHive = "TriggerManagedLogoff";
        }

        /// <summary>The Status of a stored entity such as an event trigger.</summary>
        public enum EntityStatus
        {
            /// <summary>
            /// Members have explicit numbers, so Off stays 0 and On stays 1 even if members are
            /// reordered or inserted. A cast from any other integer, such as 2, still compiles and
            /// yields an unnamed value.
            /// </summary>
            Off = 0,
            On = 1
        }

        #region Filter Types
        /// <summary>
        /// Maps each rule-condition type, cast to int, to the text shown for it. The helpers in the
        /// Filter conditions region scan it in both directions, so ids and names should each be
        /// unique. A second entry with the same key throws while the type initializes. A repeated
        /// name would make the reverse lookup return only the first matching pair found. Being
        /// private, it is reachable only through those helpers.
        /// </summary>
        private static readonly Dictionary<int, string> RxConditionsTypesFilt = new Dictionary<int, string>()
        {
            { (int)VuemRuleConditionTypes.Domain, "User Domain"},
            { (int)VuemRuleConditionTypes.DomainContainer, "User Domain Container"},
            { (int)VuemRuleConditionTypes.MemberShip, "Domain Group Membership"},
            { (int)VuemRuleConditionTypes.OU, "User OU"},
            { (int)VuemRuleConditionTypes.Language, "User Language" },
            { (int)VuemRuleConditionTypes.SiteType, "Site Type" },
            { (int)VuemRuleConditionTypes.SiteName, "Site Name" },
            { (int)VuemRuleConditionTypes.IPRange, "IP Range" },
            { (int)VuemRuleConditionTypes.IPAddress, "IP Address" },
            { (int)VuemRuleConditionTypes.IPAddressMask, "IP Address Range" },
            { (int)VuemRuleConditionTypes.ClientName, "Client Name" },
            { (int)VuemRuleConditionTypes.ClientNameRegex, "Client Name RegEx" },
            { (int)VuemRuleConditionTypes.AgentMachine, "Agent Machine" },
            { (int)VuemRuleConditionTypes.AgentMachineContainer, "Agent Machine Container" },
            { (int)VuemRuleConditionTypes.OSType, "OS Type" },
            { (int)VuemRuleConditionTypes.OSVersion, "OS Version" },
            { (int)VuemRuleConditionTypes.UserName, "User Name" },
            { (int)VuemRuleConditionTypes.AgeOfLocalProfile, "Age of Local Profile"},
            { (int)VuemRuleConditionTypes.DesktopSessionState, "Desktop Session State"},
        };

        /// <summary>
        /// Maps action display names to the numbers 1 through 12. They follow the order of the
        /// ActionType members, but each number is one higher: "Printers" gives 2 while
        /// ActionType.Printers is 1, so converting between them needs an offset of one. Keys use
        /// the default ordinal, case-sensitive comparer, so looking up "printers" with the indexer
        /// throws KeyNotFoundException. Readonly fixes only the reference; any caller can still
        /// add, change or remove entries for the whole process.
        /// </summary>
        public static readonly Dictionary<string, int> VuemActionTypes = new Dictionary<string, int>()
        {
            { "Applications", 1 },
            { "Printers", 2 },
            { "Network Drives", 3 },
            { "Virtual Drives", 4 },
            { "Registry Settings", 5 },
            { "Environment Variables", 6 },
            { "Ports", 7 },
            { "INI Operations", 8 },
            { "External Task", 9 },
            { "File System Operation", 10 },
            { "ODBC Connections", 11 },
            { "File Associations", 12 }
        };
        #endregion

        #region Vuem Entities Types

        #region 3.7
        /// <summary>
        /// Gives the display text for each listed VuemEntityType. A type not listed is absent, so
        /// the indexer throws KeyNotFoundException for it and TryGetValue returns false. As with
        /// the other public dictionaries here, the contents stay mutable to every caller even
        /// though the field is readonly.
        /// </summary>
        public static readonly Dictionary<VuemEntityType, string> VuemEntitiesDictionary = new Dictionary<VuemEntityType, string>()
        {
            {VuemEntityType.UserAssignedApplication , "User Assigned Application Entity"},
                {VuemEntityType.UserAssignedPrinter , "User Assigned Printer Entity"},
                {VuemEntityType.UserAssignedNetworkDrive , "User Assigned Network Drive Entity"},
                {VuemEntityType.UserAssignedVirtualDrive , "User Assigned Virtual Drive Entity"},
                {VuemEntityType.UserAssignedRegistryEntry , "User Assigned Registry Value Entity"},
                {VuemEntityType.UserAssignedEnvironmentVariable , "User Assigned Environment Variable Entity"},
                {VuemEntityType.UserAssignedPort , "User Assigned Port Entity"},
                {VuemEntityType.UserAssignedIniFile , "User Assigned Ini File Operation Entity"},
                {VuemEntityType.UserAssignedExternalTask , "User Assigned External Task Entity"},
                {VuemEntityType.UserAssignedFileOrFolderOperation , "User Assigned File System Operation Entity"},
                {VuemEntityType.UserAssignedUserDsn , "User Assigned User DSN Entity"},
                {VuemEntityType.UserAssignedFileAssociation , "User Assigned File Association Entity"},
                
            {VuemEntityType.EnvironmentalSettings , "Environmental Settings Entity"},            
                {VuemEntityType.SystemUtilitiesSettings , "System Utilities Settings Entity"},            
            {VuemEntityType.UsvConfigurationSettings , "USV Configuration Settings Entity"},
            {VuemEntityType.UpmConfigurationSettings , "UPM Configuration Settings Entity"},
            {VuemEntityType.PersonaConfigurationSettings , "Persona Configuration Settings Entity"},

            {VuemEntityType.SystemMonitoringSettings , "System Monitoring Settings Entity"},

            {VuemEntityType.AppLockerConfigurationSettings , "App Locker Configuration Settings Entity"}
        };

        #endregion

        #region Vuem Console Local Data Entities

        /// <summary>Dictionnary to store the vuem local data entities types related messages</summary>
        public static readonly Dictionary<LocalDataEntityType, string> VuemLocalDataEntitiesDictionary = new Dictionary<LocalDataEntityType, string>()
        {
            {LocalDataEntityType.UserStatisticEntry , "User Statistic Entry Entity"},
                {LocalDataEntityType.AgentStatisticEntry , "Agent Statistic Entry Entity"},
                {LocalDataEntityType.ProcessEntry , "Process Entry Entity"},
                {LocalDataEntityType.ProcessMonitoringEntry , "Process Monitoring Entry Entity"},
                {LocalDataEntityType.ProcessOptimizationEntry , "Process Optimization Entry Entity"},
            {LocalDataEntityType.SystemMonitoringEntry , "System Monitoring Entry Entity"},
                {LocalDataEntityType.UxMonitoringEntry , "UX Monitoring Entry Entity"},
                {LocalDataEntityType.UserEntry , "User Entry Entity"}
        };
        #endregion

        #endregion

        /// <summary>
        /// Set only by the static constructor, so the cloud-agent flag is read from the registry
        /// once per process; a later change to the registry value takes effect only in a new
        /// process. IsCloudAgent returns it, and both broker timeout getters use it to raise their
        /// lower bounds.
        /// </summary>
        private static bool _isCloudAgent;

        /// <summary>
        /// Runs once, after all field initializers and before the first use of any member. It reads
        /// AgentControlKey through a getter that returns a literal, so it does not depend on
        /// initialization order.
        /// </summary>
        static VuemValues()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AgentControlKey))
                {
                    // A missing key leaves the flag false. Convert.ToUInt32 takes a DWORD (stored
                    // as int) or a numeric string: DWORD 1 or string "1" gives true, and 0 gives
                    // false. A DWORD of -1 throws OverflowException and a string such as "yes"
                    // throws FormatException; the catch below turns both into false. The other
                    // flag readers in this class use the same conversion, but not all of them
                    // catch.
                    _isCloudAgent = key != null && Convert.ToUInt32(key.GetValue("<is-cloud-agent-value>", 0)) != 0;
                }
            }
            catch
            {
                // Any failure, including missing rights to open the key, settles on the non-cloud
                // behaviour and its lower timeout floors.
                _isCloudAgent = false;
            }
        }

        #region Registry keys

        /// <summary>
        /// Each property in this region returns a fixed string and touches no registry; callers
        /// pair it with Registry.LocalMachine or with another key themselves. Within this class,
        /// AgentControlKey feeds the static constructor and the timeout properties, and
        /// AgentConfigKey feeds CloudConnectorList and AgentProxyAddress. The three ListOfDDCs
        /// members feed ReadListOfDDCs.
        /// </summary>
        public static string AdministrationConsoleTraceFile
        {
            get { return "<administration-console-trace-file>"; }
        }

        public static string AgentConfigHive
        {
            get { return "<agent-config-hive>"; }
        }

        public static string AgentConfigKey
        {
            get { return "<agent-config-key>"; }
        }

        public static string AgentControlKey
        {
            get { return "<agent-control-key>"; }
        }

        public static string PoliciesRootKey
        {
            get { return "<policies-root-key>"; }
        }

        /// <summary>
        /// Returns the same text as AgentControlKey, so both name one key. They are separate
        /// literals, though, so editing one does not change the other.
        /// </summary>
        public static string ServiceTasksExecCacheLocation
        {
            get { return "<agent-control-key>"; }
        }

        public static string BrokerControlKey
        {
            get { return "<broker-control-key>"; }
        }

        public static string DatabaseUtilityKey
        {
            get { return "<database-utility-key>"; }
        }

        public static string BrokerSettingsKey
        {
            get { return "<broker-settings-key>"; }
        }

        public static string ListOfDDCsKeyPath
        {
            // Machine-level path passed to ReadListOfDDCs by CloudConnectorList, consulted only
            // when the policy path yields no names.
            get { return "<list-of-ddcs-key-path>"; }
        }

        public static string ListOfDDCsPolicyKeyPath
        {
            // Policy path passed to ReadListOfDDCs first; when it yields any names, they are used
            // instead of the machine path.
            get { return "<list-of-ddcs-policy-key-path>"; }
        }

        public static string ListOfDDCs
        {
            // Not a path but the value name that ReadListOfDDCs reads beneath whichever of the two
            // paths it is given.
            get { return "<list-of-ddcs-value>"; }
        }

        #endregion

        /// <summary>Gets the descriptions of the flags set in an enum value.</summary>
        public static string GetDescriptionFromEnumValue<T>(this T value) where T : struct
        {
            // A flags enum formats a combined value as a comma-separated list of member names, so
            // the text is split on commas and each name is looked up on its own. Example:
            // Windows_7 | Windows_8 formats as "Windows_7, Windows_8" and comes back as "Windows 7
            // SP1, Windows 8". WindowsOSVersion.None has no Description and comes back as "None".
            var names = value.ToString().Split(',').Select(s => s.Trim());
            return string.Join(", ", names.Select(name =>
            {
                // A value with bits that match no member formats as a plain number; for example,
                // (WindowsOSVersion)131072 gives "131072". GetField then finds no field, and the
                // number is returned unchanged.
                var field = value.GetType().GetField(name);
                var description = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>()?.Description;
                // Falls back to the member name whenever the field has no DescriptionAttribute.
                return description ?? name;
            }));
        }

        #region Steps messages

        /// <summary>
        /// Starts from an empty string, so any step without a case returns "". InitialConnection,
        /// KioskSettingsLoad, UpmCredentialsLoad and GlobalParametersLoad are named in the enum but
        /// have no message here. The same holds for an out-of-range cast such as
        /// (DbBrokerConnectionProcess)99. Example: VersionCheck gives "Checking version...".
        /// </summary>
        public static string GetstrBrokerConnStep(DbBrokerConnectionProcess connStep)
        {
            var message = string.Empty;
            switch (connStep)
            {
                case DbBrokerConnectionProcess.InitialBrokerConnection:
                    message = "Connecting to the broker service...";
                    break;
                case DbBrokerConnectionProcess.SecurityCheck:
                    message = "Checking security...";
                    break;
                case DbBrokerConnectionProcess.VersionCheck:
                    message = "Checking version...";
                    break;
                case DbBrokerConnectionProcess.SitesLoad:
                    message = "Loading sites...";
                    break;
                case DbBrokerConnectionProcess.ConfigurationSettingsLoad:
                    message = "Loading configuration settings...";
                    break;
                case DbBrokerConnectionProcess.EnvironmentalSettingsLoad:
                    message = "Loading environmental settings...";
                    break;
                case DbBrokerConnectionProcess.AgentSettingsLoad:
                    message = "Loading agent settings...";
                    break;
                case DbBrokerConnectionProcess.UpmSettingsLoad:
                    message = "Loading UPM settings...";
                    break;
                case DbBrokerConnectionProcess.PersonaSettingsLoad:
                    message = "Loading Persona settings...";
                    break;
                case DbBrokerConnectionProcess.UsvSettingsLoad:
                    message = "Loading USV settings...";
                    break;
                case DbBrokerConnectionProcess.DatabaseUpgrade:
                    message = "Upgrading database...";
                    break;
                case DbBrokerConnectionProcess.SystemUtilitiesSettingsLoad:
                    message = "Loading system utilities settings...";
                    break;
                case DbBrokerConnectionProcess.ActiveDirectoryObjectsLoad:
                    message = "Loading Active Directory objects...";
                    break;
                case DbBrokerConnectionProcess.AdministratorsLoad:
                    message = "Loading administrators...";
                    break;
                case DbBrokerConnectionProcess.UsersInformationsLoad:
                    message = "Loading users information...";
                    break;
                case DbBrokerConnectionProcess.AgentsInformationsLoad:
                    message = "Loading agents information...";
                    break;
                case DbBrokerConnectionProcess.AppsListLoad:
                    message = "Loading applications list...";
                    break;
                case DbBrokerConnectionProcess.AppsStartMenuLoad:
                    message = "Loading applications start menu...";
                    break;
                case DbBrokerConnectionProcess.PrintersListLoad:
                    message = "Loading printers list...";
                    break;
                case DbBrokerConnectionProcess.NetDrivesListLoad:
                    message = "Loading network drives list...";
                    break;
                case DbBrokerConnectionProcess.VirtualDrivesListLoad:
                    message = "Loading virtual drives list...";
                    break;
                case DbBrokerConnectionProcess.RegValuesListLoad:
                    message = "Loading registry values list...";
                    break;
                case DbBrokerConnectionProcess.EnvVariablesListLoad:
                    message = "Loading environment variables list...";
                    break;
                case DbBrokerConnectionProcess.PortsListLoad:
                    message = "Loading ports list...";
                    break;
                case DbBrokerConnectionProcess.IniFilesOpsListLoad:
                    message = "Loading ini files operations list...";
                    break;
                case DbBrokerConnectionProcess.ExtTasksListLoad:
                    message = "Loading external tasks list...";
                    break;
                case DbBrokerConnectionProcess.FileSystemOpsListLoad:
                    message = "Loading file system operations list...";
                    break;
                case DbBrokerConnectionProcess.UserDsnsListLoad:
                    message = "Loading user DSNs list...";
                    break;
                case DbBrokerConnectionProcess.FileAssocsListLoad:
                    message = "Loading file associations list...";
                    break;
                case DbBrokerConnectionProcess.ItemsListLoad:
                    message = "Loading items list...";
                    break;
                case DbBrokerConnectionProcess.FiltersConditionsListLoad:
                    message = "Loading filters conditions list...";
                    break;
                case DbBrokerConnectionProcess.FiltersRulesListLoad:
                    message = "Loading filters rules list...";
                    break;
                case DbBrokerConnectionProcess.ActionGroupsListLoad:
                    message = "Loading action groups list...";
                    break;
                case DbBrokerConnectionProcess.ActionGroupsTemplatesListLoad:
                    message = "Loading action groups templates list...";
                    break;
                case DbBrokerConnectionProcess.AssignedActionGroupsListLoad:
                    message = "Loading assigned action groups list...";
                    break;
                case DbBrokerConnectionProcess.AssignedActionGroupsPropertiesListLoad:
                    message = "Loading assigned action groups properties list...";
                    break;
                case DbBrokerConnectionProcess.SystemMonitoringSettingsLoad:
                    message = "Loading system monitoring settings...";
                    break;
                case DbBrokerConnectionProcess.GroupPolicyObjectsLoad:
                    message = "Loading group policy objects...";
                    break;
                case DbBrokerConnectionProcess.FinalSuccess:
                    message = "Connection successful.";
                    break;
            }
            return message;
        }

        /// <summary>
        /// Every named DbUpgradeProcess member has a case, so only an out-of-range cast such as
        /// (DbUpgradeProcess)40 falls through to the empty string. Steps with the same name carry
        /// different numbers in the two step enums: SitesLoad is 4 in DbBrokerConnectionProcess and
        /// 6 here. A step value therefore must not be cast from one enum to the other.
        /// </summary>
        public static string GetstrDbUpgradeStep(DbUpgradeProcess connStep)
        {
            var message = string.Empty;
            switch (connStep)
            {
                case DbUpgradeProcess.InitialConnection:
                    message = "Connecting to the database...";
                    break;
                case DbUpgradeProcess.InitialBrokerConnection:
                    message = "Connecting to the broker service...";
                    break;
                case DbUpgradeProcess.SecurityCheck:
                    message = "Checking security...";
                    break;
                case DbUpgradeProcess.VersionCheck:
                    message = "Checking version...";
                    break;
                case DbUpgradeProcess.DbCheck:
                    message = "Checking database...";
                    break;
                case DbUpgradeProcess.DbAppTableCheck:
                    message = "Checking database application table...";
                    break;
                case DbUpgradeProcess.AgentSyncAttributesCreation:
                    message = "Creating agent synchronization attributes...";
                    break;
                case DbUpgradeProcess.AgentSyncAttributesUpdate:
                    message = "Updating agent synchronization attributes...";
                    break;
                case DbUpgradeProcess.SitesLoad:
                    message = "Loading sites...";
                    break;
                case DbUpgradeProcess.ConfigurationSettingsLoad:
                    message = "Loading configuration settings...";
                    break;
                case DbUpgradeProcess.EnvironmentalSettingsLoad:
                    message = "Loading environmental settings...";
                    break;
                case DbUpgradeProcess.AgentSettingsLoad:
                    message = "Loading agent settings...";
                    break;
                case DbUpgradeProcess.UpmSettingsLoad:
                    message = "Loading UPM settings...";
                    break;
                case DbUpgradeProcess.UsvSettingsLoad:
                    message = "Loading USV settings...";
                    break;
                case DbUpgradeProcess.DatabaseUpgrade:
                    message = "Upgrading database...";
                    break;
                case DbUpgradeProcess.SystemUtilitiesSettingsLoad:
                    message = "Upgrading system utilities settings...";
                    break;
                case DbUpgradeProcess.AdministratorsLoad:
                    message = "Loading administrators...";
                    break;
                case DbUpgradeProcess.UsersInformationsLoad:
                    message = "Upgrading users information...";
                    break;
                case DbUpgradeProcess.AppsListLoad:
                    message = "Loading applications list...";
                    break;
                case DbUpgradeProcess.AppsStartMenuLoad:
                    message = "Loading applications start menu...";
                    break;
                case DbUpgradeProcess.PrintersListLoad:
                    message = "Loading printers list...";
                    break;
                case DbUpgradeProcess.NetDrivesListLoad:
                    message = "Loading network drives list...";
                    break;
                case DbUpgradeProcess.VirtualDrivesListLoad:
                    message = "Loading virtual drives list...";
                    break;
                case DbUpgradeProcess.RegValuesListLoad:
                    message = "Loading registry values list...";
                    break;
                case DbUpgradeProcess.EnvVariablesListLoad:
                    message = "Loading environment variables list...";
                    break;
                case DbUpgradeProcess.PortsListLoad:
                    message = "Loading ports list...";
                    break;
                case DbUpgradeProcess.IniFilesOpsListLoad:
                    message = "Loading ini files operations list...";
                    break;
                case DbUpgradeProcess.ExtTasksListLoad:
                    message = "Loading external tasks list...";
                    break;
                case DbUpgradeProcess.FileSystemOpsListLoad:
                    message = "Loading file system operations list...";
                    break;
                case DbUpgradeProcess.UserDsNsListLoad:
                    message = "Loading user DSNs list...";
                    break;
                case DbUpgradeProcess.FileAssocsListLoad:
                    message = "Loading file associations list...";
                    break;
                case DbUpgradeProcess.ItemsListLoad:
                    message = "Loading items list...";
                    break;
                case DbUpgradeProcess.FiltersConditionsListLoad:
                    message = "Loading filters conditions list...";
                    break;
                case DbUpgradeProcess.FiltersRulesListLoad:
                    message = "Loading filters rules list...";
                    break;
                case DbUpgradeProcess.ActionGroupsListLoad:
                    message = "Loading action groups list...";
                    break;
                case DbUpgradeProcess.ActionGroupsTemplatesListLoad:
                    message = "Loading action groups templates list...";
                    break;
                case DbUpgradeProcess.AssignedActionGroupsListLoad:
                    message = "Loading assigned action groups list...";
                    break;
                case DbUpgradeProcess.AssignedActionGroupsPropertiesListLoad:
                    message = "Loading assigned action groups properties list...";
                    break;
                case DbUpgradeProcess.SystemMonitoringSettingsLoad:
                    message = "Loading system monitoring settings...";
                    break;
                case DbUpgradeProcess.FinalSuccess:
                    message = "Database upgrade successful.";
                    break;
            }
            return message;
        }

        /// <summary>
        /// Several DbCreationProcess members have no case and fall through to an empty string.
        /// Among them are EncryptedDataTableCreation, KioskSettingsTableCreation, the AppLocker and
        /// PrivilegeMgmt table steps, StoreFrontSettingsTableCreation and UITasksTableCreation. A
        /// caller showing the message sees nothing for those steps. The case order does not follow
        /// the enum's numbering, which does not affect the result.
        /// </summary>
        public static string GetstrDbCreaStep(DbCreationProcess dbCreaProcStep)
        {
            var message = string.Empty;
            switch (dbCreaProcStep)
            {
                case DbCreationProcess.InitialConnection:
                    message = "Connecting to the database server...";
                    break;
                case DbCreationProcess.DbCheck:
                    message = "Checking database...";
                    break;
                case DbCreationProcess.DbAppTableCheck:
                    message = "Checking database application table...";
                    break;
                case DbCreationProcess.DbCreation:
                    message = "Creating database...";
                    break;
                case DbCreationProcess.DbLoginsCreation:
                    message = "Creating database logins...";
                    break;
                case DbCreationProcess.DbRightsAssignment:
                    message = "Assigning database rights...";
                    break;
                case DbCreationProcess.SitesTableCreation:
                    message = "Creating sites table...";
                    break;
                case DbCreationProcess.ExternalServicesTableCreation:
                    message = "Creating external services table...";
                    break;
                case DbCreationProcess.GlobalParametersTableCreation:
                    message = "Creating global parameters table...";
                    break;
                case DbCreationProcess.ParametersTableCreation:
                    message = "Creating parameters table...";
                    break;
                case DbCreationProcess.EnvironmentalSettingsTableCreation:
                    message = "Creating environmental settings table...";
                    break;
                case DbCreationProcess.UpmSettingsTableCreation:
                    message = "Creating UPM settings table...";
                    break;
                case DbCreationProcess.PersonaSettingsTableCreation:
                    message = "Creating Persona settings table...";
                    break;
                case DbCreationProcess.UsvSettingsTableCreation:
                    message = "Creating USV settings table...";
                    break;
                case DbCreationProcess.ItemsTableCreation:
                    message = "Creating items table...";
                    break;
                case DbCreationProcess.ADObjectsTableCreation:
                    message = "Creating AD objects table...";
                    break;
                case DbCreationProcess.AgentSettingsTableCreation:
                    message = "Creating agent settings table...";
                    break;
                case DbCreationProcess.ChangesLoggingTableCreation:
                    message = "Creating changes logging table...";
                    break;
                case DbCreationProcess.AgentsLoggingTableCreation:
                    message = "Creating agents logging table...";
                    break;
                case DbCreationProcess.SystemUtilitiesTableCreation:
                    message = "Creating system utilities table...";
                    break;
                case DbCreationProcess.AdministratorsTableCreation:
                    message = "Creating administrators table...";
                    break;
                case DbCreationProcess.AgentsTableCreation:
                    message = "Creating agents table...";
                    break;
                case DbCreationProcess.AgentsStatisticsTableCreation:
                    message = "Creating agents statistics table...";
                    break;
                case DbCreationProcess.AgentsCallbackTableCreation:
                    message = "Creating agents callback table...";
                    break;
                case DbCreationProcess.UsersStatisticsTableCreation:
                    message = "Creating users statistics table...";
                    break;
                case DbCreationProcess.FiltersRulesTableCreation:
                    message = "Creating filters rules table...";
                    break;
                case DbCreationProcess.FiltersConditionsTableCreation:
                    message = "Creating filters conditions table...";
                    break;
                case DbCreationProcess.AppsTableCreation:
                    message = "Creating applications table...";
                    break;
                case DbCreationProcess.AssignedAppsTableCreation:
                    message = "Creating assigned applications table...";
                    break;
                case DbCreationProcess.PrintersTableCreation:
                    message = "Creating printers table...";
                    break;
                case DbCreationProcess.AssignedPrintersTableCreation:
                    message = "Creating assigned printers table...";
                    break;
                case DbCreationProcess.NetDrivesTableCreation:
                    message = "Creating network drives table...";
                    break;
                case DbCreationProcess.AssignedNetDrivesTableCreation:
                    message = "Creating assigned network drives table...";
                    break;
                case DbCreationProcess.VirtualDrivesTableCreation:
                    message = "Creating virtual drives table...";
                    break;
                case DbCreationProcess.AssignedVirtualDrivesTableCreation:
                    message = "Creating assigned virtual drives table...";
                    break;
                case DbCreationProcess.EnvVariablesTableCreation:
                    message = "Creating environment variables table...";
                    break;
                case DbCreationProcess.AssignedEnvVariablesTableCreation:
                    message = "Creating assigned environment variables table...";
                    break;
                case DbCreationProcess.PortsTableCreation:
                    message = "Creating ports table...";
                    break;
                case DbCreationProcess.AssignedPortsTableCreation:
                    message = "Creating assigned ports table...";
                    break;
                case DbCreationProcess.FileSystemOpsTableCreation:
                    message = "Creating file system operations table...";
                    break;
                case DbCreationProcess.AssignedFileSystemOpsTableCreation:
                    message = "Creating assigned file system operations table...";
                    break;
                case DbCreationProcess.IniFilesOpsTableCreation:
                    message = "Creating ini files operations table...";
                    break;
                case DbCreationProcess.AssignedIniFilesOpsTableCreation:
                    message = "Creating assigned ini files operations table...";
                    break;
                case DbCreationProcess.DsnsTableCreation:
                    message = "Creating DSNs table...";
                    break;
                case DbCreationProcess.AssignedDsnsTableCreation:
                    message = "Creating assigned DSNs table...";
                    break;
                case DbCreationProcess.FileAssocsTableCreation:
                    message = "Creating file associations table...";
                    break;
                case DbCreationProcess.AssignedFileAssocsTableCreation:
                    message = "Creating assigned file associations table...";
                    break;
                case DbCreationProcess.RegValuesTableCreation:
                    message = "Creating registry values table...";
                    break;
                case DbCreationProcess.AssignedRegValuesTableCreation:
                    message = "Creating assigned registry values table...";
                    break;
                case DbCreationProcess.ExtTasksTableCreation:
                    message = "Creating external tasks table...";
                    break;
                case DbCreationProcess.AssignedExtTasksTableCreation:
                    message = "Creating assigned external tasks table...";
                    break;
                case DbCreationProcess.ActionGroupsTableCreation:
                    message = "Creating action groups table...";
                    break;
                case DbCreationProcess.ActionGroupsTemplatesTableCreation:
                    message = "Creating action groups templates table...";
                    break;
                case DbCreationProcess.AssignedActionGroupsTableCreation:
                    message = "Creating assigned action groups table...";
                    break;
                case DbCreationProcess.AssignedActionGroupsPropertiesTableCreation:
                    message = "Creating assigned action groups properties table...";
                    break;
                case DbCreationProcess.SystemMonitoringSettingsTableCreation:
                    message = "Creating system monitoring settings table...";
                    break;
                case DbCreationProcess.SystemMonitoringDataTableCreation:
                    message = "Creating system monitoring data table...";
                    break;
                case DbCreationProcess.ActivityMonitoringDataTableCreation:
                    message = "Creating activity monitoring data table...";
                    break;
                case DbCreationProcess.UserExperienceMonitoringDataTableCreation:
                    message = "Creating user experience monitoring data table...";
                    break;
                case DbCreationProcess.ResourcesOptimizationDataTableCreation:
                    message = "Creating resources optimization data table...";
                    break;
                case DbCreationProcess.UserProcessesTableCreation:
                    message = "Creating user processes table...";
                    break;
                case DbCreationProcess.AnalyticTableCreation:
                    message = "Creating analytic table...";
                    break;
                case DbCreationProcess.AgentStoredProceduresCreation:
                    message = "Creating agent stored procedures...";
                    break;
                case DbCreationProcess.AgentSyncAttributesCreation:
                    message = "Creating agent synchronization attributes...";
                    break;
                case DbCreationProcess.SyncFrameworkProvision:
                    message = "Provisioning synchronization framework...";
                    break;
                case DbCreationProcess.AdminsGroupConfiguration:
                    message = "Configuring administrators group...";
                    break;
                case DbCreationProcess.GroupPolicyGlobalSettingsTableCreation:
                    message = "Creating group policy global settings table...";
                    break;
                case DbCreationProcess.GroupPolicyObjectsTableCreation:
                    message = "Creating group policy objects table...";
                    break;
                case DbCreationProcess.GroupPolicyRegOperationsTableCreation:
                    message = "Creating group policy registry operations table...";
                    break;
                case DbCreationProcess.GroupPolicyAssignmentsTableCreation:
                    message = "Creating group policy assignments table...";
                    break;
                case DbCreationProcess.AgentExtrasTableCreation:
                    message = "Creating agent extras table...";
                    break;
                case DbCreationProcess.AgentReportsTableCreation:
                    message = "Creating agent reports table...";
                    break;
                case DbCreationProcess.UniversalClaimsTableCreation:
                    message = "Creating universal claims table...";
                    break;
                case DbCreationProcess.MachineIdentitiesTableCreation:
                    message = "Creating machine identities table...";
                    break;
                case DbCreationProcess.ProcessHierarchyControlSettignsTableCreation:
                    message = "Creating process hierarchy control settings table...";
                    break;
                case DbCreationProcess.ProcessHierarchyControlRulesTableCreation:
                    message = "Creating process hierarchy control rules table...";
                    break;
                case DbCreationProcess.AssignedProcessHierarchyControlRulesTableCreation:
                    message = "Creating assigned process hierarchy control rules table...";
                    break;
                case DbCreationProcess.MatchInfoTableCreation:
                    message = "Creating match info table...";
                    break;
                case DbCreationProcess.EventTriggersTableCreation:
                    message = "Creating event triggers table...";
                    break;
                case DbCreationProcess.EventTriggerAssociationsTableCreation:
                    message = "Creating event trigger associations table...";
                    break;
                case DbCreationProcess.FinalSuccess:
                    message = "Database creation successful.";
                    break;
            }
            return message;
        }

        #endregion

        #region Filter conditions

        public static List<string> VuemConditionsTypes()
        {
            // Builds a new list on each call, so a caller may change it without touching the
            // private table. The list holds only the display names, not their ids.
            return RxConditionsTypesFilt.Values.ToList();
        }

        public static string GetFilterConditionName(int filterConditionid)
        {
            // Scans every pair instead of using the dictionary's key lookup. An id not in the
            // table matches nothing, so FirstOrDefault returns a default pair, whose Value is
            // null.
            return RxConditionsTypesFilt.FirstOrDefault(condition => condition.Key == filterConditionid).Value;
        }

        public static int GetFilterConditionid(string filterConditionName)
        {
            // Matches with ordinal, case-sensitive string equality, so "user name" does not match
            // "User Name". An unknown name yields the default pair, whose Key is 0, so 0 signals a
            // miss unless some condition type itself casts to 0.
            return RxConditionsTypesFilt.FirstOrDefault(condition => condition.Value == filterConditionName).Key;
        }

        #endregion

        #region Internal values

        /// <summary>
        /// Members marked internal can be read only inside this assembly and any assembly it names
        /// as a friend, while the templates marked public are open to every caller.
        /// </summary>
        internal static string VuemSqlUser
        {
            get { return "<sql-user>"; }
        }

        internal static string VuemSqlUserPwd
        {
            get { return "<sql-user-password>"; }
        }

        public static string LocalCacheClientConnectionStringTemplate
        {
            get { return "<local-cache-connection-string-template>"; }
        }

        public static string LocalAgentDatabaseClientConnectionStringTemplate
        {
            get { return "<local-agent-database-connection-string-template>"; }
        }

        internal static string LocalBrokerCacheClientConnectionStringTemplate
        {
            get { return "<local-broker-cache-connection-string-template>"; }
        }

        public static string LocalTestDatabaseClientConnectionStringTemplate
        {
            get { return "<local-test-database-connection-string-template>"; }
        }

        internal static string PrivateKeyBrokerMonitoring
        {
            get { return "<broker-monitoring-private-key>"; }
        }

        internal static string PublicKeyBrokerMonitoring
        {
            get { return "<broker-monitoring-public-key>"; }
        }

        internal static string GuidBrokerMonitoring
        {
            get { return "<broker-monitoring-guid>"; }
        }

        #endregion

        #region Vuem tasks ExecCache Location and Agent Admin Component limits.

        /// <summary>The agent brokerservice timeout value</summary>
        public static int AgentBrokerServiceTimeoutValue
        {
            // Read on every call, not cached, so a value written through the setter is seen by the
            // next read in any process.
            get
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AgentControlKey))
                {
                    // The default is the string "10000", so both paths go through int.Parse. A
                    // missing value parses to 10000, and a DWORD of 5000 comes back through
                    // ToString as "5000". A value that is not an integer throws FormatException
                    // out of the getter, since nothing here catches it. A missing key skips
                    // parsing and gives 10000.
                    var value = key != null ? int.Parse(key.GetValue(RegValues.BrokerServiceTimeout, "10000").ToString()) : 10000;
                    // A cloud agent never gets less than 30000: a stored 5000 reads as
                    // Math.Max(5000, 30000) = 30000 there, while a non-cloud agent gets the 5000
                    // as stored.
                    return IsCloudAgent ? Math.Max(value, 30000) : value;
                }
            }
            set
            {
                // Opens the key for writing but does not create it, so when the key is absent the
                // assignment does nothing and raises no error.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AgentControlKey, true))
                {
                    if (key != null)
                    {
                        // Stored as a DWORD with no lower bound applied, so on a cloud agent
                        // setting 5000 succeeds but the getter still reads it back as 30000.
                        key.SetValue(RegValues.BrokerServiceTimeout, value, RegistryValueKind.DWord);
                    }
                }
            }
        }

        /// <summary>The agent cache synchronization brokerservice timeout value</summary>
        public static int AgentCacheSynchronizationBrokerServiceTimeoutValue
        {
            get
            {
                using (var vuemAgentControlRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AgentControlKey))
                {
                    // Same parsing as the broker timeout above, with 30000 as the default for a
                    // missing key or value; a non-integer value throws from the getter.
                    var value = vuemAgentControlRegKey != null ? int.Parse(vuemAgentControlRegKey.GetValue(RegValues.CacheRefreshBrokerServiceTimeout, "30000").ToString()) : 30000;
                    // Cloud agents get at least 60000: a stored 45000 reads as 60000, and a stored
                    // 90000 reads as 90000.
                    return IsCloudAgent ? Math.Max(value, 60000) : value;
                }
            }
        }
        #endregion

        /// <summary>
        /// The vda pre agent version
        /// </summary>
        public static string PreAgentVersion
        {
            get
            {
                // Reads under VuemServer.VDAPreInstallAgentKey rather than the agent control key;
                // the key is opened read-only here and writable in the setter.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VDAPreInstallAgentKey))
                {
                    // A missing key or a missing value gives an empty string. A value of another
                    // type is turned into text with ToString, so a DWORD 7 becomes "7".
                    return key != null ? key.GetValue(RegValues.PreAgentVersion, string.Empty).ToString() : string.Empty;
                }
            }
            set
            {
                // As with the timeout setter, nothing is written and no error is raised when the
                // key does not exist; the value is stored with the String kind.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VDAPreInstallAgentKey, true))
                {
                    if (key != null)
                    {
                        key.SetValue(RegValues.PreAgentVersion, value, RegistryValueKind.String);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this VuemAgent is running as a SaaS VDA.
        /// </summary>
        public static bool IsCloudAgent => _isCloudAgent;

        /// <summary>
        /// Resolves connector names in up to three steps. The first is a multi-string value under
        /// AgentConfigKey. Only on a worker machine does it then try the policy copy of ListOfDDCs,
        /// and after that the machine copy. Each read of the property repeats the whole lookup and
        /// returns a fresh list, and read failures in the first two checks are swallowed.
        /// </summary>
        public static IList<string> CloudConnectorList
        {
            get
            {
                var connectorList = new List<string>();
                try
                {
                    // lookup of DDC from VDA Config Policy
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AgentConfigKey))
                    {
                        // These early returns end the property with an empty list without reaching
                        // the worker-machine lookup below, whenever the key or the value is
                        // absent. That lookup runs only when the value exists but filters down to
                        // nothing, or when reading it throws.
                        if (key == null)
                            return connectorList;

                        // The as-cast yields null for anything other than a multi-string value, so
                        // a single string stored under this name is treated as absent.
                        var connectorNames = key.GetValue(RegValues.ConnectorList) as string[];

                        if (connectorNames == null)
                            return connectorList;

                        // Trims each name and drops blank ones. It then removes case-insensitive
                        // duplicates, keeping the first spelling, and sorts. Example: { " b ",
                        // "A", "a", "" } becomes { "b", "A", "a" }, then { "b", "A" }, then { "A",
                        // "b" }.
                        connectorList = connectorNames.Select(s => s.Trim()).Where(ddc => !string.IsNullOrWhiteSpace(ddc)).Distinct(StringComparer.InvariantCultureIgnoreCase).OrderBy(s => s).ToList();
                    }
                }
                catch (Exception)
                {
                    // ingored
                }

                // Any non-empty result from the multi-string value is used outright; the DDC-list
                // sources below are consulted only when it gave nothing.
                if (connectorList.Count != 0)
                    return connectorList;

                var isWorkerMachineCheck = false;
                // check if current machine is a Session Host or not.
                try
                {
                    using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AgentConfigKey))
                    {
                        // Nonzero means a worker machine. The same ToUInt32 rules as the
                        // cloud-agent flag apply, and any failure, including a failure to open the
                        // key, counts as not a worker.
                        isWorkerMachineCheck = key != null && Convert.ToUInt32(key.GetValue(VdaProperties.WorkerMachine, 0)) != 0;
                    }
                }
                catch (Exception)
                {
                    isWorkerMachineCheck = false;
                }

                if (isWorkerMachineCheck)
                {
                    // look up the policy value
                    IList<string> policyCheckList = ReadListOfDDCs(ListOfDDCsPolicyKeyPath);
                    // The policy list takes precedence, and the machine list is read only when the
                    // policy list is empty. Unlike the first source, neither list is deduplicated
                    // or sorted here, so names keep the order and any repeats that ReadListOfDDCs
                    // produced.
                    if (policyCheckList.Count == 0)
                    {
                        // look up the machine value
                        var machineCheckList = ReadListOfDDCs(ListOfDDCsKeyPath);
                        if (machineCheckList.Count != 0)
                            connectorList = machineCheckList.ToList();
                    }
                    else
                        connectorList = policyCheckList.ToList();
                }

                // A machine that is not a worker, or whose two DDC lists are both empty, gets an
                // empty list.
                return connectorList;
            }
        }
        public static IList<string> ReadListOfDDCs(string path)
        {
            var connectorList = new List<string>();
            try
            {
                var valueList = string.Empty;
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path))
                {
                    if (key != null)
                        valueList = (string)key.GetValue(ListOfDDCs, string.Empty);
                }

                if (!string.IsNullOrEmpty(valueList))
                {
                    // The pattern is case-sensitive, so only lower-case scheme prefixes are cut.
                    // Whatever follows a prefix, including any path after the host name, stays
                    // part of the name.
                    var splitResult = System.Text.RegularExpressions.Regex.Split(valueList, "https://|http://");
                    foreach (var item in splitResult)
                    {
                        // Trim is used only to test for an empty piece. A piece holding '(' or ')'
                        // anywhere is dropped in full, together with every other name in that
                        // piece.
                        if (!string.IsNullOrEmpty(item.Trim()) && item.IndexOfAny(new[] { '(', ')' }) == -1)
                        {
                            // Splits on single spaces only, so runs of spaces leave empty tokens,
                            // which the filter removes. Tabs or line breaks inside a token are
                            // kept as part of it.
                            connectorList.AddRange(item.Split(' ').Where(ddc => !string.IsNullOrWhiteSpace(ddc)));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Any exception above is swallowed, and whatever names were collected before it are
            // returned.
            return connectorList;
        }

        public static string AgentProxyAddress
        {
            get
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AgentConfigKey))
                {
                    // A missing key or value gives an empty string. The direct cast throws
                    // InvalidCastException when the value exists with a non-string type, and
                    // nothing here catches it.
                    return key == null ? string.Empty : (string)key.GetValue(RegValues.SiteProxy, string.Empty);
                }
            }
        }

        #region vuem dlls local file names

        /// <summary>Gets a value indicating whether SSL is disabled.</summary>
        public static bool IsSSLDisabled
        {
            get
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VDAPreInstallAgentKey))
                {
                    // Read on every call with no catch. A missing key or value gives false, but a
                    // value Convert.ToUInt32 cannot take, such as "on", throws FormatException to
                    // the caller.
                    return key != null && Convert.ToUInt32(key.GetValue(RegValues.DisableTlsSecurity, 0)) != 0;
                }
            }
        }

        /// <summary>Indicating whether the client chooses old protocols (TLS 1.0 or TLS 1.1) when establishes the connection with the broker service.</summary>
        public static bool AllowOldProtocols
        {
            get
            {
                // Same nonzero test as IsSSLDisabled, but wrapped in a catch, so a bad value or a
                // failed open gives false instead of an exception.
                try
                {
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VDAPreInstallAgentKey, false))
                    {
                        return key != null && Convert.ToUInt32(key.GetValue(RegValues.AllowOldProtocols, 0)) != 0;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>Indicating whether DbContext is set in debug mode.</summary>
        public static bool DbContextDebugMode
        {
            get
            {
                try
                {
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VDAPreInstallAgentKey, false))
                    {
                        return key != null && Convert.ToUInt32(key.GetValue(RegValues.DbContextDebugMode, 0)) != 0;
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
                // Any exception is swallowed and control falls through to here, so an unreadable
                // setting means debug mode is off.
                return false;
            }
        }

        /// <summary>Indicating whether to force agent to sync cache from broker.</summary>
        public static bool ForceAgentCacheSync
        {
            get
            {
                // Same pattern as DbContextDebugMode: nonzero means on, and a missing key, a
                // missing value or any read or conversion error means off.
                try
                {
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VDAPreInstallAgentKey, false))
                    {
                        return key != null && Convert.ToUInt32(key.GetValue(RegValues.ForceCacheSync, 0)) != 0;
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        /// <summary>Indicating whether to force agent to refresh host settings.</summary>
        public static bool ForceAgentHostSettingsRefresh
        {
            get
            {
                // Read fresh on each call like the other force flags; the getter only reports the
                // value and never resets it.
                try
                {
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VDAPreInstallAgentKey, false))
                    {
                        return key != null && Convert.ToUInt32(key.GetValue(RegValues.ForceHostRefresh, 0)) != 0;
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        /// <summary>Gets a value indicating whether this broker is running in the cloud</summary>
        public static bool IsCloudBroker
        {
            get
            {
                // Opens VuemServer.VuemKey on every call. There is no catch, so a value
                // Convert.ToUInt32 rejects throws to the caller, while a missing key or value
                // gives false. IsMultiTenantService and IsMultiTenantApiBroker check this property
                // first.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VuemKey))
                {
                    return key != null && Convert.ToUInt32(key.GetValue(VuemServer.IsCloudVal, 0)) != 0;
                }
            }
        }

        /// <summary>Gets a value indicating whether this console is running in the cloud</summary>
        public static bool IsCloudConsole
        {
            get
            {
                // Same key as IsCloudBroker but a different value name. The two flags are read
                // independently, so a machine can report either, both or neither.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VuemKey))
                {
                    return key != null && Convert.ToUInt32(key.GetValue(VuemServer.IsConsoleCloudVal, 0)) != 0;
                }
            }
        }


        /// <summary>
        /// Get whether fips mode enabled
        /// </summary>
        public static bool IsFipsModeEnabled
        {
            get
            {
                // Reads the FIPS algorithm policy under the LSA key, where a nonzero value means
                // enabled. Any error, including a value that cannot be converted, reports FIPS as
                // disabled.
                try
                {
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(FipsModeKey, false))
                    {
                        return key != null && Convert.ToUInt32(key.GetValue(LsaValues.FipsModeValueName, 0)) != 0;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this broker, when running in the cloud, has a multi-tenant service configuration
        /// </summary>
        public static bool IsMultiTenantService
        {
            get
            {
                // A broker that is not in the cloud reports false whatever the tenant value says.
                // Otherwise the key is opened a second time for the tenant flag itself, so one
                // read of this property opens VuemKey twice.
                if (!IsCloudBroker)
                    return false;

                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VuemKey))
                {
                    return key != null && Convert.ToUInt32(key.GetValue(VuemServer.IsMultitenantServiceVal, 0)) != 0;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this broker, when running in the cloud, has a multi-tenant API configuration
        /// </summary>
        public static bool IsMultiTenantApiBroker
        {
            get
            {
                // Same gate as IsMultiTenantService: the API-broker value is consulted only when
                // IsCloudBroker is true.
                if (!IsCloudBroker)
                    return false;

                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VuemKey))
                {
                    return key != null && Convert.ToUInt32(key.GetValue(VuemServer.IsMultitenantApiBrokerVal, 0)) != 0;
                }
            }
        }

        /// <summary>Gets a value indicating whether this broker is running in staging</summary>
        public static bool IsStaging
        {
            get
            {
                // Nonzero means staging. Unlike the multi-tenant flags, this one is not gated on
                // IsCloudBroker.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VuemKey))
                {
                    return key != null && Convert.ToUInt32(key.GetValue(VuemServer.IsStagingCloudVal, 0)) != 0;
                }
            }
        }

        /// <summary>Gets the upgrading interval.</summary>
        /// <value>
        /// The upgrading interval.
        /// </value>
        public static uint UpgradingInterval
        {
            get
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VuemKey))
                {
                    // Reads the value twice, first to test for nonzero and then again to return
                    // it. A missing key, a missing value or 0 all give 0, and a stored 3600 gives
                    // 3600. There is no catch, so a value Convert.ToUInt32 rejects throws from the
                    // getter.
                    return (uint)(key != null && Convert.ToUInt32(key.GetValue(WemCsValues.ConfigurationUpgradeIntervalValueName, 0)) != 0 ? (int)Convert.ToUInt32(key.GetValue(WemCsValues.ConfigurationUpgradeIntervalValueName, 0)) : 0);
                }
            }
        }

        /// <summary>Gets the upload folder clean interval.</summary>
        /// <value>
        /// The clean interval.
        /// </value>
        public static uint UploadFolderCleanInterval
        {
            get
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VuemKey))
                {
                    // Only a string value can parse: the as-cast turns a DWORD into null, TryParse
                    // then fails, and the result is 0. A string "24" gives 24, while "-1", "abc"
                    // or a missing key give 0. The null-conditional read means a missing key never
                    // throws here.
                    return uint.TryParse(key?.GetValue(VuemServer.UploadFolderCleanIntervalVal) as string, out var value)
                        ? value
                        : 0;
                }
            }
        }

        /// <summary>Gets the max files to keep in upload foler.</summary>
        /// <value>
        /// The Max files.
        /// </value>
        public static uint UploadFolderFilesKeepCount
        {
            get
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemServer.VuemKey))
                {
                    // Same string-only parsing as the clean interval: "10" gives 10, and a DWORD
                    // or unparsable text gives 0.
                    return uint.TryParse(key?.GetValue(VuemServer.KeepFilesInUploadFolderVal) as string, out var value)
                        ? value
                        : 0;
                }
            }
        }

        public static string ReceiverUploadFolder
        {
            get
            {
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(UploadFolderKey))
                {
                    // Convert.ToString accepts any value type, so a DWORD 5 becomes "5" instead of
                    // throwing; a missing key or value gives an empty string.
                    return key == null ? string.Empty : Convert.ToString(key.GetValue("<upload-folder-value>", string.Empty));
                }
            }
        }

        /// <summary>
        /// Shared by the Vda* properties and CloudServiceAddressOverride. It returns null in every
        /// failure case: a null parent, a missing subkey, a missing value or any exception. Callers
        /// therefore only need to test for null. The subkey is opened read-only and disposed before
        /// the method returns.
        /// </summary>
        private static object ReadRegistry(RegistryKey parent, string path, string name)
        {
            try
            {
                if (parent == null)
                {
                    return null;
                }

                using (RegistryKey target = parent.OpenSubKey(path, false))
                {
                    if (target == null)
                    {
                        return null;
                    }

                    // GetValue returns the raw object, such as a boxed int for a DWORD or a string
                    // array for a multi-string. The callers' as-casts turn anything but a string
                    // into null.
                    return target.GetValue(name);
                }
            }
            catch
            {
            }

            return null;
        }

        public static string VdaHostId
        {
            get
            {
                // Null when the value is absent or not a string. Nothing is cached, so each read
                // goes back to the registry.
                return ReadRegistry(Microsoft.Win32.Registry.LocalMachine, CloudSettingsKey, DaasValues.HostIdVal) as string;
            }
        }

        public static string VdaPrivateKey
        {
            get
            {
                // Returned as the stored string, with no decoding or checking done here.
                return ReadRegistry(Microsoft.Win32.Registry.LocalMachine, CloudSettingsKey, DaasValues.PrivateKeyVal) as string;
            }
        }

        public static string VdaCustomerId
        {
            get
            {
                return ReadRegistry(Microsoft.Win32.Registry.LocalMachine, CloudSettingsKey, DaasValues.CustomerIdVal) as string;
            }
        }

        public static string VdaPrivateKeyTimeStamp
        {
            get
            {
                return ReadRegistry(Microsoft.Win32.Registry.LocalMachine, CloudSettingsKey, DaasValues.PrivateKeyTimeStampVal) as string;
            }
        }

        public static string CloudServiceAddressOverride
        {
            get
            {
                // Reads from the pre-install agent key rather than CloudSettingsKey. Like the
                // readers above, it gives null when the value is absent or not a string.
                return ReadRegistry(Microsoft.Win32.Registry.LocalMachine, VuemServer.VDAPreInstallAgentKey, DaasValues.CloudServiceAddressOverrideVal) as string;
            }
        }
        #endregion

        #region Enums

        /// <summary>
        /// Numbered from 0 in the same order as the VuemActionTypes entries, whose numbers start at
        /// 1.
        /// </summary>
        public enum ActionType
        {
            Apps = 0,
            Printers = 1,
            NetDrives = 2,
            VirtualDrives = 3,
            RegValues = 4,
            EnvVariables = 5,
            Ports = 6,
            IniFilesOps = 7,
            ExtTasks = 8,
            FileSystemOps = 9,
            UserDSNs = 10,
            FileAssocs = 11,

        // Names other parts use for these values.
        ExternalTasks = ExtTasks,
        /// <summary>
        /// ExternalTasks and ExternalTask share the value 8 with ExtTasks. Parsing any of the three
        /// names gives 8, but ToString on 8 may return any one of them, so code must not rely on a
        /// name surviving a round trip.
        /// </summary>
        ExternalTask = ExtTasks,
    }

        /// <summary>
        /// The values are distinct powers of two, so they can be combined: desktop plus auto-start
        /// is 1 + 32 = 33. The enum lacks [Flags], so ToString on 33 prints "33" rather than member
        /// names, and GetDescriptionFromEnumValue returns "33" as well.
        /// </summary>
        public enum ApplicationProperty
        {
            isDesktop = 1,
            isQuickLaunch = 2,
            isStartMenu = 4,
            isPinToTaskBar = 8,
            isPinToStartMenu = 16,
            isAutoStart = 32,
        }

        /// <summary>
        /// Numbered 0 to 42 without gaps, with FinalSuccess as the largest value, so a step's
        /// integer also gives its position in the list.
        /// </summary>
        public enum DbBrokerConnectionProcess
        {
            InitialConnection = 0,
            InitialBrokerConnection = 1,
            SecurityCheck = 2,
            VersionCheck = 3,
            SitesLoad = 4,
            ConfigurationSettingsLoad = 5,
            EnvironmentalSettingsLoad = 6,
            KioskSettingsLoad = 7,
            DatabaseUpgrade = 8,
            SystemUtilitiesSettingsLoad = 9,
            UpmSettingsLoad = 10,
            UpmCredentialsLoad = 11,
            PersonaSettingsLoad = 12,
            UsvSettingsLoad = 13,
            ActiveDirectoryObjectsLoad = 14,
            AdministratorsLoad = 15,
            UsersInformationsLoad = 16,
            AgentsInformationsLoad = 17,
            AgentSettingsLoad = 18,
            AppsListLoad = 19,
            AppsStartMenuLoad = 20,
            PrintersListLoad = 21,
            NetDrivesListLoad = 22,
            VirtualDrivesListLoad = 23,
            RegValuesListLoad = 24,
            EnvVariablesListLoad = 25,
            PortsListLoad = 26,
            IniFilesOpsListLoad = 27,
            ExtTasksListLoad = 28,
            FileSystemOpsListLoad = 29,
            UserDsnsListLoad = 30,
            FileAssocsListLoad = 31,
            ActionGroupsListLoad = 32,
            ActionGroupsTemplatesListLoad = 33,
            AssignedActionGroupsListLoad = 34,
            AssignedActionGroupsPropertiesListLoad = 35,
            ItemsListLoad = 36,
            FiltersConditionsListLoad = 37,
            FiltersRulesListLoad = 38,
            SystemMonitoringSettingsLoad = 39,
            GlobalParametersLoad = 40,
            GroupPolicyObjectsLoad = 41,
            FinalSuccess = 42,
        }

        /// <summary>
        /// Numbered 0 to 108 without gaps, with FinalSuccess last. The order here differs from the
        /// order of cases in GetstrDbCreaStep.
        /// </summary>
        public enum DbCreationProcess
        {
            InitialConnection = 0,
            DbCheck = 1,
            DbAppTableCheck = 2,
            DbCreation = 3,
            DbLoginsCreation = 4,
            DbRightsAssignment = 5,
            AgentSyncAttributesCreation = 6,
            SyncFrameworkProvision = 7,
            GlobalParametersTableCreation = 8,
            SitesTableCreation = 9,
            EncryptedDataTableCreation = 10,
            ExternalServicesTableCreation = 11,
            ParametersTableCreation = 12,
            ItemsTableCreation = 13,
            ADObjectsTableCreation = 14,
            EnvironmentalSettingsTableCreation = 15,
            KioskSettingsTableCreation = 16,
            ChangesLoggingTableCreation = 17,
            AgentsLoggingTableCreation = 18,
            AgentSettingsTableCreation = 19,
            UpmSettingsTableCreation = 20,
            UsvSettingsTableCreation = 21,
            PersonaSettingsTableCreation = 22,
            SystemUtilitiesTableCreation = 23,
            ObrotroOptimizerConfigurationsTableCreation = 24,
            ObrotroOptimizerTemplatesTableCreation = 25,
            TasksTableCreation = 26,
            SpecialTasksTableCreation = 27,
            AssignedTasksTableCreation = 28,
            TasksHistoryTableCreation = 29,
            AdministratorsTableCreation = 30,
            AgentsTableCreation = 31,
            AgentsRegistrationsTableCreation = 32,
            AgentsStatisticsTableCreation = 33,
            AgentsCallbackTableCreation = 34,
            UsersDbTableCreation = 35,
            UsersStatisticsTableCreation = 36,
            FiltersRulesTableCreation = 37,
            FiltersConditionsTableCreation = 38,
            AppsTableCreation = 39,
            AssignedAppsTableCreation = 40,
            PrintersTableCreation = 41,
            AssignedPrintersTableCreation = 42,
            NetDrivesTableCreation = 43,
            AssignedNetDrivesTableCreation = 44,
            VirtualDrivesTableCreation = 45,
            AssignedVirtualDrivesTableCreation = 46,
            EnvVariablesTableCreation = 47,
            AssignedEnvVariablesTableCreation = 48,
            PortsTableCreation = 49,
            AssignedPortsTableCreation = 50,
            IniFilesOpsTableCreation = 51,
            AssignedIniFilesOpsTableCreation = 52,
            FileSystemOpsTableCreation = 53,
            AssignedFileSystemOpsTableCreation = 54,
            DsnsTableCreation = 55,
            AssignedDsnsTableCreation = 56,
            FileAssocsTableCreation = 57,
            AssignedFileAssocsTableCreation = 58,
            RegValuesTableCreation = 59,
            AssignedRegValuesTableCreation = 60,
            ExtTasksTableCreation = 61,
            AssignedExtTasksTableCreation = 62,
            ActionGroupsTableCreation = 63,
            ActionGroupsTemplatesTableCreation = 64,
            AssignedActionGroupsTableCreation = 65,
            AssignedActionGroupsPropertiesTableCreation = 66,
            AgentStoredProceduresCreation = 67,
            AdminsGroupConfiguration = 68,
            SystemMonitoringSettingsTableCreation = 69,
            SystemMonitoringDataTableCreation = 70,
            ActivityMonitoringDataTableCreation = 71,
            UserExperienceMonitoringDataTableCreation = 72,
            UserProcessesTableCreation = 73,
            ResourcesOptimizationDataTableCreation = 74,
            AssignedAppLockerRulesTableCreation = 75,
            AppLockerSettignsTableCreation = 76,
            AppLockerRulesTableCreation = 77,
            AppLockerRulePublisherConditonsTableCreation = 78,
            AppLockerRulePathConditionsTableCreation = 79,
            AppLockerRuleHashConditionsTableCreation = 80,
            AppLockerRuleFileHashesTableCreation = 81,
            AssignedPrivilegeMgmtRulesTableCreation = 82,
            PrivilegeMgmtSettignsTableCreation = 83,
            PrivilegeMgmtRulesTableCreation = 84,
            PrivilegeMgmtRulePublisherConditonsTableCreation = 85,
            PrivilegeMgmtRulePathConditionsTableCreation = 86,
            PrivilegeMgmtRuleHashConditionsTableCreation = 87,
            PrivilegeMgmtRuleFileHashesTableCreation = 88,
            AnalyticTableCreation = 89,
            StoreFrontSettingsTableCreation = 90,
            GroupPolicyGlobalSettingsTableCreation = 91,
            GroupPolicyObjectsTableCreation = 92,
            GroupPolicyRegOperationsTableCreation = 93,
            GroupPolicyAssignmentsTableCreation = 94,
            AgentExtrasTableCreation = 95,
            AgentReportsTableCreation = 96,
            UniversalClaimsTableCreation = 97,
            ExecutableTasksTableCreation = 98,
            ExecutableTaskSettingsTableCreation = 99,
            MachineIdentitiesTableCreation = 100,
            AssignedProcessHierarchyControlRulesTableCreation = 101,
            ProcessHierarchyControlSettignsTableCreation = 102,
            ProcessHierarchyControlRulesTableCreation = 103,
            MatchInfoTableCreation = 104,
            EventTriggersTableCreation = 105,
            EventTriggerAssociationsTableCreation = 106,
            UITasksTableCreation = 107,
            FinalSuccess = 108,
        }

        /// <summary>
        /// Numbered 0 to 39 without gaps, and every member has a message in GetstrDbUpgradeStep.
        /// </summary>
        public enum DbUpgradeProcess
        {
            InitialConnection = 0,
            InitialBrokerConnection = 1,
            SecurityCheck = 2,
            VersionCheck = 3,
            DbCheck = 4,
            DbAppTableCheck = 5,
            SitesLoad = 6,
            ConfigurationSettingsLoad = 7,
            EnvironmentalSettingsLoad = 8,
            DatabaseUpgrade = 9,
            AgentSyncAttributesCreation = 10,
            AgentSyncAttributesUpdate = 11,
            SystemUtilitiesSettingsLoad = 12,
            UpmSettingsLoad = 13,
            UsvSettingsLoad = 14,
            AdministratorsLoad = 15,
            UsersInformationsLoad = 16,
            AgentSettingsLoad = 17,
            AppsListLoad = 18,
            AppsStartMenuLoad = 19,
            PrintersListLoad = 20,
            NetDrivesListLoad = 21,
            VirtualDrivesListLoad = 22,
            RegValuesListLoad = 23,
            EnvVariablesListLoad = 24,
            PortsListLoad = 25,
            IniFilesOpsListLoad = 26,
            ExtTasksListLoad = 27,
            FileSystemOpsListLoad = 28,
            UserDsNsListLoad = 29,
            FileAssocsListLoad = 30,
            ActionGroupsListLoad = 31,
            ActionGroupsTemplatesListLoad = 32,
            AssignedActionGroupsListLoad = 33,
            AssignedActionGroupsPropertiesListLoad = 34,
            ItemsListLoad = 35,
            FiltersConditionsListLoad = 36,
            FiltersRulesListLoad = 37,
            SystemMonitoringSettingsLoad = 38,
            FinalSuccess = 39,
        }

        public enum PrinterProperty
        {
            isDefault = 1,
        }

        /// <summary>
        /// Each version is its own bit, so a set of versions is one integer. Windows_10_1607 |
        /// Windows_10_1703 is 2 + 4 = 6, and GetDescriptionFromEnumValue renders it as "Windows 10
        /// Version 1607, Windows 10 Version 1703". Values are not ordered by release: Windows_8 is
        /// 64 while Windows_10_1607 is 2. Comparing values numerically therefore says nothing about
        /// which version is newer.
        /// </summary>
        [Flags]
        public enum WindowsOSVersion
        {
            /// <summary>
            /// Zero formats as "None", and HasFlag(None) is true for every value, so test for None
            /// with == rather than HasFlag.
            /// </summary>
            None = 0,
            [Description("Windows 7 SP1")]
            Windows_7 = 1,
            [Description("Windows 10 Version 1607")]
            Windows_10_1607 = 2,
            [Description("Windows 10 Version 1703")]
            Windows_10_1703 = 4,
            [Description("Windows 10 Version 1709")]
            Windows_10_1709 = 8,
            [Description("Windows 10 Version 1803")]
            Windows_10_1803 = 16,
            [Description("Windows 10 Version 1809")]
            Windows_10_1809 = 32,
            [Description("Windows 8")]
            Windows_8 = 64,
            [Description("Windows Server 2008 R2")]
            Windows_Server_2008R2 = 128,
            [Description("Windows Server 2012 R2")]
            Windows_Server_2012R2 = 256,
            [Description("Windows Server 2016 Version 1607")]
            Windows_Server_2016_1607 = 512,
            [Description("Windows Server 2019 Version 1809")]
            Windows_Server_2019_1809 = 1024,
            [Description("Windows 10 Version 1903")]
            Windows_10_1903 = 2048,
            [Description("Windows Server 2016 Version 1709")]
            Windows_Server_2016_1709 = 4096,
            [Description("Windows Server 2016 Version 1803")]
            Windows_Server_2016_1803 = 8192,
            [Description("Windows 10 Version 1909")]
            Windows_10_1909 = 16384,
            [Description("Windows 10 Version 2004")]
            Windows_10_2004 = 32768,
            /// <summary>
            /// The highest bit used is 65536, which is 2 to the 16th. A new member needs the next
            /// unused power of two, 131072, to stay combinable with the others.
            /// </summary>
            [Description("Windows 10 Version 2009")]
            Windows_10_2009 = 65536,
        }

        #endregion
    }
}
