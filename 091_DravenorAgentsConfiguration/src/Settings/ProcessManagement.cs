/*
 * Exposes the process-management settings from the system-utilities store. The switches for the
 * feature, blacklisting, whitelisting and the AppLocker options are each converted with
 * GetBooleanValue. The process lists and group lists come back as the raw stored strings, unsplit
 * and unnormalized, so any parsing is left to the caller. The blacklist and the whitelist each
 * have their own pair of exclusions: one for local administrators and one for a named group list.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class ProcessManagement : BaseSettings<VUEMSystemUtilitiesSetting>
    {
     
        public bool EnableProcessesManagement
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings.ProcessManagementEnabled]);
            }
        }

       
        public bool EnableProcessesBlackListing
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings.ProcessManagementBlackListingEnabled]);
            }
        }

       
        /// <summary>
        /// Returned exactly as stored, possibly null or empty. Nothing is split or lowercased here,
        /// unlike the excluded-process list of MultiSessionOptimization.
        /// </summary>
        public string ProcessesManagementBlackListedProcesses
        {
            get
            {
                return this[VuemConstants.SystemUtilitiesSettings.ProcessManagementBlackListedProcesses];
            }
        }


        /// <summary>
        /// Read from its own key, separately from the blacklist switch; nothing here ties the two,
        /// so callers check EnableProcessesBlackListing as well.
        /// </summary>
        public bool ProcessesManagementBlackListExcludeLocalAdministrators
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings
                    .ProcessManagementBlackListedProcessesExLocalAdmins]);
            }
        }


        public bool ProcessesManagementBlackListExcludeSpecifiedGroups
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings
                    .ProcessManagementBlackListedProcessesExSpecifiedGroups]);
            }
        }

       
        /// <summary>
        /// The raw string of groups excluded from blacklisting. It is returned whether or not
        /// ProcessesManagementBlackListExcludeSpecifiedGroups is true.
        /// </summary>
        public string ProcessesManagementBlackListExcludedSpecifiedGroupsList
        {
            get
            {
                return this[VuemConstants.SystemUtilitiesSettings
                    .ProcessManagementBlackListedProcessesSpecifiedGroupsList];
            }
        }

        public bool EnableProcessesWhiteListing
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings.ProcessManagementWhiteListingEnabled]);
            }
        }


       
        public string ProcessesManagementWhiteListedProcesses
        {
            get
            {
                return this[VuemConstants.SystemUtilitiesSettings.ProcessManagementWhiteListedProcesses];
            }
        }

        public bool ProcessesManagementWhiteListExcludeLocalAdministrators
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings
                    .ProcessManagementWhiteListedProcessesExLocalAdmins]);
            }
        }


       
        public bool ProcessesManagementWhiteListExcludeSpecifiedGroups
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings
                    .ProcessManagementWhiteListedProcessesExSpecifiedGroups]);
            }
        }

       
        /// <summary>
        /// Whitelist counterpart of the blacklist group list, also returned unparsed and regardless
        /// of its exclusion switch.
        /// </summary>
        public string ProcessesManagementWhiteListExcludedSpecifiedGroupsList
        {
            get
            {
                return this[VuemConstants.SystemUtilitiesSettings
                    .ProcessManagementWhiteListedProcessesSpecifiedGroupsList];
            }
        }
        
        public bool EnableAppLockerController
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings.IncludeAppLockerProcesses]);
            }
        }

        /// <summary>
        /// Reads the AppLockerIncludeList key, which is independent of the
        /// IncludeAppLockerProcesses key behind EnableAppLockerController.
        /// </summary>
        public bool AppLockerControllerReplaceModeOn
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings.AppLockerIncludeList]);
            }
        }

        
        
    }
}
