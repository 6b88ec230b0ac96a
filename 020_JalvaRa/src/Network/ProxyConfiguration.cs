/*
 * Each value is read from the machine policy key first and from the user's key when the machine
 * has none, so the two hives can each supply different values. Saving writes every value to the
 * user's key only, with booleans as 1 or 0 and the password as Base64 of DPAPI-sealed UTF-8 bytes.
 * GetProxyFromCurrentConfig turns the loaded flags into an IWebProxy. Equality is by value, so a
 * loaded configuration can be compared with one being edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using JalvaRa.Diagnostics;
using JalvaRa.Policies;
using JalvaRa.WindowsRegistry;
using Microsoft.Win32;

namespace JalvaRa.Network
{
    /// <summary>
    /// Proxy settings of the sync client. They are read from the policy key (a machine value wins
    /// over the user's) and saved to the user's policy key; the password is sealed with the
    /// user's data protection key.
    /// </summary>
    public class ProxyConfiguration
    {
        public const string ProxyKeyPath = Policy.PolicyKeyPath + @"\Proxy";

        public bool AutoDetect { get; set; }
        public bool UseAutoConfigurationScript { get; set; }
        public string AutoConfigurationScriptLocation { get; set; }
        public bool UseProxyServer { get; set; }
        public string ProxyServerAddress { get; set; }
        public bool BypassProxyOnLocalAddresses { get; set; }
        /// <summary>
        /// Starts empty; LoadFromPolicy always replaces it with a non-null list.
        /// </summary>
        public List<string> BypassProxyForAddresses { get; set; } = new List<string>();
        public bool UseIESettings { get; set; }
        public bool UseCurrentUser { get; set; }
        public NetworkCredential ProxyCredentials { get; set; }

        public void LoadFromPolicy()
        {
            var tracer = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            AutoDetect = GetBool("AutoDetect");
            UseAutoConfigurationScript = GetBool("UseAutoConfigurationScript");
            AutoConfigurationScriptLocation = GetString("AutoConfigurationScriptLocation");
            UseProxyServer = GetBool("UseProxyServer");
            ProxyServerAddress = GetString("ProxyServerAddress");
            BypassProxyOnLocalAddresses = GetBool("BypassProxyOnLocalAddresses");
            // The whole list comes from one hive: a machine list replaces the user's list rather
            // than merging with it, and an empty list is used when neither hive has the value.
            BypassProxyForAddresses = RegistryHelper.GetMultiStrings(Registry.LocalMachine, ProxyKeyPath, "BypassProxyForAddresses")
                ?? RegistryHelper.GetMultiStrings(Registry.CurrentUser, ProxyKeyPath, "BypassProxyForAddresses")
                ?? new List<string>();
            UseIESettings = GetBool("UseIESettings");
            UseCurrentUser = GetBool("UseCurrentUser");

            // Credentials exist only when a UserName is found in either hive; without one, any
            // stored password and domain are ignored.
            var userName = GetString("UserName");
            ProxyCredentials = null;
            if (userName != null)
            {
                // A missing password becomes an empty string in Unprotect, and a missing domain
                // becomes an empty string here.
                ProxyCredentials = new NetworkCredential(userName, Unprotect(GetString("Password")),
                    GetString("Domain") ?? string.Empty);
            }

            tracer.Exit();
        }

        public void SaveSettings()
        {
            var tracer = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            var key = Registry.CurrentUser;
            // The && chain stops at the first write that returns false, so values before it stay
            // written and the rest keep their old contents. With no credentials, empty strings
            // overwrite the stored name, domain and password.
            var saved = RegistryHelper.SetInt(key, ProxyKeyPath, "AutoDetect", AutoDetect ? 1 : 0)
                && RegistryHelper.SetInt(key, ProxyKeyPath, "UseAutoConfigurationScript", UseAutoConfigurationScript ? 1 : 0)
                && RegistryHelper.SetString(key, ProxyKeyPath, "AutoConfigurationScriptLocation", AutoConfigurationScriptLocation ?? string.Empty)
                && RegistryHelper.SetInt(key, ProxyKeyPath, "UseProxyServer", UseProxyServer ? 1 : 0)
                && RegistryHelper.SetString(key, ProxyKeyPath, "ProxyServerAddress", ProxyServerAddress ?? string.Empty)
                && RegistryHelper.SetInt(key, ProxyKeyPath, "BypassProxyOnLocalAddresses", BypassProxyOnLocalAddresses ? 1 : 0)
                && RegistryHelper.SetMultiString(key, ProxyKeyPath, "BypassProxyForAddresses", BypassProxyForAddresses ?? new List<string>())
                && RegistryHelper.SetInt(key, ProxyKeyPath, "UseIESettings", UseIESettings ? 1 : 0)
                && RegistryHelper.SetInt(key, ProxyKeyPath, "UseCurrentUser", UseCurrentUser ? 1 : 0)
                && RegistryHelper.SetString(key, ProxyKeyPath, "UserName", ProxyCredentials != null ? ProxyCredentials.UserName : string.Empty)
                && RegistryHelper.SetString(key, ProxyKeyPath, "Domain", ProxyCredentials != null ? ProxyCredentials.Domain : string.Empty)
                && RegistryHelper.SetString(key, ProxyKeyPath, "Password", ProxyCredentials != null ? Protect(ProxyCredentials.Password) : string.Empty);
            // The failure is logged before the exception so the key path appears in the trace.
            if (!saved)
            {
                tracer.Error("Could not write the proxy settings to {0}", ProxyKeyPath);
                tracer.Exit();
                throw new InvalidOperationException("The proxy settings could not be saved.");
            }

            tracer.Exit();
        }

        /// <summary>
        /// An explicit server wins; the browser settings, auto-detection and a configuration script
        /// go through the system proxy; with none of them the connection is direct (null).
        /// </summary>
        public IWebProxy GetProxyFromCurrentConfig()
        {
            IWebProxy proxy = null;
            // The explicit server needs both the flag and a non-empty address. For example,
            // UseProxyServer true with an empty address and AutoDetect true falls through to the
            // system proxy.
            if (UseProxyServer && !string.IsNullOrEmpty(ProxyServerAddress))
            {
                proxy = new WebProxy(ProxyServerAddress, BypassProxyOnLocalAddresses,
                    (BypassProxyForAddresses ?? new List<string>()).ToArray());
            }
            else if (UseIESettings || AutoDetect || UseAutoConfigurationScript)
            {
                proxy = WebRequest.GetSystemWebProxy();
            }

            if (proxy != null)
            {
                // UseCurrentUser takes precedence over the stored credentials, which may be null.
                proxy.Credentials = UseCurrentUser ? CredentialCache.DefaultCredentials : ProxyCredentials;
            }

            return proxy;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ProxyConfiguration;
            if (other == null)
                return false;

            // A null and an empty string count as equal, bypass lists must match in order, and
            // credentials match on domain, user name and password together.
            return AutoDetect == other.AutoDetect
                && UseAutoConfigurationScript == other.UseAutoConfigurationScript
                && (AutoConfigurationScriptLocation ?? string.Empty) == (other.AutoConfigurationScriptLocation ?? string.Empty)
                && UseProxyServer == other.UseProxyServer
                && (ProxyServerAddress ?? string.Empty) == (other.ProxyServerAddress ?? string.Empty)
                && BypassProxyOnLocalAddresses == other.BypassProxyOnLocalAddresses
                && (BypassProxyForAddresses ?? new List<string>()).SequenceEqual(other.BypassProxyForAddresses ?? new List<string>())
                && UseIESettings == other.UseIESettings
                && UseCurrentUser == other.UseCurrentUser
                && CredentialText(ProxyCredentials) == CredentialText(other.ProxyCredentials);
        }

        public override int GetHashCode()
        {
            // Only the address is hashed, which stays consistent with Equals because equal
            // configurations have the same normalised address.
            return (ProxyServerAddress ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(ProxyConfiguration left, ProxyConfiguration right)
        {
            // Two nulls are equal; a null and an instance are not, and this avoids calling Equals
            // on null.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ProxyConfiguration left, ProxyConfiguration right)
        {
            return !(left == right);
        }

        private static bool GetBool(string valueName)
        {
            var value = RegistryHelper.GetInt(Registry.LocalMachine, ProxyKeyPath, valueName)
                ?? RegistryHelper.GetInt(Registry.CurrentUser, ProxyKeyPath, valueName);
            // A missing value or any number other than 1 reads as false.
            return value == 1;
        }

        private static string GetString(string valueName)
        {
            return RegistryHelper.GetString(Registry.LocalMachine, ProxyKeyPath, valueName)
                ?? RegistryHelper.GetString(Registry.CurrentUser, ProxyKeyPath, valueName);
        }

        private static string CredentialText(NetworkCredential credential)
        {
            // Null gives null, so a missing credential differs from one whose fields are all
            // empty.
            return credential == null ? null : credential.Domain + "\\" + credential.UserName + "\n" + credential.Password;
        }

        private static string Protect(string password)
        {
            if (string.IsNullOrEmpty(password))
                return string.Empty;

            // An empty or null password is stored as an empty string without sealing, so a null
            // password loads back as empty. DataProtectionScope.CurrentUser means only the same
            // Windows user can unseal it.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        private static string Unprotect(string sealedPassword)
        {
            if (string.IsNullOrEmpty(sealedPassword))
                return string.Empty;

            // Reverses Protect: Base64 decode, DPAPI unseal for the current user, then UTF-8
            // decode.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(sealedPassword), null, DataProtectionScope.CurrentUser));
        }
    }
}
