/*
 * Exposes one switch: it reads the stored string under ConnectionStateChangeNotificationEnabled's
 * name and converts it with the inherited GetBooleanValue.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class ConnectionStateChangeNotification : BaseSettings<VUEMAgentConfigurationSetting>
    {
        public ConnectionStateChangeNotification() {
		}
        public bool ConnectionStateChangeNotificationEnabled {
            get {
                return GetBooleanValue(this[VUEMAgentConfigurationSetting.ConnectionStateChangeNotificationEnabled.ToString()]);
            }
        }
    }
}
