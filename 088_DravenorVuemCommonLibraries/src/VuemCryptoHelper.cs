/*
 * Wraps TripleDESHelper to encrypt and decrypt strings with a key and IV that the constructor
 * derives once, as MD5 hashes of two fixed UTF-8 phrases.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Dravenor.Security.Microsoft.Crypto;
namespace Dravenor.Vuem.Common.Libraries
{
    [Obsolete("Cipher algorithms are obsolete.")]
    internal class VuemCryptoHelper
    {
        readonly TripleDESHelper _crypt;

        internal VuemCryptoHelper()
        {
            UTF8Encoding ue = new UTF8Encoding();
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // MD5 always yields 16 bytes, so the key and the IV passed on are each 16 bytes long.
            byte[] md5CryptKeyBytes = md5.ComputeHash(ue.GetBytes("Dravenor@Vuem2012"));
            byte[] md5CryptIVBytes = md5.ComputeHash(ue.GetBytes("Dravenor@Vuem2013"));
            _crypt = new TripleDESHelper(md5CryptKeyBytes, md5CryptIVBytes);
        }

        /// <summary>
        /// Gets the decrypted string.
        /// </summary>
        /// <param name="encrypted">The encrypted.</param>
        /// <returns></returns>
        internal string GetDecryptedString(string encrypted)
        {
            // Any exception returns the input unchanged, so text that cannot be decrypted passes
            // through as it is.
            try
            {
                return _crypt.Decrypt(encrypted);
            }
            catch (Exception)
            {
                return encrypted;
            }
        }

        /// <summary>
        /// Gets the encrypted string.
        /// </summary>
        /// <param name="plainText">Text you want encrypted</param>
        /// <returns>Encrypted String</returns>
        internal string GetEncryptedString(string plainText)
        {
            // Encryption falls back the same way: on any exception the plain text is returned as
            // given.
            try
            {
                return _crypt.Encrypt(plainText);
            }
            catch (Exception)
            {
                return plainText;
            }
        }
    }
}
