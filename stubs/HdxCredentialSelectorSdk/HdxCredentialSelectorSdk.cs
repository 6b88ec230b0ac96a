// Stands in for the credential selector SDK interop assembly (Obrotro_Authentication_HdxCredentialSelector_Sdk),
// which is made from the type library of the native logon component that calls the selector. Only the
// members HdxCredentialSelector implements and uses are declared.
using System.Runtime.InteropServices;

namespace Obrotro_Authentication_HdxCredentialSelector_Sdk
{
    public enum HdxLogonMethod
    {
        AccessDenied,
        PasswordLogon,
        HdxCertificateLogon
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHdxCredentialSelector
    {
        void Initialize(string username, string domain, string credentialData, int credentialUsageScenario);
        void QueryLogonMethod(ref HdxLogonMethod methodsIn);
        void GetPasswordLogon(out string usernameOut, out string domainOut, out string passwordOut);
        void GetSmartcardLogon(out string username, out string domain, out string pin, out string cardName, out string readerName, out string containerName, out string cspName);
        void GetHdxCertificateLogonReference(out string hdxCertificateReferenceOut);
        void GetRawCredentialSerialization(out byte[] credentialGetSerializationResponse);
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHdxCertificateLogon
    {
        void Initialize(string hdxCertificateReference);
        void GetLogonCertificate(out byte[] certificateOut);
        void PerformCertificateHash(byte[] hash, int hashAlgorithm, out byte[] signatureOut);
        void PerformCertificateDecrypt(byte[] encryptedData, int paddingType, int sessionKeyAlgorithm, out byte[] decryptedDataOut);
    }
}
