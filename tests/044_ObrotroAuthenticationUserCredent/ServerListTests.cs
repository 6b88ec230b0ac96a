/*
 * Points Configuration at a fresh registry key under HKCU, fills its addresses subkey and checks
 * how FederatedAuthenticationServer lists, finds and picks servers from it. Key adapts RegistryKey
 * to IRegistryKey so Configuration reads the test key. Each test gets its own root, and Dispose
 * clears the base key and deletes that tree. The collection attribute makes these tests run one
 * after another with any others in the same collection that change the base key.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Microsoft.Win32;
using Obrotro.Authentication.UserCredentialServices;
using Obrotro.Authentication.UserCredentialServices.RegistryWrapper;
using Xunit;

namespace Tests.ObrotroAuthenticationUserCredent
{
    /// <summary>
    /// The configured servers come from the policy key under a test root in HKCU.
    /// </summary>
    [Collection("Configuration.BaseKey")]
    public class ServerListTests : IDisposable
    {
        class Key : IRegistryKey
        {
            private readonly RegistryKey _key;
            public Key(RegistryKey key) { _key = key; }
            /// <summary>
            /// A missing subkey comes back as null rather than as a wrapper around null, so callers
            /// can test for it.
            /// </summary>
            public IRegistryKey OpenSubKey(string name) { var k = _key.OpenSubKey(name); return k == null ? null : new Key(k); }
            public object GetValue(string name) => _key.GetValue(name);
            public string[] GetValueNames() => _key.GetValueNames();
            public void Close() => _key.Close();
            public void Dispose() => _key.Dispose();
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root.
        /// </summary>
        private readonly string _root = @"Software\T044_" + Guid.NewGuid().ToString("N");

        public ServerListTests()
        {
            Configuration.ChangeBaseKey(new Key(Registry.CurrentUser.CreateSubKey(_root)));
        }

        public void Dispose()
        {
            Configuration.ChangeBaseKey(null);
            Registry.CurrentUser.DeleteSubKeyTree(_root, false);
        }

        private void SetAddresses(params (string name, string value)[] values)
        {
            // CreateSubKey opens the key if it already exists, so repeated calls add values to one
            // key.
            using (var key = Registry.CurrentUser.CreateSubKey(_root + @"\" + Configuration.RegistryKeyAddresses))
            {
                foreach (var (name, value) in values)
                {
                    key.SetValue(name, value);
                }
            }
        }

        [Fact]
        public void ListMapsAddressNumbersToIndexesAndGetFindsByAddress()
        {
            // Address2 is blank and Other does not follow the AddressN pattern, so only two
            // servers remain. Each index is the number after Address minus one: Address1 gives 0
            // and Address3 gives 2.
            SetAddresses(("Address1", "fas1.test"), ("Address2", " "), ("Address3", "fas3.test:8080"), ("Other", "x"));

            var servers = FederatedAuthenticationServer.List().OrderBy(s => s.Index).Select(s => (s.Index, s.Address));
            Assert.Equal(new[] { (0, "fas1.test"), (2, "fas3.test:8080") }, servers);
            // Lookup by address ignores case: FAS3.test:8080 finds fas3.test:8080.
            Assert.Equal(2, FederatedAuthenticationServer.Get("FAS3.test:8080").Index);
            Assert.Null(FederatedAuthenticationServer.Get("other.test"));
            // For an address that is not configured, Get returns null while Get2 with false
            // returns an entry carrying UnconfiguredFasServerIndex.
            Assert.Equal(FederatedAuthenticationServer.UnconfiguredFasServerIndex, FederatedAuthenticationServer.Get2("other.test", false).Index);
        }

        [Fact]
        public void NoAddressesKeyOrNoAnsweringServerIsANetworkErrorFault()
        {
            // With no addresses key at all, List throws a NetworkError fault instead of returning
            // an empty list.
            var fault = Assert.Throws<FaultException<FederatedAuthenticationServerFault>>(() => FederatedAuthenticationServer.List());
            Assert.Equal((int)FederatedAuthenticationServerFault.ReasonCode.NetworkError, fault.Detail.Reason);

            // localhost port 1 is configured, but nothing is expected to answer there, so Pick
            // also fails with NetworkError.
            SetAddresses(("Address1", "localhost:1"));
            fault = Assert.Throws<FaultException<FederatedAuthenticationServerFault>>(() => FederatedAuthenticationServer.Pick("user@test"));
            Assert.Equal((int)FederatedAuthenticationServerFault.ReasonCode.NetworkError, fault.Detail.Reason);
        }
    }
}
