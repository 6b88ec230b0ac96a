using System.Collections.Generic;

using LanguageConst = Dravenor.Agents.Configuration.Internationalization.LanguageConstants;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Identifies Manage Printers Ui text items.
    /// </summary>
    public enum UiAgentManagePrintersItems
    {
        /// <summary>
        /// Manage Printers dialog title.
        /// </summary>
        [Language(LanguageConst.ManagePrintersFormlblstring)]
        ManagePrinterFormlbl,

        /// <summary>
        /// Refresh Button caption.
        /// </summary>
        [Language(LanguageConst.RefreshMenuItemstring)]
        RefreshButton,

        /// <summary>
        /// Open Printer Button caption.
        /// </summary>
        [Language(LanguageConst.OpenPrinterButtonstring)]
        OpenPrinterButton,

        /// <summary>
        /// Set as Default Button caption.
        /// </summary>
        [Language(LanguageConst.SetAsDefaultButtonstring)]
        SetasDefaultButton,

        /// <summary>
        /// Printing Defaults Button caption.
        /// </summary>
        [Language(LanguageConst.PrintingDefaultsButtonstring)]
        PrintingPreferencesButton,

        /// <summary>
        /// Clear Button caption.
        /// </summary>
        [Language(LanguageConst.ClearButtonstring)]
        ClearButton,

        /// <summary>
        /// Close Button caption.
        /// </summary>
        [Language(LanguageConst.CloseButtonstring)]
        CloseButton,

        /// <summary>
        /// Available Printers Groupbox title.
        /// </summary>
        [Language(LanguageConst.AvailablePrintersMenuItemstring)]
        GroupBox1Lbl,

        /// <summary>
        /// Assigned to user Group box title.
        /// </summary>
        [Language(LanguageConst.AssignedToUserMenuItemstring)]
        GroupBox2Lbl,

        /// <summary>
        /// Default printer selection Group box title.
        /// </summary>
        [Language(LanguageConst.DefaultPrinterSelectionMenuItemstring)]
        GroupBox3Lbl,

        /// <summary>
        /// No Printers found label.
        /// </summary>
        [Language(LanguageConst.NonePrinterSetMsgstring)]
        NoSetPrinter,

        /// <summary>
        /// Printers refreshed.
        /// </summary>
        [Language(LanguageConst.ManagePrintersRefreshFinisheddlgstring)]
        RefreshFinisheddlg,

        /// <summary>
        /// Printer defined as default printer
        /// </summary>
        [Language(LanguageConst.DftPrnSetdlgstring)]
        DftPrnSetDlg,

        /// <summary>
        /// No printer defined as default printer
        /// </summary>
        [Language(LanguageConst.DftPrnNotSetdlgstring)]
        DftPrnNotSetDlg,
        #region List View 1

        /// <summary>
        /// Printer icon/name label on list.
        /// </summary>
       [Language(LanguageConst.PrinterIconNamelblstring)]
        LstView1NameItem,  

        /// <summary>
        /// Physical or network location label in list.
        /// </summary>
        [Language(LanguageConst.PhysicalNetworkLocationlblstring)]
        LstView1LocationItem,

        /// <summary>
        /// Status label on list.
        /// </summary>
        [Language(LanguageConst.Statuslblstring)]
        LstView1StateItem,    

        /// <summary>
        /// General Comment about printer.
        /// </summary>
        [Language(LanguageConst.ModelMenuItemstring)]
        LstView1CommentItem,
        #endregion

        /// <summary>
        /// Please wait....
        /// </summary>
        [Language(LanguageConst.PleaseWaitdlgstring)]
        PleaseWaitdlg,
        [Language(LanguageConst.strPrinterActionsGroupCaptionstring)]
        strPrinterActionsGroupCaption
   }
}
