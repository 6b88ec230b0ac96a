using System;
using System.Security.Cryptography.X509Certificates;

namespace Wem.PrivElevationEngine
{
    public static class CertificateStore
    {
        /// <summary>
        /// The certificate a file is signed with; false when the file carries no signature.
        /// </summary>
        public static bool TryGetSigningCertificate(string path, out X509Certificate2 certificate)
        {
            certificate = null;
            try
            {
                certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
