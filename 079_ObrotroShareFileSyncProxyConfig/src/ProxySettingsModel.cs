/*
 * Holds the proxy configuration being edited and sits between the dialog and the stored policy.
 * The constructor and SetProxySettingsFields load the policy, and the latter pushes each value
 * into the form. The form's handlers then call the Set methods here to update _newConfig.
 * SaveNewConfiguration tests the edited settings with a live HTTP request and asks the user when
 * the test fails. It then reloads the policy, keeps the old password unless it was edited, and
 * saves only when the configuration differs.
 */
namespace Obrotro.ShareFile.Sync.ProxyConfig
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using JalvaRa.Diagnostics;
    using JalvaRa.Network;

    internal class ProxySettingsModel
    {
        private ProxySettings _form;

        public bool PasswordChanged { get; set; }

        /// <summary>
        /// This must never be null, because the form's handlers can call setters as soon as the
        /// form has a model; the constructor fills it before the form uses it.
        /// </summary>
        private ProxyConfiguration _newConfig = new ProxyConfiguration();

        public ProxySettingsModel(ProxySettings form)
        {
            var tracer = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            _form = form;
            _newConfig.LoadFromPolicy();
            tracer.Exit();
        }

        public void SetProxySettingsFields()
        {
            var tracer = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            // A fresh copy is loaded here rather than reusing _newConfig. Pushing values into the
            // form fires handlers that write into _newConfig, including the password mask, and
            // those writes are then discarded by the assignment at the end.
            var proxyConfiguration  = new ProxyConfiguration();
            proxyConfiguration.LoadFromPolicy();

            _form.SetAutoDetect(proxyConfiguration.AutoDetect);
            _form.SetUseAutoConfigScript(proxyConfiguration.UseAutoConfigurationScript);
            _form.SetAutoConfigScriptLocation(proxyConfiguration.AutoConfigurationScriptLocation);
            _form.SetUseProxyServer(proxyConfiguration.UseProxyServer);
            _form.SetProxyServerAddress(proxyConfiguration.ProxyServerAddress);
            _form.SetBypassOnLocalAddress(proxyConfiguration.BypassProxyOnLocalAddresses);
            _form.SetUseIESettings(proxyConfiguration.UseIESettings);
            _form.SetUseCurrentLoggedInUser(proxyConfiguration.UseCurrentUser);
            if (proxyConfiguration.ProxyCredentials != null)
            {
                //Currently SetUserName with include domain string if present.
                if (!string.IsNullOrEmpty(proxyConfiguration.ProxyCredentials.Domain))
                {
                    _form.SetUserName(proxyConfiguration.ProxyCredentials.Domain + "\\" + proxyConfiguration.ProxyCredentials.UserName);
                }
                else
                {
                    _form.SetUserName(proxyConfiguration.ProxyCredentials.UserName);
                }

                _form.SetPassword();
            }

            if (proxyConfiguration.BypassProxyForAddresses != null)
            {
                var bypassString = new StringBuilder();
                // Addresses are joined one per line. For example, ["a.local", "b.local"] becomes
                // "a.local\r\nb.local", the form SetBypassAddressList reads back.
                foreach (var bypassAddress in proxyConfiguration.BypassProxyForAddresses)
                {
                    if (!string.IsNullOrEmpty(bypassString.ToString()))
                    {
                        bypassString.Append("\r\n" + bypassAddress);
                    }
                    else
                    {
                        bypassString.Append(bypassAddress);
                    }
                }

                _form.SetBypassAddressList(bypassString.ToString());
            }

            // From here on, setters edit this loaded policy copy, so untouched fields keep their
            // stored values.
            _newConfig = proxyConfiguration;
            tracer.Exit();
        }


        public void SetAutoDetect(bool autoDetect)
        {
            _newConfig.AutoDetect = autoDetect;
        }

        public void SetUseAutoConfigScript(bool autoConfig)
        {
            _newConfig.UseAutoConfigurationScript = autoConfig;
        }

        public void SetAutoConfigScriptLocation(string location)
        {
            _newConfig.AutoConfigurationScriptLocation = location;
        }

        public void SetUseProxyServer(bool useProxy)
        {
            _newConfig.UseProxyServer = useProxy;
        }

        public void SetProxyServerAddress(string address)
        {
            if (address.ToLower().StartsWith("http://", false, CultureInfo.InvariantCulture) ||
                address.ToLower().StartsWith("https://", false, CultureInfo.InvariantCulture))
            {
                _newConfig.ProxyServerAddress = address;
            }
            else
            {
                _newConfig.ProxyServerAddress = "http://" + address;
            }
        }

        public void SetBypassOnLocalAddress(bool bypassOnLocal)
        {
            _newConfig.BypassProxyOnLocalAddresses = bypassOnLocal;
        }

        public void SetBypassAddressList(string list)
        {
            _newConfig.BypassProxyForAddresses.Clear();
            // The text splits on either '\r' or '\n' and drops empty pieces, so "a\r\n\r\nb\nc"
            // yields a, b and c. The list is cleared first so it matches the box exactly.
            var bypassAddressList = list.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var bypassAddress in bypassAddressList)
            {
                _newConfig.BypassProxyForAddresses.Add(bypassAddress);
            }
        }

        public void SetUseIESettings(bool useIESettings)
        {
            _newConfig.UseIESettings = useIESettings;
        }

        public void SetUserName(string userName)
        {
            if (_newConfig.ProxyCredentials == null)
            {
                _newConfig.ProxyCredentials = new NetworkCredential();
            }

            // "CORP\alice" sets the domain to CORP and the user to alice. With more than one
            // backslash only the first two parts are used. With none, the domain is set to empty
            // so an earlier domain does not linger.
            var userCredential = userName.Split(new[] { '\\' });
            if (userCredential.Length > 1)
            {
                _newConfig.ProxyCredentials.Domain = userCredential[0];
                _newConfig.ProxyCredentials.UserName = userCredential[1];
            }
            else
            {
                _newConfig.ProxyCredentials.UserName = userName;
                _newConfig.ProxyCredentials.Domain = string.Empty;
            }
        }

        public void SetPassword(string password)
        {
            if (_newConfig.ProxyCredentials == null)
            {
                _newConfig.ProxyCredentials = new NetworkCredential();
            }

            _newConfig.ProxyCredentials.Password = password;
        }

        public void SetUseCurrentUser(bool useCurrentUser)
        {
            _newConfig.UseCurrentUser = useCurrentUser;
        }

        public bool SaveNewConfiguration()
        {
            var tracer = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // test the proxy settings first

                if(!TryNewProxySettings() &&
                    !_form.PromptYesNoQuestion(Obrotro.ShareFile.Sync.ProxyConfig.Properties.Resources.BadProxyConfigConfirmation))
                {
                    // Saving continues when the test passes or the user answers Yes. False keeps
                    // the dialog open.
                    return false;
                }

                // The current policy is reloaded here both as the comparison baseline and as the
                // source of the unedited password.
                var oldConfig = new ProxyConfiguration();
                oldConfig.LoadFromPolicy();

                // The form never shows the real password, so unless the password box was entered,
                // the stored password is copied in.
                if (!PasswordChanged && oldConfig.ProxyCredentials != null)
                {
                    _newConfig.ProxyCredentials.Password = oldConfig.ProxyCredentials.Password;
                }

                if (_newConfig != oldConfig)
                {
                    tracer.Log("Configuration is different then the current one, saving changes.");
                    _newConfig.SaveSettings();
                }
                else
                {
                    tracer.Log("No settings were changed, so just exit.");
                }
            }
            catch(Exception e)
            {
                // Any failure while loading, comparing or saving is logged and reported as false
                // instead of escaping to the click handler.
                tracer.Error("There was a problem trying to save the new configuration.");
                tracer.Except(e);
                tracer.Exit();
                return false;
            }

            tracer.Exit();
            return true;
        }

        private bool TryNewProxySettings()
        {
            var tracer = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            var success = false;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(ProxyConfig.Properties.Settings.Default.ConnectivityTestUrl);
                // The request uses the proxy built from the edited configuration, not the one
                // currently saved, so the test reflects what would be stored.
                request.Proxy = _newConfig.GetProxyFromCurrentConfig();
                // HttpWebRequest throws WebException for error statuses and connection failures,
                // and these land in the catch block as a failed test.
                var response = (HttpWebResponse)request.GetResponse();
                tracer.Log("Status is {0}", response.StatusCode.ToString());
                // Only 200 counts as success; any other status that does not throw still returns
                // false.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    success = true;
                }
            }
            catch(Exception e)
            {
                success = false;
                tracer.Error("There was a problem trying to make a connection with sharefile using the specified proxy settings!");
                tracer.Except(e);
            }

            tracer.Exit();
            return success;
        }
    }
}
