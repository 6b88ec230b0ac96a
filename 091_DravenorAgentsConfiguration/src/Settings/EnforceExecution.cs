/*
 * Exposes enforcement switches, one per kind of managed item, each combining the inherited
 * IsSilentRefresh with a stored flag. Each property is true only when IsSilentRefresh is false and
 * GetBooleanValue accepts the stored string under the enum member's name. Because &&
 * short-circuits, no stored value is read or converted while IsSilentRefresh is true.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class EnforceExecution : BaseSettings<VUEMAgentConfigurationSetting>
    {
        /// <summary>
        /// Takes no arguments and sets nothing; all values come from the inherited store at read
        /// time.
        /// </summary>
        public EnforceExecution() {
		}

        /// <summary>
        /// Example: with IsSilentRefresh true this returns false whatever is stored; with it false,
        /// the result is just GetBooleanValue of the stored value.
        /// </summary>
        public bool EnforceProcessVuemApps
        {
            get
            {
                // These getters keep no state of their own, so a change in IsSilentRefresh or in
                // the stored value shows on the next read.
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemApps.ToString()]);
            }
        }

        public bool EnforceProcessVuemPrinters
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemPrinters.ToString()]);
            }
        }

        public bool EnforceProcessVuemNetDrives
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemNetDrives.ToString()]);
            }
        }

        public bool EnforceProcessVuemVirtualDrives
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemVirtualDrives.ToString()]);
            }
        }

        public bool EnforceProcessVuemRegValues
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemRegValues.ToString()]);
            }
        }

        public bool EnforceProcessVuemEnvVariables
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemEnvVariables.ToString()]);
            }
        }

        public bool EnforceProcessVuemPorts
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemPorts.ToString()]);
            }
        }

        public bool EnforceProcessVuemIniFilesOps
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemIniFilesOps.ToString()]);
            }
        }

        public bool EnforceProcessVuemExtTasks
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemExtTasks.ToString()]);
            }
        }

        public bool EnforceProcessVuemFileSystemOps
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemFileSystemOps.ToString()]);
            }
        }

        public bool EnforceProcessVuemUserDsns
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemUserDsns.ToString()]);
            }
        }

        /// <summary>
        /// This is the last of the twelve properties. A new one added here should keep the
        /// !IsSilentRefresh guard to match the rest.
        /// </summary>
        public bool EnforceProcessVuemFileAssocs
        {
            get
            {
                return !IsSilentRefresh &&
                       GetBooleanValue(this[VUEMAgentConfigurationSetting.EnforceProcessVuemFileAssocs.ToString()]);
            }
        }
    }
}
