/*
 * These tests cover the resolver that turns a local account SID into a universal claim. A registry
 * value under HKLM LocalMappedUsers, named after the SID plus "_VC", gives the claim's oid and
 * directory. The claim itself comes from the local data repository. Its response JSON yields the
 * mapped user and the group identities. Each test installs a FakeOf store as that repository, so
 * the store's recorded calls show whether the cache was read or written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Obrotro.Wem.Agent.UniversalClaims.Controller;
using Xunit;

namespace Tests.Claims048
{
    // The host's resolver of universal claims: a local account mapped (in the registry) to a cloud
    // identity gives that identity and its groups, from the one-day claim cache or the broker.
    public class LocalMappedAccountTests : IDisposable
    {
        private const string MappedUsersKey = @"SOFTWARE\Obrotro\Brokeragent\LocalMappedUsers";
        private const string LocalSid = "S-1-5-21-1000-2000-3000-1104";
        private const string AdDirectory = "{\"Forest\":\"corp.test\",\"IdentityProvider\":1}";
        /// <summary>
        /// Of AdUser's three groups, only the first has a well-formed SID after its
        /// "SID:corp.test/" prefix. The first test expects that group alone, so the malformed SID
        /// and the Oid-only group must be dropped for this directory.
        /// </summary>
        private const string AdUser = "{\"Identity\":{\"Sid\":\"SID:corp.test/S-1-5-21-7-8-9-1105\"}," +
            "\"Groups\":[{\"Sid\":\"SID:corp.test/S-1-5-21-7-8-9-513\"},{\"Sid\":\"SID:corp.test/not-a-sid\"},{\"Oid\":\"g\"}]}";

        /// <summary>
        /// Removes only the value the first test writes. The false argument keeps an absent value
        /// from throwing, and key? covers an absent key.
        /// </summary>
        public void Dispose()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(MappedUsersKey, true))
                key?.DeleteValue(LocalSid + "_VC", false);
        }

        /// <summary>
        /// InitializeDataRepository sets the repository for the whole process, so each call
        /// replaces the store earlier helpers installed. The answer returns the same claim whatever
        /// oid is asked for, which is why the first test checks the oid argument of every call.
        /// </summary>
        private static (CvadLocalMappedAccountHelper helper, FakeOf<IAgentLocalDataProvider> store) Helper(UniversalClaimItem cached)
        {
            var store = new FakeOf<IAgentLocalDataProvider>(new Dictionary<string, Func<object[], object>>
            {
                ["GetCachedUniversalClaim"] = a => cached,
            });
            BaseLocalDataRepository.InitializeDataRepository(store.Object);
            var logger = new FakeOf<ILogger>().Object;
            return (new CvadLocalMappedAccountHelper(logger, new AgentServiceSettings(logger)), store);
        }

        private static UniversalClaimItem Claim(string oid, string directory, string user, DateTime timestamp) =>
            new UniversalClaimItem { Oid = oid, DirectoryContext = directory, ResponseData = user, Timestamp = timestamp };

        [Fact]
        public void MappedLocalAccountGivesTheAdUserAndGroupSidsOfItsCachedClaim()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(MappedUsersKey))
                key.SetValue(LocalSid + "_VC", "{\"UserOid\":\"oid-1\",\"DirectoryContext\":" + AdDirectory + "}");
            // The claim is an hour old. The test expects it to be used as stored, with no
            // SaveUniversalClaim call on the store.
            var (helper, store) = Helper(Claim("oid-1", AdDirectory, AdUser, DateTime.UtcNow.AddHours(-1)));

            Assert.Equal("oid-1", helper.GetUniversalClaimOidOfLocalAccount(LocalSid).oid);
            var groups = helper.GetAssociatedIdentitiesOfLocalAccount(LocalSid, out var mappedUser);

            // The mapped user is the identity's SID with its "SID:corp.test/" prefix removed.
            Assert.Equal("S-1-5-21-7-8-9-1105", mappedUser);
            Assert.Equal(new[] { "S-1-5-21-7-8-9-513" }, groups);
            Assert.All(store.Calls.Where(c => c.name == "GetCachedUniversalClaim"), c => Assert.Equal("oid-1", c.args[0]));
            Assert.DoesNotContain(store.Calls, c => c.name == "SaveUniversalClaim");
        }

        [Fact]
        public void AzureAdClaimGivesObjectIds()
        {
            var directory = "{\"TenantId\":\"t\",\"IdentityProvider\":2}";
            var user = "{\"Identity\":{\"Oid\":\"user-oid\"},\"Groups\":[{\"Oid\":\"group-oid\"},{\"Sid\":\"SID:x/S-1-5-21-1-2-3-4\"}]}";
            var (helper, _) = Helper(Claim("user-oid", directory, user, DateTime.UtcNow));

            // For this directory the user and groups come from their Oid fields, and the group
            // that carries only a Sid is left out.
            var groups = helper.GetAssociatedIdentitiesOfUniversalClaim("user-oid", directory, out var mappedUser);

            Assert.Equal("user-oid", mappedUser);
            Assert.Equal(new[] { "group-oid" }, groups);
        }

        // An expired cache entry is fetched again from the broker; offline, with no broker client
        // given, that fails, and the caller gets nothing while the old entry is kept.
        [Fact]
        public void ExpiredClaimWhileOfflineGivesNothingAndKeepsTheCache()
        {
            var (helper, store) = Helper(Claim("oid-1", AdDirectory, AdUser, DateTime.UtcNow.AddDays(-2)));

            var groups = helper.GetAssociatedIdentitiesOfUniversalClaim("oid-1", AdDirectory, out var mappedUser, null, TimeSpan.FromSeconds(10));

            Assert.Empty(groups);
            Assert.Null(mappedUser);
            Assert.DoesNotContain(store.Calls, c => c.name == "SaveUniversalClaim");
        }

        [Fact]
        public void UnmappedLocalAccountGivesNothingWithoutAskingTheCache()
        {
            var (helper, store) = Helper(Claim("oid-1", AdDirectory, AdUser, DateTime.UtcNow));

            // This test writes no registry value and each earlier test's Dispose removed its own,
            // so the account is unmapped. The store must then not be called at all.
            Assert.Equal((null, null), helper.GetUniversalClaimOidOfLocalAccount(LocalSid));
            Assert.Empty(helper.GetAssociatedIdentitiesOfLocalAccount(LocalSid, out var mappedUser));
            Assert.Null(mappedUser);
            Assert.Empty(store.Calls);
        }
    }
}
