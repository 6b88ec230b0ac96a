/*
 * Serves localized user-interface strings for the agent from XML translation files found on disk.
 * The constructor scans the translation folder once and fills a culture-to-path map. On the first
 * string request, LoadTranslationFileIfNotLoaded picks a file for the user's UI culture: an exact
 * key first, then a two-letter match, then en-US. It parses that file into VuemTranslationFile and
 * records the chosen culture. Each typed getter maps an enum value to a fixed XML element name and
 * returns the inner text of the first element with that name. Lookup failures are logged and give
 * an empty string, except where a load runs outside a try block.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Agents.Configuration
{
    #region LocalizationHelper class

    /// <summary>
    /// Holds one parsed translation document per instance. Once loaded, the document is kept for
    /// the life of the object, so a culture change after the first lookup is not picked up. The
    /// only way to read another file is to call LoadTranslationFileOrDefaultEnglish directly.
    /// </summary>
    public class LocalizationHelper
    {
        #region Class fields

        /// <summary>
        /// Parsed translation document read by every getter. It stays null until the first load,
        /// and LoadTranslationFileIfNotLoaded treats any non-null value as already loaded. Because
        /// the field is public, it can be replaced from outside, and the getters then read whatever
        /// document it holds.
        /// </summary>
        public XmlDocument VuemTranslationFile;

        /// <summary>
        /// Culture key picked for the loaded file. This is the key actually found in the map, not
        /// necessarily the user's culture: a user on "fr-CA" with only "fr-FR" available gets
        /// "fr-FR" here. It stays null until a file has been chosen.
        /// </summary>
        private string _CurrentLanguage;
        /// <summary>
        /// Full path of the file chosen by LoadTranslationFileIfNotLoaded, returned to its callers
        /// on later calls. It is separate from the public document field of nearly the same name.
        /// LoadTranslationFileOrDefaultEnglish does not update it when called directly.
        /// </summary>
        private string _VuemTranslationFile;

        /// <summary>
        /// Supplies the components path and the translation folder name that are joined to find the
        /// files. It is read in the constructor's scan and, when that scan fails, read again to
        /// build the en-US default path.
        /// </summary>
        private readonly IAgentSettings _AgentSettings;
        /// <summary>
        /// Receives an exception entry for each scan or lookup failure and an event entry for each
        /// language decision. A blank UI string can therefore be traced back through the log.
        /// </summary>
        private readonly ILogger _Logger;
        /// <summary>
        /// Maps a dictionary key to the full file path. The key is the culture part of the file
        /// name, e.g. "...\UserActionMsg_fr-FR.xml" gives the key "fr-FR".
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _TranslationsFilesAvailable = new ConcurrentDictionary<string, string>();
        #endregion Class fields

        #region Constructor

        /// <summary>
        /// Builds the culture map at once, so the folder is scanned a single time per instance and
        /// files added afterwards are not seen. If reading the settings throws on every read, the
        /// catch block reads them again to build the default path, so that exception leaves the
        /// constructor.
        /// </summary>
        public LocalizationHelper(ILogger logger, IAgentSettings agentSettings)
        {
            // Both fields must be set before the scan below, because the scan reads the settings
            // and logs through the logger in its catch block.
            _Logger = logger;
            _AgentSettings = agentSettings;
            _PopulateTranslationsFilesAvailable();
        }

        #endregion Constructor

        #region Class properties

        /// <summary>
        /// Returns the live dictionary itself rather than a copy. The TryAdd calls made through it
        /// in the populate methods therefore change the shared map.
        /// </summary>
        private ConcurrentDictionary<string, string> _GetAvailableTranslations()
        {
            return _TranslationsFilesAvailable;
        }

        #endregion Class properties

        #region Utility methods

        /// <summary>
        /// Fills the culture map by searching the translation folder recursively. Keys use the
        /// default string comparer, so "fr-FR" and "fr-fr" are different keys. Any exception, such
        /// as a missing folder, is logged and replaced by a single en-US entry. A folder that
        /// exists but holds no matching file raises nothing and leaves the map empty.
        /// </summary>
        private void _PopulateTranslationsFilesAvailable()
        {
            try
            {
                // Joined with a literal backslash. With ComponentsPath "C:\Agent" and folder
                // "Lang", the search root is "C:\Agent\Lang". A ComponentsPath that already ends
                // in a backslash gives a doubled separator in the string.
                var translationFilesPath = _AgentSettings.RuntimeValues.ComponentsPath + "\\" + _AgentSettings.AgentValues.TranslationFilesFolder;
                // Only files matching this pattern count as translations. The culture part of
                // each file name becomes the dictionary key.
                const string searchPatern = "UserActionMsg_*.xml";
                // AllDirectories makes the search recursive. ToList reads the whole listing first,
                // so an error while enumerating happens before any entry is added. When two
                // subfolders hold a file for the same culture, TryAdd keeps the path the
                // enumeration returned first and ignores the other without logging.
                foreach (var path in Directory.EnumerateFiles(translationFilesPath, searchPatern, SearchOption.AllDirectories).ToList())
                {
                    // Removes every occurrence of the prefix from the bare file name, not only the
                    // leading one. For example, "UserActionMsg_de-DE" becomes "de-DE".
                    var culture = Path.GetFileNameWithoutExtension(path)?.Replace("UserActionMsg_", string.Empty);
                    // GetFileNameWithoutExtension returns null only for a null path, and the
                    // enumeration yields no null entries, so every found file reaches TryAdd.
                    if (culture != null)
                        _GetAvailableTranslations().TryAdd(culture, path);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not its stack trace.
                _Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                // Gives the last-resort lookup in _GetFileToLoadByUserLanguageOrEnglish an en-US
                // key even after a failed scan.
                _PopulateTranslationsFilesAvailableDefaultValues();
            }
        }

        /// <summary>
        /// Adds an en-US path built from the same settings, without checking that the file exists.
        /// If it does not exist, the failure surfaces later, when XmlDocument.Load is called on
        /// that path.
        /// </summary>
        private void _PopulateTranslationsFilesAvailableDefaultValues()
        {
            // If an en-US entry is already present, its path is kept and no default path is built.
            if (_GetAvailableTranslations().ContainsKey("en-US")) return;
            // The default path sits directly in the translation folder, for example
            // "...\Lang\UserActionMsg_en-US.xml", whereas scanned files may come from subfolders.
            var enUsPath = _AgentSettings.RuntimeValues.ComponentsPath + "\\" + _AgentSettings.AgentValues.TranslationFilesFolder + "\\UserActionMsg_en-US.xml";
            _GetAvailableTranslations().TryAdd("en-US", enUsPath);
        }

        /// <summary>
        /// Returns the splash-screen text for one processing stage. An element missing from the
        /// file makes Item(0) null, and the InnerText access then throws. That exception is logged
        /// and the empty string is returned. Enum values with no case here also return the empty
        /// string.
        /// </summary>
        public string GetstrAgentProcessState(AgentProcess agentProc)
        {
            // Stays empty unless a case matches and its element exists in the document.
            var stringReturn = string.Empty;
            // This call runs before the try block, unlike in the other getters. A missing or
            // malformed translation file therefore throws to the caller of this method instead of
            // being logged.
            LoadTranslationFileIfNotLoaded();
            try
            {
                switch (agentProc)
                {
                    case AgentProcess.WaitDlg: //Message displayed by the Agent refreshing splash screen
                        // GetElementsByTagName searches the whole document at any depth and
                        // matches names case-sensitively. Only the first match is read, so if
                        // another element earlier in the file has the same name, its text wins.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("WaitDlg").Item(0).InnerText;
                        break;
                    case AgentProcess.ConfigRetrieval: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ConfigRetrieval").Item(0).InnerText;
                        break;
                    case AgentProcess.InitialConnection: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("InitialConnection").Item(0).InnerText;
                        break;
                    case AgentProcess.FiltersRulesProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("FiltersRulesProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.FiltersConditionsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("FiltersConditionsProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.UserInformationsProcessing: //Message displayed by the Agent refreshing splash screen
                        // The element name differs from the enum name here ("UserInfoProcessing").
                        // The XML files must use the element names exactly as written in these
                        // cases, not the enum names.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("UserInfoProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.InitialCleanupProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("InitialCleanupProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.EnvironmentalSettingsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("EnvironmentalSettingsProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.SystemUtilitiesSettingsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("SystemUtilitiesSettingsProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.FoldersRedirectionConfiguration: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("FoldersRedirectionConfiguration").Item(0).InnerText;
                        break;
                    case AgentProcess.ApplicationsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ApplicationsProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.PrintersProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("PrintersProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.NetworkDrivesProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("NetworkDrivesProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.VirtualDrivesProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("VirtualDrivesProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.RegistryValuesProcessing: //Message displayed by the Agent refreshing splash screen
                        // An abbreviated element name: RegistryValuesProcessing reads
                        // "RegValueProcessing", and the next case reads "EnvVariableProcessing".
                        stringReturn = VuemTranslationFile.GetElementsByTagName("RegValueProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.EnvironmentVariablesProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("EnvVariableProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.PortsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("PortsProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.IniFilesOpsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("IniFilesOpsProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.FileSystemOpsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("FileSystemOpsProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.UserDsnsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("UserDsnsProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.FileAssociationsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("FileAssociationsProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.ExternalTasksProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ExternalTasksProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.RefreshAppearanceProcessing: //Message displayed by the Agent refreshing splash screen
                        // The element name is matched letter for letter, so the files must spell
                        // it "RefreshAppearenceProcessing" as here. A file using any other
                        // spelling gives an empty string for this stage.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("RefreshAppearenceProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.RefreshDesktopProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("RefreshDesktopProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.RefreshEnvironmentSettingsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("RefreshEnvironmentProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.RefreshSystemSettingsProcessing: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("RefreshSystemProcessing").Item(0).InnerText;
                        break;
                    case AgentProcess.FinalSuccess: //Message displayed by the Agent refreshing splash screen
                        // The final-success, error and single-instance messages carry a "Msg"
                        // suffix in their element names, unlike the stage messages above.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("FinalSuccessMsg").Item(0).InnerText;
                        break;
                    case AgentProcess.ErrorOccured: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ErrorOccuredMsg").Item(0).InnerText;
                        break;
                    case AgentProcess.OnlyOneAgentInstanceAllowed: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("OnlyOneAgentInstanceAllowedMsg").Item(0).InnerText;
                        break;
                    case AgentProcess.ProcessingAlreadyExecuting: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ProcessingAlreadyExecuting").Item(0).InnerText;
                        break;
                    case AgentProcess.ProcessingDlg: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ProcessingDlg").Item(0).InnerText;
                        break;
                    case AgentProcess.AgentUpToDateContent: //Message displayed by the Agent refreshing splash screen
                        // AgentUpToDateContent reads the longer element name
                        // "AgentVersionUpToDateContent". The three upgrade cases that follow use
                        // their enum names unchanged.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentVersionUpToDateContent").Item(0).InnerText;
                        break;
                    case AgentProcess.AgentUpgradeInProgressContent: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentUpgradeInProgressContent").Item(0).InnerText;
                        break;
                    case AgentProcess.AgentUpgradeDoneContent: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentUpgradeDoneContent").Item(0).InnerText;
                        break;
                    case AgentProcess.AgentUpgradeRestartContent: //Message displayed by the Agent refreshing splash screen
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentUpgradeRestartContent").Item(0).InnerText;
                        break;
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The empty default is then returned, so the
                // caller gets an empty string rather than an exception.
                _Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            return stringReturn;
        }

        /// <summary>
        /// Only reads the field and does not trigger a load, so calling it before any getter or
        /// load method has run returns null.
        /// </summary>
        public string GetCurrentLanguage()
        {
            return _CurrentLanguage;
        }

        /// <summary>
        /// Menu, dialog and balloon texts for the agent UI. Here the load sits inside the try, so a
        /// missing or unreadable file is logged and the call returns the empty string. Enum values
        /// with no case return the empty string too.
        /// </summary>
        public string GetstrUiAgentMenuItem(UiAgentMenuItems agentMnuItem)
        {
            var stringReturn = string.Empty;
            try
            {
                // Any exception from choosing or parsing the file is caught by the handler below,
                // not passed to the caller.
                LoadTranslationFileIfNotLoaded();
                switch (agentMnuItem)
                {
                    case UiAgentMenuItems.SelfServiceReportAdministrator:
                        // Most menu elements share the "Agent" prefix, so the enum name alone does
                        // not give the element name.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentSelfServiceReportAdministrator").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ExitMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMnuExit").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.Exitdlg:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentExitdlg").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ExitdlgCaption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentExitdlgCap").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.RefreshMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMnuRefresh").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.Refreshdlg:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentRefreshdlg").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.RefreshdlgCaption:
                        // This caption alone uses the "UIAgent" prefix, not "Agent".
                        stringReturn = VuemTranslationFile.GetElementsByTagName("UIAgentRefreshdlgCap").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ApplicationsShortcutsMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMnuApps").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ManageApplicationsMenuItem:
                        // The two manage entries read the tile elements "ManageApplicationTile"
                        // and "ManagePrintersTile", not "AgentMnu" names.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationTile").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ManagePrintersMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrintersTile").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ScreenCaptureMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMnuScreenCapture").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.AboutMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMnuAbout").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.HelpMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMnuHelp").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.CustomMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMnuCustomItems").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ResetActions:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMnuResetActions").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ConnectionLostTitle:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentConnectionLostTitle").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ConnectionRestoredTitle:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentConnectionRestoredTitle").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ConnectionAvailableBalloonText:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentConnectionAvailableBalloonText").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.ConnectionNotAvailableBalloonText:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentConnectionNotAvailableBalloonText").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.DlgConfirmYes:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentDlgConfirmYes").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.DlgConfirmNo:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentDlgConfirmNo").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.DlgConfirmOk:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentDlgConfirmOk").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.AdministrativeRefreshBalloonTitle:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentAdministrativeRefreshBalloonTitle").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.AdministrativeRefreshBalloonTitleBalloonText:
                        // The enum value ends in "TitleBalloonText", but the element read is
                        // "AgentAdministrativeRefreshBalloonText".
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentAdministrativeRefreshBalloonText").Item(0).InnerText;
                        break;
                    case UiAgentMenuItems.UpgradeMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMnuUpgrade").Item(0).InnerText;
                        break;
                }
            }
            catch (Exception e)
            {
                _Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            return stringReturn;
        }

        /// <summary>
        /// Labels and messages for the printer management window, read from elements that all start
        /// with "ManagePrinter". It behaves like the other typed getters: an unknown enum value, a
        /// missing element or a failed load each give the empty string.
        /// </summary>
        public string GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems agentManagePrnItem)
        {
            var stringReturn = string.Empty;
            try
            {
                LoadTranslationFileIfNotLoaded();
                switch (agentManagePrnItem)
                {
                    case UiAgentManagePrintersItems.strPrinterActionsGroupCaption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterStrPrinterActionsGroupCaption").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.ManagePrinterFormlbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterFormlbl").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.RefreshButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterBtnRefresh").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.CloseButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterBtnClose").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.OpenPrinterButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterBtnOpenPrinter").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.SetasDefaultButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterBtnSetasDefault").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.PrintingPreferencesButton:
                        // Read by the exact element name "ManagePrinterPrefrences". A file that
                        // names this element any other way leaves the button text empty.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterPrefrences").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.ClearButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterBtnClear").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.GroupBox1Lbl:
                        // The group box labels drop the "GroupBox" wording: GroupBox1Lbl reads
                        // "ManagePrinter1Lbl", and the same pattern holds for 2 and 3.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinter1Lbl").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.GroupBox2Lbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinter2Lbl").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.GroupBox3Lbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinter3Lbl").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.LstView1NameItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterLstView1NameItem").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.LstView1LocationItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterLstView1LocationItem").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.LstView1StateItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterLstView1StateItem").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.LstView1CommentItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterLstView1CommentItem").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.NoSetPrinter:
                        // NoSetPrinter reads the general message label element,
                        // "ManagePrinterMessageLbl".
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterMessageLbl").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.RefreshFinisheddlg:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterRefreshFinisheddlg").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.DftPrnSetDlg:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterDftPrnSetDlg").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.DftPrnNotSetDlg:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterDftPrnNotSetDlg").Item(0).InnerText;
                        break;
                    case UiAgentManagePrintersItems.PleaseWaitdlg:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManagePrinterPleaseWaitdlg").Item(0).InnerText;
                        break;
                }
            }
            catch (Exception e)
            {
                _Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            return stringReturn;
        }

        /// <summary>
        /// Labels and messages for the application management window, read from elements that all
        /// start with "ManageApplication". Failures are logged and give the empty string, as in the
        /// other typed getters.
        /// </summary>
        public string GetstrUIAgentManageApplicationItem(UiAgentManageApplicationsItems agentManageAppsItem)
        {
            var stringReturn = string.Empty;
            try
            {
                LoadTranslationFileIfNotLoaded();
                switch (agentManageAppsItem)
                {
                    case UiAgentManageApplicationsItems.strColumnState:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationStrColumnState").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.strApplicationsGroupControl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationStrApplicationsGroupControl").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.strActionsGroupControl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationStrActionsGroupControl").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.strMainGroupControl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationStrMainGroupControl").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.ManageApplicationFormlbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationFormlbl").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.RefreshButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationBtnRefresh").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.CreateShortcutsButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationBtnCreateShortcut").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.CloseButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationBtnClose").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.ExecuteMenuItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationExecute").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.GroupBox1Lbl:
                        // As in the printer window, the numbered group box labels map to
                        // "ManageApplication1Lbl" through "ManageApplication3Lbl".
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplication1Lbl").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.GroupBox2Lbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplication2Lbl").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.GroupBox3Lbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplication3Lbl").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.DesktopCheckEdit:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationAvailableOnDesktop").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.StartMenuCheckEdit:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationAvailableInStartmenu").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.QuickLaunchCheckEdit:
                        // The checkbox texts use element names that do not follow the enum names,
                        // and each is read by the exact name given. For example,
                        // PinnedToTaskBarCheckEdit reads
                        // "ManageApplicationIofErroravailableInTaskbar".
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationRavailableInQuicklaunch").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.PinnedToTaskBarCheckEdit:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationIofErroravailableInTaskbar").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.PinnedToStartMenuCheckEdit:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationIofErrorpinnedToStartmenu").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.LstView1NameItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationLstView1NameItem").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.LstView1DescriptionItem:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationLstView1DescriptionItem").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.RefreshFinisheddlg:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationRefreshFinisheddlg").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.CreationFinisheddlg:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationCreationFinisheddlg").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.CreationErrordlg:
                        // Looked up as "ManageApplicationCreationErroordlg", letter for letter.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationCreationErroordlg").Item(0).InnerText;
                        break;
                    case UiAgentManageApplicationsItems.PleaseWaitdlg:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ManageApplicationPleaseWaitdlg").Item(0).InnerText;
                        break;
                }
            }
            catch (Exception e)
            {
                _Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            return stringReturn;
        }

        /// <summary>
        /// Texts for the screen capture window, read from elements that start with "ScreenCapture".
        /// Failures are logged and give the empty string.
        /// </summary>
        public string GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems agentScreenCaptureItem)
        {
            var stringReturn = string.Empty;
            try
            {
                LoadTranslationFileIfNotLoaded();
                switch (agentScreenCaptureItem)
                {
                    case UiAgentScreenCaptureItems.ScreenCaptureFormlbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureFormlbl").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.groupControl1lbl:
                        // The numbering is shifted by one: groupControl1lbl reads the element with
                        // no number, groupControl2lbl reads "...1lbl" and groupControl3lbl reads
                        // "...2lbl".
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureGroupControllbl").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.groupControl2lbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureGroupControl1lbl").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.groupControl3lbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureGroupControl2lbl").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.SendEmailLbl:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureSendEmaillbl").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.NewCaptureButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureBtnNewCapture").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.SaveButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureBtnSave").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.SendToSupportButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureBtnSendToSupport").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.CloseButton:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureBtnClose").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.SendEmailErrorMessage:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureSendEmaildlgErrorMessage").Item(0).InnerText;
                        break;
                    case UiAgentScreenCaptureItems.DlgConfirmOk:
                        // DlgConfirmOk here reads the send-email dialog's OK element. It is
                        // separate from the "AgentDlgConfirmOk" element used by the menu getter.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ScreenCaptureSendEmaildlgConfirmOk").Item(0).InnerText;
                        break;
                }
            }
            catch (Exception e)
            {
                _Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            return stringReturn;
        }

        /// <summary>
        /// Caption and body text of the maintenance notice. Any other enum value returns the empty
        /// string.
        /// </summary>
        public string GetstrMaintenanceMessengerItem(MaintenanceMessengerItem maintMsgItem)
        {
            var stringReturn = string.Empty;
            try
            {
                LoadTranslationFileIfNotLoaded();
                switch (maintMsgItem)
                {
                    case MaintenanceMessengerItem.MaintenanceMessengerCaption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMaintenanceMessengerCaption").Item(0).InnerText;
                        break;
                    case MaintenanceMessengerItem.MaintenanceMessengerText:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("AgentMaintenanceMessengerText").Item(0).InnerText;
                        break;
                }
            }
            catch (Exception e)
            {
                _Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            return stringReturn;
        }

        /// <summary>
        /// Texts for the reset-actions window: item labels, option names, buttons and result
        /// popups. Failures are logged and give the empty string.
        /// </summary>
        public string GetstrUIAgentResetActionsItem(UiAgentResetActionsItems agentResetActionsItem)
        {
            var stringReturn = string.Empty;
            try
            {
                LoadTranslationFileIfNotLoaded();
                switch (agentResetActionsItem)
                {
                    case UiAgentResetActionsItems.LabelResources:
                        // The item labels share the "ResetActionsLabel" prefix.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelResources").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelResourceFolders:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelResourceFolders").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelVirtualizationPath:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelVirtualizationPath").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelResourcesODBC:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelResourcesODBC").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelVmwareShadowCopy:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelVmwareShadowCopy").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelLogFolder:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelLogFolder").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelSettingsFolder:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelSettingsFolder").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelBrowserPassword:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelBrowserPassword").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelInternetExplorerAddIns:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelInternetExplorerAddIns").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelExternalTasks:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelExternalTasks").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelFirefoxAddIns:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelFirefoxAddIns").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelChromeAddIns:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelChromeAddIns").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelSilverlightAddIns:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelSilverlightAddIns").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelEdgeAddIns:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelEdgeAddIns").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelInternetExplorerPlugins:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelInternetExplorerPlugins").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelServerSettings:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelServerSettings").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelCurrentProfile:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelCurrentProfile").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelProfileCache:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelProfileCache").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelResourceRefreshActivationPeriod:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelResourceRefreshActivationPeriod").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.LabelYammerCredentials:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsLabelYammerCredentials").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ResetActionsFormTitle:
                        // From here on, the element names drop the "ResetActions" prefix, as in
                        // "ResetActionsForm", "ActionList" and "ApplicationsOption".
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetActionsForm").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ActionListGroup:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ActionList").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ApplicationsOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ApplicationsOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.PrintersOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("PrintersOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.NetworkDrivesOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("NetworkDrivesOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.VirtualDrivesOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("VirtualDrivesOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.RegistryValueOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("RegistryValueOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.EnvironmentVariablesOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("EnvironmentVariablesOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ActionGroupsOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ActionGroupsOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.SystemUtilitySettingsOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("SystemUtilitySettingsOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.EnvironmentSettingsOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("EnvironmentSettingsOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.UserSelfAssignedAppsOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("UserSelfAssignedAppsOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.UserUSVConfigOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("UserUSVConfigOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.UserPrintersManagementOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("UserPrintersManagementOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.PortsOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("PortsOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.IniFilesOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("IniFilesOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ExternalTasksOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ExternalTasksOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.FileSystemOperationOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("FileSystemOperationOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.UserDsnsOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("UserDsnsOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.FileAssocOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("FileAssocOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.InitialTasksOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("InitialTasksOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.SystemUtilitySettingGroupsOption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("SystemUtilitySettingGroupsOption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.SelectAllBtn:
                        // Generic names such as "SelectAllBtn" and "CloseBtn" are read from the
                        // first element with that name anywhere in the file. If another section
                        // earlier in the document used the same name, its text would be returned
                        // here.
                        stringReturn = VuemTranslationFile.GetElementsByTagName("SelectAllBtn").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.DeselectAllBtn:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("DeselectAllBtn").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ResetBtn:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetBtn").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.CloseBtn:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("CloseBtn").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ResetSucceedPopupMessage:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetSucceedPopupMessage").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ResetSucceedPopupgCaption:
                        // The enum value is ResetSucceedPopupgCaption, while the element read is
                        // "ResetSucceedPopupCaption".
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetSucceedPopupCaption").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ResetFailPopupMessage:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetFailPopupMessage").Item(0).InnerText;
                        break;
                    case UiAgentResetActionsItems.ResetFailPopupCaption:
                        stringReturn = VuemTranslationFile.GetElementsByTagName("ResetFailPopupCaption").Item(0).InnerText;
                        break;
                }
            }
            catch (Exception e)
            {
                _Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            return stringReturn;
        }

        /// <summary>
        /// Looks up any element by a name given at run time, for texts that have no typed getter.
        /// Unlike the typed getters, a missing element is handled by the null check, not by an
        /// exception, so it returns the empty string without logging. Names are case-sensitive, and
        /// the wildcard "*" matches every element, giving the document element's full text.
        /// </summary>
        public string GetItemByName(string msgItem)
        {
            var stringReturn = string.Empty;
            try
            {
                LoadTranslationFileIfNotLoaded();
                // Item(0) returns null, not an exception, when no element matches.
                var node = VuemTranslationFile.GetElementsByTagName(msgItem).Item(0);
                if (node != null)
                {
                    stringReturn = node.InnerText;
                }
            }
            catch (Exception e)
            {
                _Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
            return stringReturn;
        }

        /// <summary>
        /// Loads the translation document on first use and returns the path of the file in use. The
        /// first call reads the user's UI culture, logs it, and passes it on for the file choice
        /// and parse. Later calls return at once with the stored path. That path is null if the
        /// first call's load threw.
        /// </summary>
        public string LoadTranslationFileIfNotLoaded()
        {
            if (VuemTranslationFile != null)
                return _VuemTranslationFile; //Presumably Culture doesn't change during session lifetime...
            // The culture name, for example "fr-CA", goes through the exact, two-letter and en-US
            // checks in that order.
            var userLanguage = MiscUtils.GetUserUiCultureName();
            _Logger.AddEvent(MiscUtils.GetCodePath(), "User Language Currently Detected: " + userLanguage);
            _VuemTranslationFile = LoadTranslationFileOrDefaultEnglish(userLanguage);
            return _VuemTranslationFile;
        }

        /// <summary>
        /// Chooses and parses a file for the given culture each time it is called, replacing the
        /// current document even when one is already loaded. It returns the chosen path but does
        /// not store it in _VuemTranslationFile. Exceptions from the choice or the parse reach the
        /// caller.
        /// </summary>
        public string LoadTranslationFileOrDefaultEnglish(string userLanguage)
        {
            var fileToLoad = _GetFileToLoadByUserLanguageOrEnglish(userLanguage);
            _LoadFileToLoadInVuemTranslationFileFromPath(fileToLoad);
            return fileToLoad;
        }

        private void _LoadFileToLoadInVuemTranslationFileFromPath(string fileToLoad)
        {
            // The field is assigned before Load runs. If Load throws, the empty, non-null document
            // stays in place, and LoadTranslationFileIfNotLoaded then treats it as loaded. Every
            // lookup afterwards finds no elements and returns empty strings.
            VuemTranslationFile = new XmlDocument();
            VuemTranslationFile.Load(fileToLoad);
        }

        /// <summary>
        /// Resolves a culture name to a file path in three steps and stops at the first that
        /// succeeds: exact key, two-letter match, then en-US. Each step sets _CurrentLanguage and
        /// logs its choice. A null culture name makes ContainsKey throw ArgumentNullException.
        /// </summary>
        private string _GetFileToLoadByUserLanguageOrEnglish(string userLanguage)
        {
            // An exact match needs a key equal to the whole culture name.
            if (_GetAvailableTranslations().ContainsKey(userLanguage))
            {
                // Set before returning, so GetCurrentLanguage reports the user's own culture in
                // this case.
                _CurrentLanguage = userLanguage;
                _Logger.AddEvent(MiscUtils.GetCodePath(), "Translation file loaded for user language: " + userLanguage);
                return _GetAvailableTranslations()[userLanguage];
            }
            // Worked example: "fr-CA" gives "fr". This is then matched as a substring of each
            // key, e.g. "fr-FR". Every key containing those two characters anywhere qualifies.
            var languageBeginning = MiscUtils.Left(userLanguage, 2);
            // Any scans the keys and First scans them again. Both see the same keys, because no
            // entry is removed after construction.
            if (_GetAvailableTranslations().Keys.Any(z => z.Contains(languageBeginning)))
            {
                // When several keys match, for example "fr-FR" and "fr-CH", the one picked depends
                // on the enumeration order, which ConcurrentDictionary does not define.
                var fallbackValue = _GetAvailableTranslations().Keys.First(z => z.Contains(languageBeginning));
                _CurrentLanguage = fallbackValue;
                _Logger.AddEvent(MiscUtils.GetCodePath(), "Translation fallback file loaded for user language on similar language: " + _CurrentLanguage);
                return _GetAvailableTranslations()[fallbackValue];
            }
            // Set before the lookup below, so if that lookup throws, GetCurrentLanguage already
            // reports "en-US".
            _CurrentLanguage = "en-US";
            _Logger.AddEvent(MiscUtils.GetCodePath(), "Translation fallback with english file loaded for user language: " + _CurrentLanguage);
            // Only the "en-US" key is tried. Without an en-US file (or the default-value path)
            // the indexer throws KeyNotFoundException to the caller.
            return _GetAvailableTranslations()["en-US"];
        }
        #endregion Utility methods
    }

    #endregion LocalizationHelper class
}
