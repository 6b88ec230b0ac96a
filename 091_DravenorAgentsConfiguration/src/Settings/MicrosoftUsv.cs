/*
 * Exposes the USV configuration entries as read-only properties: master switches,
 * folder-redirection flags with their target paths, the "follows documents" flags for pictures,
 * music and video, roaming-profile and RDS paths, and profile behaviour flags. Each key matches
 * its property name exactly. Booleans go through GetBooleanValue, strings are returned raw, and
 * every read performs a fresh lookup.
 */
namespace Dravenor.Agents.Configuration.Settings
{
    using Dravenor.Vuem.Common.Libraries;
    /// <summary>
    /// Adds no state and performs no checks; a path property does not look at its Process or Set
    /// flag before returning the stored string.
    /// </summary>
    public class MicrosoftUsv : BaseSettings<VUEMUSVConfigurationSetting>
    {
        public MicrosoftUsv()
        {

        }

        /// <summary>
        /// Read independently of ProcessUsvConfigurationForAdmins; combining the two is left to the
        /// caller.
        /// </summary>
        public bool ProcessUsvConfiguration => GetBooleanValue(this["ProcessUsvConfiguration"]);

        public bool ProcessUsvConfigurationForAdmins => GetBooleanValue(this["ProcessUsvConfigurationForAdmins"]);

        /// <summary>
        /// A separate switch from the per-folder flags below; none of those getters depends on this
        /// value.
        /// </summary>
        public bool ProcessFoldersRedirectionConfiguration => GetBooleanValue(this["ProcessFoldersRedirectionConfiguration"]);

        public bool DeleteLocalRedirectedFolders => GetBooleanValue(this["DeleteLocalRedirectedFolders"]);

        public bool ProcessDesktopRedirection => GetBooleanValue(this["ProcessDesktopRedirection"]);

        public string DesktopRedirectedPath => this["DesktopRedirectedPath"];

        public bool ProcessStartMenuRedirection => GetBooleanValue(this["ProcessStartMenuRedirection"]);

        public string StartMenuRedirectedPath => this["StartMenuRedirectedPath"];

        public bool ProcessPersonalRedirection => GetBooleanValue(this["ProcessPersonalRedirection"]);

        public string PersonalRedirectedPath => this["PersonalRedirectedPath"];

        public bool ProcessPicturesRedirection => GetBooleanValue(this["ProcessPicturesRedirection"]);

        public string PicturesRedirectedPath => this["PicturesRedirectedPath"];

        /// <summary>
        /// Its own entry, read separately from ProcessPicturesRedirection and
        /// PicturesRedirectedPath; the same pattern holds for the music and video flags.
        /// </summary>
        public bool MyPicturesFollowsDocuments => GetBooleanValue(this["MyPicturesFollowsDocuments"]);

        public bool ProcessMusicRedirection => GetBooleanValue(this["ProcessMusicRedirection"]);

        public string MusicRedirectedPath => this["MusicRedirectedPath"];

        public bool MyMusicFollowsDocuments => GetBooleanValue(this["MyMusicFollowsDocuments"]);

        public bool ProcessVideoRedirection => GetBooleanValue(this["ProcessVideoRedirection"]);

        public string VideoRedirectedPath => this["VideoRedirectedPath"];

        public bool MyVideoFollowsDocuments => GetBooleanValue(this["MyVideoFollowsDocuments"]);

        public bool ProcessFavoritesRedirection => GetBooleanValue(this["ProcessFavoritesRedirection"]);

        public string FavoritesRedirectedPath => this["FavoritesRedirectedPath"];

        public bool ProcessAppDataRedirection => GetBooleanValue(this["ProcessAppDataRedirection"]);

        public string AppDataRedirectedPath => this["AppDataRedirectedPath"];

        public bool ProcessContactsRedirection => GetBooleanValue(this["ProcessContactsRedirection"]);

        public string ContactsRedirectedPath => this["ContactsRedirectedPath"];

        public bool ProcessDownloadsRedirection => GetBooleanValue(this["ProcessDownloadsRedirection"]);

        public string DownloadsRedirectedPath => this["DownloadsRedirectedPath"];

        public bool ProcessLinksRedirection => GetBooleanValue(this["ProcessLinksRedirection"]);

        public string LinksRedirectedPath => this["LinksRedirectedPath"];

        public bool ProcessSearchesRedirection => GetBooleanValue(this["ProcessSearchesRedirection"]);

        public string SearchesRedirectedPath => this["SearchesRedirectedPath"];

        /// <summary>
        /// Switch paired with WindowsRoamingProfilesPath; the path is returned whether or not this
        /// flag is set.
        /// </summary>
        public bool SetWindowsRoamingProfilesPath => GetBooleanValue(this["SetWindowsRoamingProfilesPath"]);

        public string WindowsRoamingProfilesPath => this["WindowsRoamingProfilesPath"];

        public bool SetRdsRoamingProfilesPath => GetBooleanValue(this["SetRdsRoamingProfilesPath"]);

        public string RdsRoamingProfilesPath => this["RdsRoamingProfilesPath"];

        public bool SetRdsHomeDrivePath => GetBooleanValue(this["SetRdsHomeDrivePath"]);

        /// <summary>
        /// The path and the drive letter below are separate entries, and neither is checked against
        /// the other here.
        /// </summary>
        public string RdsHomeDrivePath => this["RdsHomeDrivePath"];

        public string RdsHomeDriveLetter => this["RdsHomeDriveLetter"];

        public bool SetRoamingProfilesFoldersExclusions => GetBooleanValue(this["SetRoamingProfilesFoldersExclusions"]);

        /// <summary>
        /// Returned unparsed, so any list format has to be handled by the consumer.
        /// </summary>
        public string RoamingProfilesFoldersExclusions => this["RoamingProfilesFoldersExclusions"];

        /// <summary>
        /// The remaining profile flags are independent booleans, each read from its own entry on
        /// every access.
        /// </summary>
        public bool DeleteRoamingCachedProfiles => GetBooleanValue(this["DeleteRoamingCachedProfiles"]);

        public bool AddAdminGroupToRup => GetBooleanValue(this["AddAdminGroupToRup"]);

        public bool CompatibleRupSecurity => GetBooleanValue(this["CompatibleRupSecurity"]);

        public bool DisableSlowLinkDetect => GetBooleanValue(this["DisableSlowLinkDetect"]);

        public bool SlowLinkProfileDefault => GetBooleanValue(this["SlowLinkProfileDefault"]);
    }
}
