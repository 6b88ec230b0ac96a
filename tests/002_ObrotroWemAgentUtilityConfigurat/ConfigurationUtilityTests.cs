/*
 * Tests for the agent configuration utility. They parse each verb with the CommandLine parser into
 * its options type and run the setup, systemconfig, switch and uninstall executors against HKLM.
 * Results are read back straight from the registry through Value. Dispose deletes the tool's own
 * keys whole but removes only the named values from shared Windows keys. The switch tests build a
 * temporary agent folder with a versioned service executable and a local cache file, and point
 * AgentLocation at it.
 */
using System;
using System.IO;
using CommandLine;
using Microsoft.Win32;
using Obrotro.Wem.AgentUtility.Configuration;
using Xunit;

namespace Tests.ObrotroWemAgentUtilityConfigurat
{
    public class ConfigurationUtilityTests : IDisposable
    {
        const string ControlKey = @"SYSTEM\CurrentControlSet\Control\Dravenor\Agent Host";
        const string PolicyKey = @"SOFTWARE\Policies\Dravenor\Agent Host";
        const string TwiKey = @"SYSTEM\CurrentControlSet\Control\Obrotro\wfshell\TWI";
        const string WinLogonKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        public void Dispose()
        {
            // Whole trees go only for keys the tests own; under the shared Obrotro control,
            // Winlogon and Control keys just the values the tests write are deleted, and
            // DeleteValue with false does not throw when a value is absent.
            Registry.LocalMachine.DeleteSubKeyTree(ControlKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(TwiKey, false);
            using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Obrotro")) key.DeleteValue("NewProductVersion", false);
            using (var key = Registry.LocalMachine.CreateSubKey(WinLogonKey)) { key.DeleteValue("WaitForNetwork", false); key.DeleteValue("SyncForegroundPolicy", false); }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control")) key.DeleteValue("ServicesPipeTimeout", false);
        }

        static object Value(string key, string name)
        {
            // A missing key gives null through ?. and a missing value gives null from GetValue.
            // The boxed type shows the stored kind: int, string or string[].
            using (var k = Registry.LocalMachine.OpenSubKey(key)) return k?.GetValue(name);
        }

        static object Parse(params string[] args)
        {
            object parsed = null;
            // WithParsed runs only on a successful parse, so parsed stays null for a bad verb or
            // option.
            Parser.Default.ParseArguments<InstallOptions, UninstallOptions, SetupOptions, SystemConfigOptions, SwitchOptions, MfapOptions>(args)
                .WithParsed(o => parsed = o);
            return parsed;
        }

        [Fact]
        public void VerbsParseIntoTheirOptions()
        {
            var setup = Assert.IsType<SetupOptions>(Parse("setup", "--onprem", "--infraserver", "wem.example.test", "--agentport", "9000", "--firewall"));
            Assert.True(setup.OnPremises && setup.AddFirewallRules);
            Assert.Equal(9000, setup.AgentServicePort);
            // No --cachedatasyncport was given, so the nullable port stays null.
            Assert.Null(setup.CacheSyncPort);
            var sw = Assert.IsType<SwitchOptions>(Parse("switch", "--cloud", "--connectors", "a.test,b.test", "--gpo", "--force"));
            // The comma-separated --connectors value is split into separate host names.
            Assert.Equal(new[] { "a.test", "b.test" }, sw.ConnectorList);
            Assert.True(sw.UseGPO && sw.Force);
            Assert.True(Assert.IsType<UninstallOptions>(Parse("uninstall", "--rmfirewall")).RemoveFirewallRules);
            Assert.True(Assert.IsType<InstallOptions>(Parse("install", "--ngen")).NgenInstall);
            Assert.Equal(0, Assert.IsType<SystemConfigOptions>(Parse("systemconfig", "--syncforegroundpolicy", "0")).SyncForegroundPolicy);
        }

        [Fact]
        public void ABadVerbOrOptionExitsUnparsed()
        {
            // Calls the utility's entry point by reflection with the args array and compares its
            // boxed return code. Both an unknown verb and a non-numeric port give
            // UNPARSED_COMMAND_LINE.
            var main = typeof(Executor).Assembly.EntryPoint;
            Assert.Equal(Errors.UNPARSED_COMMAND_LINE, main.Invoke(null, new object[] { new[] { "bogus" } }));
            Assert.Equal(Errors.UNPARSED_COMMAND_LINE, main.Invoke(null, new object[] { new[] { "setup", "--agentport", "x" } }));
        }

        [Fact]
        public void SystemConfigWritesValidValuesAndSkipsInvalidOnes()
        {
            // SyncForegroundPolicy 2 is out of range and skipped, while the other two values are
            // written as DWORDs. The run still returns 0.
            var ret = SystemConfigExecutor.Run((SystemConfigOptions)Parse("systemconfig", "--waitfornetwork", "1", "--syncforegroundpolicy", "2", "--servicespipetimeout", "60000"));
            Assert.Equal(0, ret);
            Assert.Equal(1, Value(WinLogonKey, "WaitForNetwork"));
            Assert.Null(Value(WinLogonKey, "SyncForegroundPolicy"));
            Assert.Equal(60000, Value(@"SYSTEM\CurrentControlSet\Control", "ServicesPipeTimeout"));
        }

        [Fact]
        public void SetupOnPremisesWritesServerAndPortsAndLogoffCheck()
        {
            // Seeds the values that setup is expected to change: the cache sync port is absent
            // afterwards, and the logoff-check list gains the UI agent.
            using (var key = Registry.LocalMachine.CreateSubKey(PolicyKey)) key.SetValue("CachedDataSyncPort", "1234");
            using (var key = Registry.LocalMachine.CreateSubKey(TwiKey)) key.SetValue("LogoffCheckSysModules", "a.exe");

            var ret = SetupExecutor.Run((SetupOptions)Parse("setup", "--onprem", "--infraserver", "wem.example.test", "--agentport", "9000", "--cachedatasyncport", "8288"));

            Assert.Equal(0, ret);
            // Setup records on-premises mode as CloudAgent 0 and stores the port as the string
            // "9000", not a number.
            Assert.Equal(0, Value(ControlKey, "CloudAgent"));
            Assert.Equal("wem.example.test", Value(PolicyKey, "BrokerSvcName"));
            Assert.Equal("9000", Value(PolicyKey, "BrokerSvcPort"));
            Assert.Null(Value(PolicyKey, "CachedDataSyncPort"));
            // The UI agent executable is appended after the existing entries, comma-separated.
            Assert.Equal("a.exe,VUEMUIAgent.exe", Value(TwiKey, "LogoffCheckSysModules"));
        }

        [Fact]
        public void SetupRejectsMissingModeAndTakesTheModeFromRegistry()
        {
            // With neither --onprem nor --cloud and no mode in the registry, setup fails with
            // ERROR_INVALID_PARAMETER.
            Assert.Equal((int)ExitCodes.ERROR_INVALID_PARAMETER, SetupExecutor.Run((SetupOptions)Parse("setup")));

            using (var key = Registry.LocalMachine.CreateSubKey(ControlKey)) key.SetValue("CloudAgent", 1);
            // CloudAgent=1 makes setup set options.Cloud without --cloud. The one invalid host
            // "bad host!" fails the whole run, so no connector list is written.
            var options = (SetupOptions)Parse("setup", "--connectors", "bad host!");
            Assert.Equal((int)ExitCodes.ERROR_INVALID_PARAMETER, SetupExecutor.Run(options));
            Assert.True(options.Cloud);
            Assert.Null(Value(PolicyKey, "CloudConnectorList"));
        }

        [Fact]
        public void SwitchToCloudWritesValidConnectorsAndClearsCache()
        {
            var dir = Path.Combine(Path.GetTempPath(), "t002_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Local Databases"));
            // The agent file carries a version that may switch (1912); mscorlib's 4.x may not.
            new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new System.CodeDom.Compiler.CompilerParameters { OutputAssembly = Path.Combine(dir, "Obrotro.Wem.Agent.Service.exe") },
                "[assembly: System.Reflection.AssemblyFileVersion(\"1912.1.0.1\")]");
            // An empty cache file; whether it still exists afterwards shows whether the switch
            // cleared the cache.
            File.WriteAllText(Path.Combine(dir, "Local Databases", "LocalAgentCache.sdf"), "");
            using (var key = Registry.LocalMachine.CreateSubKey(ControlKey)) key.SetValue("AgentLocation", dir);

            // CloudAgent (an int written as a String value) is refused by Mono's registry, so the
            // run's result and that value are not checked here.
            SwitchExecutor.Run((SwitchOptions)Parse("switch", "--cloud", "--connectors", "cc1.example.test,bad host!"));

            // Unlike setup, switch drops the invalid host and keeps the valid one, storing the
            // list as a multi-string.
            Assert.Equal(new[] { "cc1.example.test" }, Value(PolicyKey, "CloudConnectorList"));
            Assert.False(File.Exists(Path.Combine(dir, "Local Databases", "LocalAgentCache.sdf")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SwitchRefusesAnAgentOlderThan1909()
        {
            var dir = Path.Combine(Path.GetTempPath(), "t002_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Local Databases"));
            // mscorlib carries a 4.x file version, as a 4.x agent does.
            File.Copy(typeof(object).Assembly.Location, Path.Combine(dir, "Obrotro.Wem.Agent.Service.exe"));
            File.WriteAllText(Path.Combine(dir, "Local Databases", "LocalAgentCache.sdf"), "");
            using (var key = Registry.LocalMachine.CreateSubKey(ControlKey)) key.SetValue("AgentLocation", dir);

            // An agent with a 4.x version makes switch return 1. It writes no connector list and
            // leaves the cache file in place.
            Assert.Equal(1, SwitchExecutor.Run((SwitchOptions)Parse("switch", "--cloud", "--connectors", "cc1.example.test")));

            Assert.Null(Value(PolicyKey, "CloudConnectorList"));
            Assert.True(File.Exists(Path.Combine(dir, "Local Databases", "LocalAgentCache.sdf")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void UninstallRemovesUiAgentFromLogoffCheckAsMultiStringOnXa6()
        {
            // NewProductVersion 6.0.0 selects the XA6 handling. Removal matches vuemuiagent.exe in
            // lower case, and the rest is written back as a multi-string, not a comma-separated
            // string.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Obrotro")) key.SetValue("NewProductVersion", "6.0.0");
            using (var key = Registry.LocalMachine.CreateSubKey(TwiKey)) key.SetValue("LogoffCheckSysModules", "a.exe,vuemuiagent.exe,b.exe");

            Assert.Equal(0, UninstallExecutor.Run((UninstallOptions)Parse("uninstall", "--rmlogoffcheck")));

            Assert.Equal(new[] { "a.exe", "b.exe" }, Value(TwiKey, "LogoffCheckSysModules"));
        }
    }
}
