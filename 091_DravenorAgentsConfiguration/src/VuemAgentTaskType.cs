using LanguageConst = Dravenor.Agents.Configuration.Internationalization.LanguageConstants;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Vuem agent task types.
    /// </summary>
    public enum VuemAgentTaskType
    {
        /// <summary>
        /// Init tasks.
        /// </summary>
        [Language(LanguageConst.TasksNamestring)]
        InitTasks,
        /// <summary>
        /// Environmental settings.
        /// </summary>
        [Language(LanguageConst.EnvironmentalSettingsNamestring)]
        EnvironmentalSettings,
        /// <summary>
        /// System utilities settings.
        /// </summary>
        [Language(LanguageConst.SystemUtilitiesSettingsNamestring)]
        SystemUtilitiesSettings,
        /// <summary>
        /// System utilities settings groups.
        /// </summary>
        [Language(LanguageConst.SystemUtilitiesSettingsGroupsNamestring)]
        SystemUtilitiesSettingsGroups,
        /// <summary>
        /// User Profile Facility configuration settings.
        /// </summary>
        [Language(LanguageConst.UpmConfigurationSettingsNamestring)]
        UpmConfigurationSettings,
        /// <summary>
        /// Persona configuration settings.
        /// </summary>
        [Language(LanguageConst.PersonaConfigurationSettingsNamestring)]
        PersonaConfigurationSettings,
        /// <summary>
        /// Usv machine configuration settings.
        /// </summary>
        [Language(LanguageConst.UsvMachineConfigurationSettingsNamestring)]
        UsvMachineConfigurationSettings,
        /// <summary>
        /// Usv user configuration settings.
        /// </summary>
        [Language(LanguageConst.UsvUserConfigurationSettingsNamestring)]
        UsvUserConfigurationSettings,
        /// <summary>
        /// Applications.
        /// </summary>
        [Language(LanguageConst.ApplicationsNamestring)]
        Applications,
        /// <summary>
        /// User self assigned applications.
        /// </summary>
        [Language(LanguageConst.UserSelfAssignedApplicationsNamestring)]
        UserSelfAssignedApplications,
        /// <summary>
        /// Printers.
        /// </summary>
        [Language(LanguageConst.PrintersNamestring)]
        Printers,
        /// <summary>
        /// Network drives.
        /// </summary>
        [Language(LanguageConst.NetworkDrivesNamestring)]
        NetworkDrives,
        /// <summary>
        /// Virtual drives.
        /// </summary>
        [Language(LanguageConst.VirtualDrivesNamestring)]
        VirtualDrives,
        /// <summary>
        /// Registry values.
        /// </summary>
        [Language(LanguageConst.RegistryValuesNamestring)]
        RegistryValues,
        /// <summary>
        /// Environment variables.
        /// </summary>
        [Language(LanguageConst.EnvironmentVariablesNamestring)]
        EnvironmentVariables,
        /// <summary>
        /// Ports.
        /// </summary>
        [Language(LanguageConst.PortsNamestring)]
        Ports,
        /// <summary>
        /// Ini Files operations.
        /// </summary>
        [Language(LanguageConst.IniFilesOperationsNamestring)]
        IniFilesOperations,
        /// <summary>
        /// File System Operations.
        /// </summary>
        [Language(LanguageConst.FileSystemOperationsNamestring)]
        FileSystemOperations,
        /// <summary>
        /// User DSNs.
        /// </summary>
        [Language(LanguageConst.UserDsnsNamestring)]
        UserDsns,
        /// <summary>
        /// File associations.
        /// </summary>
        [Language(LanguageConst.FileAssociationsNamestring)]
        FileAssociations,
        /// <summary>
        /// External tasks.
        /// </summary>
        [Language(LanguageConst.ExternalTasksNamestring)]
        ExternalTasks,
        /// <summary>
        /// Groups
        /// </summary>
        [Language(LanguageConst.GroupsNamestring)]
        Groups,
        /// <summary>
        /// Known Limited Process History
        /// </summary>
        [Language(LanguageConst.KnownLimitedProcessHistoryNamestring)]
        KnownLimitedProcessHistory,
        /// <summary>
        /// AppLocker Configuration
        /// </summary>
        [Language(LanguageConst.AppLockerConfigurationSettingsNamestring)]
        AppLockerConfigurationSettings,
        /// <summary>
        /// Send User Profile (UPM) configuration status.
        /// </summary>
        [Language(LanguageConst.UpmConfigurationStatusNamestring)]
        UpmConfigurationStatus,
        /// <summary>
        /// Send Obrotro optimizer process status.
        /// </summary>
        [Language(LanguageConst.ObrotroOptimizerProcessNamestring)]
        ObrotroOptimizerProcess,
        /// <summary>
        /// Send Obrotro UPP container monitoring process status.
        /// </summary>
        [Language(LanguageConst.ProfileContainerMonitoringStatusNamestring)]
        ProfileContainerMonitoringStatus,
        /// <summary>
        /// AppLocker listing rule
        /// </summary>
        [Language(LanguageConst.AppLockerRulesNameString )]
        AppLockerRules,
        /// <summary>
        /// Execute executable file.
        /// </summary>
        [Language(LanguageConst.ExecutableTask)]
        ExecutableTask,
        // Names the history and task-cache keys use.
        AppLocker,
        AppSenseActions,
        AppSenseDataMigration,
        Application,
        ApplicationActions,
        ApplicationHistory,
        AppsPublishing,
        AppsRemoval,
        CleanUp,
        CustomActionExecutionCommand,
        DirectoryOperation,
        DriveMappings,
        DynamicEnvironmentVariables,
        EnvVariablesTask,
        ExternalTask,
        FileAssociation,
        FileSystemLockdown,
        FolderRedirection,
        FoldersRedirection,
        IniFileActions,
        IniOperation,
        MachineGroups,
        ObrotroOptimizerRun,
        ObrotroProfileManagement,
        ObrotroUpmScheduledTask,
        OutlookSettings,
        PictureCacheSettings,
        PollForSettings,
        PortMapping,
        PrintMappings,
        ProcessIniFileOperation,
        ProcessNetworkDrive,
        ProcessOptimization,
        RegValue,
        RegistryData,
        RegistryRules,
        RunOnceActions,
        ServicesManagement,
        ShortcutAction,
        StartMenu,
        UIAccess,
        UIActions,
        UPMConfigurationCheck,
        UserGroupResultantSids,
        UserGroups,
        UsvListPoliciesByUser,
        UsvSettings,
        UsvSettingsProcessing,
        VDIAssignment,
        VMWarePolicies,
        VirtualDesktopsAssignment,
        VirtualDrive,
        VmwareSettings,
        VuemExtTasks,
        VuemFileAssocs,
        VuemFileSystemOps,
        VuemUPMConfigurationTask,
        VuemUserDsn,
        VuemUserDsns,
        drives,
        envVars_append,
        envVars_assign,
        envVars_create,
        envVars_prepend,
        envVars_substract,
        file_assoc,
        file_copy,
        folder_create,
        folder_empty,
        iniFileOperations_copy,
        iniFileOperations_update,
        library_include,
        printers_set_default,
        reg_copy,
        reg_import,
        reg_update,
        rmapp,
        rmfiles
    }
}
