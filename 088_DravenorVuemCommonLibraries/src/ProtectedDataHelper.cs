namespace Dravenor.Vuem.Common.Libraries
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    public static class ProtectedDataHelper
    {
        /// <summary>The inverse of GetDecryptedString: the same layouts, base64. Null when it fails.</summary>
        public static string GetEncryptedString(string plain, string purpose, byte[] key)
        {
            try
            {
                var data = Encoding.UTF8.GetBytes(plain);
                if (key == null)
                {
                    return Convert.ToBase64String(ProtectedData.Protect(data, Encoding.UTF8.GetBytes(purpose ?? string.Empty), DataProtectionScope.LocalMachine));
                }

                using (var aes = Aes.Create())
                using (var encryptor = aes.CreateEncryptor(key, aes.IV))
                {
                    return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// With a key: base64 of a 16-byte IV followed by AES-CBC cipher text under that key.
        /// Without one: machine-scope DPAPI with the purpose as entropy. Null when it fails.
        /// </summary>
        public static string GetDecryptedString(string encrypted, string purpose, byte[] key)
        {
            try
            {
                var data = Convert.FromBase64String(encrypted);
                if (key == null)
                {
                    return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, Encoding.UTF8.GetBytes(purpose ?? string.Empty), DataProtectionScope.LocalMachine));
                }

                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(key, data.Take(16).ToArray()))
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
