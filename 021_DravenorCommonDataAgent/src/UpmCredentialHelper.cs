/*
 * Decrypts a string through a short-lived RSAEncryptionHelper that is disposed right after the one
 * call.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Common.Data.Agent
{
    public class UpmCredentialHelper 
    {

        public static string GetDecryptedKey(string encryptedString)
        {
            using (var decryptHelper = new RSAEncryptionHelper())
            {
                return decryptHelper.GetDecryptedString(encryptedString);
            }
        }
    }
}
