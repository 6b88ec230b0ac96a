/*
 * Exposes cleanup switches as typed values over the settings store inherited from BaseSettings.
 * Every bool property looks up the stored string under the name of its
 * VUEMAgentConfigurationSetting member and hands it to GetBooleanValue, so renaming an enum member
 * changes the key that is read. SpecificPreservedPrinters is the only list, split from
 * semicolon-separated text.
 */
using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class CleanupActions : BaseSettings<VUEMAgentConfigurationSetting>
    {
        public CleanupActions() {
		}

        public bool DeleteDesktopShortcuts
        {
            get
            {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.DeleteDesktopShortcuts.ToString()]);
            }
        }

        public bool DeleteStartMenuShortcuts
        {
            get
            {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.DeleteStartMenuShortcuts.ToString()]);
            }
        }

        public bool DeleteQuickLaunchShortcuts
        {
            get
            {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.DeleteQuickLaunchShortcuts.ToString()]);
            }
        }

        public bool DeleteTaskBarPinnedShortcuts
        {
            get
            {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.DeleteTaskBarPinnedShortcuts.ToString()]);
            }
        }

        public bool DeleteStartMenuPinnedShortcuts
        {
            get
            {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.DeleteStartMenuPinnedShortcuts.ToString()]);
            }
        }

        public bool DeleteNetworkDrives
        {
            get
            {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.DeleteNetworkDrives.ToString()]);
            }
        }

        public bool DeleteNetworkPrinters
        {
            get
            {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.DeleteNetworkPrinters.ToString()]);
            }
        }

        public bool PreserveAutocreatedPrinters
        {
            get
            {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.PreserveAutocreatedPrinters.ToString()]);
            }
        }

        public bool PreserveSpecificPrinters
        {
            get
            {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.PreserveSpecificPrinters.ToString()]);
            }
        }

        /// <summary>
        /// A new list is built on each read, so callers may change it without touching the stored
        /// value.
        /// </summary>
        public List<string> SpecificPreservedPrinters
        {
            get
            {
                var preservedPrinteresList = this[VUEMAgentConfigurationSetting.SpecificPreservedPrinters.ToString()];
                var listPrinters = new List<string>();
                // Null or empty stored text yields an empty list rather than one empty item.
                // Otherwise Split keeps empty pieces: "PrnA;;PrnB;" gives four items: PrnA, an
                // empty string, PrnB and another empty string.
                if (!string.IsNullOrEmpty(preservedPrinteresList))
                    listPrinters.AddRange(preservedPrinteresList.Split(';'));
                return listPrinters;
            }
        }
    }
}
