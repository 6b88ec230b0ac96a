/*
 * Five partial structs hold string constants that name the settings the agent reads, one struct
 * per settings group, so a caller picks the group by struct and the setting by member. Every value
 * comes from nameof, which the compiler turns into the identifier's own text, so each constant's
 * value always equals its name and no literal can drift from it. The structs declare no fields or
 * methods and only group the names, which callers read without an instance, as in
 * VUEMAgentConfigurationSetting.DeleteNetworkDrives. Because the value is the stored name,
 * renaming a constant changes which stored setting a lookup finds.
 */
namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// The names of the settings of this kind that the agent reads, each the name it is stored under.
    /// </summary>
    public partial struct VUEMAgentConfigurationSetting
    {
        /// <summary>
        /// nameof(AgentAllowUsersToManageApplications) is a compile-time constant equal to
        /// "AgentAllowUsersToManageApplications". It can name the const being declared because
        /// nameof reads only the identifier and never the value, so the definition is not circular.
        /// </summary>
        public const string AgentAllowUsersToManageApplications = nameof(AgentAllowUsersToManageApplications);
        /// <summary>
        /// Every line keeps the same pattern: one const whose text is its identifier. A new name is
        /// added the same way, and the compiler rejects a second member with the same identifier in
        /// one struct, so a duplicate inside a struct cannot compile.
        /// </summary>
        public const string AgentAllowUsersToManagePrinters = nameof(AgentAllowUsersToManagePrinters);
        public const string AgentAllowUsersToResetCachedActions = nameof(AgentAllowUsersToResetCachedActions);
        public const string AgentEnableApplicationsShortcuts = nameof(AgentEnableApplicationsShortcuts);
        /// <summary>
        /// AgentExitForAdminsOnly and AgentPreventExitForAdmins are two separate stored names.
        /// Nothing here links their values; each is read under its own text.
        /// </summary>
        public const string AgentExitForAdminsOnly = nameof(AgentExitForAdminsOnly);
        public const string AgentPreventExitForAdmins = nameof(AgentPreventExitForAdmins);
        /// <summary>
        /// ConnectionStateChangeNotificationEnabled breaks the Agent prefix of the names above. The
        /// names are sorted alphabetically rather than grouped by prefix, so a name's position in
        /// the list does not show which other names it belongs with.
        /// </summary>
        public const string ConnectionStateChangeNotificationEnabled = nameof(ConnectionStateChangeNotificationEnabled);
        /// <summary>
        /// The Delete names each cover their own kind of item and are separate entries.
        /// DeleteStartMenuShortcuts and DeleteStartMenuPinnedShortcuts, for instance, have
        /// different text and are looked up separately.
        /// </summary>
        public const string DeleteDesktopShortcuts = nameof(DeleteDesktopShortcuts);
        public const string DeleteNetworkDrives = nameof(DeleteNetworkDrives);
        public const string DeleteNetworkPrinters = nameof(DeleteNetworkPrinters);
        public const string DeleteQuickLaunchShortcuts = nameof(DeleteQuickLaunchShortcuts);
        public const string DeleteStartMenuPinnedShortcuts = nameof(DeleteStartMenuPinnedShortcuts);
        public const string DeleteStartMenuShortcuts = nameof(DeleteStartMenuShortcuts);
        public const string DeleteTaskBarPinnedShortcuts = nameof(DeleteTaskBarPinnedShortcuts);
        public const string DisableAdministrativeRefreshFeedback = nameof(DisableAdministrativeRefreshFeedback);
        /// <summary>
        /// The EnforceProcessVuem names share one prefix and differ only in the suffix, as
        /// EnforceProcessVuemApps does from EnforceProcessVuemPorts. A call site that picks the
        /// wrong suffix still compiles, because every suffix names a real member, so check the
        /// suffix when wiring a new caller.
        /// </summary>
        public const string EnforceProcessVuemApps = nameof(EnforceProcessVuemApps);
        public const string EnforceProcessVuemEnvVariables = nameof(EnforceProcessVuemEnvVariables);
        public const string EnforceProcessVuemExtTasks = nameof(EnforceProcessVuemExtTasks);
        public const string EnforceProcessVuemFileAssocs = nameof(EnforceProcessVuemFileAssocs);
        public const string EnforceProcessVuemFileSystemOps = nameof(EnforceProcessVuemFileSystemOps);
        public const string EnforceProcessVuemIniFilesOps = nameof(EnforceProcessVuemIniFilesOps);
        public const string EnforceProcessVuemNetDrives = nameof(EnforceProcessVuemNetDrives);
        public const string EnforceProcessVuemPorts = nameof(EnforceProcessVuemPorts);
        public const string EnforceProcessVuemPrinters = nameof(EnforceProcessVuemPrinters);
        public const string EnforceProcessVuemRegValues = nameof(EnforceProcessVuemRegValues);
        public const string EnforceProcessVuemUserDsns = nameof(EnforceProcessVuemUserDsns);
        public const string EnforceProcessVuemVirtualDrives = nameof(EnforceProcessVuemVirtualDrives);
        /// <summary>
        /// PreserveSpecificPrinters and SpecificPreservedPrinters use the same words in a different
        /// order and form. They are distinct strings, so using one in place of the other reads a
        /// different setting without any compile error.
        /// </summary>
        public const string PreserveAutocreatedPrinters = nameof(PreserveAutocreatedPrinters);
        public const string PreserveSpecificPrinters = nameof(PreserveSpecificPrinters);
        public const string SpecificPreservedPrinters = nameof(SpecificPreservedPrinters);
    }

    /// <summary>
    /// The names of the settings of this kind that the agent reads, each the name it is stored under.
    /// </summary>
    public partial struct VUEMPersonaConfigurationSetting
    {
        /// <summary>
        /// Each value is a const, so the compiler copies the string into every caller that uses it,
        /// including callers in other assemblies. A value changed here reaches those callers only
        /// when they are rebuilt against this library.
        /// </summary>
        public const string AddAdminGroupToRedirectedFolders = nameof(AddAdminGroupToRedirectedFolders);
        /// <summary>
        /// The names ending in RedirectedPath match by wording the Redirect names further down,
        /// such as ApplicationDataRedirectedPath with RedirectApplicationData and
        /// DesktopRedirectedPath with RedirectDesktop. The two halves of each pair are separate
        /// constants with separate text.
        /// </summary>
        public const string ApplicationDataRedirectedPath = nameof(ApplicationDataRedirectedPath);
        /// <summary>
        /// BackgroundLoadFolders and BackgroundLoadFoldersExceptions are one of several pairs in
        /// which the second name is the first plus Exceptions. The same shape repeats for
        /// BasicRoamingFiles, DontRoamFiles, DynamicRoamingFiles and FrExclusions.
        /// </summary>
        public const string BackgroundLoadFolders = nameof(BackgroundLoadFolders);
        public const string BackgroundLoadFoldersExceptions = nameof(BackgroundLoadFoldersExceptions);
        public const string BasicRoamingFiles = nameof(BasicRoamingFiles);
        public const string BasicRoamingFilesExceptions = nameof(BasicRoamingFilesExceptions);
        public const string CentralProfileOverride = nameof(CentralProfileOverride);
        public const string CentralProfileStore = nameof(CentralProfileStore);
        public const string CleanupClfsFiles = nameof(CleanupClfsFiles);
        public const string ContactsRedirectedPath = nameof(ContactsRedirectedPath);
        public const string CookiesRedirectedPath = nameof(CookiesRedirectedPath);
        /// <summary>
        /// DebugError, DebugInformation and DebugPorts are distinct from LogError, LogInformation
        /// and LogDebug below. LogToDebugPort is singular while DebugPorts is plural, so a caller
        /// must use the exact member.
        /// </summary>
        public const string DebugError = nameof(DebugError);
        public const string DebugInformation = nameof(DebugInformation);
        public const string DebugPorts = nameof(DebugPorts);
        /// <summary>
        /// DeleteLocalProfile and DeleteLocalSettings differ only in the last word.
        /// RoamLocalSettings further down is a third, separate name.
        /// </summary>
        public const string DeleteLocalProfile = nameof(DeleteLocalProfile);
        public const string DeleteLocalSettings = nameof(DeleteLocalSettings);
        public const string DesktopRedirectedPath = nameof(DesktopRedirectedPath);
        public const string DontRoamFiles = nameof(DontRoamFiles);
        public const string DontRoamFilesExceptions = nameof(DontRoamFilesExceptions);
        public const string DownloadsRedirectedPath = nameof(DownloadsRedirectedPath);
        public const string DynamicRoamingFiles = nameof(DynamicRoamingFiles);
        public const string DynamicRoamingFilesExceptions = nameof(DynamicRoamingFilesExceptions);
        public const string EnableBackgroundDownload = nameof(EnableBackgroundDownload);
        public const string EnableTrayIconErrorAlerts = nameof(EnableTrayIconErrorAlerts);
        /// <summary>
        /// "ExcludedProcesses" is declared again in VUEMSystemMonitoringSetting with the same text.
        /// The two constants compare equal as strings, so code that holds only the string cannot
        /// tell which group it came from; only the struct named at the call site separates them.
        /// </summary>
        public const string ExcludedProcesses = nameof(ExcludedProcesses);
        public const string FavoritesRedirectedPath = nameof(FavoritesRedirectedPath);
        public const string FileCopyMinSize = nameof(FileCopyMinSize);
        public const string FrExclusions = nameof(FrExclusions);
        public const string FrExclusionsExceptions = nameof(FrExclusionsExceptions);
        public const string HideFileCopyProgress = nameof(HideFileCopyProgress);
        public const string HideOfflineIcon = nameof(HideOfflineIcon);
        public const string HistoryRedirectedPath = nameof(HistoryRedirectedPath);
        public const string LinksRedirectedPath = nameof(LinksRedirectedPath);
        public const string LogDebug = nameof(LogDebug);
        public const string LogError = nameof(LogError);
        public const string LogInformation = nameof(LogInformation);
        /// <summary>
        /// LogPath and SetLogPath below are a value name and its Set-prefixed partner. The prefix
        /// is part of the stored text, so "SetLogPath" and "LogPath" are two lookups, not one
        /// setting read two ways.
        /// </summary>
        public const string LogPath = nameof(LogPath);
        public const string LogToDebugPort = nameof(LogToDebugPort);
        public const string LogToFile = nameof(LogToFile);
        public const string MyDocumentsRedirectedPath = nameof(MyDocumentsRedirectedPath);
        public const string MyMusicRedirectedPath = nameof(MyMusicRedirectedPath);
        public const string MyPicturesRedirectedPath = nameof(MyPicturesRedirectedPath);
        public const string MyVideosRedirectedPath = nameof(MyVideosRedirectedPath);
        public const string NetworkNeighborhoodRedirectedPath = nameof(NetworkNeighborhoodRedirectedPath);
        public const string PrinterNeighborhoodRedirectedPath = nameof(PrinterNeighborhoodRedirectedPath);
        public const string RecentItemsRedirectedPath = nameof(RecentItemsRedirectedPath);
        /// <summary>
        /// The Redirect names run alphabetically from RedirectApplicationData to
        /// RedirectTemporaryInternetFiles. Each has a RedirectedPath partner above, as
        /// RedirectSendTo has SendToRedirectedPath.
        /// </summary>
        public const string RedirectApplicationData = nameof(RedirectApplicationData);
        public const string RedirectContacts = nameof(RedirectContacts);
        public const string RedirectCookies = nameof(RedirectCookies);
        public const string RedirectDesktop = nameof(RedirectDesktop);
        public const string RedirectDownloads = nameof(RedirectDownloads);
        public const string RedirectFavorites = nameof(RedirectFavorites);
        public const string RedirectHistory = nameof(RedirectHistory);
        public const string RedirectLinks = nameof(RedirectLinks);
        public const string RedirectMyDocuments = nameof(RedirectMyDocuments);
        public const string RedirectMyMusic = nameof(RedirectMyMusic);
        public const string RedirectMyPictures = nameof(RedirectMyPictures);
        public const string RedirectMyVideos = nameof(RedirectMyVideos);
        public const string RedirectNetworkNeighborhood = nameof(RedirectNetworkNeighborhood);
        public const string RedirectPrinterNeighborhood = nameof(RedirectPrinterNeighborhood);
        public const string RedirectRecentItems = nameof(RedirectRecentItems);
        public const string RedirectSavedGames = nameof(RedirectSavedGames);
        public const string RedirectSearches = nameof(RedirectSearches);
        public const string RedirectSendTo = nameof(RedirectSendTo);
        public const string RedirectStartMenu = nameof(RedirectStartMenu);
        public const string RedirectStartupItems = nameof(RedirectStartupItems);
        public const string RedirectTemplates = nameof(RedirectTemplates);
        public const string RedirectTemporaryInternetFiles = nameof(RedirectTemporaryInternetFiles);
        public const string RoamLocalSettings = nameof(RoamLocalSettings);
        public const string SavedGamesRedirectedPath = nameof(SavedGamesRedirectedPath);
        public const string SearchesRedirectedPath = nameof(SearchesRedirectedPath);
        public const string SendToRedirectedPath = nameof(SendToRedirectedPath);
        /// <summary>
        /// The Set-prefixed run starts here. Most of these names pair with a value name above, such
        /// as SetBackgroundLoadFolders with BackgroundLoadFolders and SetCentralProfileStore with
        /// CentralProfileStore.
        /// </summary>
        public const string SetBackgroundLoadFolders = nameof(SetBackgroundLoadFolders);
        public const string SetBackgroundLoadFoldersExceptions = nameof(SetBackgroundLoadFoldersExceptions);
        public const string SetBasicRoamingFiles = nameof(SetBasicRoamingFiles);
        public const string SetBasicRoamingFilesExceptions = nameof(SetBasicRoamingFilesExceptions);
        public const string SetCentralProfileStore = nameof(SetCentralProfileStore);
        /// <summary>
        /// SetDebugFlags, SetLoggingDestination and SetLoggingFlags have no unprefixed partner in
        /// this struct; each stands alone as a name.
        /// </summary>
        public const string SetDebugFlags = nameof(SetDebugFlags);
        public const string SetDontRoamFiles = nameof(SetDontRoamFiles);
        public const string SetDontRoamFilesExceptions = nameof(SetDontRoamFilesExceptions);
        public const string SetDynamicRoamingFiles = nameof(SetDynamicRoamingFiles);
        public const string SetDynamicRoamingFilesExceptions = nameof(SetDynamicRoamingFilesExceptions);
        public const string SetExcludedProcesses = nameof(SetExcludedProcesses);
        public const string SetFrExclusions = nameof(SetFrExclusions);
        public const string SetFrExclusionsExceptions = nameof(SetFrExclusionsExceptions);
        public const string SetLogPath = nameof(SetLogPath);
        public const string SetLoggingDestination = nameof(SetLoggingDestination);
        public const string SetLoggingFlags = nameof(SetLoggingFlags);
        public const string StartMenuRedirectedPath = nameof(StartMenuRedirectedPath);
        public const string StartupItemsRedirectedPath = nameof(StartupItemsRedirectedPath);
        public const string TemplatesRedirectedPath = nameof(TemplatesRedirectedPath);
        public const string TemporaryInternetFilesRedirectedPath = nameof(TemporaryInternetFilesRedirectedPath);
        public const string UploadProfileInterval = nameof(UploadProfileInterval);
        /// <summary>
        /// VpEnabled and VpPersonaEnabled are two separate names that differ only by the word
        /// Persona.
        /// </summary>
        public const string VpEnabled = nameof(VpEnabled);
        public const string VpPersonaEnabled = nameof(VpPersonaEnabled);
    }

    /// <summary>
    /// The names of the settings of this kind that the agent reads, each the name it is stored under.
    /// </summary>
    public partial struct VUEMSystemMonitoringSetting
    {
        /// <summary>
        /// This has the same string as VUEMPersonaConfigurationSetting.ExcludedProcesses. Naming
        /// VUEMSystemMonitoringSetting.ExcludedProcesses at the call site records which group the
        /// caller meant, though the resulting value is identical.
        /// </summary>
        public const string ExcludedProcesses = nameof(ExcludedProcesses);
        /// <summary>
        /// GlobalSystemMonitoringEnabled and SystemMonitoringEnabled below are separate names; the
        /// extra word Global is part of the stored text.
        /// </summary>
        public const string GlobalSystemMonitoringEnabled = nameof(GlobalSystemMonitoringEnabled);
        /// <summary>
        /// The three LargeFileScan names are an Enabled name and two minimums,
        /// LargeFileScanDiskUsageMinimum and LargeFileScanSizeMinimum, and each is stored under its
        /// own text.
        /// </summary>
        public const string LargeFileScanDiskUsageMinimum = nameof(LargeFileScanDiskUsageMinimum);
        public const string LargeFileScanEnabled = nameof(LargeFileScanEnabled);
        public const string LargeFileScanSizeMinimum = nameof(LargeFileScanSizeMinimum);
        /// <summary>
        /// The order here is ordinal. After the shared LocalData, 'U' (85) sorts before 'b' (98),
        /// so LocalDataUploadFrequency comes before LocalDatabaseRetentionPeriod; a
        /// case-insensitive sort would swap them.
        /// </summary>
        public const string LocalDataUploadFrequency = nameof(LocalDataUploadFrequency);
        public const string LocalDatabaseRetentionPeriod = nameof(LocalDatabaseRetentionPeriod);
        public const string ProcessActivityMonitoringEnabled = nameof(ProcessActivityMonitoringEnabled);
        public const string SystemMonitoringEnabled = nameof(SystemMonitoringEnabled);
        public const string UserExperienceMonitoringEnabled = nameof(UserExperienceMonitoringEnabled);
    }

    /// <summary>
    /// The names of the settings of this kind that the agent reads, each the name it is stored under.
    /// </summary>
    public partial struct VUEMSystemUtilitiesSetting
    {
        /// <summary>
        /// AutoCpuOptimization, CpuOptimizationEnabled and IntelligentCpuOptimizationEnabled below
        /// are three distinct names built from the same words. Each is read under its own text.
        /// </summary>
        public const string AutoCpuOptimization = nameof(AutoCpuOptimization);
        public const string CpuOptimizationEnabled = nameof(CpuOptimizationEnabled);
        /// <summary>
        /// CpuOptimizationExcludeProcesses and CpuOptimizationExcludedProcesses differ by the
        /// single letter d. Both are declared and either compiles at a call site, so the exact
        /// spelling decides which stored setting is meant.
        /// </summary>
        public const string CpuOptimizationExcludeProcesses = nameof(CpuOptimizationExcludeProcesses);
        public const string CpuOptimizationExcludedProcesses = nameof(CpuOptimizationExcludedProcesses);
        /// <summary>
        /// DisableProcessPriorityInheritance and ParentProcessesToDisablePriorityInheritance are
        /// separate names, each with its own value.
        /// </summary>
        public const string DisableProcessPriorityInheritance = nameof(DisableProcessPriorityInheritance);
        public const string IntelligentCpuOptimizationEnabled = nameof(IntelligentCpuOptimizationEnabled);
        public const string IntelligentIoOptimizationEnabled = nameof(IntelligentIoOptimizationEnabled);
        public const string ParentProcessesToDisablePriorityInheritance = nameof(ParentProcessesToDisablePriorityInheritance);
        /// <summary>
        /// ProcessClamping and ProcessCpuPriority each come as an Enabled name and a List name,
        /// such as ProcessClampingEnabled and ProcessClampingList.
        /// </summary>
        public const string ProcessClampingEnabled = nameof(ProcessClampingEnabled);
        public const string ProcessClampingList = nameof(ProcessClampingList);
        public const string ProcessCpuPriorityEnabled = nameof(ProcessCpuPriorityEnabled);
        public const string ProcessCpuPriorityList = nameof(ProcessCpuPriorityList);
        /// <summary>
        /// ProcessHighCpuThreshold has two longer relatives ending in PriorityChangeTime and
        /// SampleTime; each suffix makes a separate stored name.
        /// </summary>
        public const string ProcessHighCpuThreshold = nameof(ProcessHighCpuThreshold);
        public const string ProcessHighCpuThresholdPriorityChangeTime = nameof(ProcessHighCpuThresholdPriorityChangeTime);
        public const string ProcessHighCpuThresholdSampleTime = nameof(ProcessHighCpuThresholdSampleTime);
        /// <summary>
        /// SpikesProtectionCpuCoreLimit and SpikesProtectionLimitCpuCoreNumber use overlapping
        /// words in a different order. They are different strings, so the word order matters at a
        /// call site.
        /// </summary>
        public const string SpikesProtectionCpuCoreLimit = nameof(SpikesProtectionCpuCoreLimit);
        public const string SpikesProtectionLimitCpuCoreNumber = nameof(SpikesProtectionLimitCpuCoreNumber);
    }

    /// <summary>
    /// The names of the settings of this kind that the agent reads, each the name it is stored under.
    /// </summary>
    public partial struct VUEMUPMConfigurationSetting
    {
        /// <summary>
        /// As elsewhere, each value keeps its identifier's exact casing, so the stored text is
        /// "CeipEnabled" and not "CEIPEnabled". Whether a lookup ignores case depends on how the
        /// caller compares strings.
        /// </summary>
        public const string AccelerateFolderMirroring = nameof(AccelerateFolderMirroring);
        public const string AlternativeRemoteStoreList = nameof(AlternativeRemoteStoreList);
        public const string AutomaticMigrationEnabled = nameof(AutomaticMigrationEnabled);
        public const string CeipEnabled = nameof(CeipEnabled);
        /// <summary>
        /// CpEnabled, CpPath, CpSchemaPath and CpUserGroupList share the Cp prefix, and
        /// CpMigrationFromBaseProfileToCpStore carries it twice.
        /// </summary>
        public const string CpEnabled = nameof(CpEnabled);
        public const string CpMigrationFromBaseProfileToCpStore = nameof(CpMigrationFromBaseProfileToCpStore);
        public const string CpPath = nameof(CpPath);
        public const string CpSchemaPath = nameof(CpSchemaPath);
        public const string CpUserGroupList = nameof(CpUserGroupList);
        public const string CredBasedAccessEnabled = nameof(CredBasedAccessEnabled);
        public const string DeleteCachedProfilesOnLogoff = nameof(DeleteCachedProfilesOnLogoff);
        public const string DeleteRedirectedFolders = nameof(DeleteRedirectedFolders);
        public const string DisableDynamicConfig = nameof(DisableDynamicConfig);
        public const string EnableDefaultExclusionListDirectories = nameof(EnableDefaultExclusionListDirectories);
        public const string EnableDefaultExclusionListRegistry = nameof(EnableDefaultExclusionListRegistry);
        public const string EnableLogonExclusionCheck = nameof(EnableLogonExclusionCheck);
        public const string EnableStreamingExclusionList = nameof(EnableStreamingExclusionList);
        public const string ExcludedGroupsList = nameof(ExcludedGroupsList);
        /// <summary>
        /// ExclusionDefaultDir01 to ExclusionDefaultDir30 are zero-padded to two digits, so a
        /// stored name reads "ExclusionDefaultDir05" and not "ExclusionDefaultDir5". A name built
        /// from a number n must use two digits to match; n.ToString("D2") gives "05" for 5.
        /// </summary>
        public const string ExclusionDefaultDir01 = nameof(ExclusionDefaultDir01);
        public const string ExclusionDefaultDir02 = nameof(ExclusionDefaultDir02);
        public const string ExclusionDefaultDir03 = nameof(ExclusionDefaultDir03);
        public const string ExclusionDefaultDir04 = nameof(ExclusionDefaultDir04);
        public const string ExclusionDefaultDir05 = nameof(ExclusionDefaultDir05);
        public const string ExclusionDefaultDir06 = nameof(ExclusionDefaultDir06);
        public const string ExclusionDefaultDir07 = nameof(ExclusionDefaultDir07);
        public const string ExclusionDefaultDir08 = nameof(ExclusionDefaultDir08);
        public const string ExclusionDefaultDir09 = nameof(ExclusionDefaultDir09);
        /// <summary>
        /// Padding also keeps the ordinal order right: ExclusionDefaultDir10 sorts after
        /// ExclusionDefaultDir09. Unpadded, "Dir10" would sort before "Dir9" because '1' comes
        /// before '9'.
        /// </summary>
        public const string ExclusionDefaultDir10 = nameof(ExclusionDefaultDir10);
        public const string ExclusionDefaultDir11 = nameof(ExclusionDefaultDir11);
        public const string ExclusionDefaultDir12 = nameof(ExclusionDefaultDir12);
        public const string ExclusionDefaultDir13 = nameof(ExclusionDefaultDir13);
        public const string ExclusionDefaultDir14 = nameof(ExclusionDefaultDir14);
        public const string ExclusionDefaultDir15 = nameof(ExclusionDefaultDir15);
        public const string ExclusionDefaultDir16 = nameof(ExclusionDefaultDir16);
        public const string ExclusionDefaultDir17 = nameof(ExclusionDefaultDir17);
        public const string ExclusionDefaultDir18 = nameof(ExclusionDefaultDir18);
        public const string ExclusionDefaultDir19 = nameof(ExclusionDefaultDir19);
        public const string ExclusionDefaultDir20 = nameof(ExclusionDefaultDir20);
        public const string ExclusionDefaultDir21 = nameof(ExclusionDefaultDir21);
        public const string ExclusionDefaultDir22 = nameof(ExclusionDefaultDir22);
        public const string ExclusionDefaultDir23 = nameof(ExclusionDefaultDir23);
        public const string ExclusionDefaultDir24 = nameof(ExclusionDefaultDir24);
        public const string ExclusionDefaultDir25 = nameof(ExclusionDefaultDir25);
        public const string ExclusionDefaultDir26 = nameof(ExclusionDefaultDir26);
        public const string ExclusionDefaultDir27 = nameof(ExclusionDefaultDir27);
        public const string ExclusionDefaultDir28 = nameof(ExclusionDefaultDir28);
        public const string ExclusionDefaultDir29 = nameof(ExclusionDefaultDir29);
        public const string ExclusionDefaultDir30 = nameof(ExclusionDefaultDir30);
        /// <summary>
        /// The registry default names use the same two-digit padding, from
        /// ExclusionDefaultRegistry01 to ExclusionDefaultRegistry03.
        /// </summary>
        public const string ExclusionDefaultRegistry01 = nameof(ExclusionDefaultRegistry01);
        public const string ExclusionDefaultRegistry02 = nameof(ExclusionDefaultRegistry02);
        public const string ExclusionDefaultRegistry03 = nameof(ExclusionDefaultRegistry03);
        /// <summary>
        /// ExclusionListRegistry and InclusionListRegistry are opposite names. Each has a
        /// Set-prefixed partner below, SetExclusionListRegistry and SetInclusionListRegistry.
        /// </summary>
        public const string ExclusionListRegistry = nameof(ExclusionListRegistry);
        public const string FSLogixSupport = nameof(FSLogixSupport);
        public const string InclusionListRegistry = nameof(InclusionListRegistry);
        public const string LargeFileHandlingList = nameof(LargeFileHandlingList);
        public const string LastKnownGoodRegistry = nameof(LastKnownGoodRegistry);
        public const string LoadRetries = nameof(LoadRetries);
        public const string LocalProfileConflictHandling = nameof(LocalProfileConflictHandling);
        /// <summary>
        /// LogLevels and LoggingEnabled start with different forms of Log. Only LogLevels has a Set
        /// partner below, SetLogLevels.
        /// </summary>
        public const string LogLevels = nameof(LogLevels);
        public const string LoggingEnabled = nameof(LoggingEnabled);
        public const string LogoffRatherThanTempProfile = nameof(LogoffRatherThanTempProfile);
        public const string LogonExclusionCheck = nameof(LogonExclusionCheck);
        public const string ManagementEnabled = nameof(ManagementEnabled);
        public const string MaxLogSize = nameof(MaxLogSize);
        /// <summary>
        /// MigrateUserStore, MigrateUserStorePath and MigrateWindowsProfilesToUserStore are three
        /// names. Only the last has a Set-prefixed partner in this struct.
        /// </summary>
        public const string MigrateUserStore = nameof(MigrateUserStore);
        public const string MigrateUserStorePath = nameof(MigrateUserStorePath);
        public const string MigrateWindowsProfilesToUserStore = nameof(MigrateWindowsProfilesToUserStore);
        public const string MirrorFoldersList = nameof(MirrorFoldersList);
        public const string OfflineSupport = nameof(OfflineSupport);
        public const string OutlookSearchRoamingEnabled = nameof(OutlookSearchRoamingEnabled);
        public const string PathToLogFile = nameof(PathToLogFile);
        public const string PathToUserStore = nameof(PathToUserStore);
        public const string PathToVhdStore = nameof(PathToVhdStore);
        public const string ProcessAdmins = nameof(ProcessAdmins);
        public const string ProcessCookieFiles = nameof(ProcessCookieFiles);
        public const string ProcessedGroupsList = nameof(ProcessedGroupsList);
        /// <summary>
        /// The four ProfileContainer list names split by exclusion or inclusion and by Dir or File,
        /// and each has a matching Set name below. ProfileContainerList and
        /// ProfileContainerLocalCache are separate names again.
        /// </summary>
        public const string ProfileContainerExclusionListDir = nameof(ProfileContainerExclusionListDir);
        public const string ProfileContainerExclusionListFile = nameof(ProfileContainerExclusionListFile);
        public const string ProfileContainerInclusionListDir = nameof(ProfileContainerInclusionListDir);
        public const string ProfileContainerInclusionListFile = nameof(ProfileContainerInclusionListFile);
        public const string ProfileContainerList = nameof(ProfileContainerList);
        public const string ProfileContainerLocalCache = nameof(ProfileContainerLocalCache);
        public const string ProfileDeleteDelay = nameof(ProfileDeleteDelay);
        /// <summary>
        /// PsMidSessionWriteBack and PsMidSessionWriteBackReg differ only by the Reg suffix, and
        /// PsAlwaysCache and PsAlwaysCacheSize differ only by Size.
        /// </summary>
        public const string PsAlwaysCache = nameof(PsAlwaysCache);
        public const string PsAlwaysCacheSize = nameof(PsAlwaysCacheSize);
        public const string PsEnabled = nameof(PsEnabled);
        public const string PsForFoldersEnabled = nameof(PsForFoldersEnabled);
        public const string PsMidSessionWriteBack = nameof(PsMidSessionWriteBack);
        public const string PsMidSessionWriteBackReg = nameof(PsMidSessionWriteBackReg);
        public const string PsPendingLockTimeout = nameof(PsPendingLockTimeout);
        public const string PsUserGroupsList = nameof(PsUserGroupsList);
        public const string SearchBackupRestoreEnabled = nameof(SearchBackupRestoreEnabled);
        public const string ServiceActive = nameof(ServiceActive);
        /// <summary>
        /// From here the Set-prefixed names mostly pair with value names above, such as
        /// SetPathToUserStore with PathToUserStore. The pairing is by wording only and the texts
        /// can differ past the prefix, as SetExcludedGroups does from ExcludedGroupsList and
        /// SetProcessedGroups from ProcessedGroupsList.
        /// </summary>
        public const string SetCpPath = nameof(SetCpPath);
        public const string SetCpSchemaPath = nameof(SetCpSchemaPath);
        public const string SetCpUserGroupList = nameof(SetCpUserGroupList);
        public const string SetExcludedGroups = nameof(SetExcludedGroups);
        public const string SetExclusionListRegistry = nameof(SetExclusionListRegistry);
        public const string SetInclusionListRegistry = nameof(SetInclusionListRegistry);
        public const string SetLargeFileHandlingList = nameof(SetLargeFileHandlingList);
        public const string SetLoadRetries = nameof(SetLoadRetries);
        public const string SetLocalProfileConflictHandling = nameof(SetLocalProfileConflictHandling);
        public const string SetLogLevels = nameof(SetLogLevels);
        public const string SetMaxLogSize = nameof(SetMaxLogSize);
        public const string SetMigrateWindowsProfilesToUserStore = nameof(SetMigrateWindowsProfilesToUserStore);
        public const string SetMirrorFoldersList = nameof(SetMirrorFoldersList);
        /// <summary>
        /// SetMultipleRemoteStoreReplication has no unprefixed partner here;
        /// AlternativeRemoteStoreList above is a different name.
        /// </summary>
        public const string SetMultipleRemoteStoreReplication = nameof(SetMultipleRemoteStoreReplication);
        public const string SetPathToLogFile = nameof(SetPathToLogFile);
        public const string SetPathToUserStore = nameof(SetPathToUserStore);
        public const string SetPathToVhdStore = nameof(SetPathToVhdStore);
        public const string SetProcessedGroups = nameof(SetProcessedGroups);
        public const string SetProfileContainerExclusionListDir = nameof(SetProfileContainerExclusionListDir);
        public const string SetProfileContainerExclusionListFile = nameof(SetProfileContainerExclusionListFile);
        public const string SetProfileContainerInclusionListDir = nameof(SetProfileContainerInclusionListDir);
        public const string SetProfileContainerInclusionListFile = nameof(SetProfileContainerInclusionListFile);
        public const string SetProfileContainerList = nameof(SetProfileContainerList);
        public const string SetProfileDeleteDelay = nameof(SetProfileDeleteDelay);
        public const string SetPsPendingLockTimeout = nameof(SetPsPendingLockTimeout);
        public const string SetPsUserGroupsList = nameof(SetPsUserGroupsList);
        public const string SetSyncDirList = nameof(SetSyncDirList);
        public const string SetSyncExclusionListDir = nameof(SetSyncExclusionListDir);
        public const string SetSyncExclusionListFiles = nameof(SetSyncExclusionListFiles);
        public const string SetSyncFileList = nameof(SetSyncFileList);
        public const string SetTemplateProfilePath = nameof(SetTemplateProfilePath);
        public const string SetUsndbPath = nameof(SetUsndbPath);
        /// <summary>
        /// StreamingExclusionList goes with EnableStreamingExclusionList above. Each Sync name that
        /// follows pairs with a Set-prefixed partner listed just before it, as SyncDirList does
        /// with SetSyncDirList.
        /// </summary>
        public const string StreamingExclusionList = nameof(StreamingExclusionList);
        public const string SyncDirList = nameof(SyncDirList);
        public const string SyncExclusionListDir = nameof(SyncExclusionListDir);
        public const string SyncExclusionListFiles = nameof(SyncExclusionListFiles);
        public const string SyncFileList = nameof(SyncFileList);
        /// <summary>
        /// Of the four TemplateProfile names, only TemplateProfilePath has a Set partner,
        /// SetTemplateProfilePath; the three Overrides and IsMandatory names stand alone.
        /// </summary>
        public const string TemplateProfileIsMandatory = nameof(TemplateProfileIsMandatory);
        public const string TemplateProfileOverridesLocalProfile = nameof(TemplateProfileOverridesLocalProfile);
        public const string TemplateProfileOverridesRoamingProfile = nameof(TemplateProfileOverridesRoamingProfile);
        public const string TemplateProfilePath = nameof(TemplateProfilePath);
        /// <summary>
        /// UsndbPath pairs with SetUsndbPath above.
        /// </summary>
        public const string UsndbPath = nameof(UsndbPath);
        /// <summary>
        /// The last two names share one prefix and differ only by their Enabled and Path endings.
        /// They close the ordinal sort, so a new name that sorts after them belongs at the end.
        /// </summary>
        public const string XenAppOptimizationEnabled = nameof(XenAppOptimizationEnabled);
        public const string XenAppOptimizationPath = nameof(XenAppOptimizationPath);
    }
}
