using Dravenor.Utilities.Utils;

namespace Dravenor.Agents.Configuration.Settings

{
    /// <summary>
    /// Exposes the persona settings
    /// </summary>
    public class VmwarePersona : BaseSettings<Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VmwarePersona()
        {
        }

        /// <summary>
        /// Checks if persona management is enabled or not
        /// </summary>
        public bool PersonaManagementEnabled => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.VpPersonaEnabled)]);

        /// <summary>
        /// Checks if vmware persona management is active
        /// </summary>
        public bool VpEnabled => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.VpEnabled)]);

        /// <summary>
        /// Gets the profile upload interval in minutes
        /// </summary>
        public int UploadProfileInterval
        {
            get
            {
                string value = this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.UploadProfileInterval)];

                // A missing or empty value gives a 10 minute interval. A non-numeric value throws
                // FormatException.
                if (string.IsNullOrEmpty(value))
                    return 10;
                else
                    return int.Parse(value);
            }
        }

        /// <summary>
        /// Checks if there is a central profile store
        /// </summary>
        public bool SetCentralProfileStore => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetCentralProfileStore)]);

        /// <summary>
        /// Gets the central profile store
        /// </summary>
        public string CentralProfileStore => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.CentralProfileStore)];

        /// <summary>
        /// Checks if we need to override the central profile store if our current operating system does not match with the previous one
        /// </summary>
        public bool CentralProfileOverride => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.CentralProfileOverride)]);

        /// <summary>
        /// Checks if we need to delete the local profile after we create the central store or not
        /// </summary>
        public bool DeleteLocalProfile => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DeleteLocalProfile)]);

        /// <summary>
        /// Checks if we need to delete the application data if the profile can not be recovered
        /// </summary>
        public bool DeleteLocalSettings => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DeleteLocalSettings)]);

        /// <summary>
        /// Checks if we need to roam local settings or not
        /// </summary>
        public bool RoamLocalSettings => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RoamLocalSettings)]);

        /// <summary>
        /// Checks if we need to enable background downloads for cloud files
        /// </summary>
        public bool EnableBackgroundDownload => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.EnableBackgroundDownload)]);

        /// <summary>
        /// Checks if we need to clean up CLFS files
        /// </summary>
        public bool CleanupClfsFiles => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.CleanupClfsFiles)]);

        /// <summary>
        /// Checks if we need to roam dynamic files
        /// </summary>
        public bool SetDynamicRoamingFiles => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetDynamicRoamingFiles)]);

        /// <summary>
        /// Gets the dynamic roaming files
        /// </summary>
        public string DynamicRoamingFiles => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DynamicRoamingFiles)];

        /// <summary>
        /// Checks if we need to dynamic roaming exceptions
        /// </summary>
        public bool SetDynamicRoamingFilesExceptions => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetDynamicRoamingFilesExceptions)]);

        /// <summary>
        /// Gets the dynamic roaming files exceptions
        /// </summary>
        public string DynamicRoamingFilesExceptions => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DynamicRoamingFilesExceptions)];

        /// <summary>
        /// Checks if we need to roam basic files
        /// </summary>
        public bool SetBasicRoamingFiles => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetBasicRoamingFiles)]);

        /// <summary>
        /// Gets the basic roaming files
        /// </summary>
        public string BasicRoamingFiles => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.BasicRoamingFiles)];

        /// <summary>
        /// Checks if we need to roam basic files exceptions
        /// </summary>
        public bool SetBasicRoamingFilesExceptions => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetBasicRoamingFilesExceptions)]);

        /// <summary>
        /// Gets the basic roaming files exceptions
        /// </summary>
        public string BasicRoamingFilesExceptions => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.BasicRoamingFilesExceptions)];

        /// <summary>
        /// Checks if we need to roam don't roam files
        /// </summary>
        public bool SetDontRoamFiles => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetDontRoamFiles)]);

        /// <summary>
        /// Gets the don't roam files
        /// </summary>
        public string DontRoamFiles => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DontRoamFiles)];

        /// <summary>
        /// Checks if we need to set don't roam files exceptions
        /// </summary>
        public bool SetDontRoamFilesExceptions => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetDontRoamFilesExceptions)]);

        /// <summary>
        /// Gets the don't roam files files exceptions
        /// </summary>
        public string DontRoamFilesExceptions => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DontRoamFilesExceptions)];

        /// <summary>
        /// Checks if we need to set background load folders
        /// </summary>
        public bool SetBackgroundLoadFolders => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetBackgroundLoadFolders)]);

        /// <summary>
        /// Gets the background load folders
        /// </summary>
        public string BackgroundLoadFolders => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.BackgroundLoadFolders)];

        /// <summary>
        /// Checks if we need to set background loading exceptions
        /// </summary>
        public bool SetBackgroundLoadFoldersExceptions => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetBackgroundLoadFoldersExceptions)]);

        /// <summary>
        /// Gets the background loading exceptions
        /// </summary>
        public string BackgroundLoadFoldersExceptions => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.BackgroundLoadFoldersExceptions)];

        /// <summary>
        /// Checks if we need to set excluded processes
        /// </summary>
        public bool SetExcludedProcesses => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetExcludedProcesses)]);

        /// <summary>
        /// Gets the excluded processes
        /// </summary>
        public string ExcludedProcesses => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.ExcludedProcesses)];

        /// <summary>
        /// Checks if we need to hide the offline icon
        /// </summary>
        public bool HideOfflineIcon => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.HideOfflineIcon)]);

        /// <summary>
        /// Checks if we need to hide file copy progress
        /// </summary>
        public bool HideFileCopyProgress => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.HideFileCopyProgress)]);

        /// <summary>
        /// Gets the file copy minimum size in KB
        /// </summary>
        public int FileCopyMinSize
        {
            get
            {
                string value = this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.FileCopyMinSize)];

                // A missing or empty value gives 50 KB. A non-numeric value throws
                // FormatException.
                if (string.IsNullOrEmpty(value))
                    return 50;
                else
                    return int.Parse(value);
            }
        }

        /// <summary>
        /// Checks if we need to enable error alerts on the tray icon
        /// </summary>
        public bool EnableTrayIconErrorAlerts => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.EnableTrayIconErrorAlerts)]);

        /// <summary>
        /// Checks if we need to set log path
        /// </summary>
        public bool SetLogPath => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetLogPath)]);

        /// <summary>
        /// Gets the log path
        /// </summary>
        public string LogPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.LogPath)];

        /// <summary>
        /// Checks if we need to set the logging destination
        /// </summary>
        public bool SetLoggingDestination => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetLoggingDestination)]);

        /// <summary>
        /// Checks if we need to log to file
        /// </summary>
        public bool LogToFile => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.LogToFile)]);

        /// <summary>
        /// Checks if we need to log to debug port
        /// </summary>
        public bool LogToDebugPort => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.LogToDebugPort)]);

        /// <summary>
        /// Checks if we need to set logging flags
        /// </summary>
        public bool SetLoggingFlags => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetLoggingFlags)]);

        /// <summary>
        /// Checks if we need to log errors
        /// </summary>
        public bool LogError => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.LogError)]);

        /// <summary>
        /// Checks if we need to log information
        /// </summary>
        public bool LogInformation => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.LogInformation)]);

        /// <summary>
        /// Checks if need to log debugs
        /// </summary>
        public bool LogDebug => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.LogDebug)]);

        /// <summary>
        /// Checks if need to set debug flags
        /// </summary>
        public bool SetDebugFlags => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetDebugFlags)]);

        /// <summary>
        /// Checks if we need to log errors to the debug port
        /// </summary>
        public bool DebugError => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DebugError)]);

        /// <summary>
        /// Checks if we need to log information to the debug port
        /// </summary>
        public bool DebugInformation => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DebugInformation)]);

        /// <summary>
        /// Checks if we need to log to the debug por
        /// </summary>
        public bool DebugPorts => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DebugPorts)]);

        /// <summary>
        /// Checks if we need to add admin group to redirected folders
        /// </summary>
        public bool AddAdminGroupToRedirectedFolders => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.AddAdminGroupToRedirectedFolders)]);

        /// <summary>
        /// Checks if we need to redirect application data
        /// </summary>
        public bool RedirectApplicationData => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectApplicationData)]);

        /// <summary>
        /// Gets the application data redirected path
        /// </summary>
        public string ApplicationDataRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.ApplicationDataRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect contacts
        /// </summary>
        public bool RedirectContacts => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectContacts)]);

        /// <summary>
        /// Gets the contacts redirected path
        /// </summary>
        public string ContactsRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.ContactsRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect cookies
        /// </summary>
        public bool RedirectCookies => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectCookies)]);

        /// <summary>
        /// Gets the cookies redirected path
        /// </summary>
        public string CookiesRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.CookiesRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect desktop
        /// </summary>
        public bool RedirectDesktop => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectDesktop)]);

        /// <summary>
        /// Gets the desktop redirected path
        /// </summary>
        public string DesktopRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DesktopRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect downloads
        /// </summary>
        public bool RedirectDownloads => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectDownloads)]);

        /// <summary>
        /// Gets the downloads redirected path
        /// </summary>
        public string DownloadsRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.DownloadsRedirectedPath)];
        /// <summary>
        /// Checks if we need to redirect favorites
        /// </summary>
        public bool RedirectFavorites => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectFavorites)]);

        /// <summary>
        /// Gets the favorites redirected path
        /// </summary>
        public string FavoritesRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.FavoritesRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect history
        /// </summary>
        public bool RedirectHistory => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectHistory)]);

        /// <summary>
        /// Gets the history redirected path
        /// </summary>
        public string HistoryRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.HistoryRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect links
        /// </summary>
        public bool RedirectLinks => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectLinks)]);

        /// <summary>
        /// Gets the links redirected path
        /// </summary>
        public string LinksRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.LinksRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect my documents
        /// </summary>
        public bool RedirectMyDocuments => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectMyDocuments)]);

        /// <summary>
        /// Gets the my documents redirected path
        /// </summary>
        public string MyDocumentsRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.MyDocumentsRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect my music
        /// </summary>
        public bool RedirectMyMusic => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectMyMusic)]);

        /// <summary>
        /// Gets the my music redirected path
        /// </summary>
        public string MyMusicRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.MyMusicRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect my pictures
        /// </summary>
        public bool RedirectMyPictures => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectMyPictures)]);

        /// <summary>
        /// Gets the my pictures redirected path
        /// </summary>
        public string MyPicturesRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.MyPicturesRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect my videos
        /// </summary>
        public bool RedirectMyVideos => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectMyVideos)]);

        /// <summary>
        /// Gets the my videos redirected path
        /// </summary>
        public string MyVideosRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.MyVideosRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect network neighborhood
        /// </summary>
        public bool RedirectNetworkNeighborhood => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectNetworkNeighborhood)]);

        /// <summary>
        /// Gets the network neighboorhood redirected path
        /// </summary>
        public string NetworkNeighborhoodRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.NetworkNeighborhoodRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect printer neighborhood
        /// </summary>
        public bool RedirectPrinterNeighborhood => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectPrinterNeighborhood)]);

        /// <summary>
        /// Gets the printer neighborhood redirected path
        /// </summary>
        public string PrinterNeighborhoodRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.PrinterNeighborhoodRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect recent items
        /// </summary>
        public bool RedirectRecentItems => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectRecentItems)]);

        /// <summary>
        /// Gets the recent items redirected path
        /// </summary>
        public string RecentItemsRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RecentItemsRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect saved games
        /// </summary>
        public bool RedirectSavedGames => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectSavedGames)]);

        /// <summary>
        /// Gets the saved games redirected path
        /// </summary>
        public string SavedGamesRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SavedGamesRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect searches
        /// </summary>
        public bool RedirectSearches => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectSearches)]);

        /// <summary>
        /// Gets the searches redirected path
        /// </summary>
        public string SearchesRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SearchesRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect sendto
        /// </summary>
        public bool RedirectSendTo => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectSendTo)]);

        /// <summary>
        /// Gets the searchessendto redirected path
        /// </summary>
        public string SendToRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SendToRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect the startmenu
        /// </summary>
        public bool RedirectStartMenu => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectStartMenu)]);

        /// <summary>
        /// Gets the start menu redirected path
        /// </summary>
        public string StartMenuRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.StartMenuRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect startup
        /// </summary>
        public bool RedirectStartupItems => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectStartupItems)]);

        /// <summary>
        /// Gets the startup redirected path
        /// </summary>
        public string StartupItemsRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.StartupItemsRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect templates
        /// </summary>
        public bool RedirectTemplates => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectTemplates)]);

        /// <summary>
        /// Gets the templates redirected path
        /// </summary>
        public string TemplatesRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.TemplatesRedirectedPath)];

        /// <summary>
        /// Checks if we need to redirect temporary internet files
        /// </summary>
        public bool RedirectTemporaryInternetFiles => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.RedirectTemporaryInternetFiles)]);

        /// <summary>
        /// Gets the temporary internet files redirected path
        /// </summary>
        public string TemporaryInternetFilesRedirectedPath => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.TemporaryInternetFilesRedirectedPath)];

        /// <summary>
        /// Checks if we need to set fr exclusions
        /// </summary>
        public bool SetFrExclusions => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetFrExclusions)]);

        /// <summary>
        /// Gets the fr exclusions
        /// </summary>
        public string FrExclusions => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.FrExclusions)];

        /// <summary>
        /// Checks if we need to set fr exclusions exceptions
        /// </summary>
        public bool SetFrExclusionsExceptions => GetBooleanValue(this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.SetFrExclusionsExceptions)]);

        /// <summary>
        /// Gets the fr exclusions exceptions
        /// </summary>
        public string FrExclusionsExceptions => this[nameof(Dravenor.Vuem.Common.Libraries.VUEMPersonaConfigurationSetting.FrExclusionsExceptions)];
    }
}
