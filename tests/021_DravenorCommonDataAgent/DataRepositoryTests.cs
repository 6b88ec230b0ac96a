/*
 * Tests the agent data repositories. Each one is a static singleton, set up by
 * InitializeDataRepository with a FakeOf proxy of its provider interface. Each test wires the
 * answers the repository needs, calls a refresh or a getter, and checks both what the repository
 * returns and which provider calls were recorded with which arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Vuem.Common.Libraries;
using Obrotro.Wem.Cloud.Apis;
using Xunit;

namespace Tests.DravenorCommonDataAgent
{
    public class DataRepositoryTests
    {
        // The session agent's settings cache, filled through the agent host service proxy.
        [Fact]
        public void SessionRepositoryRefreshesItsListsThroughTheProxy()
        {
            // The cast makes the boxed tuple (IList<string>, string), a different type from
            // (List<string>, string).
            var proxy = new FakeOf<IAgentDataProvider>(new Dictionary<string, Func<object[], object>>
            {
                ["GetVuemConfigurationSettings"] = a => new List<VUEMConfigurationSetting> { new VUEMConfigurationSetting { Name = "A" } },
                ["GetVuemUserAssignedAppsList"] = a => new List<VUEMUserAssignedApplication> { new VUEMUserAssignedApplication { IdApplication = 7 } },
                ["GetAssociatedIdentities"] = a => ((IList<string>)new List<string> { "S-1-5-21-1" }, "user@x"),
            });
            // Instance is read only after InitializeDataRepository has been given the fake.
            BaseAgentDataRepository.InitializeDataRepository(proxy.Object);
            var repository = BaseAgentDataRepository.Instance;

            // Only the settings are refreshed explicitly. The apps list comes from a getter that
            // calls the provider, as the recorded call shows.
            repository.RefreshConfigurationSettings();
            Assert.Equal("A", repository.ConfigurationSettings.Single().Name);
            Assert.Equal(7, repository.GetVuemUserAssignedAppsList("S-1-5-21-1").Single().IdApplication);
            Assert.Equal("S-1-5-21-1", proxy.Calls.Single(c => c.name == "GetVuemUserAssignedAppsList").args[0]);
            var (sids, machine) = repository.GetAssociatedIdentities();
            Assert.Equal("user@x", machine);
            Assert.Equal("S-1-5-21-1", sids.Single());
        }

        // UPM credentials stand in the host's encrypted data under names that carry the Base32 path
        // and user name (as the product's cloud helper encodes Base32).
        [Fact]
        public void HostRepositoryReadsUpmCredentialsFromTheEncryptedDataNames()
        {
            // Base32 of the UTF-8 bytes is the form the repository decodes back into the path and
            // the user name.
            string b32(string s) => CloudServerHelper.Base32Encode(Encoding.UTF8.GetBytes(s));
            var proxy = new FakeOf<IAgentBrokerHostDataProvider>(new Dictionary<string, Func<object[], object>>
            {
                ["GetEncryptedData"] = a => new List<EncryptedDataItem>
                {
                    new EncryptedDataItem { Name = $"UPM_CREDS.{b32(@"\\srv\profiles")}.{b32(@"dom\svc")}", Value = "k", IdSite = 1, IdItem = 2 },
                    new EncryptedDataItem { Name = "Other", Value = "v" },
                },
            });
            BaseAgentHostDataRepository.InitializeDataRepository(proxy.Object);
            var repository = (VuemAgentHostDataRepository)BaseAgentHostDataRepository.Instance;

            repository.RefreshAgentHostEncryptedData();
            // Only the UPM_CREDS item yields an entry and Other is skipped, which is why Single
            // holds.
            var entry = repository.GetAllUpmCredentialsFromEncryptedData().Single();
            Assert.Equal(@"\\srv\profiles", entry.Path);
            Assert.Equal(@"dom\svc", entry.Username);
            Assert.Equal("k", entry.Key);
            // Calls.Single shows that the refresh made exactly one provider call, passing the
            // host-agent scope.
            Assert.Equal(AgentDataScope.HostAgentData, proxy.Calls.Single().args[0]);
            Assert.Equal("v", repository.GetAgentHostEncryptedData("Other"));
        }

        // The local monitoring store: upload history refreshed from the last entries, process
        // samples deleted by their ids, and the agent's WCF service filtering samples by time.
        [Fact]
        public void LocalRepositoryServesTheMonitoringStore()
        {
            // One captured time lets the history entry be compared exactly.
            var now = DateTime.Now;
            var proxy = new FakeOf<IAgentLocalDataProvider>(new Dictionary<string, Func<object[], object>>
            {
                ["GetLastLocalUploadHistoryEntry"] = a => new List<LocalUploadHistoryEntry> { new LocalUploadHistoryEntry { TimeStamp = now } },
                ["DeleteLocalProcessMonitoringEntry"] = a => true,
                ["GetLocalProcessMonitoringEntries"] = a => new List<LocalProcessMonitoringEntry>
                {
                    new LocalProcessMonitoringEntry { SampleId = 1, SampleTimeStamp = now.AddHours(-2) },
                    new LocalProcessMonitoringEntry { SampleId = 2, SampleTimeStamp = now },
                },
            });
            BaseLocalDataRepository.InitializeDataRepository(proxy.Object);
            var repository = BaseLocalDataRepository.Instance;

            repository.RefreshLocalUploadHistoryEntries();
            Assert.Equal(now, repository.LocalUploadHistoryEntries.Single().TimeStamp);

            // SampleId 5 reaches the provider's single-entry delete as a long, as the next line
            // checks.
            Assert.True(repository.DeleteLocalProcessMonitoringEntries(new[] { new LocalProcessMonitoringEntry { SampleId = 5 } }));
            Assert.Equal(5L, proxy.Calls.Single(c => c.name == "DeleteLocalProcessMonitoringEntry").args[0]);

            // The service gets only the repository. With a start one hour back, sample 2 (now) is
            // kept and sample 1 (two hours back) is left out of the JSON.
            var json = new AgentWcfService(null, null, repository).GetLocalProcessMonitoringEntries(now.AddHours(-1), DateTime.MinValue);
            Assert.Contains("\"SampleId\":2", json);
            Assert.DoesNotContain("\"SampleId\":1", json);
        }
    }
}
