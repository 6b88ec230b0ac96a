/*
 * Drives the host directory-services controller through its non-domain and failed-lookup paths:
 * user and computer group retrieval, domain-type detection and domain reachability. Each test gets
 * fresh settings, and the join status is set to domain-joined only when a test asks for it. The
 * domain-type test writes a cached value under the local-machine service cache key. So the
 * constructor records whether that key and value existed, and Dispose restores them, or deletes
 * the key tree if it was absent beforehand.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Vuem.Agent.DirectoryServices.Controller;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.DirectoryServices038
{
    public class HostDirectoryServicesControllerTests : IDisposable
    {
        private readonly ListLogger _logger = new ListLogger();
        private readonly AgentServiceSettings _settings;
        /// <summary>
        /// Records whether the cache key existed before the test. Dispose uses it to choose between
        /// deleting the whole key tree and restoring just the one value.
        /// </summary>
        private readonly bool _cacheRootExisted;
        /// <summary>
        /// Holds the earlier PreviouslyAssignedADServiceType value, or null when either the key or
        /// the value was missing.
        /// </summary>
        private readonly object _cachedType;

        public HostDirectoryServicesControllerTests()
        {
            _settings = new AgentServiceSettings(_logger);
            using (var key = Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation))
            {
                _cacheRootExisted = key != null;
                _cachedType = key?.GetValue("PreviouslyAssignedADServiceType");
            }
        }

        public void Dispose()
        {
            if (!_cacheRootExisted)
            {
                // The test may have created the key. Deleting the tree with throwOnMissingSubKey
                // set to false removes it, and also succeeds when the key was never created.
                Registry.LocalMachine.DeleteSubKeyTree(VuemValues.ServiceTasksExecCacheLocation, false);
                return;
            }
            using (var key = Registry.LocalMachine.OpenSubKey(VuemValues.ServiceTasksExecCacheLocation, true))
            {
                // A null snapshot means the value did not exist, so it is deleted rather than set.
                // Passing false to DeleteValue avoids an exception when the value is already gone.
                if (_cachedType != null) key.SetValue("PreviouslyAssignedADServiceType", _cachedType);
                else key.DeleteValue("PreviouslyAssignedADServiceType", false);
            }
        }

        private HostDirectoryServicesController Controller(bool domainJoined)
        {
            // Only the domain-joined case changes the join status; otherwise the settings keep the
            // status they start with.
            if (domainJoined)
                _settings.RuntimeValues.ComputerDomainJoinStatus = NetJoinStatus.NetSetupDomainName;
            return new HostDirectoryServicesController(_logger, _settings);
        }

        [Fact]
        public void UserGroups_NotDomainJoined_NoIdentityOrNoDomainPart_GiveEmptyList()
        {
            var controller = Controller(false);

            // A null identity gives an empty list without logging any exception.
            Assert.Empty(controller.RetrieveUserDirectoryServiceGroups(null, true, 5000));
            Assert.Empty(_logger.Exceptions);

            // A name without "DOMAIN\" cannot be split into user and domain: logged, empty result.
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
                Assert.Empty(controller.RetrieveUserDirectoryServiceGroups(identity, true, 5000));
            // Only the identity without a domain part adds an exception, so exactly one is
            // expected after both calls.
            Assert.Single(_logger.Exceptions);
        }

        [Fact]
        public void UserGroups_DomainJoined_NoTokenGroups_GiveEmptyListAndLogIt()
        {
            Assert.Empty(Controller(true).RetrieveUserDirectoryServiceGroups(null, true, 5000));
            // When joined to a domain but given no identity, the method cannot read token groups.
            // It logs that exact message and still returns an empty list.
            Assert.Contains("We were not able to retrieve the user token groups.", _logger.Exceptions);
        }

        [Fact]
        public void ComputerGroups_NotDomainJoined_GivePlaceholderAndNoSid()
        {
            // Outside a domain the method returns one placeholder message rather than an empty
            // list, and leaves the computer SID null.
            var groups = Controller(false).RetrieveLocalComputerDirectoryServiceGroups(out string computerSid, 5000);

            Assert.Equal(new[] { "User is not in a Domain." }, groups);
            Assert.Null(computerSid);
        }

        [Fact]
        public void ComputerGroups_DomainJoinedWithoutDomainSid_GiveEmptyListAndNoSid()
        {
            var groups = Controller(true).RetrieveLocalComputerDirectoryServiceGroups(out string computerSid, 5000);

            Assert.Empty(groups);
            Assert.Null(computerSid);
            // When the process token groups or the domain SID cannot be obtained, the method
            // returns an empty list and a null SID, and logs this message.
            Assert.Contains("We could not retrieve in time the current process token group list or no localcomputerSID?!?.", _logger.Exceptions);
        }

        [Fact]
        public void DomainType_ProbeNotInTime_FallsBackToCachedType()
        {
            // A timeout of 0 gives the probe no time, so the type stored by an earlier run decides.
            _settings.ExtraFeatures.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
                { new VUEMAgentConfigurationSetting { Name = "AgentDirectoryServiceTimeout", Value = "0" } });
            // Confirms the raw setting was parsed, so the probe really runs with a zero timeout.
            Assert.Equal(0, _settings.ExtraFeatures.AgentDirectoryServiceTimeoutValue);
            using (var key = Registry.LocalMachine.CreateSubKey(VuemValues.ServiceTasksExecCacheLocation))
                key.SetValue("PreviouslyAssignedADServiceType", DomainType.Nt.ToString());

            // The stored string is parsed back into the enum. The single warning records that the
            // cached type was used.
            Assert.Equal(DomainType.Nt, Controller(false).GetCurrentDomainType());
            Assert.Single(_logger.Warnings);
        }

        [Fact]
        public void DomainReachable_WithoutDomain_ProbeFaultIsNotMappedToFalse()
        {
            // Unlike the group methods, a failing reachability probe is not caught and turned into
            // false. Its AggregateException reaches the caller.
            Assert.Throws<AggregateException>(() => Controller(true).IsCurrentDomainReachable(5000));
        }
    }
}
