using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    /// <summary>
    /// Each property reads its stored value by the enum member's name. Renaming a
    /// VUEMUPMConfigurationSetting member therefore changes the key that is looked up.
    /// </summary>
    public class ObrotroUpm : BaseSettings<VUEMUPMConfigurationSetting>
    {
        public ObrotroUpm() {
		}

        #region Global

        /// <summary>
        /// Gets the management enabled.
        /// </summary>
        /// <value>
        /// The management enabled.
        /// </value>
        public bool ManagementEnabled {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ManagementEnabled.ToString()]);
            }
        }

        /// <summary>
        /// Gets the service active.
        /// </summary>
        /// <value>
        /// The service active.
        /// </value>
        public bool ServiceActive {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ServiceActive.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set processed groups].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [set processed groups]; otherwise, <c>false</c>.
        /// </value>
        public bool SetProcessedGroups {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetProcessedGroups.ToString()]);
            }
        }

        /// <summary>
        /// Gets the processed groups list.
        /// </summary>
        /// <value>
        /// The processed groups list.
        /// </value>
        public string ProcessedGroupsList {
            get {
                // The raw stored string is returned unparsed and may be null or empty. The paired
                // SetProcessedGroups flag is a separate value, so this one can be present while
                // that flag is false.
                return this[VUEMUPMConfigurationSetting.ProcessedGroupsList.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set excluded groups].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set excluded groups]; otherwise, <c>false</c>.
        /// </value>
        public bool SetExcludedGroups {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetExcludedGroups.ToString()]);
            }
        }

        /// <summary>
        /// Gets the excluded groups list.
        /// </summary>
        /// <value>
        /// The excluded groups list.
        /// </value>
        public string ExcludedGroupsList {
            get {
                // The raw string is returned and may be null or empty. The SetExcludedGroups flag
                // is read separately.
                return this[VUEMUPMConfigurationSetting.ExcludedGroupsList.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [process admins].
        /// </summary>
        /// <value>
        /// <c>true</c> if [process admins]; otherwise, <c>false</c>.
        /// </value>
        public bool ProcessAdmins {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ProcessAdmins.ToString()]);
            }
        }

        #endregion

        #region Controller

        /// <summary>
        /// Gets a value indicating whether [set path to user store].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set path to user store]; otherwise, <c>false</c>.
        /// </value>
        public bool SetPathToUserStore {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetPathToUserStore.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [migrate user store].
        /// </summary>
        /// <value>
        /// <c>true</c> if [migrate user store]; otherwise, <c>false</c>.
        /// </value>
        public bool MigrateUserStore {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.MigrateUserStore.ToString()]);
            }
        }

        /// <summary>
        /// Gets the path to user store.
        /// </summary>
        /// <value>
        /// The path to user store.
        /// </value>
        public string PathToUserStore {
            get {
                // The raw stored path is returned. No check ties it to SetPathToUserStore.
                return this[VUEMUPMConfigurationSetting.PathToUserStore.ToString()];
            }
        }

        /// <summary>
        /// Gets the migrate user store path.
        /// </summary>
        /// <value>
        /// The migrate user store path.
        /// </value>
        public string MigrateUserStorePath {
            get {
                return this[VUEMUPMConfigurationSetting.MigrateUserStorePath.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set path to VHD store].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set path to VHD store]; otherwise, <c>false</c>.
        /// </value>
        public bool SetPathToVhdStore {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetPathToVhdStore.ToString()]);
            }
        }

        /// <summary>
        /// Gets the path to VHD store.
        /// </summary>
        /// <value>
        /// The path to VHD store.
        /// </value>
        public string PathToVhdStore {
            get {
                return this[VUEMUPMConfigurationSetting.PathToVhdStore.ToString()];
            }
        }

        #endregion

        #region Processing

        /// <summary>
        /// Gets a value indicating whether [ps mid session write back].
        /// </summary>
        /// <value>
        /// <c>true</c> if [ps mid session write back]; otherwise, <c>false</c>.
        /// </value>
        public bool PsMidSessionWriteBack {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.PsMidSessionWriteBack.ToString()]);
            }
        }

		/// <summary>
		/// Gets a value indicating whether [offline support].
		/// </summary>
		/// <value>
		/// <c>true</c> if [offline support]; otherwise, <c>false</c>.
		/// </value>
		public bool OfflineSupport {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.OfflineSupport.ToString()]);
			}
		}

		/// <summary>
		/// Gets a value indicating whether [set multiple remote store replication].
		/// </summary>
		/// <value>
		/// <c>true</c> if [set multiple remote store replication]; otherwise, <c>false</c>.
		/// </value>
		public bool SetMultipleRemoteStoreReplication {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetMultipleRemoteStoreReplication.ToString()]);
			}
		}

		/// <summary>
		/// Gets the alternative remote store list.
		/// </summary>
		/// <value>
		/// The alternative remote store list.
		/// </value>
		public string AlternativeRemoteStoreList {
			get {
				return this[VUEMUPMConfigurationSetting.AlternativeRemoteStoreList.ToString()];
			}
		}

        /// <summary>
        /// Gets a value indicating whether [delete cached profiles on logoff].
        /// </summary>
        /// <value>
        /// <c>true</c> if [delete cached profiles on logoff]; otherwise, <c>false</c>.
        /// </value>
        public bool DeleteCachedProfilesOnLogoff {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.DeleteCachedProfilesOnLogoff.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set profile delete delay].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set profile delete delay]; otherwise, <c>false</c>.
        /// </value>
        public bool SetProfileDeleteDelay {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetProfileDeleteDelay.ToString()]);
            }
        }

        /// <summary>
        /// Gets the profile delete delay.
        /// </summary>
        /// <value>
        /// The profile delete delay.
        /// </value>
        public int ProfileDeleteDelay {
            get {
                var value = this[VUEMUPMConfigurationSetting.ProfileDeleteDelay.ToString()];
                // A missing or empty value gives 0. Non-numeric or out-of-range text makes
                // int.Parse throw instead of falling back.
                if (string.IsNullOrEmpty(value)) return 0;
                return int.Parse(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set migrate windows profiles to user store].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set migrate windows profiles to user store]; otherwise, <c>false</c>.
        /// </value>
        public bool SetMigrateWindowsProfilesToUserStore {
            get {
                return
                   GetBooleanValue(this[VUEMUPMConfigurationSetting.SetMigrateWindowsProfilesToUserStore.ToString()]);
            }
        }

        /// <summary>
        /// Gets the migrate windows profiles to user store.
        /// </summary>
        /// <value>
        /// The migrate windows profiles to user store.
        /// </value>
        public int MigrateWindowsProfilesToUserStore {
            get {
                var value = this[VUEMUPMConfigurationSetting.MigrateWindowsProfilesToUserStore.ToString()];
                // A missing or empty value gives 0. Malformed text throws from int.Parse.
                if (string.IsNullOrEmpty(value)) return 0;
                return int.Parse(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [automatic migration enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic migration enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool AutomaticMigrationEnabled {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.AutomaticMigrationEnabled.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set local profile conflict handling].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set local profile conflict handling]; otherwise, <c>false</c>.
        /// </value>
        public bool SetLocalProfileConflictHandling {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetLocalProfileConflictHandling.ToString()]);
            }
        }

        /// <summary>
        /// Gets the local profile conflict handling.
        /// </summary>
        /// <value>
        /// The local profile conflict handling.
        /// </value>
        public int LocalProfileConflictHandling {
            get {
                var value = this[VUEMUPMConfigurationSetting.LocalProfileConflictHandling.ToString()];
                // A missing or empty value gives 0. Malformed text throws from int.Parse.
                if (string.IsNullOrEmpty(value)) return 0;
                return int.Parse(value);
            }
        }

		/// <summary>
		/// Gets a value indicating whether [set template profile path].
		/// </summary>
		/// <value>
		/// <c>true</c> if [set template profile path]; otherwise, <c>false</c>.
		/// </value>
		public bool SetTemplateProfilePath {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetTemplateProfilePath.ToString()]);
			}
		}

		/// <summary>
		/// Gets the template profile path.
		/// </summary>
		/// <value>
		/// The template profile path.
		/// </value>
		public string TemplateProfilePath {
			get {
				return this[VUEMUPMConfigurationSetting.TemplateProfilePath.ToString()];
			}
		}

		/// <summary>
		/// Gets a value indicating whether [template profile overrides local profile].
		/// </summary>
		/// <value>
		/// <c>true</c> if [template profile overrides local profile]; otherwise, <c>false</c>.
		/// </value>
		public bool TemplateProfileOverridesLocalProfile {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.TemplateProfileOverridesLocalProfile.ToString()]);
			}
		}

		/// <summary>
		/// Gets a value indicating whether [template profile overrides roaming profile].
		/// </summary>
		/// <value>
		/// <c>true</c> if [template profile overrides roaming profile]; otherwise, <c>false</c>.
		/// </value>
		public bool TemplateProfileOverridesRoamingProfile {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.TemplateProfileOverridesRoamingProfile.ToString()]);
			}
		}

		/// <summary>
		/// Gets a value indicating whether [template profile is mandatory].
		/// </summary>
		/// <value>
		/// <c>true</c> if [template profile is mandatory]; otherwise, <c>false</c>.
		/// </value>
		public bool TemplateProfileIsMandatory {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.TemplateProfileIsMandatory.ToString()]);
			}
		}

        /// <summary>
        /// Gets a value indicating whether [set load retries].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set load retries]; otherwise, <c>false</c>.
        /// </value>
        public bool SetLoadRetries {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetLoadRetries.ToString()]);
            }
        }

        /// <summary>
        /// Gets the load retries.
        /// </summary>
        /// <value>
        /// The load retries.
        /// </value>
        public int LoadRetries {
            get {
                var value = this[VUEMUPMConfigurationSetting.LoadRetries.ToString()];
                // Unlike the other integer settings in this class, a missing or empty value gives
                // 5 rather than 0. Malformed text throws.
                if (string.IsNullOrEmpty(value)) return 5;
                return int.Parse(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set usndb path].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set usndb path]; otherwise, <c>false</c>.
        /// </value>
        public bool SetUsndbPath {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetUsndbPath.ToString()]);
            }
        }

        /// <summary>
        /// Gets the usndb path.
        /// </summary>
        /// <value>
        /// The usndb path.
        /// </value>
        public string UsndbPath {
            get {
                return this[VUEMUPMConfigurationSetting.UsndbPath.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [XenApp optimization enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [XenApp optimization enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool XenAppOptimizationEnabled {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.XenAppOptimizationEnabled.ToString()]);
            }
        }

        /// <summary>
        /// Gets the XenApp optimization path.
        /// </summary>
        /// <value>
        /// The XenApp optimization path.
        /// </value>
        public string XenAppOptimizationPath {
            get {
                return this[VUEMUPMConfigurationSetting.XenAppOptimizationPath.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [process cookie files].
        /// </summary>
        /// <value>
        /// <c>true</c> if [process cookie files]; otherwise, <c>false</c>.
        /// </value>
        public bool ProcessCookieFiles {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ProcessCookieFiles.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [delete redirected folders].
        /// </summary>
        /// <value>
        /// <c>true</c> if [delete redirected folders]; otherwise, <c>false</c>.
        /// </value>
        public bool DeleteRedirectedFolders {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.DeleteRedirectedFolders.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [disable dynamic config].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [disable dynamic config]; otherwise, <c>false</c>.
        /// </value>
        public bool DisableDynamicConfig {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.DisableDynamicConfig.ToString()]);
            }
        }
                /// <summary>
                /// Gets a value indicating whether [logoff rather than temp profile].
                /// </summary>
                /// <value>
                ///   <c>true</c> if [logoff rather than temp profile]; otherwise, <c>false</c>.
                /// </value>
                public bool LogoffRatherThanTempProfile {
                    get {
                        return GetBooleanValue(this[VUEMUPMConfigurationSetting.LogoffRatherThanTempProfile.ToString()]);
                    }
		}

        public bool OutlookSearchRoamingEnabled
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.OutlookSearchRoamingEnabled.ToString()]);
            }
        }

        public bool SearchBackupRestoreEnabled
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SearchBackupRestoreEnabled.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [FSLogix support].
        /// </summary>
        /// <value>
        /// <c>true</c> if [FSLogix support]; otherwise, <c>false</c>.
        /// </value>
        public bool FSLogixSupport {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.FSLogixSupport.ToString()]);
            }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Gets a value indicating whether [logging enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [logging enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool LoggingEnabled {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.LoggingEnabled.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set log levels].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set log levels]; otherwise, <c>false</c>.
        /// </value>
        public bool SetLogLevels {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetLogLevels.ToString()]);
            }
        }

        /// <summary>
        /// Gets the log levels.
        /// </summary>
        /// <value>
        /// The log levels.
        /// </value>
        public string LogLevels {
            get {
                return this[VUEMUPMConfigurationSetting.LogLevels.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set maximum size of log file].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set maximum size of log file]; otherwise, <c>false</c>.
        /// </value>
        public bool SetMaxLogSize {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetMaxLogSize.ToString()]);
            }
        }

        /// <summary>
        /// Gets the size of the maximum log file.
        /// </summary>
        /// <value>
        /// The maximum size of the log file.
        /// </value>
        public int MaxLogSize {
            get {
                var value = this[VUEMUPMConfigurationSetting.MaxLogSize.ToString()];
                // A missing or empty value gives 1048576, which is 1024 × 1024. Malformed text
                // throws from int.Parse.
                if (string.IsNullOrEmpty(value)) return 1048576;
                return int.Parse(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set path to log file].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set path to log file]; otherwise, <c>false</c>.
        /// </value>
        public bool SetPathToLogFile {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetPathToLogFile.ToString()]);
            }
        }

        /// <summary>
        /// Gets the path to log file.
        /// </summary>
        /// <value>
        /// The path to log file.
        /// </value>
        public string PathToLogFile {
            get {
                return this[VUEMUPMConfigurationSetting.PathToLogFile.ToString()];
            }
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// Gets a value indicating whether [set exclusion list registry].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set exclusion list registry]; otherwise, <c>false</c>.
        /// </value>
        public bool SetExclusionListRegistry {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetExclusionListRegistry.ToString()]);
            }
        }

        /// <summary>
        /// Gets the exclusion list registry.
        /// </summary>
        /// <value>
        /// The exclusion list registry.
        /// </value>
        public string ExclusionListRegistry {
            get {
                return this[VUEMUPMConfigurationSetting.ExclusionListRegistry.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set inclusion list registry].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set inclusion list registry]; otherwise, <c>false</c>.
        /// </value>
        public bool SetInclusionListRegistry {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetInclusionListRegistry.ToString()]);
            }
        }

        /// <summary>
        /// Gets the inclusion list registry.
        /// </summary>
        /// <value>
        /// The inclusion list registry.
        /// </value>
        public string InclusionListRegistry {
            get {
                return this[VUEMUPMConfigurationSetting.InclusionListRegistry.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set synchronize exclusion list files].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set synchronize exclusion list files]; otherwise, <c>false</c>.
        /// </value>
        public bool SetSyncExclusionListFiles {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetSyncExclusionListFiles.ToString()]);
            }
        }

        /// <summary>
        /// Gets the synchronize exclusion list files.
        /// </summary>
        /// <value>
        /// The synchronize exclusion list files.
        /// </value>
        public string SyncExclusionListFiles {
            get {
                return this[VUEMUPMConfigurationSetting.SyncExclusionListFiles.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set synchronize exclusion list directory].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set synchronize exclusion list directory]; otherwise, <c>false</c>.
        /// </value>
        public bool SetSyncExclusionListDir {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetSyncExclusionListDir.ToString()]);
            }
        }

        /// <summary>
        /// Gets the synchronize exclusion list directory.
        /// </summary>
        /// <value>
        /// The synchronize exclusion list directory.
        /// </value>
        public string SyncExclusionListDir {
            get {
                return this[VUEMUPMConfigurationSetting.SyncExclusionListDir.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set synchronize directory list].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set synchronize directory list]; otherwise, <c>false</c>.
        /// </value>
        public bool SetSyncDirList {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetSyncDirList.ToString()]);
            }
        }

        /// <summary>
        /// Gets the synchronize directories list.
        /// </summary>
        /// <value>
        /// The synchronize directories list.
        /// </value>
        public string SyncDirList {
            get {
                return this[VUEMUPMConfigurationSetting.SyncDirList.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set synchronize file list].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set synchronize file list]; otherwise, <c>false</c>.
        /// </value>
        public bool SetSyncFileList {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetSyncFileList.ToString()]);
            }
        }

        /// <summary>
        /// Gets the synchronize file list.
        /// </summary>
        /// <value>
        /// The synchronize file list.
        /// </value>
        public string SyncFileList {
            get {
                return this[VUEMUPMConfigurationSetting.SyncFileList.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set mirror folders list].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set mirror folders list]; otherwise, <c>false</c>.
        /// </value>
        public bool SetMirrorFoldersList {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetMirrorFoldersList.ToString()]);
            }
        }

        /// <summary>
        /// Gets the mirror folders list.
        /// </summary>
        /// <value>
        /// The mirror folders list.
        /// </value>
        public string MirrorFoldersList {
            get {
                return this[VUEMUPMConfigurationSetting.MirrorFoldersList.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [accelerate folder mirroring].
        /// </summary>
        /// <value>
        /// <c>true</c> if [accelerate folder mirroring]; otherwise, <c>false</c>.
        /// </value>
        public bool AccelerateFolderMirroring {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.AccelerateFolderMirroring.ToString()]);
            }
        }

        #endregion

        #region Profile Container

        /// <summary>
        /// Gets a value indicating whether [set profile container list].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set profile container list]; otherwise, <c>false</c>.
        /// </value>
        public bool SetProfileContainerList {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetProfileContainerList.ToString()]);
            }
        }

        /// <summary>
        /// Gets the profile container list.
        /// </summary>
        /// <value>
        /// The profile container list.
        /// </value>
        public string ProfileContainerList {
            get {
                return this[VUEMUPMConfigurationSetting.ProfileContainerList.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set profile container exclusion list directories].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set profile container exclusion list directories]; otherwise, <c>false</c>.
        /// </value>
        public bool SetProfileContainerExclusionListDir {
            get {
                return
                   GetBooleanValue(this[VUEMUPMConfigurationSetting.SetProfileContainerExclusionListDir.ToString()]);
            }
        }

        /// <summary>
        /// Gets the profile container exclusion list dir.
        /// </summary>
        /// <value>
        /// The profile container exclusion list dir.
        /// </value>
        public string ProfileContainerExclusionListDir {
            get {
                return this[VUEMUPMConfigurationSetting.ProfileContainerExclusionListDir.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set profile container inclusion list directory].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set profile container inclusion list directory]; otherwise, <c>false</c>.
        /// </value>
        public bool SetProfileContainerInclusionListDir {
            get {
                return
                   GetBooleanValue(this[VUEMUPMConfigurationSetting.SetProfileContainerInclusionListDir.ToString()]);
            }
        }

        /// <summary>
        /// Gets the profile container inclusion list dir.
        /// </summary>
        /// <value>
        /// The profile container inclusion list dir.
        /// </value>
        public string ProfileContainerInclusionListDir {
            get {
                return this[VUEMUPMConfigurationSetting.ProfileContainerInclusionListDir.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set profile container exclusion list file].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set profile container exclusion list file]; otherwise, <c>false</c>.
        /// </value>
        public bool SetProfileContainerExclusionListFile {
            get {
                return
                   GetBooleanValue(this[VUEMUPMConfigurationSetting.SetProfileContainerExclusionListFile.ToString()]);
            }
        }

        /// <summary>
        /// Gets the profile container exclusion list file.
        /// </summary>
        /// <value>
        /// The profile container exclusion list file.
        /// </value>
        public string ProfileContainerExclusionListFile {
            get {
                return this[VUEMUPMConfigurationSetting.ProfileContainerExclusionListFile.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set profile container inclusion list file].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set profile container inclusion list file]; otherwise, <c>false</c>.
        /// </value>
        public bool SetProfileContainerInclusionListFile {
            get {
                return
                   GetBooleanValue(this[VUEMUPMConfigurationSetting.SetProfileContainerInclusionListFile.ToString()]);
            }
        }

        /// <summary>
        /// Gets the profile container inclusion list file.
        /// </summary>
        /// <value>
        /// The profile container inclusion list file.
        /// </value>
        public string ProfileContainerInclusionListFile {
            get {
                return this[VUEMUPMConfigurationSetting.ProfileContainerInclusionListFile.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [profile container local cache].
        /// </summary>
        /// <value>
        /// <c>true</c> if [profile container local cache]; otherwise, <c>false</c>.
        /// </value>
        public bool ProfileContainerLocalCache {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ProfileContainerLocalCache.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set large file handling list].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set large file handling list]; otherwise, <c>false</c>.
        /// </value>
        public bool SetLargeFileHandlingList {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetLargeFileHandlingList.ToString()]);
            }
        }

        /// <summary>
        /// Gets the large file handling list.
        /// </summary>
        /// <value>
        /// The large file handling list.
        /// </value>
        public string LargeFileHandlingList {
            get {
                return this[VUEMUPMConfigurationSetting.LargeFileHandlingList.ToString()];
            }
        }

        #endregion

        #region Persistent Cache

        /// <summary>
        /// Gets a value indicating whether [ps enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [ps enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool PsEnabled {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.PsEnabled.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [ps for folders enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [ps for folders enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool PsForFoldersEnabled {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.PsForFoldersEnabled.ToString()]);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [ps always cache].
        /// </summary>
        /// <value>
        /// <c>true</c> if [ps always cache]; otherwise, <c>false</c>.
        /// </value>
        public bool PsAlwaysCache {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.PsAlwaysCache.ToString()]);
            }
        }

        /// <summary>
        /// Gets the ps always cache size.
        /// </summary>
        /// <value>
        /// The ps always cache size.
        /// </value>
        public int PsAlwaysCacheSize {
            get {
                var value = this[VUEMUPMConfigurationSetting.PsAlwaysCacheSize.ToString()];
                // A missing or empty value gives 0. Malformed text throws from int.Parse.
                if (string.IsNullOrEmpty(value)) return 0;
                return int.Parse(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set ps pending lock timeout].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set ps pending lock timeout]; otherwise, <c>false</c>.
        /// </value>
        public bool SetPsPendingLockTimeout {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetPsPendingLockTimeout.ToString()]);
            }
        }

        /// <summary>
        /// Gets the ps pending lock timeout.
        /// </summary>
        /// <value>
        /// The ps pending lock timeout.
        /// </value>
        public int PsPendingLockTimeout {
            get {
                var value = this[VUEMUPMConfigurationSetting.PsPendingLockTimeout.ToString()];
                // A missing or empty value gives 1, not 0. Malformed text throws from int.Parse.
                if (string.IsNullOrEmpty(value)) return 1;
                return int.Parse(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set ps user groups list].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set ps user groups list]; otherwise, <c>false</c>.
        /// </value>
        public bool SetPsUserGroupsList {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetPsUserGroupsList.ToString()]);
            }
        }

        /// <summary>
        /// Gets the ps user groups list.
        /// </summary>
        /// <value>
        /// The ps user groups list.
        /// </value>
        public string PsUserGroupsList {
            get {
                return this[VUEMUPMConfigurationSetting.PsUserGroupsList.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [cp enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [cp enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool CpEnabled {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.CpEnabled.ToString()]);
            }
        }

		/// <summary>
		/// Gets a value indicating whether [set cp user group list].
		/// </summary>
		/// <value>
		/// <c>true</c> if [set cp user group list]; otherwise, <c>false</c>.
		/// </value>
		public bool SetCpUserGroupList {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetCpUserGroupList.ToString()]);
			}
		}

		/// <summary>
		/// Gets the cp user group list.
		/// </summary>
		/// <value>
		/// The cp user group list.
		/// </value>
		public string CpUserGroupList {
			get {
				return this[VUEMUPMConfigurationSetting.CpUserGroupList.ToString()];
			}
		}

        /// <summary>
        /// Gets a value indicating whether [set cp schema path].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set cp schema path]; otherwise, <c>false</c>.
        /// </value>
        public bool SetCpSchemaPath {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetCpSchemaPath.ToString()]);
            }
        }

        /// <summary>
        /// Gets the cp schema path.
        /// </summary>
        /// <value>
        /// The cp schema path.
        /// </value>
        public string CpSchemaPath {
            get {
                return this[VUEMUPMConfigurationSetting.CpSchemaPath.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [set cp path].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set cp path]; otherwise, <c>false</c>.
        /// </value>
        public bool SetCpPath {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.SetCpPath.ToString()]);
            }
        }

        /// <summary>
        /// Gets the cp path.
        /// </summary>
        /// <value>
        /// The cp path.
        /// </value>
        public string CpPath {
            get {
                return this[VUEMUPMConfigurationSetting.CpPath.ToString()];
            }
        }

        /// <summary>
        /// Gets a value indicating whether [cp migration from base profile to cp store].
        /// </summary>
        /// <value>
        /// <c>true</c> if [cp migration from base profile to cp store]; otherwise, <c>false</c>.
        /// </value>
        public bool CpMigrationFromBaseProfileToCpStore {
            get {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.CpMigrationFromBaseProfileToCpStore.ToString()]);
            }
        }       

		#endregion

		#region DefaultConfiguration

		/// <summary>
		/// Gets a value indicating whether [ps mid session write back reg].
		/// </summary>
		/// <value>
		///   <c>true</c> if [ps mid session write back reg]; otherwise, <c>false</c>.
		/// </value>
		public bool PsMidSessionWriteBackReg {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.PsMidSessionWriteBackReg.ToString()]);
			}
		}


		/// <summary>
		/// Gets a value indicating whether [ceip enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [ceip enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool CeipEnabled {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.CeipEnabled.ToString()]);
			}
		}


		/// <summary>
		/// Gets a value indicating whether [last known good registry].
		/// </summary>
		/// <value>
		///   <c>true</c> if [last known good registry]; otherwise, <c>false</c>.
		/// </value>
		public bool LastKnownGoodRegistry {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.LastKnownGoodRegistry.ToString()]);
			}
		}

		
		/// <summary>
		/// Gets a value indicating whether [cred based access enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [cred based access enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool CredBasedAccessEnabled {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.CredBasedAccessEnabled.ToString()]);
			}
		}


		/// <summary>
		/// Gets a value indicating whether [enable default exclusion list registry].
		/// </summary>
		/// <value>
		///   <c>true</c> if [enable default exclusion list registry]; otherwise, <c>false</c>.
		/// </value>
		public bool EnableDefaultExclusionListRegistry {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.EnableDefaultExclusionListRegistry.ToString()]);
			}
		}

        /// <summary>
        /// Gets a value indicating whether [exclusion default registry01].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [exclusion default registry01]; otherwise, <c>false</c>.
        /// </value>
        public bool ExclusionDefaultRegistry01 {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultRegistry01.ToString()]);
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether [exclusion default registry02].
		/// </summary>
		/// <value>
		///   <c>true</c> if [exclusion default registry02]; otherwise, <c>false</c>.
		/// </value>
		public bool ExclusionDefaultRegistry02 {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultRegistry02.ToString()]);
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether [exclusion default registry03].
		/// </summary>
		/// <value>
		///   <c>true</c> if [exclusion default registry03]; otherwise, <c>false</c>.
		/// </value>
		public bool ExclusionDefaultRegistry03 {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultRegistry03.ToString()]);
			}
		}



		#endregion // DefaultConfiguration


		/// <summary>
		/// Gets a value indicating whether [enable default exclusion list directories].
		/// </summary>
		/// <value>
		///   <c>true</c> if [enable default exclusion list directories]; otherwise, <c>false</c>.
		/// </value>
		public bool EnableDefaultExclusionListDirectories {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.EnableDefaultExclusionListDirectories.ToString()]);
			}
		}

        /// <summary>
        /// ExclusionDefaultDir01 to ExclusionDefaultDir30 are independent flags, each read by its
        /// own enum name. A missing value reads as whatever GetBooleanValue gives for it.
        /// </summary>
        public bool ExclusionDefaultDir01
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir01.ToString()]);
            }
        }
        public bool ExclusionDefaultDir02
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir02.ToString()]);
            }
        }
        public bool ExclusionDefaultDir03
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir03.ToString()]);
            }
        }
        public bool ExclusionDefaultDir04
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir04.ToString()]);
            }
        }
        public bool ExclusionDefaultDir05
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir05.ToString()]);
            }
        }
        public bool ExclusionDefaultDir06
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir06.ToString()]);
            }
        }
        public bool ExclusionDefaultDir07
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir07.ToString()]);
            }
        }
        public bool ExclusionDefaultDir08
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir08.ToString()]);
            }
        }
        public bool ExclusionDefaultDir09
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir09.ToString()]);
            }
        }
        public bool ExclusionDefaultDir10
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir10.ToString()]);
            }
        }
        public bool ExclusionDefaultDir11
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir11.ToString()]);
            }
        }
        public bool ExclusionDefaultDir12
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir12.ToString()]);
            }
        }
        public bool ExclusionDefaultDir13
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir13.ToString()]);
            }
        }
        public bool ExclusionDefaultDir14
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir14.ToString()]);
            }
        }
        public bool ExclusionDefaultDir15
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir15.ToString()]);
            }
        }
        public bool ExclusionDefaultDir16
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir16.ToString()]);
            }
        }
        public bool ExclusionDefaultDir17
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir17.ToString()]);
            }
        }
        public bool ExclusionDefaultDir18
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir18.ToString()]);
            }
        }
        public bool ExclusionDefaultDir19
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir19.ToString()]);
            }
        }
        public bool ExclusionDefaultDir20
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir20.ToString()]);
            }
        }
        public bool ExclusionDefaultDir21
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir21.ToString()]);
            }
        }
        public bool ExclusionDefaultDir22
        {
            get
            {
                return GetBooleanValue(this[VUEMUPMConfigurationSetting.ExclusionDefaultDir22.ToString()]);
            }
        }
        public bool ExclusionDefaultDir23
        {
            get
            {
                return GetBooleanValue(
                   this[VUEMUPMConfigurationSetting.ExclusionDefaultDir23.ToString()]);
            }
        }
        public bool ExclusionDefaultDir24
        {
            get
            {
                return GetBooleanValue(
                   this[VUEMUPMConfigurationSetting.ExclusionDefaultDir24.ToString()]);
            }
        }
        public bool ExclusionDefaultDir25
        {
            get
            {
                return GetBooleanValue(
                   this[VUEMUPMConfigurationSetting.ExclusionDefaultDir25.ToString()]);
            }
        }
        public bool ExclusionDefaultDir26
        {
            get
            {
                return GetBooleanValue(
                   this[VUEMUPMConfigurationSetting.ExclusionDefaultDir26.ToString()]);
            }
        }
        public bool ExclusionDefaultDir27
        {
            get
            {
                return GetBooleanValue(
                   this[VUEMUPMConfigurationSetting.ExclusionDefaultDir27.ToString()]);
            }
        }
        public bool ExclusionDefaultDir28
        {
            get
            {
                return GetBooleanValue(
                   this[VUEMUPMConfigurationSetting.ExclusionDefaultDir28.ToString()]);
            }
        }
        public bool ExclusionDefaultDir29
        {
            get
            {
                return GetBooleanValue(
                   this[VUEMUPMConfigurationSetting.ExclusionDefaultDir29.ToString()]);
            }
        }
        public bool ExclusionDefaultDir30
        {
            get
            {
                return GetBooleanValue(
                   this[VUEMUPMConfigurationSetting.ExclusionDefaultDir30.ToString()]);
            }
        }
        /// <summary>
        /// Gets a value indicating whether [enable streaming exclusion list].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable streaming exclusion list]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableStreamingExclusionList {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.EnableStreamingExclusionList.ToString()]);
			}
		}

		/// <summary>
		/// Gets the streaming exclusion list.
		/// </summary>
		/// <value>
		/// The streaming exclusion list.
		/// </value>
		public string StreamingExclusionList {
			get {
				return this[VUEMUPMConfigurationSetting.StreamingExclusionList.ToString()];
			}
		}

		/// <summary>
		/// Gets a value indicating whether [enable logon exclusion check].
		/// </summary>
		/// <value>
		///   <c>true</c> if [enable logon exclusion check]; otherwise, <c>false</c>.
		/// </value>
		public bool EnableLogonExclusionCheck {
			get {
				return GetBooleanValue(this[VUEMUPMConfigurationSetting.EnableLogonExclusionCheck.ToString()]);
			}
		}

		/// <summary>
		/// Gets the logon exclusion check.
		/// </summary>
		/// <value>
		/// The logon exclusion check.
		/// </value>
		public int LogonExclusionCheck {
			get {
				var value = this[VUEMUPMConfigurationSetting.LogonExclusionCheck.ToString()];
				// A missing or empty value gives 0. Malformed text throws from int.Parse.
				if (string.IsNullOrEmpty(value)) return 0;
				return int.Parse(value);
			}
		}

	}
}
