using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Obrotro.UpdateServices.UpdateAgent.Model;
using Newtonsoft.Json;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Checks a downloaded package against the SHA-256 hash the update controller published for it.
    /// </summary>
    internal static class PackageHashValidation
    {
        /// <summary> Hex SHA-256 of the file's content. </summary>
        public static string CalculateSHA256Hash(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            using (var sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        public static bool CompareHash(string calculatedHash, string expectedHash)
        {
            return !string.IsNullOrEmpty(expectedHash) &&
                   string.Equals(calculatedHash, expectedHash, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Checks the signing certificate of a downloaded package.
    /// </summary>
    internal static class PackageSignatureValidation
    {
        /// <summary> The package's signing certificate has the thumbprint the installer entry names. </summary>
        public static bool VerifyThumbprint(string filePath, Installer installer)
        {
            var signer = GetSigner(filePath);
            return signer != null && installer != null &&
                   string.Equals(signer.Thumbprint, installer.Thumbprint, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary> The package is signed and its signing certificate chains to a trusted root. </summary>
        public static bool CheckIfCertificateIsValid(string filePath)
        {
            var signer = GetSigner(filePath);
            return signer != null && MetadataValidation.VerifyCertificate(signer);
        }

        private static X509Certificate2 GetSigner(string filePath)
        {
            try
            {
                return new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
            }
            catch (Exception ex)
            {
                CustomLogger.TraceError($"No signing certificate found in {filePath}: {ex.Message}");
                return null;
            }
        }
    }

    /// <summary>
    /// Checks the schedule answer of the update controller: its public key certificate, and the
    /// package metadata signed with that certificate's key.
    /// </summary>
    internal static class MetadataValidation
    {
        /// <summary> The certificate is in its validity period and chains to a trusted root. </summary>
        public static bool VerifyCertificate(X509Certificate2 certificate)
        {
            using (var chain = new X509Chain())
            {
                return chain.Build(certificate);
            }
        }

        /// <summary>
        /// The package info's Signature is an RSA SHA-256 signature, made with the certificate's key,
        /// over the JSON of the package info without its signature.
        /// </summary>
        public static bool ValidateResponse(VDAPackageInfo packageInfo, X509Certificate2 certificate)
        {
            try
            {
                var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SignaturelessPackageInfo(packageInfo)));
                using (var rsa = certificate.GetRSAPublicKey())
                {
                    return rsa != null && rsa.VerifyData(data, Convert.FromBase64String(packageInfo.Signature ?? string.Empty),
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (FormatException ex)
            {
                CustomLogger.TraceError("Package metadata signature is not base64: " + ex.Message);
                return false;
            }
        }
    }
}
