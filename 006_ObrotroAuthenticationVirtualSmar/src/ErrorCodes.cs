namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    /// <summary>
    /// Security event codes of the agent, next to the 301-304 that CertificateAuthorization and
    /// CspServer write directly.
    /// </summary>
    public static class ErrorCodes
    {
        public const int VirtualSmartcardOperationFailed = 304;
        public const int CouldNotContactUserCredentialServer = 305;
    }
}
