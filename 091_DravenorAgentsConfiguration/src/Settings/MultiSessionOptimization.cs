/*
 * Exposes the multi-session optimization settings as typed values read from the system-utilities
 * settings store through the base-class indexer. Boolean flags are converted with GetBooleanValue.
 * The semicolon lists are split into a new list on each read. The start delay falls back to 1 when
 * it is missing or not an integer. The feature toggle is the one member not backed by the store:
 * it holds whatever a caller last assigned, and false until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class MultiSessionOptimization : BaseSettings<VUEMSystemUtilitiesSetting>
    {
        /// <summary>
        /// Kept only in memory and changed only through the property setter; it is never loaded
        /// from the settings store.
        /// </summary>
        private bool _multiSessionOptimizationFeatureToggleEnabled;

        public bool MultiSessionOptimizationEnabled
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings.MultiSessionOptimizationEnabled]);
            }
        }
        
        public bool MultiSessionOptimizationExcludeGroups
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings.MultiSessionOptimizationExcludeGroups]);
            }
        }


        public bool MultiSessionOptimizationExcludeProcesses
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings.MultiSessionOptimizationExcludeProcesses]);
            }
        }

        public List<string> MultiSessionOptimizationGroupsToExclude
        {
            get
            {
                string value = this[VuemConstants.SystemUtilitiesSettings.MultiSessionOptimizationGroupsToExclude];
                var retVal = new List<string>();
                if (string.IsNullOrEmpty(value))
                    return retVal;
                // Split keeps empty entries, so "a;;b" gives three items, one of them an empty
                // string. Group names keep their original case, unlike the process list below.
                var split = value.Split(';');
                retVal = split.ToList();
                return retVal;
            }
        }

        public List<string> MultiSessionOptimizationProcessesToExclude
        {
            get
            {
                string value = this[VuemConstants.SystemUtilitiesSettings.MultiSessionOptimizationExcludedProcesses];
                var retVal = new List<string>();
                if (string.IsNullOrEmpty(value))
                    return retVal;
                var split = value.Split(';');
                // Each process name is lowercased using the current culture, so "App.EXE;x"
                // becomes ["app.exe", "x"]. Callers matching against this list need lowercase
                // names.
                retVal = split.Select(x => x.ToLower()).ToList();
                return retVal;
            }
        }

        public int MultiSessionOptimizationStartDelay
        {
            get
            {
                var strVal = this[VuemConstants.SystemUtilitiesSettings.MultiSessionOptimizationStartDelay];
                // A missing or empty value gives 1, as does any text TryParse rejects. "5" gives 5
                // and "-3" gives -3, because no range is enforced.
                if (string.IsNullOrEmpty(strVal)) return 1;
                int value;
                if (Int32.TryParse(strVal, out value))
                {
                    return value;
                }
                return 1;
            }
        }

        public bool MultiSessionOptimizationEnableMemory
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.SystemUtilitiesSettings.MultiSessionOptimizationEnableMemory]);
            }
        }

        public bool MultiSessionOptimizationFeatureToggleEnabled
        {
            get
            {
                return _multiSessionOptimizationFeatureToggleEnabled;
            }
            set
            {
                _multiSessionOptimizationFeatureToggleEnabled = value;
            }
        }
    }
}
