using System.Collections.Generic;

using LanguageConst = Dravenor.Agents.Configuration.Internationalization.LanguageConstants;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Identifies Ui Agent Reset Actions text items.
    /// </summary>
    public enum UiAgentResetActionsItems
    {
        /// <summary>
        /// Reset Actions dialog title.
        /// </summary>
        [Language(LanguageConst.ResetActionsFormTitlestring)]
        ResetActionsFormTitle,

        /// <summary>
        /// Action List Group box.
        /// </summary>
        [Language(LanguageConst.ActionListGroupstring)]
        ActionListGroup,

        /// <summary>
        /// Applications CheckBox.
        /// </summary>
        [Language(LanguageConst.ApplicationsOptionstring)]
        ApplicationsOption,

        /// <summary>
        /// Printers CheckBox.
        /// </summary>
        [Language(LanguageConst.PrintersOptionstring)]
        PrintersOption,

        /// <summary>
        /// Ports CheckBox.
        /// </summary>
        [Language(LanguageConst.PortsOptionstring)]
        PortsOption,

        /// <summary>
        ///  INI Files CheckBox.
        /// </summary>
        [Language(LanguageConst.IniFilesOptionstring)]
        IniFilesOption,

        /// <summary>
        /// Network Drives CheckBox.
        /// </summary>
        [Language(LanguageConst.NetworkDrivesOptionstring)]
        NetworkDrivesOption,

        /// <summary>
        /// External Tasks CheckBox.
        /// </summary>
        [Language(LanguageConst.ExternalTasksRadioButtonstring)]
        ExternalTasksOption,

        /// <summary>
        /// Virtual Drives CheckBox.
        /// </summary>
        [Language(LanguageConst.VirtualDrivesRadioButtonstring)]
        VirtualDrivesOption,

        /// <summary>
        /// FileSystem Operations CheckBox.
        /// </summary>
        [Language(LanguageConst.FileSystemOperationstring)]
        FileSystemOperationOption,

        /// <summary>
        /// Registry Values CheckBox.
        /// </summary>
        [Language(LanguageConst.RegistryValueRadioButtonstring)]
        RegistryValueOption,

        /// <summary>
        /// User DSNs CheckBox.
        /// </summary>
        [Language(LanguageConst.UserDSNsRadioButtonstring)]
        UserDsnsOption,

        /// <summary>
        /// Environment Variables CheckBox.
        /// </summary>
        [Language(LanguageConst.EnvironmentVariablesMenuItemstring)]
        EnvironmentVariablesOption,

        /// <summary>
        ///  File Associations CheckBox.
        /// </summary>
        [Language(LanguageConst.FileAssociationsstring)]
        FileAssocOption,

        /// <summary>
        /// Action Groups CheckBox.
        /// </summary>
        [Language(LanguageConst.ActionGroupsOptionstring)]
        ActionGroupsOption,

        /// <summary>
        /// Initial Tasks CheckBox.
        /// </summary>
        [Language(LanguageConst.InitialTasksMenuItemstring)]
        InitialTasksOption,

        /// <summary>
        /// System Utility Settings CheckBox.
        /// </summary>
        [Language(LanguageConst.SystemUtilitySettingsMenuItemstring)]
        SystemUtilitySettingsOption,

        /// <summary>
        ///  System Utility Setting Groups CheckBox.
        /// </summary>
        [Language(LanguageConst.SystemUtilitySettingsGroupsMenuItemstring)]
        SystemUtilitySettingGroupsOption,

        /// <summary>
        /// Environment Settings CheckBox.
        /// </summary>
        [Language(LanguageConst.EnvironmentSettingsMenuItemstring)]
        EnvironmentSettingsOption,

        /// <summary>
        /// User Self-Assigned Apps CheckBox.
        /// </summary>
        [Language(LanguageConst.UserSelfAssignedAppsOptionstring)]
        UserSelfAssignedAppsOption,

        /// <summary>
        /// User USV Config CheckBox.
        /// </summary>
        [Language(LanguageConst.UserUSVConfigOptionstring)]
        UserUSVConfigOption,

        /// <summary>
        /// User Printers Management CheckBox.
        /// </summary>
        [Language(LanguageConst.UserPrintersManagementOptionstring)]
        UserPrintersManagementOption,

        /// <summary>
        /// Select All Link Button.
        /// </summary>
        [Language(LanguageConst.SelectAllBtnstring)]
        SelectAllBtn,

        /// <summary>
        /// Deselect All Link Button.
        /// </summary>
        [Language(LanguageConst.DeselectAllBtnstring)]
        DeselectAllBtn,

        /// <summary>
        /// Reset Button.
        /// </summary>
        [Language(LanguageConst.ResetBtnstring)]
        ResetBtn,

        /// <summary>
        /// Close Button.
        /// </summary>
        [Language(LanguageConst.CloseBtnstring)]
        CloseBtn,

        /// <summary>
        ///  Reset actions succeed message.
        /// </summary>
        [Language(LanguageConst.ResetSucceedPopupMessagestring)]
        ResetSucceedPopupMessage,

        /// <summary>
        ///  Reset actions succeed caption.
        /// </summary>
        [Language(LanguageConst.ResetSucceedPopupgCaptionstring)]
        ResetSucceedPopupgCaption,

        /// <summary>
        ///  Reset actions failed message.
        /// </summary>
        [Language(LanguageConst.ResetFailPopupMessagestring)]
        ResetFailPopupMessage,

        /// <summary>
        /// Reset actions failed caption.
        /// </summary>
        [Language(LanguageConst.ResetFailPopupCaptionstring)]
        ResetFailPopupCaption,
        [Language(LanguageConst.LabelResourcesstring)]
        LabelResources,
        [Language(LanguageConst.LabelResourceFoldersstring)]
        LabelResourceFolders,
        [Language(LanguageConst.LabelVirtualizationPathstring)]
        LabelVirtualizationPath,
        [Language(LanguageConst.LabelResourcesODBCstring)]
        LabelResourcesODBC,
        [Language(LanguageConst.LabelVmwareShadowCopystring)]
        LabelVmwareShadowCopy,
        [Language(LanguageConst.LabelLogFolderstring)]
        LabelLogFolder,
        [Language(LanguageConst.LabelSettingsFolderstring)]
        LabelSettingsFolder,
        [Language(LanguageConst.LabelBrowserPasswordstring)]
        LabelBrowserPassword,
        [Language(LanguageConst.LabelInternetExplorerAddInsstring)]
        LabelInternetExplorerAddIns,
        [Language(LanguageConst.LabelExternalTasksstring)]
        LabelExternalTasks,
        [Language(LanguageConst.LabelFirefoxAddInsstring)]
        LabelFirefoxAddIns,
        [Language(LanguageConst.LabelChromeAddInsstring)]
        LabelChromeAddIns,
        [Language(LanguageConst.LabelSilverlightAddInsstring)]
        LabelSilverlightAddIns,
        [Language(LanguageConst.LabelEdgeAddInsstring)]
        LabelEdgeAddIns,
        [Language(LanguageConst.LabelInternetExplorerPluginsstring)]
        LabelInternetExplorerPlugins,
        [Language(LanguageConst.LabelServerSettingsstring)]
        LabelServerSettings,
        [Language(LanguageConst.LabelCurrentProfilestring)]
        LabelCurrentProfile,
        [Language(LanguageConst.LabelProfileCachestring)]
        LabelProfileCache,
        [Language(LanguageConst.LabelResourceRefreshActivationPeriodstring)]
        LabelResourceRefreshActivationPeriod,
        [Language(LanguageConst.LabelYammerCredentialsstring)]
        LabelYammerCredentials
    }
}
