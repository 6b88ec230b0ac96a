using System.Collections.Generic;

using LanguageConst = Dravenor.Agents.Configuration.Internationalization.LanguageConstants;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Identifies Manage Applications Ui text items.
    /// </summary>
    public enum UiAgentManageApplicationsItems
    {
        /// <summary>
        /// Manage Applications dialog title.
        /// </summary>
        [Language(LanguageConst.ManageApplicationsFormlblstring)]
        ManageApplicationFormlbl,

        /// <summary>
        /// Refresh Button caption.
        /// </summary>
        [Language(LanguageConst.RefreshMenuItemstring)]
        RefreshButton,

        /// <summary>
        /// Create shortcuts Button caption.
        /// </summary>
        [Language(LanguageConst.CreateShortcutsMenuItemstring)]
        CreateShortcutsButton,

        /// <summary>
        /// Close Button caption.
        /// </summary>
        [Language(LanguageConst.ExitMenuItemstring)]
        CloseButton,

        /// <summary>
        /// Execute Menu Item.
        /// </summary>
        [Language(LanguageConst.ExecuteMenuItemstring)]
        ExecuteMenuItem,

        /// <summary>
        /// Desktop Group box title.
        /// </summary>
        [Language(LanguageConst.DesktopMenuItemstring)]
        GroupBox1Lbl,

        /// <summary>
        /// Start Menu Group box title.
        /// </summary>
        [Language(LanguageConst.StartMenuMenuItemstring)]
        GroupBox2Lbl,

        /// <summary>
        /// Quicklaunch Group box title.
        /// </summary>
        [Language(LanguageConst.QuickLaunchMenuItemstring)]
        GroupBox3Lbl,

        /// <summary>
        /// Desktop checkbox caption.
        /// </summary>
        [Language(LanguageConst.DesktopSubMenuItemstring)]
        DesktopCheckEdit,

        /// <summary>
        /// Start Menu checkbox caption.
        /// </summary>
        [Language(LanguageConst.StartMenuSubMenuItemstring)]
        StartMenuCheckEdit,

        /// <summary>
        /// Quicklaunch checkbox caption.
        /// </summary>
        [Language(LanguageConst.QuickLaunchSubMenuItemstring)]
        QuickLaunchCheckEdit,

        /// <summary>
        ///  Pinned To Taskbar checkbox caption.
        /// </summary>
        [Language(LanguageConst.PinnedToTaskbarMenuItemstring)]
        PinnedToTaskBarCheckEdit,

        /// <summary>
       /// Pinned To Start Menu checkbox caption.
       /// </summary>
        [Language(LanguageConst.PinnedToStartMenuItemstring)]
        PinnedToStartMenuCheckEdit,

        /// <summary>
        /// Applications refreshed.
        /// </summary>
        [Language(LanguageConst.AppsRefreshFinisheddlgstring)]
        RefreshFinisheddlg,

        /// <summary>
        /// Shortcuts created.
        /// </summary>
        [Language(LanguageConst.ShortcutsCreationFinisheddlgstring)]
        CreationFinisheddlg,

        /// <summary>
        /// Applications creation error.
        /// </summary>
        [Language(LanguageConst.ShortcutsCreationErrordlgstring)]
        CreationErrordlg,
        #region List View 1

       /// <summary>
        /// Application icon/name label on listview.
       /// </summary>
       [Language(LanguageConst.ApplicationIconNamelblstring)]
        LstView1NameItem,  
 
        /// <summary>
        /// Applcation description.
        /// </summary>
        [Language(LanguageConst.ApplicationDescriptionlblstring)]
        LstView1DescriptionItem,   
      
        #endregion

        /// <summary>
        /// Please wait....
        /// </summary>
        [Language(LanguageConst.PleaseWaitdlgstring)]
        PleaseWaitdlg,
        [Language(LanguageConst.strColumnStatestring)]
        strColumnState,
        [Language(LanguageConst.strApplicationsGroupControlstring)]
        strApplicationsGroupControl,
        [Language(LanguageConst.strActionsGroupControlstring)]
        strActionsGroupControl,
        [Language(LanguageConst.strMainGroupControlstring)]
        strMainGroupControl
    }
}
