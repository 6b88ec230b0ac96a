/*
 * Seeds the local-machine cloud settings key with a host id, a freshly generated 1024-bit RSA
 * private key and a customer id, plus a service-address override. It then checks the trust context
 * built from them, and the refusal once they are gone. Dispose deletes both keys, and the Registry
 * collection keeps these tests from running alongside others in that collection.
 */
using System;
using System.Security.Cryptography;
using Dravenor.Common.Data;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Obrotro.Wem.Cloud.Apis;
using Xunit;

namespace Tests.DravenorCommonData
{
    // The machine-trust key that cloud-mode broker and sync clients send (BaseBrokerClient, 037).
    [Collection("Registry")]
    public class FMATrustHelperTests : IDisposable
    {
        private const string HostId = "host-1234";
        private const string CustomerId = "customer";
        /// <summary>
        /// Generated once per run as XML that includes the private parameters, so the validator can
        /// check the signed key with the same key pair.
        /// </summary>
        private static readonly string PrivateKey = new RSACryptoServiceProvider(1024).ToXmlString(true);

        public FMATrustHelperTests()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(VuemValues.CloudSettingsKey))
            {
                key.SetValue("HostId", HostId);
                key.SetValue("PrivateKey", PrivateKey);
                key.SetValue("CustomerId", CustomerId);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(VuemValues.WEMSoftwareSettingsKey + "PreInstallAgent"))
                key.SetValue("CloudServiceAddressOverride", "wem.example.test");
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(VuemValues.CloudSettingsKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(VuemValues.WEMSoftwareSettingsKey + "PreInstallAgent", false);
        }

        [Fact]
        public void ContextCarriesAKeySignedForTheServiceUrlAndHashedHost()
        {
            // The trailing slash of the service path is dropped and "?" appended, as the URL
            // assertion shows.
            var context = FMATrustHelper.GetFMATrustAuthContext("WEM/AgentCacheSyncProvider/service/");

            Assert.Equal("wem.example.test", context.CloudServiceFQDN);
            Assert.Equal("https://wem.example.test/WEM/AgentCacheSyncProvider/service?", context.CloudServiceUrl);
            // The host id is not sent as stored; the context carries eight dot-separated numbers
            // in its place.
            Assert.Matches(@"^\d+(\.\d+){7}$", context.VdaHostId);
            Assert.Equal($"{Environment.MachineName}@{context.VdaHostId}", FMATrustHelper.AgentIdentifier);

            // The receiver rebuilds url&customer&host&machine and checks the key for the VDA service.
            var validator = new CCAuthHelper("https://route.example.test/{0}", PrivateKey, CCAuthHelper.VDAServiceName, HostId);
            validator.ValidateServiceKey($"{context.CloudServiceUrl}&{CustomerId}&{context.VdaHostId}&{context.MachineName}", context.ServiceKey, CustomerId);
        }

        [Fact]
        public void MissingCredentialsAreRefused()
        {
            // Deleting the key before any call leaves no credentials to read.
            Registry.LocalMachine.DeleteSubKeyTree(VuemValues.CloudSettingsKey, false);

            Assert.False(FMATrustHelper.HasValidFMATrustData);
            Assert.Null(FMATrustHelper.AgentIdentifier);
            // Without credentials, building a context throws instead of returning a partial one.
            Assert.Throws<ArgumentException>(() => FMATrustHelper.GetFMATrustAuthContext("WEM/Agent/service"));
        }
    }
}
