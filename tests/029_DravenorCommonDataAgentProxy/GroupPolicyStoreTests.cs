/*
 * Runs the computer pass of the group-policy store against a fake data client and checks, from the
 * logged lines, what it hands on. The store is initialized once through the static settings, with
 * debug mode set and a logger that keeps every line. Each test sets the proxy-started event before
 * calling ProcessComputerGroupPolicies. The fake serves global settings for the sites it is given
 * plus four assignments across two sites and both scopes, so a test can see which ones are
 * filtered out. Assertions read back the logged JSON, command line and console output, and the
 * calls the fake recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent.Proxy.GroupPolicy;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.AgentProxy029
{
    // Every AgentServiceSettings resets the machine-wide "proxy started" event the store waits
    // for, so the tests that create settings run one after another.
    [Collection("AgentProxy029")]
    public class GroupPolicyStoreTests
    {
        /// <summary>
        /// Shared by all tests. Logged takes the latest matching line, so each assertion sees the
        /// run just made.
        /// </summary>
        private static readonly ListLogger Logger = new ListLogger();
        /// <summary>
        /// As a static initializer it runs before the first test touches Instance, so the store is
        /// initialized before use.
        /// </summary>
        private static readonly AgentServiceSettings Settings = CreateSettings();

        private static AgentServiceSettings CreateSettings()
        {
            var settings = new AgentServiceSettings(new ListLogger());
            // Sets the service's debug-mode setting to 1 before the store is initialized with
            // these settings.
            settings.ServiceAdvancedOptions.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
            {
                new VUEMAgentConfigurationSetting { Name = VuemConstants.AgentConfigurationSettings.AgentServiceDebugMode, Value = "1" }
            });
            GroupPolicyStore.Initialize(Logger, settings);
            // The filter helper must sit beside the store like the group-policy utility; where it
            // is not built, an empty file stands for it (it then fails to start and the policies go
            // unfiltered).
            var folder = Path.GetDirectoryName(new Uri(typeof(GroupPolicyStore).Assembly.CodeBase).LocalPath);
            var filter = Path.Combine(folder, "057_ObrotroWemAgentUserSessionUtilit.exe");
            // The empty file is created only when missing, so a built helper is never overwritten.
            if (!File.Exists(filter)) File.WriteAllBytes(filter, new byte[0]);
            return settings;
        }

        /// <summary>
        /// idAssignment also fills IdItem, and each policy gets a fresh GUID and a single CreateKey
        /// operation in the given scope. Site and scope are what tell the policies apart.
        /// </summary>
        private static AssignedGroupPolicyObject Assigned(long idAssignment, long idObject, long idSite, RegOperationScope scope) => new AssignedGroupPolicyObject
        {
            Assignment = new GroupPolicyAssignment { IdAssignment = idAssignment, IdObject = idObject, IdSite = idSite, IdItem = idAssignment },
            Policy = new GroupPolicyObject
            {
                IdObject = idObject, IdSite = idSite, GUID = Guid.NewGuid(), Name = "GPO" + idObject,
                RegistryOperations = new List<RegistryOperation> { new RegistryOperation { Action = RegOperationAction.CreateKey, Scope = scope, Key = @"Software\Test029" } }
            }
        };

        /// <summary>
        /// sites lists the sites that get global settings. The policy list is fixed: object 10
        /// twice on site 5 machine scope, object 11 on site 5 user scope, and object 12 on site 7
        /// machine scope.
        /// </summary>
        private static FakeOf<IAgentBrokerHostDataProvider> DataClient(params long[] sites)
        {
            return new FakeOf<IAgentBrokerHostDataProvider>(new Dictionary<string, Func<object[], object>>
            {
                ["GetGroupPolicyGlobalSettings"] = a => sites.Select(s => new GroupPolicyGlobalSetting { IdSite = s }).ToList(),
                ["GetGroupPolicyObjects"] = a => new List<AssignedGroupPolicyObject>
                {
                    Assigned(1, 10, 5, RegOperationScope.Machine),
                    Assigned(2, 10, 5, RegOperationScope.Machine),
                    Assigned(3, 11, 5, RegOperationScope.User),
                    Assigned(4, 12, 7, RegOperationScope.Machine),
                },
                ["GetVuemFiltersConditionsEx"] = a => new List<VUEMFilterCondition>(),
                ["GetVuemFiltersRulesEx"] = a => new List<VUEMFilterRule>(),
            });
        }

        private static string Logged(string prefix)
        {
            // The last matching line wins. The two characters skipped are the level letter and its
            // space, so "I Generated JSON : [...]" yields "[...]".
            lock (Logger.Lines) return Logger.Lines.Last(l => l.StartsWith("I " + prefix)).Substring(2 + prefix.Length);
        }

        [Fact]
        public void ComputerPassHandsSiteMachinePoliciesOnceToTheGroupPolicyUtility()
        {
            var client = DataClient(0, 5);
            // Setting the event means the store does not wait for a proxy start.
            Settings.AgentProxyStartedEvent.Set();
            GroupPolicyStore.Instance.ProcessComputerGroupPolicies(client.Object);

            var sent = JArray.Parse(Logged("Generated JSON : "));
            // Only object 10 remains. Site 7 has no global setting, object 11 is user scope, and
            // its two assignments become one entry.
            Assert.Equal(new long[] { 10 }, sent.Select(p => (long)p["Policy"]["IdObject"]).ToArray());
            // Expected command line: -i with a quoted path, then -m and -f.
            Assert.Matches("^-i \".+\" -m -f$", Logged("Executing console process : "));
            // The utility read its switches and answered with its JSON report.
            Assert.NotNull(JObject.Parse(Logged("Console output : ")));
        }

        [Fact]
        public void ComputerPassStopsWhenNoSiteHasGroupPolicySettings()
        {
            // Only site 0 has settings, and the store counts that as no site. It must stop before
            // it asks for policies.
            var client = DataClient(0);
            Settings.AgentProxyStartedEvent.Set();
            GroupPolicyStore.Instance.ProcessComputerGroupPolicies(client.Object);

            Assert.DoesNotContain(client.Calls, c => c.name == "GetGroupPolicyObjects");
        }
    }
}
