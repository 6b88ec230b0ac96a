/*
 * Two WCF data contracts: one reports which credential types are available as boolean flags, the
 * other carries a public key and an X.509 certificate as raw byte arrays.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Obrotro.Authentication.UserCredentialServices
{
    [DataContract]
    public class AvailableCredentials
    {
        private bool password;
        private bool certificate;
        private bool remoteCspAccess;
        private bool smartcardEnrol;
        private bool virtualSmartcard;

        /// <summary>
        /// The data member name is taken from the property, so renaming a property changes the
        /// serialized contract.
        /// </summary>
        [DataMember]
        public bool IsPasswordAvailable
        {
            get => password;
            set => password = value;
        }

        [DataMember]
        public bool IsCertificateAvailable
        {
            get => certificate;
            set => certificate = value;
        }

        [DataMember]
        public bool IsRemoteCspAvailable
        {
            get => remoteCspAccess;
            set => remoteCspAccess = value;
        }

        [DataMember]
        public bool IsSmartcardEnrolmentAvailable
        {
            get => smartcardEnrol;
            set => smartcardEnrol = value;
        }

        [DataMember]
        public bool IsVirtualSmartcardAvailable
        {
            get => virtualSmartcard;
            set => virtualSmartcard = value;
        }
    }

    [DataContract]
    public class ObrotroPublicKey
    {
        private byte[] x509Certificate;
        private byte[] publicKey;

        [DataMember]
        public byte[] PublicKey
        {
            // The getters and setters store and return the same array instances, so the caller and
            // this object share the bytes.
            get => publicKey;
            set => publicKey = value;
        }

        [DataMember]
        public byte[] X509Certificate
        {
            get => x509Certificate;
            set => x509Certificate = value;
        }
    }
}
