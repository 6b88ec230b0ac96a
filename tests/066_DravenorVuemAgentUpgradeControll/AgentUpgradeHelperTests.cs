/*
 * Exercises the gates in AgentUpgradeHelper.ProcessAgentUpgrade: the .NET 4.5 registry key, the
 * client argument, the feature toggle and the execution window, which a manual request bypasses.
 * Passing an unopened broker client makes the check's path visible. An exception from that client
 * means every gate was passed, a null result means the helper stopped first, and other exception
 * types come from argument checks. The singleton is initialised once with shared settings. The
 * instance constructor, run before each test, recreates the framework key and restores an enabled
 * 00:00–00:00 window. Dispose removes the key only if this test class created it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Upgrade.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Xunit;

namespace Tests.Upgrade066
{
    public class AgentUpgradeHelperTests : IDisposable
    {
        /// <summary>
        /// The tests show the helper checks for this key before it looks at the client.
        /// </summary>
        private const string FrameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.5";

        /// <summary>
        /// Discards every log call so the helper and settings need no log target.
        /// </summary>
        private class NoLogger : ILogger
        {
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        // Any data provider that is not the broker client.
        private class OtherClient : RealProxy
        {
            /// <summary>
            /// The transparent proxy implements the interface without being the broker client type.
            /// Any member call throws InvalidOperationException, so the expected
            /// NotSupportedException shows the helper rejects it by type before calling it.
            /// </summary>
            public OtherClient() : base(typeof(IAgentBrokerHostDataProvider)) { }
            public override IMessage Invoke(IMessage msg) { throw new InvalidOperationException("must not be called"); }
        }

        private static readonly ILogger s_Logger = new NoLogger();
        // The helper is a process-wide singleton, so every test shares these settings.
        private static readonly AgentServiceSettings s_Settings = new AgentServiceSettings(s_Logger);
        /// <summary>
        /// Recorded before any test creates the key, so a key that belongs to the machine is never
        /// deleted.
        /// </summary>
        private static readonly bool s_FrameworkKeyExisted;

        static AgentUpgradeHelperTests()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(FrameworkKey))
                s_FrameworkKeyExisted = key != null;
            // The helper is a singleton, so it is initialised once in the static constructor
            // rather than once per test.
            AgentUpgradeHelper.Initialize(s_Logger, s_Settings);
        }

        public AgentUpgradeHelperTests()
        {
            // CreateSubKey opens the key or creates it. The handle is closed at once because only
            // the key's presence matters.
            Registry.LocalMachine.CreateSubKey(FrameworkKey).Close();
            // AutomaticCheckInsideWholeDayWindowAsksBroker relies on this 00:00–00:00 window
            // admitting an automatic check.
            Upgrade(true, "00:00", "00:00");
        }

        public void Dispose()
        {
            if (!s_FrameworkKeyExisted)
                Registry.LocalMachine.DeleteSubKey(FrameworkKey, false);
        }

        /// <summary>
        /// Sets the toggle, then passes the window bounds as raw name/value configuration entries
        /// for the settings to parse.
        /// </summary>
        private static void Upgrade(bool on, string start, string end)
        {
            s_Settings.AgentUpgrade.AgentUpgradeFeatureToggleOn = on;
            s_Settings.AgentUpgrade.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
            {
                new VUEMAgentConfigurationSetting { Name = "AgentUpgradeExecutionStartTime", Value = start },
                new VUEMAgentConfigurationSetting { Name = "AgentUpgradeExecutionEndTime", Value = end }
            });
        }

        // The unopened broker client throws when asked, which shows the check reached the broker.
        private static Exception Check(IAgentBrokerHostDataProvider client, bool isManual = false)
        {
            // Record.Exception returns null when the call completes, so null means the helper
            // returned without reaching the broker.
            return Record.Exception(() => AgentUpgradeHelper.Instance.ProcessAgentUpgrade(client, isManual));
        }

        [Fact]
        public void AutomaticCheckInsideWholeDayWindowAsksBroker()
        {
            var ex = Check(new AgentBrokerClient(s_Logger));
            Assert.IsType<NullReferenceException>(ex);
            Assert.Equal("Broker service client must be opened", ex.Message);
        }

        [Fact]
        public void DisabledOrOutsideWindowDoesNotAskBroker()
        {
            Upgrade(false, "00:00", "00:00");
            // The call is a manual one and still does not reach the broker, so a disabled toggle
            // stops manual requests too.
            Assert.Null(Check(new AgentBrokerClient(s_Logger), true));

            Upgrade(true, "23:59", "23:59");
            Assert.Null(Check(new AgentBrokerClient(s_Logger)));
            // A manual request ignores the window.
            Assert.IsType<NullReferenceException>(Check(new AgentBrokerClient(s_Logger), true));
        }

        [Fact]
        public void MissingFrameworkSkipsBeforeClientCheck()
        {
            // On a machine with a real key, deleting it here would lose it for good, because
            // Dispose only removes keys the tests created.
            if (s_FrameworkKeyExisted)
                return;
            Registry.LocalMachine.DeleteSubKey(FrameworkKey, false);
            // The 32-bit registry view must also lack the key, so that neither location reports
            // the framework.
            using (var wow = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\NET Framework Setup\NDP\v4.5"))
                Assert.Null(wow);

            // A null client would otherwise raise ArgumentException, so the null result shows the
            // framework check comes first.
            Assert.Null(Check(null));
        }

        [Fact]
        public void RejectsNullOrNonBrokerClient()
        {
            Assert.IsType<ArgumentException>(Check(null));
            Assert.IsType<NotSupportedException>(Check((IAgentBrokerHostDataProvider)new OtherClient().GetTransparentProxy()));
        }
    }
}
