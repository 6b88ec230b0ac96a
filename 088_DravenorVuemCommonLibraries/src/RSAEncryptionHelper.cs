// Missing from 088 (namespace Dravenor.Vuem.Common.Libraries; also called by 014, 021 and 091):
// kept here only until it is moved there. Members as the sync client calls them.
namespace Dravenor.Vuem.Common.Libraries
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>The agent's RSA key pair in the machine key store.</summary>
    public class RSAEncryptionHelper : IDisposable
    {
        private const string AgentKeyName = "WemAgentKey";

        private readonly RSACryptoServiceProvider _rsa;

        /// <summary>True when the agent key exists and its private half can be used.</summary>
        public static bool IsAgentKeyAccessible
        {
            get
            {
                try
                {
                    using (var rsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = AgentKeyName, Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey }))
                    {
                        return !rsa.PublicOnly;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>Deletes the agent key; a missing key is not an error.</summary>
        public static void RemoveAgentKey()
        {
            try
            {
                using (var rsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = AgentKeyName, Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey }))
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.Clear();
                }
            }
            catch (CryptographicException)
            {
            }
        }

        /// <summary>Creates and persists the agent key.</summary>
        public static void CreateAgentKey()
        {
            using (new RSAEncryptionHelper())
            {
            }
        }

        public RSAEncryptionHelper()
        {
            this._rsa = new RSACryptoServiceProvider(2048, new CspParameters { KeyContainerName = AgentKeyName, Flags = CspProviderFlags.UseMachineKeyStore }) { PersistKeyInCsp = true };
        }

        /// <summary>The public half of the agent key as XML; null when the key cannot be had.</summary>
        public static string AgentPublicKey
        {
            get
            {
                try
                {
                    using (var helper = new RSAEncryptionHelper())
                    {
                        return helper._rsa.ToXmlString(false);
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        public string GetDecryptedString(string encrypted)
        {
            return Encoding.UTF8.GetString(this._rsa.Decrypt(Convert.FromBase64String(encrypted), true));
        }

        /// <summary>Null when the text cannot be encrypted with the key (e.g. too long).</summary>
        public string GetEncryptedString(string plainText)
        {
            try
            {
                return Convert.ToBase64String(this._rsa.Encrypt(Encoding.UTF8.GetBytes(plainText ?? string.Empty), true));
            }
            catch
            {
                return null;
            }
        }

        public void Dispose()
        {
            this._rsa.Dispose();
        }
    }
}
