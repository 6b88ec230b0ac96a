using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceModel;

namespace Obrotro.Authentication.UserCredentialServices
{
    /// <summary>
    /// The credential server's identity provider endpoint (ConvertCredentialsEndpoint). A cookie
    /// made by CreateCookie stands for the user in the later calls.
    /// </summary>
    [ServiceContract]
    public interface IConvertCredentials
    {
        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        int GetConvertCredentialsVersionNumber(int clientVersion);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        int GetLoadPercent();

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        void PrepareSecurityContext(string userPrincipalName, string sid, string userRole, string securityContext);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        string CreateCookie(string userPrincipalName, string sid, string userRole, string securityContext);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        AvailableCredentials CheckAvailableCredentials(string cookie, out string userName, out string userSid);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        void ObtainDomainPassword(string cookie, ref string userName, ref string domain, ref string password);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        void ObtainLogonCertificate(string cookie, out string certificate);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        void ObtainVirtualSmartcardAccess(string cookie, string processName, out string inSessionHandle);
    }

    /// <summary>
    /// Version 2 of the identity provider contract, on the same endpoint; it adds the disposition
    /// and the logon evidence.
    /// </summary>
    [ServiceContract]
    public interface IConvertCredentials2 : IConvertCredentials
    {
        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        void PrepareSecurityContext2(string userPrincipalName, string sid, string userRole, string securityContext, string disposition, List<KeyValuePair<string, byte[]>> evidence);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        string CreateCookie2(string userPrincipalName, string sid, string userRole, string securityContext, string disposition, List<KeyValuePair<string, byte[]>> evidence);
    }

    /// <summary>
    /// The logon CSP endpoint: key operations with the logon certificate a cookie stands for.
    /// </summary>
    [ServiceContract]
    public interface ILogonCsp
    {
        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        ObrotroPublicKey GetPublicKey(string cookie, string containerName, int keySpec);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        byte[] SignHash(string cookie, string containerName, int keySpec, int hashAlgorithm, byte[] hash);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        byte[] DecryptData(string cookie, string containerName, int keySpec, int keyAlgorithm, int paddingType, byte[] encryptedData);
    }

    /// <summary>
    /// The virtual smart card endpoint: the in-session handle stands for the user, and the
    /// container name is the certificate thumbprint.
    /// </summary>
    [ServiceContract]
    public interface IVirtualSmartcard
    {
        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        int GetVirtualSmartcardVersionNumber(int clientVersion);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        string[] GetVirtualSmartcardContainerNames(string inSessionHandle);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        ObrotroPublicKey GetVirtualSmartcardPublicKey(string inSessionHandle, string containerName, int flags);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        byte[] VirtualSmartcardSignHash(string inSessionHandle, string containerName, int keySpec, int hashAlgorithm, byte[] hash);

        [OperationContract]
        [FaultContract(typeof(FederatedAuthenticationServerFault))]
        byte[] VirtualSmartcardDecryptData(string inSessionHandle, string containerName, int keySpec, int keyAlgorithm, int paddingType, byte[] encryptedData);
    }

    /// <summary>
    /// Prepares a user's security context on a credential server and asserts the identity as a
    /// cookie.
    /// </summary>
    public interface IFasIdentityAsserter
    {
        void PrepareIdentity(string userPrincipalName, SecurityIdentifier sid, string userRole, string securityContext, string disposition, List<KeyValuePair<string, byte[]>> evidence);

        string AssertIdentity(string userPrincipalName, SecurityIdentifier sid, string userRole, string securityContext, string disposition, List<KeyValuePair<string, byte[]>> evidence);
    }

    /// <summary>
    /// The key spec passed with a key operation (as in certificate enrolment).
    /// </summary>
    public enum X509KeySpec
    {
        XCN_AT_NONE = 0
    }

    public enum VirtualSmartcardFlags
    {
        NoFlags = 0
    }
}
