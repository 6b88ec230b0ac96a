/*
 * Tests the proxy settings form and its model against a stored configuration. The constructor
 * saves a manual proxy with a bypass list and domain credentials under the current user's key for
 * each test, and Dispose deletes that key again. The form test reads controls by name. The save
 * tests start a local listener that answers the connectivity check once with 200, then edit the
 * fields through the model and load the saved result back.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using JalvaRa.Network;
using Microsoft.Win32;
using Obrotro.ShareFile.Sync.ProxyConfig;
using Xunit;

namespace Tests.ObrotroShareFileSyncProxyConfig
{
    /// <summary>
    /// This class shares a named collection with other tests that use the same trace, so xUnit does
    /// not run them in parallel.
    /// </summary>
    [Collection("JalvaRa trace")]
    public class ProxySettingsTests : IDisposable
    {
        public ProxySettingsTests()
        {
            new ProxyConfiguration
            {
                UseProxyServer = true,
                ProxyServerAddress = "http://proxy.example:8080",
                BypassProxyOnLocalAddresses = true,
                BypassProxyForAddresses = new List<string> { "a.example", "b.example" },
                ProxyCredentials = new NetworkCredential("alice", "s3cret", "CORP")
            }.SaveSettings();
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ProxyConfiguration.ProxyKeyPath, false);
        }

        // Answers the connectivity test once with 200 and points the setting at it.
        private static HttpListener StartTestServer()
        {
            // A random port from 20000 to 59999 makes a clash with a port already in use less
            // likely; if one happens, Start throws.
            var url = "http://localhost:" + new Random().Next(20000, 60000) + "/";
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // Only the first request is answered; a second connectivity check would get no reply.
            ThreadPool.QueueUserWorkItem(_ => { var c = server.GetContext(); c.Response.StatusCode = 200; c.Response.Close(); });
            // The connectivity URL is a process-wide setting, so it stays pointed at this listener
            // after the test ends.
            Obrotro.ShareFile.Sync.ProxyConfig.Properties.Settings.Default["ConnectivityTestUrl"] = url;
            return server;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // This searches child controls recursively and takes the first match; a missing name
            // throws on the empty array rather than returning null.
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void Form_ShowsTheSavedSettings_WithOnlyAPasswordPlaceholder()
        {
            using (var form = new ProxySettings())
            {
                Assert.True(Find<CheckBox>(form, "cbUseProxyServer").Checked);
                Assert.True(Find<TextBox>(form, "tbProxyAddress").Enabled);
                Assert.False(Find<TextBox>(form, "tbScriptLocation").Enabled);
                Assert.Equal("http://proxy.example:8080", Find<TextBox>(form, "tbProxyAddress").Text);
                // The bypass list is shown one entry per line with CRLF separators, and the user
                // appears as domain and name joined by a backslash.
                Assert.Equal("a.example\r\nb.example", Find<TextBox>(form, "tbBypassList").Text);
                Assert.Equal("CORP\\alice", Find<TextBox>(form, "tbUser").Text);
                Assert.DoesNotContain("s3cret", Find<TextBox>(form, "tbPassword").Text);

                // The browser settings override the other modes and grey the manual server fields.
                form.SetUseIESettings(true);
                Assert.False(Find<CheckBox>(form, "cbAutoDetect").Enabled);
                Assert.False(Find<CheckBox>(form, "cbUseProxyServer").Enabled);
                Assert.False(Find<TextBox>(form, "tbProxyAddress").Enabled);
            }
        }

        [Fact]
        public void SaveNewConfiguration_AfterAPassingTest_WritesTheEditsAndKeepsTheStoredPassword()
        {
            using (StartTestServer())
            using (var form = new ProxySettings())
            {
                var model = new ProxySettingsModel(form);
                model.SetProxySettingsFields();
                model.SetProxyServerAddress("proxy2.example:3128");
                // Blank lines and the trailing LF are dropped, so exactly two entries are saved.
                model.SetBypassAddressList("c.example\r\n\r\nd.example\n");
                // The form's password placeholder reaches the model through its TextChanged handler.
                model.SetPassword("******************");
                // PasswordChanged is not set here, so the placeholder text is not taken as a
                // password and the stored one is kept.
                Assert.True(model.SaveNewConfiguration());

                var saved = new ProxyConfiguration();
                saved.LoadFromPolicy();
                Assert.Equal("http://proxy2.example:3128", saved.ProxyServerAddress);
                Assert.Equal(new[] { "c.example", "d.example" }, saved.BypassProxyForAddresses);
                Assert.Equal("CORP", saved.ProxyCredentials.Domain);
                Assert.Equal("s3cret", saved.ProxyCredentials.Password);
            }
        }

        [Fact]
        public void SaveNewConfiguration_AfterThePasswordWasEntered_WritesTheNewPassword()
        {
            using (StartTestServer())
            using (var form = new ProxySettings())
            {
                var model = new ProxySettingsModel(form);
                model.SetProxySettingsFields();
                model.SetUserName("bob");
                // Setting this flag is what makes the model take the following text as the new
                // password.
                model.PasswordChanged = true;
                model.SetPassword("n3w");
                Assert.True(model.SaveNewConfiguration());

                var saved = new ProxyConfiguration();
                saved.LoadFromPolicy();
                Assert.Equal("bob", saved.ProxyCredentials.UserName);
                // A user name with no domain part saves an empty domain instead of keeping the old
                // one.
                Assert.Equal(string.Empty, saved.ProxyCredentials.Domain);
                Assert.Equal("n3w", saved.ProxyCredentials.Password);
            }
        }
    }
}
