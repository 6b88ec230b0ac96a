// Stand-in for the signers of the maker's cloud sign-in client library
// (Obrotro.CloudServices.Security.CCAuth.Cryptography). RSASigner signs with the caller's RSA key
// (RSA XML or base64 CSP blob), PKCS#1 with SHA-256.
using System;
using System.Security.Cryptography;

namespace Obrotro.CloudServices.Security.CCAuth.Cryptography
{
    public enum SigningAlgorithm
    {
        RS256,
        ES256
    }

    public interface ISigner : IDisposable
    {
        byte[] Sign(byte[] data, SigningAlgorithm algorithm);
        bool Verify(byte[] data, byte[] signature, SigningAlgorithm algorithm);
    }

    public class RSASigner : ISigner
    {
        private readonly RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider();

        public RSASigner(string privateKey)
        {
            try
            {
                if (privateKey.TrimStart().StartsWith("<", StringComparison.Ordinal))
                    _rsa.FromXmlString(privateKey);
                else
                    _rsa.ImportCspBlob(Convert.FromBase64String(privateKey));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is System.Xml.XmlException)
            {
                _rsa.Dispose();
                throw new CCAuthException("Invalid RSA private key: " + ex.Message);
            }
        }

        // Both algorithms the callers name are 256-bit; an RSA key always signs RSA with SHA-256.
        public byte[] Sign(byte[] data, SigningAlgorithm algorithm)
        {
            return _rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        public bool Verify(byte[] data, byte[] signature, SigningAlgorithm algorithm)
        {
            return _rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        public void Dispose()
        {
            _rsa.Dispose();
        }
    }
}
