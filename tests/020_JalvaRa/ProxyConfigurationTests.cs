/*
 * Tests JalvaRa proxy settings and registry helpers against the real registry, and each test
 * deletes the keys it created in a finally block. ProxyConfiguration is saved under HKCU, loaded
 * back, compared with == and !=, and turned into a proxy object. RegistryHelper removes keys and
 * values and reads strings from a given hive. Tests that write under HKLM need write access to the
 * local machine hive.
 */
using System.Collections.Generic;
using System.Net;
using JalvaRa.Network;
using JalvaRa.WindowsRegistry;
using Microsoft.Win32;
using Xunit;

namespace Tests.JalvaRa
{
    [Collection("JalvaRa trace")]
    public class ProxyConfigurationTests
    {
        [Fact]
        public void SaveSettings_IsReadBackByLoadFromPolicy_WithThePasswordSealed()
        {
            var saved = new ProxyConfiguration
            {
                UseProxyServer = true,
                ProxyServerAddress = "http://proxy.example:8080",
                BypassProxyOnLocalAddresses = true,
                BypassProxyForAddresses = new List<string> { "a.example", "b.example" },
                ProxyCredentials = new NetworkCredential("alice", "s3cret", "CORP")
            };
            try
            {
                saved.SaveSettings();
                var loaded = new ProxyConfiguration();
                loaded.LoadFromPolicy();

                // == compares the loaded settings with the saved ones by value, credentials
                // included.
                Assert.True(loaded == saved);
                Assert.Equal("s3cret", loaded.ProxyCredentials.Password);
                // Read straight from the key, the stored Password is not the plain text, even
                // though LoadFromPolicy handed the plain text back.
                Assert.NotEqual("s3cret", Registry.CurrentUser.OpenSubKey(ProxyConfiguration.ProxyKeyPath).GetValue("Password"));

                loaded.ProxyServerAddress = "http://other.example:3128";
                Assert.True(loaded != saved);
            }
            finally
            {
                // Passing false means no exception is thrown if SaveSettings never created the
                // key.
                Registry.CurrentUser.DeleteSubKeyTree(ProxyConfiguration.ProxyKeyPath, false);
            }
        }

        [Fact]
        public void GetProxyFromCurrentConfig_UsesTheServerOnlyWhenItIsChosen()
        {
            var config = new ProxyConfiguration { ProxyServerAddress = "http://proxy.example:8080", BypassProxyForAddresses = new List<string> { "direct\\.example" } };
            // With UseProxyServer false, no proxy is returned even though an address is set.
            Assert.Null(config.GetProxyFromCurrentConfig());

            config.UseProxyServer = true;
            var proxy = config.GetProxyFromCurrentConfig();
            // The proxy for an ordinary site is the configured server, normalized with a trailing
            // slash.
            Assert.Equal(new System.Uri("http://proxy.example:8080/"), proxy.GetProxy(new System.Uri("http://site.example/")));
            // The bypass entry is written as a regular expression with an escaped dot and matches
            // direct.example.
            Assert.True(proxy.IsBypassed(new System.Uri("http://direct.example/")));
        }

        [Fact]
        public void RemoveKeyFromRegistry_ReportsSuccessWhenBothViewsShareTheKey()
        {
            // The handle is closed at once so that only the helper acts on the key.
            Registry.CurrentUser.CreateSubKey(@"t020reg\gone").Close();
            try
            {
                // The helper takes the parent path and the subkey name separately, and returns
                // true when the key is removed.
                Assert.True(RegistryHelper.RemoveKeyFromRegistry(RegistryHive.CurrentUser, "t020reg", "gone"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"t020reg\gone"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree("t020reg", false);
            }
        }

        [Fact]
        public void RemoveValueFromRegistry_OnTheUserHive_KeepsTheMachineValue()
        {
            using (var key = Registry.CurrentUser.CreateSubKey("t020reg")) key.SetValue("v", "user");
            // The same key and value name exist in both hives, so a removal from the wrong hive
            // would show.
            using (var key = Registry.LocalMachine.CreateSubKey("t020reg")) key.SetValue("v", "machine");
            try
            {
                Assert.True(RegistryHelper.RemoveValueFromRegistry(Registry.CurrentUser, "t020reg", "v"));
                Assert.Null(Registry.CurrentUser.OpenSubKey("t020reg").GetValue("v"));
                Assert.Equal("machine", Registry.LocalMachine.OpenSubKey("t020reg").GetValue("v"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree("t020reg", false);
                Registry.LocalMachine.DeleteSubKeyTree("t020reg", false);
            }
        }

        [Fact]
        public void GetString64_OnTheUserHive_ReadsTheUserHive()
        {
            using (var key = Registry.CurrentUser.CreateSubKey("t020reg")) key.SetValue("v", "user");
            // m exists only under the machine hive.
            using (var key = Registry.LocalMachine.CreateSubKey("t020reg")) { key.SetValue("v", "machine"); key.SetValue("m", "machine"); }
            try
            {
                Assert.Equal("user", RegistryHelper.GetString64(Registry.CurrentUser, "t020reg", "v"));
                // A value missing from the user hive is not taken from the machine hive.
                Assert.Null(RegistryHelper.GetStringFromRegistry(Registry.CurrentUser, "t020reg", "m"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree("t020reg", false);
                Registry.LocalMachine.DeleteSubKeyTree("t020reg", false);
            }
        }
    }
}
