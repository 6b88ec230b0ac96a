namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Ids of the rule condition types that VuemValues names. The stored ids are not known here;
    /// these are plain consecutive numbers in the order VuemValues lists them.
    /// </summary>
    public enum VuemRuleConditionTypes
    {
        Domain = 1,
        DomainContainer = 2,
        MemberShip = 3,
        OU = 4,
        Language = 5,
        SiteType = 6,
        SiteName = 7,
        IPRange = 8,
        IPAddress = 9,
        IPAddressMask = 10,
        ClientName = 11,
        ClientNameRegex = 12,
        AgentMachine = 13,
        AgentMachineContainer = 14,
        OSType = 15,
        OSVersion = 16,
        UserName = 17,
        AgeOfLocalProfile = 18,
        DesktopSessionState = 19
    }

    /// <summary>Registry value names read under the agent keys.</summary>
    public static class RegValues
    {
        public const string BrokerServiceTimeout = "BrokerServiceTimeout";
        public const string CacheRefreshBrokerServiceTimeout = "CacheRefreshBrokerServiceTimeout";
        public const string PreAgentVersion = "PreAgentVersion";
        public const string ConnectorList = "ConnectorList";
        public const string SiteProxy = "SiteProxy";
        public const string DisableTlsSecurity = "DisableTlsSecurity";
        public const string AllowOldProtocols = "AllowOldProtocols";
        public const string DbContextDebugMode = "DbContextDebugMode";
        public const string ForceCacheSync = "ForceCacheSync";
        public const string ForceHostRefresh = "ForceHostRefresh";
    }

    /// <summary>Registry keys and value names of the server side.</summary>
    public static class VuemServer
    {
        public const string VuemKey = VuemValues.WEMSoftwareSettingsKey + "Server";
        public const string VDAPreInstallAgentKey = VuemValues.WEMSoftwareSettingsKey + "PreInstallAgent";
        public const string IsCloudVal = "IsCloud";
        public const string IsConsoleCloudVal = "IsConsoleCloud";
        public const string IsMultitenantServiceVal = "IsMultitenantService";
        public const string IsMultitenantApiBrokerVal = "IsMultitenantApiBroker";
        public const string IsStagingCloudVal = "IsStagingCloud";
        public const string UploadFolderCleanIntervalVal = "UploadFolderCleanInterval";
        public const string KeepFilesInUploadFolderVal = "KeepFilesInUploadFolder";
    }

    /// <summary>Value names under VuemValues.CloudSettingsKey.</summary>
    public static class DaasValues
    {
        public const string HostIdVal = "HostId";
        public const string PrivateKeyVal = "PrivateKey";
        public const string CustomerIdVal = "CustomerId";
        public const string PrivateKeyTimeStampVal = "PrivateKeyTimeStamp";
        public const string CloudServiceAddressOverrideVal = "CloudServiceAddressOverride";
    }

    /// <summary>Value name under VuemValues.FipsModeKey (the Windows FIPS policy key).</summary>
    public static class LsaValues
    {
        public const string FipsModeValueName = "Enabled";
    }

    public static class WemCsValues
    {
        public const string ConfigurationUpgradeIntervalValueName = "ConfigurationUpgradeInterval";
    }

    public static class VdaProperties
    {
        public const string WorkerMachine = "WorkerMachine";
    }

    /// <summary>Condition type names; the same texts the AppLocker conditions give.</summary>
    public static class Constants
    {
        public const string HashConditionTypeName = "Hash";
        public const string PathConditionTypeName = "Path";
        public const string PublisherConditionTypeName = "Publisher";

        // System-wide events the agent service sets when a part of it is up; the cache-sync name
        // is the one the cache utility opens.
        public const string AgentProxyStartedEvent = @"Global\WEMAgentProxyStartedEvent";
        public const string GroupPolicyActiveEvent = @"Global\WEMGroupPolicyActiveEvent";
        public const string AgentCacheSyncItfStartedEvent = @"Global\WEMCacheSyncInterfaceEvent";
        // Key under which process optimization history is kept for all users together when user
        // centric optimization is off: the well-known Everyone SID and its name.
        public const string UniversalUserSid = "S-1-1-0";
        public const string UniversalUserName = "Everyone";
        public const string ProcHierarchyEnabledEvent = @"Global\WEMProcHierarchyEnabledEvent";
    }

    /// <summary>Global parameter names (GlobalParameter.Setting) that switch agent features on.</summary>
    public enum GlobalParameterType
    {
        AgentAutoUpgradeActive,
        CpuEnforcementFeatureToggleNoDPI,
        ExecutableTasks,
        LogOffScripts,
        MemEnforcementFeatureToggle,
        MutliSessionOptimization,
        ObrotroOptimizerActive,
        ObrotroUserProfileContainerMonitorEnabled,
        ProcessHierachyControl,
        ReportsProcessIntelligenceFeatureToggle,
        UserProcessEventTrigger,
        WakeOnLAN
    }

    /// <summary>Agent configuration setting names read as switches.</summary>
    public enum AgentConfigurationSettingType
    {
        SendWakeOnLANPackets
    }

    /// <summary>Process hierarchy control setting names (ProcessHierarchyControlSetting.Setting).</summary>
    public enum ProcessHierarchyControlSettingsType
    {
        EnablePHC,
        EnableFeature
    }

    /// <summary>Privilege management setting names (WemPrivilegeMgmtSetting.Setting).</summary>
    public static class PrivilegeMgmtRules
    {
        public const string ToggleOn = "ToggleOn";
        public const string ManagedApplicationWithVirtualGroup = "ManagedApplicationWithVirtualGroup";
        public const string EnableWorkflow = "EnableWorkflow";
    }

    /// <summary>The Winlogon key, the value names AutologonHelper writes (each holds the name its value in SetSettings belongs under, whatever the constant is called), and the domain\user format.</summary>
    public static class RegistryLocations
    {
        public const string LogonRegistryPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
        public const string DefaultUserNameParameter = "AutoAdminLogon";
        public const string DefaultPasswordParameter = "DefaultUserName";
        public const string DefaultDomainNameParameter = "DefaultPassword";
        public const string AutoAdminLogonParameter = "ForceAutoLogon";
        public const string LegalNoticeCaptionParameter = "IgnoreShiftOverride";
        public const string AutoLogonCountParameter = "AutoLogonCount";
        public const string DefaultAutoLogonValue = "0";
        public const string TrueValue = "1";
        /// <summary>{0} is the domain, {1} the user name.</summary>
        public const string AutologonLegalNoticeText = @"{0}\{1}";
        /// <summary>Key under HKLM where RegistrySettings keeps the agent's own flags.</summary>
        public const string SettingsRegistryPath = VuemValues.WEMSoftwareSettingsKey + "Settings";
    }

    /// <summary>Feature flag names written by the registry settings helpers.</summary>
    public static class AfwlFeatureSetter
    {
        public const string AfwlFlagName = "AfwlAutologon";
    }
}
