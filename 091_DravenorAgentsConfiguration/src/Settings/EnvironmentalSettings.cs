/*
 * Maps environment-related configuration entries to typed, read-only properties. Each getter looks
 * up one string by key through the indexer inherited from BaseSettings<VUEMEnvironmentalSetting>,
 * then either returns it raw or converts it with GetBooleanValue. Nothing is cached here, so every
 * read performs a fresh lookup and reflects whatever the base class holds at that moment. Several
 * booleans act as switches paired with a string property that holds the related value, such as
 * RestrictCpl with RestrictCplList or SetWallpaper with Wallpaper and WallpaperStyle. None of
 * those strings is split or checked in this class.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    /// <summary>
    /// Adds no state of its own; the lookup indexer and GetBooleanValue both come from
    /// BaseSettings, and the empty constructor leaves all setup to the base class.
    /// </summary>
    public class EnvironmentalSettings : BaseSettings<VUEMEnvironmentalSetting>
    {
        public EnvironmentalSettings()
        {

        }

        /// <summary>
        /// Read separately from ProcessEnvironmentalSettingsForAdmins below; neither getter
        /// consults the other, so any combination of the two is up to the caller.
        /// </summary>
        public bool ProcessEnvironmentalSettings
        {
            get
            {
                return GetBooleanValue(this[@"ProcessEnvironmentalSettings"]);
            }
        }

        public bool ProcessEnvironmentalSettingsForAdmins
        {
            get
            {
                return GetBooleanValue(this[@"ProcessEnvironmentalSettingsForAdmins"]);
            }
        }

        public bool HideSystemClock
        {
            get
            {
                return GetBooleanValue(this[@"HideSystemClock"]);
            }
        }

        /// <summary>
        /// The key is "DesktopBackgroundColor", which is the spelling of the DesktopBackGroundColor
        /// property below but not its key; keep the two apart when renaming or adding entries.
        /// </summary>
        public bool SetDesktopBackGroundColor
        {
            get
            {
                return GetBooleanValue(this[@"DesktopBackgroundColor"]);
            }
        }

        /// <summary>
        /// Returned exactly as stored under "DesktopBackgroundColorValue", whatever
        /// SetDesktopBackGroundColor says; no colour format is parsed or checked here.
        /// </summary>
        public string DesktopBackGroundColor
        {
            get
            {
                return this[@"DesktopBackgroundColorValue"];
            }
        }


        public bool HideNetworkIcon
        {
            get
            {
                return GetBooleanValue(this[@"HideNetworkIcon"]);
            }
        }

        public bool BootToDesktopInsteadOfStart
        {
            get
            {
                return GetBooleanValue(this[@"BootToDesktopInsteadOfStart"]);
            }
        }

        public bool DisableTLcorner
        {
            get
            {
                return GetBooleanValue(this[@"DisableTLcorner"]);
            }
        }

        public bool DisableCharmsHint
        {
            get
            {
                return GetBooleanValue(this[@"DisableCharmsHint"]);
            }
        }

        public bool NoPropertiesMyComputer
        {
            get
            {
                return GetBooleanValue(this[@"NoPropertiesMyComputer"]);
            }
        }

        public bool NoPropertiesRecycleBin
        {
            get
            {
                return GetBooleanValue(this[@"NoPropertiesRecycleBin"]);
            }
        }

        public bool NoPropertiesMyDocuments
        {
            get
            {
                return GetBooleanValue(this[@"NoPropertiesMyDocuments"]);
            }
        }

        public bool DisableTaskMgr
        {
            get
            {
                return GetBooleanValue(this[@"DisableTaskMgr"]);
            }
        }

        public bool NoTrayContextMenu
        {
            get
            {
                return GetBooleanValue(this[@"NoTrayContextMenu"]);
            }
        }

        public bool NoViewContextMenu
        {
            get
            {
                return GetBooleanValue(this[@"NoViewContextMenu"]);
            }
        }

        public bool HideCommonPrograms
        {
            get
            {
                return GetBooleanValue(this[@"HideCommonPrograms"]);
            }
        }

        public bool RemoveRunFromStartMenu
        {
            get
            {
                return GetBooleanValue(this[@"RemoveRunFromStartMenu"]);
            }
        }

        /// <summary>
        /// The key is the literal "HideAdmingTools", not the property name, so renaming the
        /// property leaves the lookup unchanged.
        /// </summary>
        public bool HideAdministrativeTools
        {
            get
            {
                return GetBooleanValue(this[@"HideAdmingTools"]);
            }
        }

        public bool HideNetworkConnections
        {
            get
            {
                return GetBooleanValue(this[@"HideNetworkConnections"]);
            }
        }

        public bool HideHelp
        {
            get
            {
                return GetBooleanValue(this[@"HideHelp"]);
            }
        }

        public bool HideWindowsUpdate
        {
            get
            {
                return GetBooleanValue(this[@"HideWindowsUpdate"]);
            }
        }

        public bool HideTurnOff
        {
            get
            {
                return GetBooleanValue(this[@"HideTurnOff"]);
            }
        }

        public bool ForceLogoff
        {
            get
            {
                return GetBooleanValue(this[@"ForceLogoff"]);
            }
        }

        public bool HideFind
        {
            get
            {
                return GetBooleanValue(this[@"HideFind"]);
            }
        }

        public bool NoProgramsCpl
        {
            get
            {
                return GetBooleanValue(this[@"NoProgramsCpl"]);
            }
        }

        public bool DisableCmd
        {
            get
            {
                return GetBooleanValue(this[@"DisableCmd"]);
            }
        }

        public bool DisableCmdScripts
        {
            get
            {
                return GetBooleanValue(this[@"DisableCmdScripts"]);
            }
        }

        public bool DisableRegistryEditing
        {
            get
            {
                return GetBooleanValue(this[@"DisableRegistryEditing"]);
            }
        }

        public bool DisableSilentRegedit
        {
            get
            {
                return GetBooleanValue(this[@"DisableSilentRegedit"]);
            }
        }

        public bool RemoveContextMenuManageItem
        {
            get
            {
                return GetBooleanValue(this[@"RemoveContextMenuManageItem"]);
            }
        }

        public bool NoNetConnectDisconnect
        {
            get
            {
                return GetBooleanValue(this[@"NoNetConnectDisconnect"]);
            }
        }

        public bool NoNtSecurity
        {
            get
            {
                return GetBooleanValue(this[@"NoNtSecurity"]);
            }
        }

        public bool HideControlPanel
        {
            get
            {
                return GetBooleanValue(this[@"HideControlPanel"]);
            }
        }

        /// <summary>
        /// Switch for the list in RestrictCplList; the list is read even when this returns false.
        /// </summary>
        public bool RestrictCpl
        {
            get
            {
                return GetBooleanValue(this[@"RestrictCpl"]);
            }
        }


        /// <summary>
        /// Raw string with no splitting or trimming; whatever separator it uses has to be handled
        /// by the consumer.
        /// </summary>
        public string RestrictCplList => this[@"RestrictCplList"];

        public bool DisallowCpl
        {
            get
            {
                return GetBooleanValue(this[@"DisallowCpl"]);
            }
        }


        /// <summary>
        /// Like RestrictCplList, this is a raw string paired with the DisallowCpl switch and is
        /// read regardless of that switch.
        /// </summary>
        public string DisallowCplList => this[@"DisallowCplList"];

        public bool NoMyComputerIcon
        {
            get
            {
                return GetBooleanValue(this[@"NoMyComputerIcon"]);
            }
        }

        public bool NoRecycleBinIcon
        {
            get
            {
                return GetBooleanValue(this[@"NoRecycleBinIcon"]);
            }
        }

        public bool NoMyDocumentsIcon
        {
            get
            {
                return GetBooleanValue(this[@"NoMyDocumentsIcon"]);
            }
        }

        public bool TurnOffpersonalizedmenus
        {
            get
            {
                return GetBooleanValue(this[@"TurnOffpersonalizedmenus"]);
            }
        }

        public bool ClearRecentprogramslist
        {
            get
            {
                return GetBooleanValue(this[@"ClearRecentprogramslist"]);
            }
        }

        public bool Turnoffnotificationareacleanup
        {
            get
            {
                return GetBooleanValue(this[@"Turnoffnotificationareacleanup"]);
            }
        }

        public bool LockTaskbar
        {
            get
            {
                return GetBooleanValue(this[@"LockTaskbar"]);
            }
        }

        /// <summary>
        /// Pairs with ExplorerHiddenDrives, just as RestrictSpecifiedDrivesFromExplorer pairs with
        /// ExplorerRestrictedDrives; the two flags and their strings are independent entries.
        /// </summary>
        public bool HideSpecifiedDrivesFromExplorer
        {
            get
            {
                return GetBooleanValue(this[@"HideSpecifiedDrivesFromExplorer"]);
            }
        }

        /// <summary>
        /// Returned unparsed, so drive letters or any other encoding stay in stored form.
        /// </summary>
        public string ExplorerHiddenDrives => this[@"ExplorerHiddenDrives"];

        public bool RestrictSpecifiedDrivesFromExplorer
        {
            get
            {
                return GetBooleanValue(this[@"RestrictSpecifiedDrivesFromExplorer"]);
            }
        }

        public string ExplorerRestrictedDrives => this[@"ExplorerRestrictedDrives"];

        /// <summary>
        /// Reads the key "SetSpecificTheme", without the "File" suffix the property name has.
        /// </summary>
        public bool SetSpecificThemeFile
        {
            get
            {
                return GetBooleanValue(this[@"SetSpecificTheme"]);
            }
        }

        /// <summary>
        /// The key is "SetSpecificThemeValue", so the value's key carries the "Set" prefix while
        /// the property name does not.
        /// </summary>
        public string SpecificThemeFileValue => this[@"SetSpecificThemeValue"];

        public bool SetVisualStyleFile
        {
            get
            {
                return GetBooleanValue(this[@"SetVisualStyleFile"]);
            }
        }

        /// <summary>
        /// Reads "SetVisualStyleFileValue"; like the theme value, the key and the property name
        /// differ by the "Set" prefix.
        /// </summary>
        public string VisualStyleFileValue => this[@"SetVisualStyleFileValue"];

        public bool SetWallpaper
        {
            get
            {
                return GetBooleanValue(this[@"SetWallpaper"]);
            }
        }

        /// <summary>
        /// The key is "WallpaperFile"; this string and WallpaperStyle are read independently of the
        /// SetWallpaper switch.
        /// </summary>
        public string Wallpaper => this[@"WallpaperFile"];

        /// <summary>
        /// Returned unparsed; no set of allowed style values is enforced in this class.
        /// </summary>
        public string WallpaperStyle => this[@"WallpaperStyle"];

        public bool HideNetworkInExplorer
        {
            get
            {
                return GetBooleanValue(this[@"HideNetworkInExplorer"]);
            }
        }

        public bool HideLibrairiesInExplorer
        {
            get
            {
                return GetBooleanValue(this[@"HideLibrairiesInExplorer"]);
            }
        }

        /// <summary>
        /// Switch for the DisabledKnownFolders string below, which is likewise returned raw.
        /// </summary>
        public bool DisableSpecifiedKnownFolders
        {
            get
            {
                return GetBooleanValue(this[@"DisableSpecifiedKnownFolders"]);
            }
        }

        public string DisabledKnownFolders
        {
            get
            {
                return this[@"DisabledKnownFolders"];
            }
        }
    }
}
