/*
 * Exercises the agent host's proxy and messaging services without a broker or a real user session.
 * FakeProvider answers interface calls from a dictionary keyed by method name. TestProxyService
 * swaps in such a provider, a processor that writes under a chosen SID in HKEY_USERS, and a fixed
 * group policy cache key. Several tests first seed process-wide state, such as the host and local
 * data repositories, GroupPolicyStore and AgentUpgradeHelper. Some also write keys under
 * HKEY_USERS and HKEY_LOCAL_MACHINE.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Principal;
using System.ServiceModel;
using Dravenor.Agent.Host.Controllers;
using Dravenor.Agent.Host.Controllers.Services;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Agent.Proxy;
using Dravenor.Common.Data.Agent.Proxy.GroupPolicy;
using Dravenor.Common.Data.Faults;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Agent.Upgrade.Controllers;
using Obrotro.Wem.Agent.UniversalClaims.Controller;
using Microsoft.Win32;
using Xunit;

namespace Tests.AgentHost014
{
    public class ProxyServiceTests : SingletonResettingTests
    {
        // A data provider answering the named methods; every other one returns a default value.
        private sealed class FakeProvider : RealProxy
        {
            /// <summary>
            /// Maps a method name to a function of the call's arguments; overloads sharing a name
            /// share one answer.
            /// </summary>
            private readonly Dictionary<string, Func<object[], object>> answers;
            public FakeProvider(Dictionary<string, Func<object[], object>> answers) : base(typeof(IAgentBrokerHostDataProvider)) { this.answers = answers; }
            /// <summary>
            /// The transparent proxy that routes each interface call into Invoke.
            /// </summary>
            public IAgentBrokerHostDataProvider Object => (IAgentBrokerHostDataProvider)GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // The return type decides the fallback result when no answer is registered.
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                // An unanswered call that returns a value type gets a zeroed instance, such as
                // false or 0, while void and reference types get null.
                var result = answers.TryGetValue(call.MethodName, out var answer) ? answer(call.Args)
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                // The reply carries the result as the return value and hands the call's logical
                // call context back.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        // Mono gives the process identity no SID, so the processor writes into a made-up user hive.
        private sealed class HiveRegistryValueProcessor : AgentPolicyRegistryValueProcessor
        {
            private readonly string sid;
            /// <summary>
            /// The base still receives the current process identity; only the SID it writes under
            /// is replaced.
            /// </summary>
            public HiveRegistryValueProcessor(AgentServiceSettings settings, string sid) : base(new RecordingLogger(), settings, WindowsIdentity.GetCurrent()) { this.sid = sid; }
            protected override string UserStringSid => sid;
        }

        private sealed class TestProxyService : AgentProxyService
        {
            private readonly AgentServiceSettings settings;
            public IAgentBrokerHostDataProvider Source;
            public string Sid;
            public string CacheKey;
            public TestProxyService(AgentServiceSettings settings) : base(new RecordingLogger(), settings) { this.settings = settings; }
            /// <summary>
            /// Each test picks the data provider by setting Source; left unset, it is null.
            /// </summary>
            protected override IAgentBrokerHostDataProvider OpenDataSource() => Source;
            /// <summary>
            /// Every processor the service creates writes under Sid, whatever user identity is
            /// passed in.
            /// </summary>
            protected override AgentPolicyRegistryValueProcessor CreatePolicyRegistryValueProcessor(WindowsIdentity user) => new HiveRegistryValueProcessor(settings, Sid);
            /// <summary>
            /// The key under which the service reads and posts group policy filter data.
            /// </summary>
            protected override string GroupPolicyCacheKey => CacheKey;
        }

        /// <summary>
        /// Each call builds a new instance, so the value sent to the service and the one in the
        /// fake's list are separate objects.
        /// </summary>
        private static VUEMUserAssignedRegValue PolicyValue(long id) =>
            new VUEMUserAssignedRegValue { IdRegValue = id, Name = "Level", TargetPath = @"Software\Policies\Test014", TargetName = "Level", TargetType = "REG_DWORD", TargetValue = "1" };

        [Fact]
        public void HostSettingListsComeFromTheDataRepository()
        {
            var settings = new AgentServiceSettings(new RecordingLogger());
            var provider = new FakeProvider(new Dictionary<string, Func<object[], object>>
            {
                ["GetVuemEnvironmentalSettings"] = a => new List<VUEMEnvironmentalSetting> { new VUEMEnvironmentalSetting { Name = "Env014", Value = "1" } },
            });
            // The repository is initialized statically from the fake, and the refresh then loads
            // the environmental list into settings.DataRepository, where the service reads it.
            BaseAgentHostDataRepository.InitializeDataRepository(provider.Object);
            settings.DataRepository.RefreshEnvironmentalSettings();

            Assert.Contains(new AgentProxyService(new RecordingLogger(), settings).GetVuemEnvironmentalSettings(), s => s.Name == "Env014");
        }

        // The value the agent sends is written into the caller's hive only when the group it names
        // has it assigned; otherwise the processor refuses with a security fault.
        [Fact]
        public void PolicyRegistryValueIsWrittenOnlyWhenAssignedToTheNamedGroup()
        {
            // A random last part keeps the made-up SID apart from any hive left by an earlier run.
            var sid = "S-1-5-21-1014-2000-3000-" + new Random().Next(10000, 99999);
            // Creates the Software\Policies path under the made-up SID for the processor to write
            // beneath.
            Registry.Users.CreateSubKey(sid + @"\Software\Policies").Close();
            try
            {
                // The fake returns the value as assigned only for the group named "group" and an
                // empty list for any other group.
                var service = new TestProxyService(new AgentServiceSettings(new RecordingLogger()))
                {
                    Sid = sid,
                    Source = new FakeProvider(new Dictionary<string, Func<object[], object>>
                    {
                        ["GetVuemUserAssignedRegValuesList"] = a => (string)a[0] == "group" ? new List<VUEMUserAssignedRegValue> { PolicyValue(14) } : new List<VUEMUserAssignedRegValue>(),
                    }).Object,
                };

                Assert.True(service.ProcessPolicyRegistryValue(PolicyValue(14), "group", PrivilegedRegistryAction.Apply));
                // The DWORD comes back boxed as an int, which is why it is compared with 1.
                using (var key = Registry.Users.OpenSubKey(sid + @"\Software\Policies\Test014"))
                    Assert.Equal(1, key.GetValue("Level"));

                // Removing on behalf of a group without the assignment throws, and the value stays
                // in place for the next read.
                Assert.Throws<FaultException<SecurityFault>>(() => service.ProcessPolicyRegistryValue(PolicyValue(14), "other", PrivilegedRegistryAction.Remove));
                using (var key = Registry.Users.OpenSubKey(sid + @"\Software\Policies\Test014"))
                    Assert.Equal(1, key.GetValue("Level"));
            }
            finally
            {
                // The whole made-up hive is removed even when an assertion failed; passing false
                // makes a missing tree no error.
                Registry.Users.DeleteSubKeyTree(sid, false);
            }
        }

        // The filter utility reads the policies stored under its cache key and posts its result
        // back under the same key, where the group policy store picks it up.
        [Fact]
        public void GroupPolicyFilterExchangeUsesTheCacheKey()
        {
            var settings = new AgentServiceSettings(new RecordingLogger());
            // GroupPolicyStore.Instance is shared, so this test uses its own keys and removes its
            // entries at the end.
            GroupPolicyStore.Initialize(new RecordingLogger(), settings);
            var policies = new List<AssignedGroupPolicyObject> { new AssignedGroupPolicyObject() };
            GroupPolicyStore.Instance.FilterCache["key014"] = new GroupPolicyStore.FilterCacheData { AssignedGroupPolicyObjects = policies, AssociatedGroups = new List<string> { "g" } };

            var service = new TestProxyService(settings) { CacheKey = "key014" };
            // Assert.Same shows the stored list itself is handed out, not a copy.
            Assert.Same(policies, service.GetAssignedGroupPolicyObjects());
            service.SetGroupPolicyFilterResult("{\"r\":1}");
            // The posted text lands unchanged in FilterResults under the same key.
            Assert.Equal("{\"r\":1}", GroupPolicyStore.Instance.FilterResults["key014"]);

            var other = new TestProxyService(settings) { CacheKey = "unknown014" };
            // A key absent from FilterCache yields an empty collection, not null or an exception.
            Assert.Empty(other.GetAssignedGroupPolicyObjects());
            GroupPolicyStore.Instance.FilterCache.TryRemove("key014", out _);
            GroupPolicyStore.Instance.FilterResults.TryRemove("key014", out _);
        }

        // The resultant-actions viewer asks for an item's group policy objects by the item's name.
        [Fact]
        public void AssignedGroupPolicyObjectsAreThoseTheDataSourceServesForTheItem()
        {
            var policies = new List<AssignedGroupPolicyObject> { new AssignedGroupPolicyObject() };
            var service = new TestProxyService(new AgentServiceSettings(new RecordingLogger()))
            {
                // The fake serves the list only for "item" and null for any other name.
                Source = new FakeProvider(new Dictionary<string, Func<object[], object>> { ["GetGroupPolicyObjects"] = a => (string)a[0] == "item" ? policies : null }).Object,
            };

            Assert.Single(service.GetVuemUserAssignedGpoList("item"));
            // A null from the source comes back from the service as an empty list.
            Assert.Empty(service.GetVuemUserAssignedGpoList("other"));
        }

        // The elevation logs the session agents hand over wait in the local database queue.
        [Fact]
        public void ElevationLogsAreQueuedForTheLocalDatabase()
        {
            var settings = new AgentServiceSettings(new RecordingLogger());
            var logs = new List<VUEMAgentLogItem> { new VUEMAgentLogItem() };

            // The logs go to the local database write queue of the same settings object.
            new AgentProxyService(new RecordingLogger(), settings).CreateElevationLog(logs);

            Assert.True(settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.TryTake(out var queued));
            // The queued entry wraps the very list that was passed in.
            Assert.Same(logs, queued.Value);
        }

        // A local account mapped to a cloud user gives that user and its groups from the claim cache.
        [Fact]
        public void AssociatedIdentitiesAreThoseOfTheCloudUserTheLocalAccountIsMappedTo()
        {
            // The same directory JSON goes into both the cached claim and the mapped-account
            // value.
            const string directory = "{\"TenantId\":\"t\",\"IdentityProvider\":2}", sid = "S-1-5-21-1014-2000-3000-1104";
            var settings = new AgentServiceSettings(new RecordingLogger());
            // The local data provider answers only GetCachedUniversalClaim, with a claim stamped
            // now whose response lists one group.
            BaseLocalDataRepository.InitializeDataRepository(new Tests.Claims048.FakeOf<IAgentLocalDataProvider>(new Dictionary<string, Func<object[], object>>
            {
                ["GetCachedUniversalClaim"] = a => new UniversalClaimItem { Oid = "oid", DirectoryContext = directory, Timestamp = DateTime.UtcNow,
                    ResponseData = "{\"Identity\":{\"Oid\":\"oid\"},\"Groups\":[{\"Oid\":\"group\"}]}" },
            }).Object);
            // Mapped-account lookups go through this helper, which is built on the same settings.
            AgentLocalMappedAccountHelper.Initialize(new CvadLocalMappedAccountHelper(new RecordingLogger(), settings));
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Obrotro\Brokeragent\LocalMappedUsers"))
            {
                // The value name is the SID followed by _VC, and its data names the cloud user's
                // oid and directory.
                key.SetValue(sid + "_VC", "{\"UserOid\":\"oid\",\"DirectoryContext\":" + directory + "}");
                try
                {
                    // The broker source is an empty fake, so any call it receives returns a
                    // default value.
                    var (groups, cloudUser) = new TestProxyService(settings) { Source = new FakeProvider(new Dictionary<string, Func<object[], object>>()).Object }.GetUserAssociatedIdentities(sid);
                    Assert.Equal(new[] { "group" }, groups);
                    Assert.Equal("oid", cloudUser);
                }
                finally
                {
                    // Only the value is removed; the LocalMappedUsers key stays.
                    key.DeleteValue(sid + "_VC", false);
                }
            }
        }

        // The tray's Upgrade item asks the broker even outside the automatic window (the unopened
        // client throws once asked); the flag that manual upgrade records is cleared on request.
        [Fact]
        public void UpgradeRequestIsAManualUpgradeAndItsFlagIsCleared()
        {
            var settings = new AgentServiceSettings(new RecordingLogger());
            AgentUpgradeHelper.Initialize(new RecordingLogger(), settings);
            settings.AgentUpgrade.AgentUpgradeFeatureToggleOn = true;
            // Start and end are both 23:59, which leaves nearly every moment of the day outside
            // the automatic window.
            settings.AgentUpgrade.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
            {
                new VUEMAgentConfigurationSetting { Name = "AgentUpgradeExecutionStartTime", Value = "23:59" },
                new VUEMAgentConfigurationSetting { Name = "AgentUpgradeExecutionEndTime", Value = "23:59" },
            });
            const string framework = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.5";
            // Records whether the .NET 4.5 setup key already existed, so that only a key created
            // here is deleted afterwards.
            var frameworkExisted = Registry.LocalMachine.OpenSubKey(framework) != null;
            Registry.LocalMachine.CreateSubKey(framework).Close();
            // The source is an AgentBrokerClient that was never opened, so reaching the broker
            // fails with the client's own message.
            var service = new TestProxyService(settings) { Source = new AgentBrokerClient(new RecordingLogger()) };

            Assert.Equal("Broker service client must be opened", Assert.Throws<NullReferenceException>(() => service.ProcessUpgradeRequest()).Message);
            if (!frameworkExisted) Registry.LocalMachine.DeleteSubKey(framework, false);

            // A pre-install agent version is stored so that there is a flag to clear.
            using (var key = Registry.LocalMachine.CreateSubKey(VuemServer.VDAPreInstallAgentKey))
                key.SetValue("PreAgentVersion", "1.0.0.0");
            Assert.True(service.ClearUpgradeFlag());
            // After clearing, VuemValues.PreAgentVersion reads as empty.
            Assert.Equal(string.Empty, VuemValues.PreAgentVersion);
        }

        // A listening agent is registered under its session, where the monitored process lists
        // are kept; after it stops, the lists are refused.
        [Fact]
        public void MessagingRegistersTheListeningSession()
        {
            var settings = new AgentServiceSettings(new RecordingLogger());
            var service = new AgentMessagingService(new RecordingLogger(), settings);

            // Before any agent listens, the session event request is refused.
            Assert.False(service.SetMonitoredSessionEvents(1));
            // 1014 is the session id under which the listening agent is stored.
            service.StartListeningForCommands(1014);
            Assert.True(service.SetMonitoredUserProcesses(VuemValues.Registry.OnStartedHive, new List<string> { "notepad" }));
            // The list is given as notepad but matches NOTEPAD, so the check ignores case.
            Assert.True(settings.WorkspaceAgents.ConnectedListeningAgents[1014].ProcessStartListContains("NOTEPAD"));
            service.StopListeningForCommands();
            // Stopping removes the session's entry from ConnectedListeningAgents.
            Assert.False(settings.WorkspaceAgents.ConnectedListeningAgents.ContainsKey(1014));
        }

        // Under Mono the pipe hosts do not open, nor the TCP host (its metadata endpoint needs a
        // policy version setter Mono lacks); the start logs that and goes on.
        [Fact]
        public void PipeHostsThatDoNotOpenAreOnlyLogged()
        {
            var logger = new RecordingLogger();
            var hosts = AgentHostWindowsService.CreateServiceHosts(logger, new AgentServiceSettings(logger), null);
            // CreateServiceHosts returns four hosts here.
            Assert.Equal(4, hosts.Count);
            foreach (var host in hosts)
            {
                // A host that fails to start must have logged its type name with the WCF host
                // error text; one that starts is stopped again so that no endpoint stays open.
                if (Record.Exception(() => host.Start()) != null)
                    Assert.True(logger.Has("Exception", host.GetType().Name + " WCF service host error"));
                else
                    host.Stop();
            }
        }
    }
}
