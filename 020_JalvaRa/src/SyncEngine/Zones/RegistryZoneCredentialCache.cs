/*
 * Stores per-host zone authentication settings under HKEY_CURRENT_USER, one subkey per host below
 * a configurable root, and rebuilds NetworkCredential objects from them. A zone either uses the
 * current Windows identity, recorded only as an AuthMethod name, or domain credentials. For domain
 * credentials the password is protected with DPAPI for the current user and stored as Base64 text.
 * Writers open or create the host key and set values. Readers open it read-only, branch on
 * AuthMethod and decrypt the password into a SecureString. Enum helpers convert AuthMethod names
 * to and from strings.
 */
using Microsoft.Win32;
using JalvaRa.Interop.Windows;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

namespace JalvaRa.SyncEngine.Zones
{
    public class RegistryZoneCredentialCache : IZoneCredentialCache
    {
        private const string AUTH_METHOD = "AuthMethod";
        private const string DOMAIN = "Domain";
        private const string USERNAME = "Username";
        private const string PASSWORD = "EncryptedPassword";

        private string zoneCacheKeyPath;

        public RegistryZoneCredentialCache(string zoneCacheKeyPath)
        {
            this.zoneCacheKeyPath = zoneCacheKeyPath;
        }

        /// <summary>
        /// RegistryKey.OpenSubKey returns null for a missing key, and callers treat null as having
        /// no credentials.
        /// </summary>
        private RegistryKey OpenZoneKey(Uri zoneBaseUri, bool writeAccess)
        {
            return Registry.CurrentUser.OpenSubKey(ComposeZoneKeyPath(zoneBaseUri), writeAccess);
        }

        private RegistryKey OpenOrCreateZoneKey(Uri zoneBaseUri)
        {
            var key = OpenZoneKey(zoneBaseUri, true);
            if (key == null)
            {
                var zoneKeyPath = ComposeZoneKeyPath(zoneBaseUri);
                // CreateSubKey also creates any missing keys along the path, so the root need not
                // exist yet.
                key = Registry.CurrentUser.CreateSubKey(zoneKeyPath);
            }
            return key;
        }

        private string ComposeZoneKeyPath(Uri zoneBaseUri)
        {
            return string.Format(@"{0}\{1}", zoneCacheKeyPath, zoneBaseUri.Host);
        }

        #region IZoneCredentialCache

        public NetworkCredential GetCredentialsForZone(Uri zoneBaseUri)
        {
            // A null key from OpenZoneKey is allowed by using and leads to a null result.
            using (var zoneKey = OpenZoneKey(zoneBaseUri, false))
            {
                return ReadZoneCredentials(zoneKey);
            }
        }

        private NetworkCredential ReadZoneCredentials(RegistryKey zoneKey)
        {
            if (zoneKey == null)
            {
                return null;
            }
            // An absent or non-string AuthMethod reaches EnumFromString as null, which throws
            // ArgumentNullException. A name that does not parse gives null, and so no credential.
            var authMethodString = zoneKey.GetValue(AUTH_METHOD) as String;
            var authMethod = authMethodString.EnumFromString<ZoneAuthMethod>();
            if (authMethod == null)
            {
                return null;
            }
            switch (authMethod.Value)
            {
                case ZoneAuthMethod.WindowsIdentity:
                    // Stands for the current security context; no other stored value is read.
                    return CredentialCache.DefaultNetworkCredentials;
                case ZoneAuthMethod.DomainCredentials:
                    return ReadDomainCredentials(zoneKey);
                default:
                    return null;
            }
        }

        private NetworkCredential ReadDomainCredentials(RegistryKey zoneKey)
        {
            var username = zoneKey.GetValue(USERNAME) as String;
            var password = zoneKey.GetValue(PASSWORD) as String;
            // Both username and password must be non-empty. Domain is optional, and an empty
            // domain selects the two-argument constructor.
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                return null;
            }
            var domain = zoneKey.GetValue(DOMAIN) as String;
            using (var secure = Decrypt(password))
            {
                return String.IsNullOrEmpty(domain) ? new NetworkCredential(username, secure) : new NetworkCredential(username, secure, domain);
            }
        }

        public IDictionary<Uri, NetworkCredential> GetAllZoneCredentials()
        {
            var allZoneCredentials = new Dictionary<Uri, NetworkCredential>();
            // A missing root key yields an empty dictionary.
            using (var zoneCacheKey = Registry.CurrentUser.OpenSubKey(zoneCacheKeyPath))
            {
                if (zoneCacheKey == null)
                {
                    return allZoneCredentials;
                }
                foreach (var zoneHost in zoneCacheKey.GetSubKeyNames())
                {
                    // legacy keys were just hostnames w/o scheme
                    var zoneUrl = String.Format("https://{0}", zoneHost);
                    Uri zoneUri;
                    // Host names that do not form a well-formed absolute URI are skipped. Every
                    // returned key gets the https scheme with no port or path, whatever URI was
                    // used when storing.
                    if (Uri.IsWellFormedUriString(zoneUrl, UriKind.Absolute))
                    {
                        zoneUri = new Uri(zoneUrl);
                        NetworkCredential credential = null;
                        using (var zoneKey = zoneCacheKey.OpenSubKey(zoneHost))
                        {
                            credential = ReadZoneCredentials(zoneKey);
                        }
                        // Hosts with no usable credentials are left out rather than mapped to
                        // null.
                        if (credential != null)
                        {
                            allZoneCredentials.Add(zoneUri, credential);
                        }
                    }
                }
            }
            return allZoneCredentials;
        }

        public void RemoveAllZoneCredentials()
        {
            // Passing false means no exception when the root is missing; every host's settings go
            // with it.
            Registry.CurrentUser.DeleteSubKeyTree(zoneCacheKeyPath, false);
        }

        public void SetZoneAuthToWindowsIdentity(Uri zoneBaseUri)
        {
            using (var zoneKey = OpenOrCreateZoneKey(zoneBaseUri))
            {
                // Only AuthMethod is rewritten. Earlier Domain, Username and EncryptedPassword
                // values stay in place but are not read while this method is set.
                zoneKey.SetValue(AUTH_METHOD, ZoneAuthMethod.WindowsIdentity.EnumToString());
            }
        }

        public void SetZoneAuthToDomainCredentials(Uri zoneBaseUri, string username, SecureString password)
        {
            // Stores an empty domain, which ReadDomainCredentials treats as no domain.
            SetZoneAuthToDomainCredentials(zoneBaseUri, "", username, password);
        }

        public void SetZoneAuthToDomainCredentials(Uri zoneBaseUri, string domain, string username, SecureString password)
        {
            using (var zoneKey = OpenOrCreateZoneKey(zoneBaseUri))
            {
                zoneKey.SetValue(AUTH_METHOD, ZoneAuthMethod.DomainCredentials.EnumToString());
                zoneKey.SetValue(DOMAIN, domain);
                zoneKey.SetValue(USERNAME, username);
                zoneKey.SetValue(PASSWORD, Encrypt(password));
            }
        }

        #endregion IZoneCredentialCache

        #region Encrypt/Decrypt
        /// <summary>
        /// Protects the password with DPAPI and returns Base64 text, since the registry value is
        /// written as a string.
        /// </summary>
        private string Encrypt(SecureString secure)
        {
            if (secure == null)
            {
                throw new ArgumentNullException();
            }
            byte[] cipherBytes = null;
            var eClearTextBstr = IntPtr.Zero;
            var eClearTextBlob = new DATA_BLOB();
            var eCipherBlob = new DATA_BLOB();
            try
            {
                eClearTextBstr = Marshal.SecureStringToBSTR(secure);
                // A BSTR keeps its byte length, without the terminator, in the four bytes before
                // the pointer. For example, "abc" gives 6 bytes of UTF-16 text.
                eClearTextBlob.cbData = (UInt32)Marshal.ReadInt32(eClearTextBstr, -4);
                eClearTextBlob.pbData = eClearTextBstr;
                var eEntropyBlob = GetEntropyBlob();
                var secretInfo = new CRYPTPROTECT_PROMPTSTRUCT();
                secretInfo.cdSize = (UInt32)Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
                secretInfo.dwPromptFlags = CryptProtectPromptFlags.CRYPTPROTECT_PROMPT_DO_NOT_PROMPT;
                secretInfo.hwndApp = IntPtr.Zero;
                secretInfo.szPrompt = null;
                // Without the local-machine flag, DPAPI binds the ciphertext to the current
                // Windows user, so only that user can decrypt it. The UI-forbidden flag and
                // no-prompt struct keep the call from showing a dialog.
                if (!Crypt32.CryptProtectData(ref eClearTextBlob, "", ref eEntropyBlob, IntPtr.Zero, ref secretInfo, CryptProtectFlags.CRYPTPROTECT_UI_FORBIDDEN, ref eCipherBlob))
                {
                    throw new CryptographicException(Marshal.GetLastWin32Error());
                }
                cipherBytes = new byte[eCipherBlob.cbData];
                Marshal.Copy(eCipherBlob.pbData, cipherBytes, 0, cipherBytes.Length);
            }
            finally
            {
                // unmanaged memory is not handled by GC
                // so we need to clean stuff up
                if (eClearTextBstr != IntPtr.Zero)
                {
                    // Zeroes the clear-text BSTR before freeing it, even when protection fails.
                    Marshal.ZeroFreeBSTR(eClearTextBstr);
                }
                // On failure the cipher blob pointer is still zero, and FreeDataBlob then does
                // nothing.
                FreeDataBlob(eCipherBlob);
            }
            return Convert.ToBase64String(cipherBytes);
        }

        private void FreeDataBlob(DATA_BLOB blob)
        {
            if (blob.pbData != IntPtr.Zero)
            {
                // Wipes the contents before LocalFree, so clear text does not remain in released
                // memory.
                Kernel32.RtlSecureZeroMemory(blob.pbData, blob.cbData);
                Kernel32.LocalFree(blob.pbData);
            }
        }

        private DATA_BLOB GetEntropyBlob()
        {
            // Encrypt and Decrypt both take their entropy from here. DPAPI only unprotects with
            // the entropy used to protect, so both must keep getting the same blob.
            return new DATA_BLOB() { cbData = 0, pbData = IntPtr.Zero };
        }

        private SecureString Decrypt(string encrypted)
        {
            if (String.IsNullOrEmpty(encrypted))
            {
                throw new ArgumentNullException();
            }
            var secure = new SecureString();
            var cipherBlob = new DATA_BLOB();
            var clearTextBlob = new DATA_BLOB();
            try
            {
                // Convert.FromBase64String throws FormatException if the stored text is not valid
                // Base64.
                var cipherBytes = Convert.FromBase64String(encrypted);
                // On Windows AllocHGlobal memory comes from LocalAlloc, so FreeDataBlob's
                // LocalFree also releases this buffer.
                cipherBlob.pbData = Marshal.AllocHGlobal(cipherBytes.Length);
                cipherBlob.cbData = (UInt32)cipherBytes.Length;
                Marshal.Copy(cipherBytes, 0, cipherBlob.pbData, cipherBytes.Length);
                var eEntropyBlob = GetEntropyBlob();
                var secretInfo = new CRYPTPROTECT_PROMPTSTRUCT();
                secretInfo.cdSize = (UInt32)Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
                secretInfo.dwPromptFlags = CryptProtectPromptFlags.CRYPTPROTECT_PROMPT_DO_NOT_PROMPT;
                secretInfo.hwndApp = IntPtr.Zero;
                secretInfo.szPrompt = null;
                String description;
                if (!Crypt32.CryptUnprotectData(ref cipherBlob, out description, ref eEntropyBlob, IntPtr.Zero, ref secretInfo, CryptProtectFlags.CRYPTPROTECT_UI_FORBIDDEN, out clearTextBlob))
                {
                    throw new CryptographicException(Marshal.GetLastWin32Error());
                }

                // Reads the clear text two bytes at a time as UTF-16, mirroring the BSTR bytes
                // Encrypt protected. For example, 6 bytes give 3 characters. The caller owns and
                // disposes the returned SecureString.
                for (var x = 0; x < clearTextBlob.cbData; x += 2)
                {
                    var c = (char)Marshal.ReadInt16(clearTextBlob.pbData, x);
                    secure.AppendChar(c);
                }
            }
            finally
            {
                FreeDataBlob(cipherBlob);
                FreeDataBlob(clearTextBlob);
            }
            return secure;
        }
        #endregion Encrypt/Decrypt
    }

    internal static class EnumExtensions
    {
        public static String EnumToString<T>(this T enumValue) where T : struct
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("EnumToString called on non-enum type");
            }
            // Enum.GetName returns null for a value that matches no member.
            return Enum.GetName(typeof(T), enumValue);
        }
        public static T? EnumFromString<T>(this String value) where T : struct
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("EnumFromString called on non-enum type");
            }
            if (String.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException();
            }
            T enumValue;
            // TryParse here is case-sensitive and also accepts numeric text, so a digit string
            // parses even if no member has that value. Such a value then falls to the default
            // branch in ReadZoneCredentials.
            return Enum.TryParse(value, out enumValue) ? enumValue : (T?)null;
        }
    }
}
