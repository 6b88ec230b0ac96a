/*
 * Exposes the ExcludedDriveletters entry as a raw string, with no splitting or checking.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class Global : BaseSettings<VUEMConfigurationSetting>
    {
        public Global()
        {

        }

        public string ExcludedDriveletters => this["ExcludedDriveletters"];
    }
}
