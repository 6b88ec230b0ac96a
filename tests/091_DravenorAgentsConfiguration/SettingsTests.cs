/*
 * Tests agent setting classes that turn configuration rows of name and value into typed properties
 * through ProcessFromRawValues, along with code that reads or writes the registry directly. Rows
 * builds such rows from alternating name and value strings. Tests that touch the current user's
 * settings key or the machine's agent control key delete their values in finally. Tests that
 * create keys or items put a GUID in the name so that runs do not collide. The checks cover
 * defaults for missing or invalid values, values saved for the next run, local overrides read from
 * the machine registry, and which row name switches a feature on.
 */
using System;
using System.Collections.Generic;
using Dravenor.Agents.Configuration;
using Dravenor.Agents.Configuration.Settings;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Microsoft.Win32;
using Xunit;

namespace Tests.DravenorAgentsConfiguration
{
    public class SettingsTests
    {
        /// <summary>
        /// Takes the arguments in pairs, name then value; with no arguments it returns an empty
        /// list, which is used below to test defaults.
        /// </summary>
        private static List<VUEMAgentConfigurationSetting> Rows(params string[] nameValues)
        {
            var rows = new List<VUEMAgentConfigurationSetting>();
            for (var i = 0; i < nameValues.Length; i += 2)
                rows.Add(new VUEMAgentConfigurationSetting { Name = nameValues[i], Value = nameValues[i + 1] });
            return rows;
        }

        [Fact]
        public void OfflineModeSavesStoreValueToUserRegistryForNextRun()
        {
            var name = VuemConstants.AgentConfigurationSettings.AgentModeCacheIfOnline;
            using (var key = Registry.CurrentUser.CreateSubKey(new AgentValues().RegistrySettingsRootLocation))
            {
                try
                {
                    var current = new OfflineMode();
                    current.ProcessFromRawValues(Rows(name, "1"));
                    // Writes the processed value to the user registry, and a fresh instance reads
                    // it back through ProcessSavedValues without any rows.
                    current.UpdateSavedValues();

                    var next = new OfflineMode();
                    next.ProcessSavedValues();
                    Assert.True(next.UseCacheEvenIfOnline);
                }
                finally { key.DeleteValue(name, false); }
            }
        }

        [Fact]
        public void ServiceDebugModeLocalOverrideIsReadFromMachineRegistry()
        {
            var name = VuemConstants.AgentConfigurationSettings.AgentServiceDebugModeLocalOverride;
            using (var key = Registry.LocalMachine.CreateSubKey(VuemValues.AgentControlKey))
            {
                try
                {
                    key.SetValue(name, 1, RegistryValueKind.DWord);
                    var options = new ServiceAdvancedOptions();
                    options.ProcessFromRawValues(Rows(VuemConstants.AgentConfigurationSettings.AgentServiceDebugMode, "0"));
                    // The local override of 1 in the machine registry wins over the row's 0.
                    Assert.True(options.AgentServiceDebugMode);

                    key.SetValue(name, 0, RegistryValueKind.DWord);
                    Assert.True(options.AgentServiceDebugMode); // cached until refreshed
                    options.RefreshAgentServiceDebugModeLocalOverride();
                    Assert.False(options.AgentServiceDebugMode);
                }
                finally { key.DeleteValue(name, false); }
            }
        }

        [Fact]
        public void CacheRefreshDelayFallsBackTo30ForInvalidValues()
        {
            var options = new ServiceAdvancedOptions();
            // The same instance processes each value in turn, and every one of them must give the
            // fallback.
            foreach (var value in new[] { "", "abc", "0", "-5" })
            {
                options.ProcessFromRawValues(Rows(VuemConstants.AgentConfigurationSettings.AgentModeCacheManualRefreshDelayKey, value));
                Assert.Equal(30, options.AgentCacheRefreshDelay);
            }
        }

        [Fact]
        public void PowerSettingsUseDefaultsAndRejectBadValues()
        {
            var power = new AgentPowerSettings();
            // An empty row list leaves each power setting at its default.
            power.ProcessFromRawValues(Rows());
            Assert.Equal(1800, power.ShutdownAfterIdleTime);
            Assert.Equal(TimeSpan.FromHours(1), power.ShutdownAfter);

            // A non-numeric idle time gives 0, not the 1800 default, while the rejected 24:00
            // leaves the time at its one-hour default.
            power.ProcessFromRawValues(Rows("ShutdownAfterIdleTime", "ten", "ShutdownAfterTime", "24:00"));
            Assert.Equal(0, power.ShutdownAfterIdleTime);
            Assert.Equal(TimeSpan.FromHours(1), power.ShutdownAfter);

            power.ProcessFromRawValues(Rows("ShutdownAfterIdleTime", "600", "ShutdownAfterTime", "22:15"));
            Assert.Equal(600, power.ShutdownAfterIdleTime);
            Assert.Equal(new TimeSpan(22, 15, 0), power.ShutdownAfter);
        }

        [Fact]
        public void MonitoringExclusionsMergeBuiltInsOnlyWhenPolicyListIsSet()
        {
            var monitoring = new SystemMonitoring();
            // A list of only spaces counts as unset, so the property stays null and no built-in
            // names are merged in.
            monitoring.ProcessFromRawValues(new List<VUEMSystemMonitoringSetting> { new VUEMSystemMonitoringSetting { Name = "ExcludedProcesses", Value = "  " } });
            Assert.Null(monitoring.ExcludedProcessesFromApplicationReports);
            // No row sets the scan size, so it keeps 100.
            Assert.Equal(100, monitoring.LargeFileScanSizeMinimum);

            // Entries are split on ; and trimmed, and the policy entries come first, ahead of
            // built-in names such as ulcontainer.exe.
            monitoring.ProcessFromRawValues(new List<VUEMSystemMonitoringSetting> { new VUEMSystemMonitoringSetting { Name = "ExcludedProcesses", Value = " a.exe ;b.exe" } });
            var excluded = monitoring.ExcludedProcessesFromApplicationReports;
            Assert.Equal(new[] { "a.exe", "b.exe", }, excluded.GetRange(0, 2));
            Assert.Contains("ulcontainer.exe", excluded);
        }

        [Fact]
        public void GroupPolicyEnforcementFollowsItsNamedRow()
        {
            // Enforcement is off until its own row says otherwise, and rows with other names are
            // ignored.
            var policy = new GroupPolicy();
            Assert.False(policy.EnableGroupPolicyEnforcement);
            policy.ProcessFromRawValues(new List<GroupPolicyGlobalSetting>
            {
                new GroupPolicyGlobalSetting { Name = "Other", Value = "1" },
                new GroupPolicyGlobalSetting { Name = "EnableGroupPolicyEnforcement", Value = "0" }
            });
            Assert.False(policy.EnableGroupPolicyEnforcement);
            policy.ProcessFromRawValues(new List<GroupPolicyGlobalSetting> { new GroupPolicyGlobalSetting { Name = "EnableGroupPolicyEnforcement", Value = "1" } });
            Assert.True(policy.EnableGroupPolicyEnforcement);
        }

        [Fact]
        public void CpuPriorityListSkipsTrailingSeparatorAndKeepsEarlierReadsIntact()
        {
            var priority = new CpuPriority();
            // A lookup by the lower-case name finds the Notepad.exe entry, and the empty entry
            // after the trailing ; is skipped.
            priority.ProcessFromRawValues(new List<VUEMSystemUtilitiesSetting> { new VUEMSystemUtilitiesSetting { Name = "ProcessCpuPriorityList", Value = "Notepad.exe,High;" } });
            var first = priority.ProcessCpuPriorityList;
            Assert.Equal("High", first["notepad.exe"]);

            // Processing an empty value gives a new empty dictionary, while the dictionary read
            // earlier keeps its entry, so callers still holding it are unaffected.
            priority.ProcessFromRawValues(new List<VUEMSystemUtilitiesSetting> { new VUEMSystemUtilitiesSetting { Name = "ProcessCpuPriorityList", Value = "" } });
            Assert.Empty(priority.ProcessCpuPriorityList);
            Assert.Equal("High", first["notepad.exe"]);
        }

        [Fact]
        public void RunAsAdministratorItemIsAddedDirectlyUnderEachShellKey()
        {
            var item = "Test Item " + Guid.NewGuid().ToString("N");
            // A null logger and null settings are enough for the registry operation tested here.
            var helper = new VuemAgentServiceConfigurationHelper(null, null);
            try
            {
                // Adding writes a command key under .exe\shell\<item> in the classes root, and the
                // call in finally removes it again.
                helper.AddRemoveRunWithAdministratorPrivilegesItem(true, item);
                using (var key = Registry.ClassesRoot.OpenSubKey($@".exe\shell\{item}\command"))
                    Assert.NotNull(key);
            }
            finally { helper.AddRemoveRunWithAdministratorPrivilegesItem(false, item); }
        }

        [Fact]
        public void ServiceImagePathsAreAddedToTheWellKnownProcessPaths()
        {
            var name = "testsvc" + Guid.NewGuid().ToString("N");
            var serviceKey = @"SYSTEM\CurrentControlSet\Services\" + name;
            using (var key = Registry.LocalMachine.CreateSubKey(serviceKey))
                key.SetValue("ImagePath", "\"/opt/svc/" + name + ".exe\"");
            try
            {
                Assert.Equal("/opt/svc/" + name + ".exe", new SystemMonitoringValues().WellKnownProcessesPath[name]);
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(serviceKey, false); }
        }

        [Fact]
        public void ProcessHierarchyControlIsEnabledByItsFeatureRow()
        {
            var data = new ProcessHierarchyControlData();
            // For this type the row name goes in Setting rather than Name. EnablePHC with value 1
            // leaves the feature off; only EnableFeature turns it on.
            data.ProcessFromRawValues(new List<ProcessHierarchyControlSetting> { new ProcessHierarchyControlSetting { Setting = "EnablePHC", Value = "1" } });
            Assert.False(data.EnableProcessHierarchyControl);
            data.ProcessFromRawValues(new List<ProcessHierarchyControlSetting> { new ProcessHierarchyControlSetting { Setting = "EnableFeature", Value = "1" } });
            Assert.True(data.EnableProcessHierarchyControl);
        }
    }
}
