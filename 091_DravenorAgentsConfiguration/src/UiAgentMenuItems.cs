using LanguageConst = Dravenor.Agents.Configuration.Internationalization.LanguageConstants;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    ///     Identifies Ui Agent Menus text items.
    /// </summary>
    public enum UiAgentMenuItems
    {
        /// <summary>
        ///     Exit menu item caption.
        /// </summary>
        [Language(LanguageConst.ExitMenuItemstring)]
        ExitMenuItem,

        /// <summary>
        ///     Exit dialog message.
        /// </summary>
        [Language(LanguageConst.Exitdlgstring)]
        Exitdlg,

        /// <summary>
        ///     Exit dialog title.
        /// </summary>
        [Language(LanguageConst.ExitdlgCaptionstring)]
        ExitdlgCaption,

        /// <summary>
        ///     Refresh menu item caption.
        /// </summary>
        [Language(LanguageConst.RefreshMenuItemstring)]
        RefreshMenuItem,

        /// <summary>
        ///     Refresh dialog message.
        /// </summary>
        [Language(LanguageConst.Refreshdlgstring)]
        Refreshdlg,

        /// <summary>
        ///     Refresh dialog title.
        /// </summary>
        [Language(LanguageConst.RefreshdlgCaptionstring)]
        RefreshdlgCaption,

        /// <summary>
        ///     'Applications shortcuts' menu item caption.
        /// </summary>
        [Language(LanguageConst.ApplicationsShortcutsMenuItemstring)]
        ApplicationsShortcutsMenuItem,

        /// <summary>
        ///     'Manage Applications' menu item caption.
        /// </summary>
        [Language(LanguageConst.ManageApplicationsMenuItemstring)]
        ManageApplicationsMenuItem,

        /// <summary>
        ///     'Manage Printers' menu item caption.
        /// </summary>
        [Language(LanguageConst.ManagePrintersMenuItemstring)]
        ManagePrintersMenuItem,

        /// <summary>
        ///     Screen capture menu item caption.
        /// </summary>
        [Language(LanguageConst.ScreenCaptureMenuItemstring)]
        ScreenCaptureMenuItem,

        /// <summary>
        ///     About menu item caption.
        /// </summary>
        [Language(LanguageConst.AboutMenuItemstring)]
        AboutMenuItem,

        /// <summary>
        ///     Help menu item caption.
        /// </summary>
        [Language(LanguageConst.HelpMenuItemstring)]
        HelpMenuItem,

        /// <summary>
        ///     Custom menu item caption.
        /// </summary>
        [Language(LanguageConst.CustomMenuItemstring)]
        CustomMenuItem,

        /// <summary>
        ///     Connection lost balloon title.
        /// </summary>
        [Language(LanguageConst.ConnectionLostTitlestring)]
        ConnectionLostTitle,

        /// <summary>
        ///     Connection restored balloon title.
        /// </summary>
        [Language(LanguageConst.ConnectionRestoredTitlestring)]
        ConnectionRestoredTitle,

        /// <summary>
        ///     Connection Available Balloon Text.
        /// </summary>
        [Language(LanguageConst.ConnectionAvailableBalloonTextstring)]
        ConnectionAvailableBalloonText,

        /// <summary>
        ///     Connection Not Available Balloon Text.
        /// </summary>
        [Language(LanguageConst.ConnectionNotAvailableBalloonTextstring)]
        ConnectionNotAvailableBalloonText,

        /// <summary>
        ///     Refresh Balloon Title.
        /// </summary>
        [Language(LanguageConst.AdministrativeRefreshBalloonTitlestring)]
        AdministrativeRefreshBalloonTitle,

        /// <summary>
        ///     Refresh Balloon Text.
        /// </summary>
        [Language(LanguageConst.AdministrativeRefreshBalloonTitleBalloonTextstring)]
        AdministrativeRefreshBalloonTitleBalloonText,

        /// <summary>
        ///     Confirm Yes.
        /// </summary>
        [Language(LanguageConst.DlgConfirmYesstring)]
        DlgConfirmYes,

        /// <summary>
        ///     Confirm No.
        /// </summary>
        [Language(LanguageConst.DlgConfirmNostring)]
        DlgConfirmNo,

        /// <summary>
        ///     Confirm OK.
        /// </summary>
        [Language(LanguageConst.DlgConfirmOkstring)]
        DlgConfirmOk,

        /// <summary>
        ///     Reset actions menu item caption.
        /// </summary>
        [Language(LanguageConst.ResetActionsMenuItemstring)]
        ResetActions,

        /// <summary>
        ///     'Agent update' menu item caption.
        /// </summary>
        [Language(LanguageConst.AgentUpgradeMenuItemstring)]
        UpgradeMenuItem,
        [Language(LanguageConst.SelfServiceReportAdministratorstring)]
        SelfServiceReportAdministrator
    }
}
