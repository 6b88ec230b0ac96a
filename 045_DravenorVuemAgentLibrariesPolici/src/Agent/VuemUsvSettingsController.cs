/*
 * Redirects the user's Windows known folders to paths taken from the USV configuration settings,
 * and keeps the agent's runtime folder values in step with them. ExecuteEntityPolicySettings loads
 * the current and applied settings and drops history for folders that no longer exist. It then
 * compares current settings with PreviousSettings to flag changed folders, and runs one
 * Process*Folder method per flagged folder between the before and after PolicyExecutor calls. Each
 * folder method checks its enable flag, builds the target path, redirects through
 * SpecialFoldersHelper, makes sure the directory exists, and reverts to the old location on
 * failure. A failed folder has its setting names removed from AppliedSettings, and the overall
 * result becomes false.
 */
using System;
using System.Collections.Generic;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Agent.Libraries.Common;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Agent.Libraries;
using System.Linq;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Shell;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent
{
    public partial class VuemUsvSettingsController : VuemPoliciesController<VUEMUSVConfigurationSetting>
    {
        /// <summary>
        /// Created in the constructor from the same logger and settings as the base class. It is
        /// used for the shortcut copies and cache rebuilds that follow a move of Programs or
        /// AppData.
        /// </summary>
        readonly VuemAgentHelper agentHelper;
        /// <summary>
        /// Resolves every target path before redirection: environment variables first, then dynamic
        /// tokens. It also resolves the Personal path when Pictures, Music or Videos follow
        /// Documents.
        /// </summary>
        readonly DynamicTokensController dynamicTokensController;
        /// <summary>
        /// Maps each known-folder id handled here to a label used only in log messages. The logging
        /// helpers index it directly, so an id missing from this map makes the lookup throw
        /// KeyNotFoundException. All thirteen ids that this class passes to those helpers are
        /// listed, so a new folder needs an entry here.
        /// </summary>
        protected readonly IDictionary<Guid, string> ObjectTypeDictionary = new Dictionary<Guid, string>
        {
             {FolderIdentifiers.Documents, "Documents"},
             {FolderIdentifiers.Favorites, "Favorites"},
             {FolderIdentifiers.StartMenu, "StartMenu"},
             {FolderIdentifiers.Programs, "Programs"},
             {FolderIdentifiers.Music, "Music"},
             {FolderIdentifiers.Videos, "Videos"},
             {FolderIdentifiers.Desktop, "Desktop"},
             {FolderIdentifiers.RoamingAppData, "RoamingAppData"},
             {FolderIdentifiers.Pictures, "Pictures"},
             {FolderIdentifiers.Contacts, "Contacts"},
             {FolderIdentifiers.Downloads, "Downloads"},
             {FolderIdentifiers.Links, "Links"},
             {FolderIdentifiers.SavedSearches, "SavedSearches"},
        };
        /// <summary>
        /// Tags the controller with its entity and task type for the base class, and creates the
        /// two helpers that the redirection methods rely on.
        /// </summary>
        public VuemUsvSettingsController(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            Entity = VuemEntityType.UsvConfigurationSetting;
            TaskType = VuemAgentTaskType.UsvSettingsProcessing;
            agentHelper = new VuemAgentHelper(Logger, AgentSettings);
            dynamicTokensController = new DynamicTokensController(Logger, AgentSettings);
        }


        /// <summary>
        /// Returns false when the agent is connected and the offline settings do not force cache
        /// use. Returns true in every other case. The warning is written only in debug mode.
        /// </summary>
        protected override bool ProcessOnlineCheck()
        {
            if (AgentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Connected && !AgentSettings.OfflineMode.UseCacheEvenIfOnline)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), "This communication is online and non-offline mode is not forced, resources association .");
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Runs one full redirection pass. It returns true only if no folder reported a failure and
        /// no exception reached the catch block. SettingUpdated is set here but not cleared here.
        /// </summary>
        protected override bool ExecuteEntityPolicySettings()
        {
            //Reset the List of Affected Settings
            CurrentSettings = AgentSettings.DataRepository.UsvConfigurationSettings.Where(CurrentSettingsFilter).ToList();

            // CurrentSettings drives the change comparison below. AppliedSettings is the list that
            // failing folders later remove their setting names from.
            AppliedSettings = AgentSettings.DataRepository.UsvConfigurationSettings.Where(AppliedSettingsFilter).ToList();
            // Starts true. The Process*Folder methods can only set it to false, so one failing
            // folder makes the whole run fail while the remaining flagged folders are still
            // attempted.
            bool ret = true;

            try
            {
                // Must run before the comparison. For any folder whose current location cannot be
                // found, it removes that folder's names from PreviousSettings, so the folder is
                // seen as changed and redirected again.
                CheckforSpecialFolderExistence();

                // One flag per folder. Each flag decides whether its Process*Folder call below
                // runs at all.
                bool desktopRedirectionUpdated = false;
                bool startMenuRedirectionUpdated = false;
                bool personalRedirectionUpdated = false;
                bool picturesRedirectionUpdated = false;
                bool musicRedirectionUpdated = false; //must be used for Follow Documents
                bool videoRedirectionUpdated = false; //must be used for Follow Documents
                bool favoritesRedirectionUpdated = false;
                bool appDataRedirectionUpdated = false;
                bool contactsRedirectionUpdated = false;
                bool downloadsRedirectionUpdated = false;
                bool linksRedirectionUpdated = false;
                bool searchesRedirectionUpdated = false;
                //Find out if the settings were updated
                if (PreviousSettings.Count == 0)
                {
                    // With no previous settings, every folder is treated as changed, so a first
                    // run applies every redirection. The seven folders inside the Vista check are
                    // flagged only on Vista or later, and the same split is used in
                    // CheckforSpecialFolderExistence and CheckforSettingUpdate.
                    desktopRedirectionUpdated = true;
                    startMenuRedirectionUpdated = true;
                    personalRedirectionUpdated = true;
                    favoritesRedirectionUpdated = true;
                    appDataRedirectionUpdated = true;
                    if (VersionInfo.IsWindowsVistaOrGreater())
                    {
                        picturesRedirectionUpdated = true;
                        musicRedirectionUpdated = true;
                        videoRedirectionUpdated = true;
                        contactsRedirectionUpdated = true;
                        downloadsRedirectionUpdated = true;
                        linksRedirectionUpdated = true;
                        searchesRedirectionUpdated = true;
                    }
                    // Marks the run as changed, so both the before and after PolicyExecutor calls
                    // happen.
                    SettingUpdated = true;
                }
                else
                {
                    // Only current settings with no equal entry in PreviousSettings are examined,
                    // using the element type's equality. For example, if only
                    // DesktopRedirectedPath changed, only the desktop flag is set and only the
                    // desktop folder is processed.
                    foreach (VUEMUSVConfigurationSetting item in CurrentSettings.Where(res => !PreviousSettings.Contains(res)))
                    {
                        SettingUpdated = true;
                        // Each new or changed setting can raise flags only by its name. Flags are
                        // only ever set to true here, never cleared, so a later item cannot undo
                        // an earlier one.
                        CheckforSettingUpdate(item, ref desktopRedirectionUpdated, ref startMenuRedirectionUpdated, ref personalRedirectionUpdated, ref picturesRedirectionUpdated, ref musicRedirectionUpdated, ref videoRedirectionUpdated, ref favoritesRedirectionUpdated, ref appDataRedirectionUpdated, ref contactsRedirectionUpdated, ref downloadsRedirectionUpdated, ref linksRedirectionUpdated, ref searchesRedirectionUpdated);
                    }
                }

                // The before-processing call runs only when something changed, and it runs before
                // any folder is redirected.
                if (SettingUpdated)
                {
                    PolicyExecutor.ProcessUsvSetting(UsvSettingBeforeProcessing);
                }

                //Applying any redirections that have been changed or newly applied
                if (desktopRedirectionUpdated)
                {
                    ProcessDesktopFolder(ref ret);
                }

                if (startMenuRedirectionUpdated)
                {
                    ProcessStartMenuFolder(ref ret);
                }

                if (personalRedirectionUpdated)
                {
                    ProcessPersonalFolder(ref ret);
                }

                // Pictures, Music and Videos are also reprocessed when the Personal redirection
                // changed and that folder follows Documents, because their target is then built
                // from PersonalRedirectedPath.
                if (picturesRedirectionUpdated ||
                   (personalRedirectionUpdated && AgentSettings.MicrosoftUsv.MyPicturesFollowsDocuments))
                {
                    ProcessMyPicturesFolder(ref ret);
                }

                // Example: only PersonalRedirectedPath changed and MyMusicFollowsDocuments is
                // true. Music is still redirected, to the new Personal path plus \Music, although
                // no music setting changed.
                if (musicRedirectionUpdated ||
                   (personalRedirectionUpdated && AgentSettings.MicrosoftUsv.MyMusicFollowsDocuments))
                {
                    ProcessMyMusicFolder(ref ret);
                }

                if (videoRedirectionUpdated ||
                   (personalRedirectionUpdated && AgentSettings.MicrosoftUsv.MyVideoFollowsDocuments))
                {
                    ProcessMyVideoFolder(ref ret);
                }

                if (favoritesRedirectionUpdated)
                {
                    ProcessFavoritesFolder(ref ret);
                }

                if (appDataRedirectionUpdated)
                {
                    ProcessApplicationsDataFolder(ref ret);
                }

                if (contactsRedirectionUpdated)
                {
                    ProcessContactsFolder(ref ret);
                }

                if (downloadsRedirectionUpdated)
                {
                    ProcessDownloadsFolder(ref ret);
                }

                if (linksRedirectionUpdated)
                {
                    ProcessLinksFolder(ref ret);
                }

                if (searchesRedirectionUpdated)
                {
                    ProcessSearchesFolder(ref ret);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged by message only, and the result becomes false. Folders
                // that were already processed keep their new locations.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                ret = false;
            }

            if (SettingUpdated)
            {
                // Runs whenever the run was marked as changed, including after a caught exception.
                PolicyExecutor.ProcessUsvSetting(UsvSettingAfterProcessing);
            }

            return ret;
        }

        /// <summary>
        /// Creates nothing itself. If the folder's current location cannot be confirmed to exist
        /// within the network check timeout, it removes every PreviousSettings entry whose name is
        /// in settings. Example: a missing Desktop folder removes DesktopRedirectedPath and
        /// DesktopFollowsDocuments, so the comparison sees them as new and applies the desktop
        /// redirection again.
        /// </summary>
        protected void SpecialFolderCreateIfNotExisted(Guid specialFolderId, string[] settings)
        {
            if (!IOHelper.DirectoryExistsAsync(SpecialFoldersHelper.GetSpecialFolderPath(specialFolderId), AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
            {
                // Removes every matching entry, not just the first. If this empties
                // PreviousSettings, the first-run branch flags every folder.
                PreviousSettings.RemoveAll(p => settings.Contains(p.Name));
            }
        }

        /// <summary>
        /// Pattern shared by the Process*Folder methods: a debug log, then a redirect only if the
        /// folder's processing is enabled. On failure, the folder's setting names leave
        /// AppliedSettings and ret becomes false. On success, or when processing is disabled, ret
        /// is left as it was.
        /// </summary>
        protected void ProcessSearchesFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Saved Searches Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessSearchesRedirection)
            {
                if (!ProcessSearchesRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveSearchesRedirectionSettingsFromHistory();
                    // Only ever set to false, so an earlier failure survives later successes in
                    // the same run.
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "Saved Searches Folder Processed successfully.");
                return;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Saved Searches Folder is disabled. Skipping ...");
            }

        }

        /// <summary>
        /// Links counterpart of ProcessSearchesFolder, with the same enable check, failure handling
        /// and logging.
        /// </summary>
        protected void ProcessLinksFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Links Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessLinksRedirection)
            {
                if (!ProcessLinksRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveLinksRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "Links Folder Processed successfully.");
                return;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Links Folder is disabled. Skipping ...");
            }
        }

        /// <summary>
        /// Downloads counterpart. A failure clears both Downloads setting names, and processing
        /// that is turned off is logged only in debug mode.
        /// </summary>
        protected void ProcessDownloadsFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Downloads Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessDownloadsRedirection)
            {
                if (!ProcessDownloadsRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveDownloadsRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "Downloads Folder Processed successfully.");
                return;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Downloads Folder is disabled. Skipping ...");
            }
        }

        /// <summary>
        /// Contacts counterpart. Like the other Vista-era folders, it is flagged only on Vista or
        /// later.
        /// </summary>
        protected void ProcessContactsFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Contacts Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessContactsRedirection)
            {
                if (!ProcessContactsRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveContactsRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "Contacts Folder Processed successfully.");
                return;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Contacts Folder is disabled. Skipping ...");
            }
        }

        /// <summary>
        /// AppData counterpart. A successful move also updates the Quick Launch and pinned-icon
        /// paths and rebuilds caches through UpdateVuemSpecialFolder.
        /// </summary>
        protected void ProcessApplicationsDataFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing App Data Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessAppDataRedirection)
            {
                if (!ProcessAppDataRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveAppDataRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "App Data Folder Processed successfully.");
                return;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing App Data Folder is disabled. Skipping ...");
            }
        }

        /// <summary>
        /// Favorites counterpart. It updates the runtime Favorites path on success.
        /// </summary>
        protected void ProcessFavoritesFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Favorites Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessFavoritesRedirection)
            {
                if (!ProcessFavoritesRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveFavoritesRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "Favorites Folder Processed successfully.");
                return;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Favorites Folder is disabled. Skipping ...");
            }
        }

        /// <summary>
        /// Unlike most of the folder methods, this one logs nothing when video processing is turned
        /// off and has no early return. A failure clears all three video setting names, including
        /// MyVideoFollowsDocuments.
        /// </summary>
        protected void ProcessMyVideoFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing My Videos Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessVideoRedirection)
            {
                if (!ProcessMyVideoRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveVideosRedirectionSettingsFromHistory();
                    ret = false;
                }
                else
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "My Videos Folder Processed successfully.");
                }
            }
        }

        /// <summary>
        /// Music counterpart. Like Videos and Pictures, it writes no log when processing is turned
        /// off, and a failure clears all three music setting names.
        /// </summary>
        protected void ProcessMyMusicFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing My Music Folder.");
            }


            if (AgentSettings.MicrosoftUsv.ProcessMusicRedirection)
            {

                if (!ProcessMyMusicRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveMusicRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "My Music Folder Processed successfully.");
            }
        }

        /// <summary>
        /// Pictures counterpart. A failure clears PicturesRedirectedPath, PicturesFollowsDocuments
        /// and MyPicturesFollowsDocuments.
        /// </summary>
        protected void ProcessMyPicturesFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing My Pictures Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessPicturesRedirection)
            {
                if (!ProcessMyPicturesRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemovePicturesRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "My Pictures Folder Processed successfully.");
            }
        }

        /// <summary>
        /// Documents is handled as the Personal folder. A failure clears only the two Personal
        /// names, not the follow settings of Pictures, Music or Videos.
        /// </summary>
        protected void ProcessPersonalFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Personal Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessPersonalRedirection)
            {
                if (!ProcessPersonalRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemovePersonalRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "Personal Folder Processed successfully.");
                return;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Personal Folder is disabled. Skipping ...");
            }
        }

        /// <summary>
        /// Covers both StartMenu and Programs. A failure in either redirection clears only the
        /// StartMenu setting names.
        /// </summary>
        protected void ProcessStartMenuFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing StartMenu Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessStartMenuRedirection)
            {
                if (!ProcessStartMenuRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveStartMenuRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "StartMenu Folder Processed successfully.");
                return;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing StartMenu Folder is disabled. Skipping ...");
            }
        }

        /// <summary>
        /// Desktop counterpart. It updates the runtime Desktop path on success.
        /// </summary>
        protected void ProcessDesktopFolder(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Desktop Folder.");
            }

            if (AgentSettings.MicrosoftUsv.ProcessDesktopRedirection)
            {
                if (!ProcessDesktopRedirection())
                {
                    //Policy execution failed, so let's remove it from history in order do not cause any loops
                    RemoveDesktopRedirectionSettingsFromHistory();
                    ret = false;
                    return;
                }
                Logger.AddEvent(MiscUtils.GetCodePath(), "Desktop Folder Processed successfully.");
                return;
            }
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Desktop Folder is disabled. Skipping ...");
            }

        }

        /// <summary>
        /// This and the other one-line wrappers pair a known-folder id with its configured path.
        /// The path may still hold variables and tokens, which ProcessSpecialFolderRedirection
        /// resolves.
        /// </summary>
        protected bool ProcessContactsRedirection()
        {
            return ProcessSpecialFolderRedirection(FolderIdentifiers.Contacts, AgentSettings.MicrosoftUsv.ContactsRedirectedPath);
        }

        protected bool ProcessDownloadsRedirection()
        {
            return ProcessSpecialFolderRedirection(FolderIdentifiers.Downloads, AgentSettings.MicrosoftUsv.DownloadsRedirectedPath);
        }

        protected bool ProcessLinksRedirection()
        {
            return ProcessSpecialFolderRedirection(FolderIdentifiers.Links, AgentSettings.MicrosoftUsv.LinksRedirectedPath);
        }

        protected bool ProcessSearchesRedirection()
        {
            return ProcessSpecialFolderRedirection(FolderIdentifiers.SavedSearches, AgentSettings.MicrosoftUsv.SearchesRedirectedPath);
        }

        protected bool ProcessFavoritesRedirection()
        {
            return ProcessSpecialFolderRedirection(FolderIdentifiers.Favorites, AgentSettings.MicrosoftUsv.FavoritesRedirectedPath);
        }

        /// <summary>
        /// When Music follows Documents, the target is the resolved Personal path plus \Music. For
        /// example, a Personal path resolving to H:\Docs gives H:\Docs\Music. Otherwise
        /// MusicRedirectedPath is used as configured. Either result is resolved again in
        /// ProcessSpecialFolderRedirection.
        /// </summary>
        protected bool ProcessMyMusicRedirection()
        {
            string vuemSettingData = AgentSettings.MicrosoftUsv.MyMusicFollowsDocuments
                                         ? $"{dynamicTokensController.ReplaceDynamicTokens(dynamicTokensController.ExpandEnvironmentVariables(AgentSettings.MicrosoftUsv.PersonalRedirectedPath))}\\Music"
                                         : AgentSettings.MicrosoftUsv.MusicRedirectedPath;

            return ProcessSpecialFolderRedirection(FolderIdentifiers.Music, vuemSettingData);
        }

        /// <summary>
        /// Same rule as Music, with \Videos and MyVideoFollowsDocuments choosing between the
        /// derived path and VideoRedirectedPath.
        /// </summary>
        protected bool ProcessMyVideoRedirection()
        {
            string vuemSettingData = AgentSettings.MicrosoftUsv.MyVideoFollowsDocuments
                                         ? $"{dynamicTokensController.ReplaceDynamicTokens(dynamicTokensController.ExpandEnvironmentVariables(AgentSettings.MicrosoftUsv.PersonalRedirectedPath))}\\Videos"
                                         : AgentSettings.MicrosoftUsv.VideoRedirectedPath;

            return ProcessSpecialFolderRedirection(FolderIdentifiers.Videos, vuemSettingData);
        }

        protected bool ProcessAppDataRedirection()
        {
            return ProcessSpecialFolderRedirection(FolderIdentifiers.RoamingAppData, AgentSettings.MicrosoftUsv.AppDataRedirectedPath);
        }

        /// <summary>
        /// Same rule as Music, with \Pictures and MyPicturesFollowsDocuments choosing between the
        /// derived path and PicturesRedirectedPath.
        /// </summary>
        protected bool ProcessMyPicturesRedirection()
        {
            string vuemSettingData = AgentSettings.MicrosoftUsv.MyPicturesFollowsDocuments
                                        ? $"{dynamicTokensController.ReplaceDynamicTokens(dynamicTokensController.ExpandEnvironmentVariables(AgentSettings.MicrosoftUsv.PersonalRedirectedPath))}\\Pictures"
                                        : AgentSettings.MicrosoftUsv.PicturesRedirectedPath;

            return ProcessSpecialFolderRedirection(FolderIdentifiers.Pictures, vuemSettingData);
        }

        /// <summary>
        /// Targets the Documents known folder. Pictures, Music and Videos can derive their targets
        /// from this same PersonalRedirectedPath.
        /// </summary>
        protected bool ProcessPersonalRedirection()
        {
            return ProcessSpecialFolderRedirection(FolderIdentifiers.Documents, AgentSettings.MicrosoftUsv.PersonalRedirectedPath);
        }

        /// <summary>
        /// The order matters. StartMenu is redirected first, then its resulting location is read
        /// back and Programs is redirected into it. If StartMenu fails, Programs is not touched. If
        /// Programs fails, only Programs is reverted and StartMenu keeps its new location.
        /// </summary>
        protected bool ProcessStartMenuRedirection()
        {
            if (!ProcessSpecialFolderRedirection(FolderIdentifiers.StartMenu, AgentSettings.MicrosoftUsv.StartMenuRedirectedPath))
            {
                return false;
            }
            string startMenu = SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.StartMenu);
            // Built from the location the shell now reports for StartMenu, not from the configured
            // string. Example: StartMenu now at H:\Menu gives H:\Menu\Programs.
            string programsRedirectedPath = $"{startMenu}\\Programs";
            if (!ProcessSpecialFolderRedirection(FolderIdentifiers.Programs, programsRedirectedPath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Desktop wrapper. The runtime Desktop path is refreshed afterwards in
        /// UpdateVuemSpecialFolder.
        /// </summary>
        protected bool ProcessDesktopRedirection()
        {
            return ProcessSpecialFolderRedirection(FolderIdentifiers.Desktop, AgentSettings.MicrosoftUsv.DesktopRedirectedPath);
        }

        /// <summary>
        /// Core redirection for one folder. It records the current location first, so that a
        /// failure can revert to it and a successful AppData move can copy pinned icons from it.
        /// Local contents are deleted only when the setting asks for it and the folder is currently
        /// local. After success, the location is read back rather than taken from the requested
        /// path.
        /// </summary>
        protected bool ProcessSpecialFolderRedirection(Guid specialFolderId, string newFolderPath)
        {
            bool deleteLocalRedirectedFolders = false;
            bool isUserSpecialFolderLocal = SpecialFoldersHelper.IsUserSpecialFolderLocal(specialFolderId);
            string previousFolderPath = SpecialFoldersHelper.GetSpecialFolderPath(specialFolderId);
            // Environment variables are expanded before dynamic tokens are replaced.
            string finalNewFolderPath = dynamicTokensController.ReplaceDynamicTokens(dynamicTokensController.ExpandEnvironmentVariables(newFolderPath));

            if (AgentSettings.MicrosoftUsv.DeleteLocalRedirectedFolders && isUserSpecialFolderLocal)
            {
                deleteLocalRedirectedFolders = true;
            }

            // Fails when either the redirection or the directory check fails. Both cases revert to
            // previousFolderPath without deleting local contents.
            if (!RedirectSpecialFolder(specialFolderId, finalNewFolderPath, deleteLocalRedirectedFolders))
            {
                RevertSpecialFolderLocation(specialFolderId, previousFolderPath);
                return false;
            }
            // Read back so that the runtime values hold the path the shell actually reports.
            string currentFolderPath = SpecialFoldersHelper.GetSpecialFolderPath(specialFolderId);

            UpdateVuemSpecialFolder(specialFolderId, previousFolderPath, currentFolderPath);

            return true;
        }

        /// <summary>
        /// Copies the new location into the matching runtime value. The id checks are independent,
        /// and any id other than these five leaves the runtime values unchanged.
        /// </summary>
        protected void UpdateVuemSpecialFolder(Guid specialFolderId, string previousFolderPath, string newFolderPath)
        {
            if (specialFolderId == FolderIdentifiers.StartMenu)
            {
                AgentSettings.RuntimeValues.UserStartMenuFolder = newFolderPath;
            }
            if (specialFolderId == FolderIdentifiers.Programs)
            {
                AgentSettings.RuntimeValues.UserStartMenuProgramsFolder = newFolderPath;
                // On Windows 8 or later, a moved Programs folder also triggers the helper's
                // desktop shortcut copy into it.
                if (VersionInfo.IsWindows8OrGreater())
                {
                    agentHelper.ProcessDesktopLnkCopy(newFolderPath);
                }
            }
            if (specialFolderId == FolderIdentifiers.Desktop)
            {
                AgentSettings.RuntimeValues.UserDesktopFolder = newFolderPath;
            }
            if (specialFolderId == FolderIdentifiers.Favorites)
            {
                AgentSettings.RuntimeValues.UserFavoritesFolder = newFolderPath;
            }
            if (specialFolderId == FolderIdentifiers.RoamingAppData)
            {
                AgentSettings.RuntimeValues.UserAppDataFolder = newFolderPath;
                // newFolderPath was just stored in UserAppDataFolder, so this is an ordinal,
                // case-sensitive comparison of the old and new paths. Equal paths skip the
                // follow-up. The calls run in order: icons are copied, derived paths are rebuilt
                // from the new AppData path, and then caches are rebuilt at those paths.
                if (previousFolderPath != AgentSettings.RuntimeValues.UserAppDataFolder)
                {
                    ProcessAppDataPinnedIcons(previousFolderPath, newFolderPath);
                    UpdateVuemAppDataRelatedValues();
                    RecreateCachesIfNeeded();
                }
            }
        }

        /// <summary>
        /// Copies shortcuts from the old Quick Launch folder under AppData to the same subpath
        /// under the new AppData. On Windows 7 or later, the TaskBar, StartMenu and
        /// ImplicitAppShortcuts folders under User Pinned are copied as well. These suffixes match
        /// the ones UpdateVuemAppDataRelatedValues builds.
        /// </summary>
        protected void ProcessAppDataPinnedIcons(string previousFolderPath, string newFolderPath)
        {
            string previousQuickLaunchPath = previousFolderPath + @"\Microsoft\Internet Explorer\Quick Launch";
            string newQuickLaunchPath = newFolderPath + @"\Microsoft\Internet Explorer\Quick Launch";
            agentHelper.ProcessLnkCopy(previousQuickLaunchPath, newQuickLaunchPath);

            if (!VersionInfo.IsWindows7OrGreater())
            { return; }

            string previousTaskBarPinnedIconsPath = previousQuickLaunchPath + @"\User Pinned\TaskBar";
            string newTaskBarPinnedIconsPath = newQuickLaunchPath + @"\User Pinned\TaskBar";
            agentHelper.ProcessLnkCopy(previousTaskBarPinnedIconsPath, newTaskBarPinnedIconsPath);

            string previousStartMenuPinnedIconsPath = previousQuickLaunchPath + @"\User Pinned\StartMenu";
            string newStartMenuPinnedIconsPath = newQuickLaunchPath + @"\User Pinned\StartMenu";
            agentHelper.ProcessLnkCopy(previousStartMenuPinnedIconsPath, newStartMenuPinnedIconsPath);

            string previousImplicitAppShortcutsPinnedIconsPath = previousQuickLaunchPath + @"\User Pinned\ImplicitAppShortcuts";
            string newImplicitAppShortcutsPinnedIconsPath = newQuickLaunchPath + @"\User Pinned\ImplicitAppShortcuts";
            agentHelper.ProcessLnkCopy(previousImplicitAppShortcutsPinnedIconsPath, newImplicitAppShortcutsPinnedIconsPath);
        }

        /// <summary>
        /// Sends value as a decimal string to PolicyExecutor, for example 1 becomes "1". An
        /// exception is logged and not rethrown, and the shell change notification is sent either
        /// way.
        /// </summary>
        protected void ConfigureRedirectFoldersLockPolicy(uint value)
        {
            try
            {
                PolicyExecutor.ProcessUsvSetting(value.ToString());
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Setting the Lock Redirect folder registry setting was successful. Updating the Shell to apply Redirect Folders Lock Policy ...");
            }

            User32Helper.Notify_ShellChange();
        }

        /// <summary>
        /// Short-circuit &amp;&amp;: the directory is only checked or created after the redirection
        /// call succeeded.
        /// </summary>
        protected bool RedirectSpecialFolder(Guid folderType, string location, bool deleteLocal)
        {

            return RedirectSpecialFolderLocation(folderType, location, deleteLocal) && ProcessSpecialFolderLocation(location, folderType);
        }

        /// <summary>
        /// Adds error or success logging around RedirectSpecialFolderInternal. The log text indexes
        /// ObjectTypeDictionary, so folderType must be one of its keys.
        /// </summary>
        protected bool RedirectSpecialFolderLocation(Guid folderType, string location, bool deleteLocal)
        {
            if (!RedirectSpecialFolderInternal(folderType, location, deleteLocal))
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"An error occurred when setting the redirection for {ObjectTypeDictionary[folderType]}");
                return false;
            }
            
            Logger.AddEvent(MiscUtils.GetCodePath(), $"Folder {ObjectTypeDictionary[folderType]} has been redirected successfully.");
            return true;
        }

        /// <summary>
        /// Points the folder back at oldLocation without deleting local contents. A failure here is
        /// only logged as a warning and does not change the caller's result.
        /// </summary>
        protected void RevertSpecialFolderLocation(Guid folderType, string oldLocation)
        {
            
            if (!RedirectSpecialFolderInternal(folderType, oldLocation))
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), $"Setting folder {ObjectTypeDictionary[folderType]} to the default location has failed.");
                return;
            }
            Logger.AddEvent(MiscUtils.GetCodePath(), $"Folder {ObjectTypeDictionary[folderType]} has been reset to the default location successfully.");
        }

        /// <summary>
        /// The helper returns 0 for success. Any other code is logged as a warning with its value
        /// and gives false. deleteLocal defaults to false, which is how the revert path calls it.
        /// </summary>
        protected bool RedirectSpecialFolderInternal(Guid folderType, string location, bool deleteLocal = false)
        {
            int res = SpecialFoldersHelper.RedirectSpecialFolder(folderType, location, deleteLocal);
            if (res != 0)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), $"RedirectSpecialFolder returned error: { res }");
            }
            return res == 0;
        }

        /// <summary>
        /// Logs the success message whenever the check returns true, including when the directory
        /// already existed and nothing was created.
        /// </summary>
        protected bool ProcessSpecialFolderLocation(string location, Guid folderType)
        {
            if (!CreateSpecialFolderDirectoryIfNotExisting(location, folderType))
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"An error occurred when creating the default directory for {ObjectTypeDictionary[folderType]}");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), $"Directory for {ObjectTypeDictionary[folderType]} created successfully.");
            return true;
        }

        /// <summary>
        /// Returns true when folderName is found within the network check timeout. Otherwise the
        /// helper creates the folder from specialFolderId rather than from folderName, and success
        /// means it returned 0. An exception from either call is logged and gives false.
        /// </summary>
        protected bool CreateSpecialFolderDirectoryIfNotExisting(string folderName, Guid specialFolderId)
        {
            try
            {
                if (!IOHelper.DirectoryExistsAsync(folderName, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
                {
                    return SpecialFoldersHelper.CreateSpecialFolderPath(specialFolderId) == 0;
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the Quick Launch path from UserAppDataFolder, so it must run after that value
        /// is updated. Example: H:\AppData gives H:\AppData\Microsoft\Internet Explorer\Quick
        /// Launch. The three User Pinned paths are rebuilt only on Windows 7 or later.
        /// </summary>
        protected void UpdateVuemAppDataRelatedValues()
        {
            AgentSettings.RuntimeValues.UserQuickLaunchFolder = AgentSettings.RuntimeValues.UserAppDataFolder + @"\Microsoft\Internet Explorer\Quick Launch";

            if (!VersionInfo.IsWindows7OrGreater())
            { return; }

            AgentSettings.RuntimeValues.UserTaskBarPinnedIconsFolder = AgentSettings.RuntimeValues.UserQuickLaunchFolder + @"\User Pinned\TaskBar";
            AgentSettings.RuntimeValues.UserStartMenuPinnedIconsFolder = AgentSettings.RuntimeValues.UserQuickLaunchFolder + @"\User Pinned\StartMenu";
            AgentSettings.RuntimeValues.UserImplicitAppShortcutsPinnedIconsFolder = AgentSettings.RuntimeValues.UserQuickLaunchFolder + @"\User Pinned\ImplicitAppShortcuts";
        }

        /// <summary>
        /// Creates the Quick Launch and pinned folders first, so the caches built next have
        /// somewhere to live. App icon and pinned caches are built only when app processing is on,
        /// and pinned caches need Windows 7 or later. Local pinned caches and their sync happen
        /// only when AppData is not local. The screen captures cache is always rebuilt.
        /// </summary>
        protected void RecreateCachesIfNeeded()
        {
            agentHelper.CreateQuickLaunchAndPinnedIconsFolders();
            if (AgentSettings.AgentActions.ProcessVuemApps)
            {
                agentHelper.CreateAppIconsCache();
                if (VersionInfo.IsWindows7OrGreater())
                {
                    agentHelper.CreatePinnedShortcutsCaches();
                    if (!SpecialFoldersHelper.IsUserSpecialFolderLocal(FolderIdentifiers.RoamingAppData))
                    {
                        agentHelper.CreateLocalPinnedShortcutsCaches();
                        agentHelper.SyncPinnedShortcutCaches();
                    }
                }
            }
            agentHelper.CreateScreenCapturesCache();
        }

        /// <summary>
        /// Runs the missing-folder check for each redirected folder, using the same setting names
        /// that flag it in CheckforSettingUpdate. Programs has no entry; it is handled together
        /// with StartMenu.
        /// </summary>
        protected void CheckforSpecialFolderExistence()
        {
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.Desktop, new[] { "DesktopRedirectedPath", "DesktopFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.StartMenu, new[] { "StartMenuRedirectedPath", "StartMenuFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.Documents, new[] { "PersonalRedirectedPath", "PersonalFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.Pictures, new[] { "PicturesRedirectedPath", "PicturesFollowsDocuments", "MyPicturesFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.Favorites, new[] { "FavoritesRedirectedPath", "FavoritesFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.RoamingAppData, new[] { "AppDataRedirectedPath", "AppDataFollowsDocuments" });
            // Before Vista, only the first six folders are checked, matching the flags set in
            // ExecuteEntityPolicySettings.
            if (!VersionInfo.IsWindowsVistaOrGreater())
                return;
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.Music, new[] { "MusicRedirectedPath", "MusicFollowsDocuments", "MyMusicFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.Videos, new[] { "VideoRedirectedPath", "VideoFollowsDocuments", "MyVideoFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.Contacts, new[] { "ContactsRedirectedPath", "ContactsFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.Downloads, new[] { "DownloadsRedirectedPath", "DownloadsFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.Links, new[] { "LinksRedirectedPath", "LinksFollowsDocuments" });
            SpecialFolderCreateIfNotExisted(FolderIdentifiers.SavedSearches, new[] { "SearchesRedirectedPath", "SearchesFollowsDocuments" });
            return;
        }

        /// <summary>
        /// Sets the flag of each folder whose setting names match item.Name, using ordinal string
        /// equality. Eleven of the twelve folders are flagged on any name match. Pictures is
        /// flagged only when item.Value differs from the PreviousSettings entry with the same name.
        /// Before Vista, it returns before checking Music, Videos, Contacts, Downloads, Links and
        /// Searches.
        /// </summary>
        protected void CheckforSettingUpdate(VUEMUSVConfigurationSetting item, ref bool desktopRedirectionUpdated, ref bool startMenuRedirectionUpdated, ref bool personalRedirectionUpdated, ref bool picturesRedirectionUpdated, ref bool musicRedirectionUpdated, ref bool videoRedirectionUpdated, ref bool favoritesRedirectionUpdated, ref bool appDataRedirectionUpdated, ref bool contactsRedirectionUpdated, ref bool downloadsRedirectionUpdated, ref bool linksRedirectionUpdated, ref bool searchesRedirectionUpdated)
        {
            if (item.Name == "DesktopRedirectedPath" || item.Name == "DesktopFollowsDocuments")
            {
                desktopRedirectionUpdated = true;
            }

            if (item.Name == "StartMenuRedirectedPath" || item.Name == "StartMenuFollowsDocuments")
            {
                startMenuRedirectionUpdated = true;
            }

            if (item.Name == "PersonalRedirectedPath" || item.Name == "PersonalFollowsDocuments")
            {
                personalRedirectionUpdated = true;
            }

            if (item.Name == "PicturesRedirectedPath" || item.Name == "PicturesFollowsDocuments" || item.Name == "MyPicturesFollowsDocuments")
            {
                // An item that differs from its previous entry only in fields other than Value
                // therefore leaves the Pictures flag unset. Example: the same
                // PicturesRedirectedPath value with another field changed sets no flag.
                if (item.Value != PreviousSettings.Find(p => p.Name == item.Name).Value)
                {
                    picturesRedirectionUpdated = true;
                }
            }

            if (item.Name == "FavoritesRedirectedPath" || item.Name == "FavoritesFollowsDocuments")
            {
                favoritesRedirectionUpdated = true;
            }

            if (item.Name == "AppDataRedirectedPath" || item.Name == "AppDataFollowsDocuments")
            {
                appDataRedirectionUpdated = true;
            }

            // Same Vista cut-off as the first-run branch and CheckforSpecialFolderExistence, so
            // the newer folders are never flagged on older systems.
            if (!VersionInfo.IsWindowsVistaOrGreater())
                return;

            if (item.Name == "MusicRedirectedPath" || item.Name == "MusicFollowsDocuments" || item.Name == "MyMusicFollowsDocuments")
            {
                musicRedirectionUpdated = true;
            }

            if (item.Name == "VideoRedirectedPath" || item.Name == "VideoFollowsDocuments" || item.Name == "MyVideoFollowsDocuments")
            {
                videoRedirectionUpdated = true;
            }

            if (item.Name == "ContactsRedirectedPath" || item.Name == "ContactsFollowsDocuments")
            {
                contactsRedirectionUpdated = true;
            }

            if (item.Name == "DownloadsRedirectedPath" || item.Name == "DownloadsFollowsDocuments")
            {
                downloadsRedirectionUpdated = true;
            }

            if (item.Name == "LinksRedirectedPath" || item.Name == "LinksFollowsDocuments")
            {
                linksRedirectionUpdated = true;
            }

            if (item.Name == "SearchesRedirectedPath" || item.Name == "SearchesFollowsDocuments")
            {
                searchesRedirectionUpdated = true;
            }

        }

        /// <summary>
        /// Each Remove*FromHistory method removes, from AppliedSettings, the names that
        /// CheckforSettingUpdate and CheckforSpecialFolderExistence use for its folder.
        /// </summary>
        protected void RemoveSearchesRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("SearchesRedirectedPath");
            RemoveSettingFromExecutionHistory("SearchesFollowsDocuments");
        }

        protected void RemoveLinksRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("LinksRedirectedPath");
            RemoveSettingFromExecutionHistory("LinksFollowsDocuments");
        }

        protected void RemoveDownloadsRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("DownloadsRedirectedPath");
            RemoveSettingFromExecutionHistory("DownloadsFollowsDocuments");
        }

        protected void RemoveContactsRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("ContactsRedirectedPath");
            RemoveSettingFromExecutionHistory("ContactsFollowsDocuments");
        }

        protected void RemoveAppDataRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("AppDataRedirectedPath");
            RemoveSettingFromExecutionHistory("AppDataFollowsDocuments");
        }

        protected void RemoveFavoritesRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("FavoritesRedirectedPath");
            RemoveSettingFromExecutionHistory("FavoritesFollowsDocuments");
        }

        /// <summary>
        /// Video, Music and Pictures also remove their My*FollowsDocuments name, because that
        /// setting flags the folder too.
        /// </summary>
        protected void RemoveVideosRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("VideoRedirectedPath");
            RemoveSettingFromExecutionHistory("VideoFollowsDocuments");
            RemoveSettingFromExecutionHistory("MyVideoFollowsDocuments");
        }

        protected void RemoveMusicRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("MusicRedirectedPath");
            RemoveSettingFromExecutionHistory("MusicFollowsDocuments");
            RemoveSettingFromExecutionHistory("MyMusicFollowsDocuments");
        }

        protected void RemovePicturesRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("PicturesRedirectedPath");
            RemoveSettingFromExecutionHistory("PicturesFollowsDocuments");
            RemoveSettingFromExecutionHistory("MyPicturesFollowsDocuments");
        }

        protected void RemovePersonalRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("PersonalRedirectedPath");
            RemoveSettingFromExecutionHistory("PersonalFollowsDocuments");
        }

        protected void RemoveStartMenuRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("StartMenuRedirectedPath");
            RemoveSettingFromExecutionHistory("StartMenuFollowsDocuments");
        }

        protected void RemoveDesktopRedirectionSettingsFromHistory()
        {
            RemoveSettingFromExecutionHistory("DesktopRedirectedPath");
            RemoveSettingFromExecutionHistory("DesktopFollowsDocuments");
        }

        /// <summary>
        /// Removes only the first AppliedSettings entry with exactly this name; any later entries
        /// with the same name stay in the list.
        /// </summary>
        protected void RemoveSettingFromExecutionHistory(string settingName)
        {
            //Policy execution failed, so let's remove it from history in order do not cause any loops
            VUEMUSVConfigurationSetting item = AppliedSettings.FirstOrDefault(p => p.Name == settingName);
            AppliedSettings.Remove(item);
        }

    }
}
