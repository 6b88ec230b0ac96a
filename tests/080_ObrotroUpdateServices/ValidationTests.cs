/*
 * Tests the update agent's checks on downloaded packages. One test checks that the metadata
 * signature verifies against the signer certificate; the other checks that a file hash matches the
 * expected value. The signing test signs the JSON of the package without its signature field, so
 * ValidateResponse accepts it only if it rebuilds those same bytes. It then changes the content,
 * corrupts the signature, and finally checks that the certificate itself is refused.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Obrotro.UpdateServices.UpdateAgent;
using Obrotro.UpdateServices.UpdateAgent.Model;
using Xunit;

namespace Tests.UpdateServices
{
    public class ValidationTests
    {
        // A self-signed package signer that no store trusts (PKCS#12, no password).
        private const string SignerPfx =
            "MIIJUQIBAzCCCRcGCSqGSIb3DQEHAaCCCQgEggkEMIIJADCCA7cGCSqGSIb3DQEHBqCCA6gwggOkAgEAMIIDnQYJKoZIhvcNAQcB" +
            "MBwGCiqGSIb3DQEMAQMwDgQIhuQWxIEr32MCAggAgIIDcJOzpNJmlZt/qmrFXXRkHe0+lFkRqW8Me/sqWBxcFLHBieUivnLUj14J" +
            "z7dkXPi+0zi8WIpaL+gw7o16aQJsQcpOXE+TN8sBauPiZ2ruk6fGU+z4T6ESAF6v67bmxXFXSvyDtpZqBhhBUpCEw8S/nKM6/q5R" +
            "N5GHUnohnaEkzfK2zHjKw3a5QGpvoJVxUoPkAV2mmixStG8WC4fzaSj5pDdFTGRUa756RwxY3l5fDX/HEfTqsdwHWJvctBwaySDG" +
            "2qUbl9JoCZyoTxrwBHCRjh+TRgSB4+EC55yD9crUqMDnlLNUQZXWjWGBDVYf/fH/BjOd9/9YC2qbtZRosGLkND8X99p1QSXM0UKD" +
            "02fvFVc1PDSn/ytGxZ5pdpRjxcxLbSdCm9K4QvGFofYxr0FklIIbpsdh/rF5r/HtMQc0I7dgDG6cee7/VYtLzh7SzJrQ91G5yOsA" +
            "b2OXxRfjECr/pma+kFC/W4qpY0bxAaVknFio25Bxea9wUVwXDG5t/wkWJfjim6Y4ey2QOTMgOT1lRD8yp2OEPv2SR4uWyBKpPu6r" +
            "hnb2BOlD9mC6yU0rcsgvbI4GkmO5ITGLDYrqeUKgqE5eulgKm2c/08/+GpmYzoWOFgz3NYQuDzCxiCltxbmxKTMMjrgw3eEMvXJa" +
            "BYHEOYOzmFA3y+egQ/CCmhF9lO0s+AcushYHiIfkcRd9zXROzlJAcb6URHJTfSQ/31VXJmhaPgkA2wuOTzulXeplSv8V3uh/tUFF" +
            "+UDngTLlwhrSj4QwYg+ANsxKdsIObEFM81lvKlVWwSO9onf7bRwxRDeTPbSJwP05EvWiwDqqsP0AzT5YDR67j0uBk6FXgP5x6lMg" +
            "4+rfVvfDRLm96u/jf589fLE/UzsNCFcpuWhLGoxKaWgSlovK5qDC30N/R/s+zTxOC7PEyyZQPpbwSUww6H2oj+LYi0TGu9ICdvie" +
            "nkSOW/AOWWaALViT0md7s2L0un+4AP+LQGxfa1yGP3Gay8FkQjxAB3GQob71gfWHcnIGubDpYgQj4IRMrjRBOs6urR0kK6J3yd0x" +
            "zKi0rzrquLQ8sRckkUs/x/7NTWh2+R8DSwsVLygt1Erke7co2KCkp8tvUESCnyXq/jYT8NeB3OQRSZDgc2pQSRCAP4MkN/AGBvMa" +
            "kgy4Wz20QDaideLeCDkwggVBBgkqhkiG9w0BBwGgggUyBIIFLjCCBSowggUmBgsqhkiG9w0BDAoBAqCCBO4wggTqMBwGCiqGSIb3" +
            "DQEMAQMwDgQIXBSnoLXBtDUCAggABIIEyHZX2VvK2Gglp8sJLnkaFqq3qjqNrmjbLGZ4Zi16nOCooU1koNYPO8BFJBb0L7gqtTEO" +
            "DhQpRvTLcRyY5boy1uTR8TLG5t6W3Jb9AZlD0FQ0aLrNU8qOgUQrWDANa0aMlI1luu8mvrimIV/o25f70PdH/zY49IGxU6MpgKVo" +
            "yJagqJzMFUPsjmD4VFyBbh6E1OoNlo9+8cNXh9Ngn4HIWZrEHJ3EWnN2dcqYoH2YNOCNnIgpGvINviDAsVNwnCdacDwdsZLrE9p/" +
            "XSb8gs2cDkhIoEVwkcAULAYgqSJOsvIz6H8C7l77W69MXnF4iP3Fe7i3Zp9pDxxaDAIGvkv52KqZtB1Typx5kDqlH6VW7vT2I36h" +
            "HpIfAQYRl448Qhk+OLnqIHHkvhBE4b7dWK646BLvR5RbAIInZHqw7KygaHo++D9u168RO+zRw7UAknhPnFUemW5KrojcsJk7Ei0u" +
            "QaYsYRnfSOUwso+xsN1ar+6sGAjxQslSNeJtP3ec7HqbnqNuRPucmzp9l9LAF22mkEe/5w2Yir05p7jcAGS6B0MDIT9hWdIwOLn6" +
            "44zmpfPkoOn93yfYmNDSulywPn5A4EQd3xbgnJ0yW2kgIPcfF84/m95mPcrXlqhbm3XREi5TviOKbgDnSDoxK2Npmm1FPThDF3SK" +
            "8glk1qMrik6ZZXUbfWCu6qLVxOPuo8KdrEP4zqENV1+pi/JTH/P6+wguoRtqrPr6ug7Ijs0zfrE/rfU8/CCUxlCWf3P0ry+JHUe/" +
            "DBgp51td9HKfXzZeqSCCev5etTtrTDJ4mFHwrAtdV7Aby3v1iTW94RZHni0xs4fg+4MSD5CvlUMF+XEN0Z+cGcc2GQZmq8K9GwxM" +
            "9kXBGiCeWkdqcBeyojqgd6LW/6Z5W+4hWUjZKgP/BkGP6r9XQ3RA7QzsrZQ5iHTiRB7hd2kRj55KqL31TMVT5o6lAR9LfupdTimW" +
            "wPmC6qrw6wKiuVpHT5+jaZf430cyQoDuIP2DDPrwV0dTrNiWngYQPAGJi/yzCICrp+bZb2JMwRw68ecvC3ERkzNz3HbywV+WpjMo" +
            "9nYNsvLOpNvFGCpRGhzjUhxymBRjbRC5Ei7JICzZoF/g1sO8vIRDyAPU1QV6thqnPVcWFACL9rxOqyhMbfjMka6IfEWzcv/4MdND" +
            "yDfDHXsgru3T1L6rWnOmwt4F4vCwSPk3zuPu4GQubob/WRNt6bRDZs64O9fGTTIPPxNGf/pmd+vaT+3ixdRTypTrm832bcdN46+I" +
            "x8ampS2QX2rlJP6cesjVsVgxpMrDPFS2NQspyRwLP+yPMUm9Bqdr9PNn3D+UkGxEf3KNvoiaXIoh1RB+zmO49qHOj6UH18fcjG6/" +
            "lBFrbCxwFvhXEex4fbfUuElvXsLsOmmLr674uBx1wLArqPYsNTwibKJ3Tlu2o4trH05lk/8iBluGVvRBe1TpSXw8wEi+C04eqxFh" +
            "3V8OB+CMYiNHBE7hcQJmjmDZC76iPPzNelCT0ywY5r04/KYK+fC0JWnetOmta6TO/k/elpuShwxSdMOK2FysLNt0czfBh6kcrdiU" +
            "Ykjz4EG1uMQ4eKlbu1pt8FWtpZrvQCksYRGr17Y7H6aYZt8ZEmmOgrvQbVnma1T35TElMCMGCSqGSIb3DQEJFTEWBBSVLX0tn/tG" +
            "3/u7CI4rcOwaqIl5RDAxMCEwCQYFKw4DAhoFAAQUyqyanNbQB7ECVtvesH9fpkfWsrUECJR6/TymHf4NAgIIAA==";

        [Fact]
        public void PackageMetadataMustBeSignedByTheCertificateKey()
        {
            // The certificate is loaded with an empty password and exportable key storage so the
            // private key can be taken out for signing below.
            var certificate = new X509Certificate2(Convert.FromBase64String(SignerPfx), string.Empty, X509KeyStorageFlags.Exportable);
            // GetRSAPrivateKey returns a key object that the caller owns, so it is disposed at the
            // end of this block.
            using (var rsa = certificate.GetRSAPrivateKey())
            {
                var package = new VDAPackageInfo { Installers = new[] { new Installer { PackageName = "VDAServerSetup.exe", PackageHash = "AB" } } };
                package.Signature = Convert.ToBase64String(rsa.SignData(
                    Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SignaturelessPackageInfo(package))),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

                // The signature covers the UTF-8 JSON of the package with its signature left out,
                // using SHA-256 and PKCS#1 v1.5 padding.
                Assert.True(MetadataValidation.ValidateResponse(package, certificate));

                package.Installers = new[] { new Installer { PackageName = "VDAServerSetup.exe", PackageHash = "CD" } };
                // Changing one installer hash after signing makes the same signature fail.
                Assert.False(MetadataValidation.ValidateResponse(package, certificate));

                package.Signature = "not base64!";
                // A signature that is not valid base64 gives false rather than an exception.
                Assert.False(MetadataValidation.ValidateResponse(package, certificate));

                // A certificate that chains to no trusted root is refused.
                Assert.False(MetadataValidation.VerifyCertificate(certificate));
            }
        }

        [Fact]
        public void PackageHashIsComparedWithoutCase()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "abc");
                // The hash is computed over the file's bytes, which here are the three ASCII
                // characters written above.
                var hash = PackageHashValidation.CalculateSHA256Hash(file);

                // The full digest matches, while a prefix of it does not, so the whole string is
                // compared; a null expected value returns false rather than throwing.
                Assert.True(PackageHashValidation.CompareHash(hash, "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad"));
                Assert.False(PackageHashValidation.CompareHash(hash, "ba7816bf"));
                Assert.False(PackageHashValidation.CompareHash(hash, null));
            }
            finally
            {
                // The temporary file is deleted even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
