using System;


using LanguageConst = Dravenor.Agents.Configuration.Internationalization.LanguageConstants;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    ///     Vuem Agent types.
    /// </summary>
    public enum VuemAgentType
    {
        /// <summary>
        ///     Identifies Ui Agent instance (VUEM::GUI).
        /// </summary>
        [Language(LanguageConst.VuemGuistring)]
        Ui,

        /// <summary>
        ///     Identifies CmdLine Agent instance.
        /// </summary>
        [Language(LanguageConst.VuemCmdlinestring)]
        Cmd,

        /// <summary>
        ///     Unknown.
        /// </summary>
        [Language(LanguageConst.VuemUnknownstring)]
        Unknown
    }

    /// <summary>
    ///     Identifies Agent process management text items.
    /// </summary>
    public enum AgentProcMgmtItems
    {
        /// <summary>
        ///     Error dialog title.
        /// </summary>
        ErrordlgCaption,

        /// <summary>
        ///     Error message.
        /// </summary>
        ErrorMessage,

        /// <summary>
        ///     OK button caption.
        /// </summary>
        DlgConfirmOk
    }

    /// <summary>
    ///     Process types.
    /// </summary>
    public enum AgentProcess
    {
        /// <summary>
        ///     Executing "Please wait..." button.
        /// </summary>
        WaitDlg,

        /// <summary>
        ///     Agent Process : config retrieval.
        /// </summary>
        ConfigRetrieval,

        /// <summary>
        ///     Agent Process : Initial connection.
        /// </summary>
        InitialConnection,

        /// <summary>
        ///     Agent Process : User informations processing.
        /// </summary>
        UserInformationsProcessing,

        /// <summary>
        ///     Agent Process : Filters rules processing.
        /// </summary>
        FiltersRulesProcessing,

        /// <summary>
        ///     Agent Process : Filters conditions processing.
        /// </summary>
        FiltersConditionsProcessing,

        /// <summary>
        ///     Agent Process : Initial cleanup processing.
        /// </summary>
        InitialCleanupProcessing,

        /// <summary>
        ///     Agent Process : Folders redirection configuration.
        /// </summary>
        FoldersRedirectionConfiguration,

        /// <summary>
        ///     Agent Process : Environmental settings processing.
        /// </summary>
        EnvironmentalSettingsProcessing,

        /// <summary>
        ///     Agent Process : System utilities settings processing.
        /// </summary>
        SystemUtilitiesSettingsProcessing,

        /// <summary>
        ///     Agent Process : Applications processing.
        /// </summary>
        ApplicationsProcessing,

        /// <summary>
        ///     Agent Process : Printers processing.
        /// </summary>
        PrintersProcessing,

        /// <summary>
        ///     Agent Process : Network drives processing.
        /// </summary>
        NetworkDrivesProcessing,

        /// <summary>
        ///     Agent Process : Virtual Drives processing.
        /// </summary>
        VirtualDrivesProcessing,

        /// <summary>
        ///     Agent Process : Registry values processing.
        /// </summary>
        RegistryValuesProcessing,

        /// <summary>
        ///     Agent Process : Environment variables processing.
        /// </summary>
        EnvironmentVariablesProcessing,

        /// <summary>
        ///     Agent Process : Ports processing.
        /// </summary>
        PortsProcessing,

        /// <summary>
        ///     Agent Process : Inifiles operations processing.
        /// </summary>
        IniFilesOpsProcessing,

        /// <summary>
        ///     Agent Process : File system operations processing.
        /// </summary>
        FileSystemOpsProcessing,

        /// <summary>
        ///     Agent Process : User DSNs processing.
        /// </summary>
        UserDsnsProcessing,

        /// <summary>
        ///     Agent Process : File associations processing.
        /// </summary>
        FileAssociationsProcessing,

        /// <summary>
        ///     Agent Process : External tasks processing.
        /// </summary>
        ExternalTasksProcessing,

        /// <summary>
        ///     Agent Process : Desktop refresh processing.
        /// </summary>
        RefreshDesktopProcessing,

        /// <summary>
        ///     Agent Process : Environment settings refresh processing.
        /// </summary>
        RefreshEnvironmentSettingsProcessing,

        /// <summary>
        ///     Agent Process : Appearance refresh processing.
        /// </summary>
        RefreshAppearanceProcessing,

        /// <summary>
        ///     Agent Process : System settings refresh processing.
        /// </summary>
        RefreshSystemSettingsProcessing,

        /// <summary>
        ///     Agent Process : Final success.
        /// </summary>
        FinalSuccess,

        /// <summary>
        ///     Agent Process : Error occurred.
        /// </summary>
        ErrorOccured,

        /// <summary>
        ///     Agent Process : Only one instance allowed.
        /// </summary>
        OnlyOneAgentInstanceAllowed,

        /// <summary>
        ///     Agent Process : Processing Already executing.
        /// </summary>
        ProcessingAlreadyExecuting,

        /// <summary>
        ///     Processing process allowed in progress.
        /// </summary>
        ProcessingDlg,

        /// <summary>
        ///     Agent Process : AppLocker processing.
        /// </summary>
        AppLockerSettingsProcessing,

        /// <summary>
        /// Agent Process : Agent Up to date
        /// </summary>
        AgentUpToDateContent,

        /// <summary>
        /// Agent Process : Agent upgrade in progress
        /// </summary>
        AgentUpgradeInProgressContent,

        /// <summary>
        /// Agent Process : Agent Upgrade suceeded.
        /// </summary>
        AgentUpgradeDoneContent,

        /// <summary>
        /// Agent Process : Restart machine to complete upgrade
        /// </summary>
        AgentUpgradeRestartContent
    }

    /// <summary>
    ///     Environment variable types.
    /// </summary>
    public enum EnvVarType
    {
        /// <summary>
        ///     User profile environment variable.
        /// </summary>
        User,

        /// <summary>
        ///     Machine environment variable.
        /// </summary>
        Machine,

        /// <summary>
        ///     Process environment variable.
        /// </summary>
        Process
    }
}
