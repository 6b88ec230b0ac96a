/*
 * Tests service-key signing and validation in CCAuthHelper, and the Base32 and server-name helpers
 * in CloudServerHelper. A fresh 1024-bit RSA key, serialized to XML with its private part, signs
 * and validates keys within one run.
 */
using System;
using System.Security.Authentication;
using System.Security.Cryptography;
using Obrotro.Wem.Cloud.Apis;
using Xunit;

namespace Tests.WemCloudApis
{
    public class CCAuthHelperTests
    {
        private static readonly string PrivateKey = new RSACryptoServiceProvider(1024).ToXmlString(true);
        private const string Url = "https://wem.example.test/agent?&customer&host&machine";

        [Fact]
        public void ServiceKeyIsSignedForItsUrlAndValidatesInTheAuthorizationScheme()
        {
            var key = CCAuthHelper.CreateServiceKey(Url, PrivateKey, CCAuthHelper.VDAServiceName, "host");
            Assert.False(string.IsNullOrEmpty(key));
            // Appending one character to the URL changes the key, so the URL is part of what gets
            // signed.
            Assert.NotEqual(key, CCAuthHelper.CreateServiceKey(Url + "x", PrivateKey, CCAuthHelper.VDAServiceName, "host"));

            var helper = new CCAuthHelper("https://route.example.test/{0}", PrivateKey, CCAuthHelper.VDAServiceName, "host");
            // Validation succeeds for the signed URL and throws AuthenticationException when the
            // URL differs.
            helper.ValidateServiceKey(Url, key, "customer");
            Assert.Throws<AuthenticationException>(() => helper.ValidateServiceKey(Url + "x", key, "customer"));
        }

        [Fact]
        public void MissingArgumentsAreRejected()
        {
            Assert.Throws<ArgumentNullException>(() => CCAuthHelper.CreateServiceKey(Url, PrivateKey, null, "host"));
            // Assert.Throws needs the exact type, so an empty private key raises ArgumentException
            // itself, not a subclass.
            Assert.Throws<ArgumentException>(() => new CCAuthHelper("route", "", CCAuthHelper.VDAServiceName));
        }
    }

    public class CloudServerHelperTests
    {
        [Fact]
        public void Base32EncodesGroupsWithOptionalPadding()
        {
            // Six bytes are 48 bits, which take ten 5-bit characters. Without padding, the six '='
            // that would complete a group of eight are left off.
            Assert.Equal("MZXW6YTBOI", CloudServerHelper.Base32Encode(System.Text.Encoding.ASCII.GetBytes("foobar")));
            // One byte takes two characters, plus six '=' to complete the group of eight.
            Assert.Equal("MY======", CloudServerHelper.Base32Encode(new byte[] { (byte)'f' }, true));
            Assert.Equal("", CloudServerHelper.Base32Encode(null));
        }

        [Fact]
        public void ServerNameComesFromTheCustomerAndTheRoutingDomain()
        {
            var prod = CloudServerHelper.GetServerFQDNViaServiceAddress("customer", "https://api-prod.example/route");
            // The host label is 32 lowercase Base32 characters derived from the customer, so a
            // different customer gives a different name.
            Assert.Matches("^[a-z2-7]{32}\\.wem\\.prod-hosting\\.example$", prod);
            Assert.NotEqual(prod, CloudServerHelper.GetServerFQDNViaServiceAddress("other", "https://api-prod.example/route"));
            // Upper-case API-JP-STAGING still selects the jp-staging domain. An address matching
            // no known pattern falls back to staging, and a null address counts as staging.
            Assert.EndsWith(".wem.jp-staging-hosting.example", CloudServerHelper.GetServerFQDNViaServiceAddress("customer", "https://API-JP-STAGING.example"));
            Assert.EndsWith(".wem.staging-hosting.example", CloudServerHelper.GetServerFQDNViaServiceAddress("customer", "https://elsewhere.test"));
            Assert.True(CloudServerHelper.IsStagingCloud(null));
            Assert.False(CloudServerHelper.IsStagingCloud("https://api-prod.example"));
        }
    }
}
