/*
 * Checks two ways AgentSettings uses the registry. A changed UI refresh delay is saved under the
 * current user's settings key and becomes the default reported by the next AgentSettings instance.
 * Polling periods are read from the machine's agent control key each time the property is read,
 * with a default and a lower limit. Each test deletes its values in finally, so later runs start
 * from the defaults.
 */
using System.Collections.Generic;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Xunit;

namespace Tests.DravenorAgentsConfiguration
{
    public class AgentSettingsTests
    {
        [Fact]
        public void ChangedUiAgentRefreshDelayIsSavedAsTheNextRunsDefault()
        {
            const string name = RegistryValuesGlobalConstants.AgentRegistryUiAgentAutomaticRefreshDelayValueName;
            using (var key = Registry.CurrentUser.CreateSubKey(new AgentValues().RegistrySettingsRootLocation))
            {
                try
                {
                    var settings = new AgentSettings(null);
                    // Loads the row and then sets the property on the same instance, which is the
                    // sequence that leads the value to be stored for the next instance.
                    settings.AutomaticRefresh.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
                    {
                        new VUEMAgentConfigurationSetting { Name = "UiAgentAutomaticRefreshDelay", Value = "45" }
                    });
                    settings.UiAgentAutomaticRefreshDelay = 45;

                    // A fresh AgentSettings reads the stored value back as its default, as a
                    // string.
                    Assert.Equal("45", new AgentSettings(null).AutomaticRefresh.UiAgentAutomaticRefreshDelayDefaultValue);
                }
                finally { key.DeleteValue(name, false); }
            }
        }

        [Fact]
        public void PollingPeriodsReadFromMachineRegistryKeepTheirFloors()
        {
            const string raw = RegistryValuesGlobalConstants.AgentRegistryProcessMonitorRawPollingValueName;
            const string watcher = RegistryValuesGlobalConstants.AgentRegistryProcessWatcherPollingIntervalValueName;
            using (var key = Registry.LocalMachine.CreateSubKey(VuemValues.AgentControlKey))
            {
                try
                {
                    var settings = new AgentSettings(null);
                    // With no registry value the watcher period is 500, and a value written
                    // afterwards is picked up without creating a new instance.
                    Assert.Equal(500, settings.ObrotroProcessWatcherTimerPeriod);
                    key.SetValue(watcher, 200, RegistryValueKind.DWord);
                    Assert.Equal(200, settings.ObrotroProcessWatcherTimerPeriod);

                    key.SetValue(raw, "50");
                    // A raw value below 100 or a value that is not a number gives 100, while 250
                    // is kept as written.
                    Assert.Equal(100, settings.ProcessMonitorPollingInterval);
                    key.SetValue(raw, "bad");
                    Assert.Equal(100, settings.ProcessMonitorPollingInterval);
                    key.SetValue(raw, "250");
                    Assert.Equal(250, settings.ProcessMonitorPollingInterval);
                }
                finally
                {
                    key.DeleteValue(raw, false);
                    key.DeleteValue(watcher, false);
                }
            }
        }
    }
}
