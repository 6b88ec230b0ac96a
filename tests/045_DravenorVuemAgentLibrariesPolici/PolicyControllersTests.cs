/*
 * Runs the agent policy controllers against the real registry. User USV and environmental settings
 * go under a per-test SID in HKEY_USERS, and machine USV settings go into the HKLM System policy
 * key. FakeOf builds a RealProxy over a provider interface that returns the test's current lists
 * for named methods and default values for all others. HostSettings wires that proxy into an
 * AgentServiceSettings and refreshes the repository before each controller is built. The tests
 * check that a pass writes changed settings, leaves unchanged ones alone, retries a setting that
 * threw, and returns false when a hive is missing or the agent cannot finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent;
using Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.Policies045
{
    /// <summary>
    /// Only exception messages are kept, and the tests use them to tell a failed pass from a clean
    /// one.
    /// </summary>
    internal sealed class ListLogger : ILogger
    {
        public readonly List<string> Exceptions = new List<string>();
        public void AddException(string codePath, string message) { Exceptions.Add(message); }
        public void AddEvent(string codePath, string message) { }
        public void AddWarning(string codePath, string message) { }
        public void InitLog() { }
    }

    // A data provider answering the named methods and every other one with a default value.
    internal sealed class FakeOf<T> : RealProxy where T : class
    {
        private readonly Dictionary<string, Func<object>> _answers;

        public FakeOf(Dictionary<string, Func<object>> answers) : base(typeof(T)) { _answers = answers; }

        /// <summary>
        /// The transparent proxy is cast to T, so every interface call made on it arrives in
        /// Invoke.
        /// </summary>
        public T Object => (T)GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            // A named method returns the result of its delegate, which is called on each
            // invocation and so sees whatever list the test assigned last. Any other method
            // returns a zeroed value type, or null for reference and void return types.
            var result = _answers.TryGetValue(call.MethodName, out var answer) ? answer()
                : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            // A ReturnMessage with no out arguments hands the result back to the caller of the
            // proxy.
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    public class PolicyControllersTests : IDisposable
    {
        /// <summary>
        /// The same policy path is used inside the user hive and under HKLM; registry names ignore
        /// case, so only the hive differs.
        /// </summary>
        private const string EnvironmentKey = @"Software\Policies\Microsoft\Windows\System";
        private const string MachineSystemKey = @"SOFTWARE\Policies\Microsoft\Windows\System";

        private readonly ListLogger _logger = new ListLogger();
        /// <summary>
        /// A made-up SID with a GUID tail names a user hive that exists only if a test creates it
        /// as a subkey of HKEY_USERS.
        /// </summary>
        private readonly string _sid = "S-1-5-21-45-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Each test gets its own cache location, which every HostSettings call in that test
        /// shares.
        /// </summary>
        private readonly string _cacheRoot = @"Software\T045_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Dispose uses this to delete the machine cache root only when this test created it.
        /// </summary>
        private readonly bool _machineRootExisted;
        private List<VUEMUSVConfigurationSetting> _usv = new List<VUEMUSVConfigurationSetting>();
        private List<VUEMEnvironmentalSetting> _environmental = new List<VUEMEnvironmentalSetting>();

        public PolicyControllersTests()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation))
                _machineRootExisted = key != null;
            // The machine cache root is made to exist, and its UsvSettings subkey is removed so no
            // earlier run leaves entries there.
            Registry.LocalMachine.CreateSubKey(VuemValues.ServiceTasksExecCacheLocation).Dispose();
            Registry.LocalMachine.DeleteSubKeyTree($@"{VuemValues.ServiceTasksExecCacheLocation}\{VuemAgentTaskType.UsvSettings}", false);
        }

        public void Dispose()
        {
            Registry.Users.DeleteSubKeyTree(_sid, false);
            Registry.LocalMachine.DeleteSubKeyTree(MachineSystemKey, false);
            Registry.LocalMachine.DeleteSubKeyTree($@"{VuemValues.ServiceTasksExecCacheLocation}\{VuemAgentTaskType.UsvSettings}", false);
            if (!_machineRootExisted)
                Registry.LocalMachine.DeleteSubKeyTree(VuemValues.ServiceTasksExecCacheLocation, false);
        }

        private static VUEMUSVConfigurationSetting Usv(string name, string value) => new VUEMUSVConfigurationSetting { Name = name, Value = value };

        private static VUEMEnvironmentalSetting Env(string name, string value) => new VUEMEnvironmentalSetting { Name = name, Value = value };

        // Host settings whose repository serves the current lists of this test.
        private AgentServiceSettings HostSettings()
        {
            var settings = new AgentServiceSettings(_logger);
            settings.AgentValues.TasksExecCacheLocation = _cacheRoot;
            // A new settings object is built for each call, but the fake reads _usv and
            // _environmental at call time. Changing those fields between passes therefore changes
            // what the next controller sees.
            settings.InitializeDataRepository(new FakeOf<IAgentBrokerHostDataProvider>(new Dictionary<string, Func<object>>
            {
                { "GetVuemUsvConfigurationSettings", () => _usv },
                { "GetVuemEnvironmentalSettings", () => _environmental },
            }).Object);
            // The refreshes pull the current lists from the fake into the repository before any
            // controller is built from these settings.
            settings.DataRepository.RefreshUsvConfigurationSettings();
            settings.DataRepository.RefreshEnvironmentalSettings();
            settings.MicrosoftUsv.ProcessFromRawValues(_usv);
            return settings;
        }

        /// <summary>
        /// The key is opened writable because the tests delete and set values on it. It is null
        /// when the path is missing.
        /// </summary>
        private RegistryKey UserKey(string path) => Registry.Users.OpenSubKey($@"{_sid}\{path}", true);

        [Fact]
        public void UserUsv_WritesTheCacheDirectory_SkipsItWhenUnchanged_AndRemovesItWhenRoamingIsOff()
        {
            // The controller needs this key under the SID. The unloaded-hive test leaves it out
            // and gets false.
            Registry.Users.CreateSubKey($@"{_sid}\{EnvironmentKey}").Dispose();
            _usv = new List<VUEMUSVConfigurationSetting> { Usv("ProfileRoamingEnabled", "1"), Usv("ProfileLocalCacheDirectory", @"D:\Cache\%USERNAME%") };
            // The expected value is the expanded path, so %USERNAME% is resolved here the same way
            // for comparison.
            var expected = Environment.ExpandEnvironmentVariables(@"D:\Cache\%USERNAME%");

            Assert.True(new VuemUserUsvSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());
            using (var key = UserKey(EnvironmentKey))
            {
                Assert.Equal(expected, key.GetValue("LocalProfileCacheDirectory"));
                // Removing the value lets the next pass show whether it writes it again.
                key.DeleteValue("LocalProfileCacheDirectory");
            }

            // The history of the first pass holds both settings, so an unchanged pass writes nothing.
            Assert.True(new VuemUserUsvSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());
            using (var key = UserKey(EnvironmentKey))
            {
                Assert.Null(key.GetValue("LocalProfileCacheDirectory"));
                // The value is put back so the roaming-off pass has something to remove.
                key.SetValue("LocalProfileCacheDirectory", expected);
            }

            // Only the roaming flag changes, to off, and the pass must then delete the cache
            // directory value.
            _usv[0] = Usv("ProfileRoamingEnabled", "0");
            Assert.True(new VuemUserUsvSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());
            using (var key = UserKey(EnvironmentKey))
                Assert.Null(key.GetValue("LocalProfileCacheDirectory"));
            Assert.Empty(_logger.Exceptions);
        }

        [Fact]
        public void UserUsv_WritesANewCacheDirectory_WhenOnlyTheDirectoryChanged()
        {
            Registry.Users.CreateSubKey($@"{_sid}\{EnvironmentKey}").Dispose();
            _usv = new List<VUEMUSVConfigurationSetting> { Usv("ProfileRoamingEnabled", "1"), Usv("ProfileLocalCacheDirectory", @"D:\Cache") };
            Assert.True(new VuemUserUsvSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());

            // Roaming stays on and only the directory changes; that one change is enough for the
            // new path to be written.
            _usv[1] = Usv("ProfileLocalCacheDirectory", @"E:\Cache");
            Assert.True(new VuemUserUsvSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());
            using (var key = UserKey(EnvironmentKey))
                Assert.Equal(@"E:\Cache", key.GetValue("LocalProfileCacheDirectory"));
        }

        [Fact]
        public void UserUsv_FailedSetting_IsTriedAgainOnTheNextPass()
        {
            Registry.Users.CreateSubKey($@"{_sid}\{EnvironmentKey}").Dispose();
            // yes is a roaming value the controller fails on, so the pass logs an exception and
            // returns false.
            _usv = new List<VUEMUSVConfigurationSetting> { Usv("ProfileRoamingEnabled", "yes"), Usv("ProfileLocalCacheDirectory", @"D:\Cache") };

            Assert.False(new VuemUserUsvSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());

            // The setting that threw is not recorded as applied, so it is handled again.
            _logger.Exceptions.Clear();
            // The log was cleared just before, so any exception found afterwards comes from this
            // second pass.
            Assert.False(new VuemUserUsvSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());
            Assert.NotEmpty(_logger.Exceptions);
        }

        [Fact]
        public void UserPolicies_ReturnFalse_WhenTheUserHiveIsNotLoaded()
        {
            // No key is created under the SID, so both controllers find the user hive missing.
            _usv = new List<VUEMUSVConfigurationSetting> { Usv("ProfileRoamingEnabled", "1"), Usv("ProfileLocalCacheDirectory", @"D:\Cache") };

            Assert.False(new VuemUserUsvSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());
            Assert.False(new Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost.VuemEnvironmentalSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());
        }

        [Fact]
        public void HostEnvironmental_WritesChangedSettingsIntoTheUserHive()
        {
            // Only the base path is created; reading the Obrotro subkey later shows that the
            // controller creates it.
            Registry.Users.CreateSubKey($@"{_sid}\{VuemEnvironmentalSetting.RegistryBasePath}").Dispose();
            _environmental = new List<VUEMEnvironmentalSetting>
            {
                Env(VuemEnvironmentalSetting.SETTING_XENAPP_PRINTER_NAMING_CONVENTION, "2"),
                Env(VuemEnvironmentalSetting.SETTING_DISPLAY_WARNINGS_IF_CLEANUP_ON_RESTART_FAILS, "0"),
            };

            Assert.True(new Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost.VuemEnvironmentalSettingsController(_sid, "user", _logger, HostSettings()).ProcessEntitySettings());

            // The setting text "2" is read back as the integer 2, so it is stored as a DWORD
            // rather than as a string.
            using (var key = UserKey($@"{VuemEnvironmentalSetting.RegistryBasePath}\{VuemEnvironmentalSetting.ObrotroRegistryPath}"))
                Assert.Equal(2, key.GetValue(VuemEnvironmentalSetting.RegistryPrinterNameFormatValueName));
        }

        [Fact]
        public void MachineUsv_AppliesOncePerChange_AndAgainWhenAValueReturns()
        {
            // The two lists differ only in the switch, so moving between them counts as a change
            // while the path itself stays the same.
            var pathOn = new List<VUEMUSVConfigurationSetting> { Usv("SetWindowsRoamingProfilesPath", "1"), Usv("WindowsRoamingProfilesPath", @"\\srv\profiles") };
            var pathOff = new List<VUEMUSVConfigurationSetting> { Usv("SetWindowsRoamingProfilesPath", "0"), Usv("WindowsRoamingProfilesPath", @"\\srv\profiles") };
            string ProfilePath()
            {
                using (var key = Registry.LocalMachine.OpenSubKey(MachineSystemKey))
                    return key?.GetValue("MachineProfilePath") as string;
            }
            // Each pass sets the list the fake returns and runs a new machine controller with
            // fresh host settings.
            bool Pass(List<VUEMUSVConfigurationSetting> settings)
            {
                _usv = settings;
                return new VuemMachineUsvSettingsController(_logger, HostSettings()).ProcessEntitySettings();
            }

            Assert.True(Pass(pathOn));
            Assert.Equal(@"\\srv\profiles", ProfilePath());

            // Unchanged settings: the pass leaves the machine policy alone.
            Registry.LocalMachine.OpenSubKey(MachineSystemKey, true).DeleteValue("MachineProfilePath");
            Assert.True(Pass(pathOn));
            Assert.Null(ProfilePath());

            // Switching off and then on again makes the path count as changed, so the third
            // on-pass writes it back.
            Assert.True(Pass(pathOff));
            Assert.True(Pass(pathOn));
            Assert.Equal(@"\\srv\profiles", ProfilePath());
        }

        [Fact]
        public void SessionEnvironmental_ReportsFailure_WhenTheHostCannotBeReached()
        {
            // The session agent uses a different provider interface, and here only environmental
            // settings are answered.
            var settings = new AgentSettings(_logger);
            settings.InitializeDataRepository(new FakeOf<IAgentDataProvider>(new Dictionary<string, Func<object>>
            {
                { "GetVuemEnvironmentalSettings", () => new List<VUEMEnvironmentalSetting> { Env("HideClock", "1") } },
            }).Object);
            settings.DataRepository.RefreshEnvironmentalSettings();

            // With only the fake provider behind it, this agent-side controller is expected to
            // return false and log at least one exception.
            IVuemPoliciesController controller = new Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent.VuemEnvironmentalSettingsController(_logger, settings);

            Assert.False(controller.ProcessEntitySettings());
            Assert.NotEmpty(_logger.Exceptions);
        }
    }
}
