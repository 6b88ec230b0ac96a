/*
 * Exposes two helpdesk link strings; UiAgentHelpLink reads the entry keyed "WortHelpLink", not its
 * own name.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class Helpdesk : BaseSettings<VUEMAgentConfigurationSetting>
    {
        public Helpdesk()
        {

        }

        public string UiAgentHelpLink => this["WortHelpLink"];

        public string UiAgentCustomLink => this["CustomLink"];
    }
}
