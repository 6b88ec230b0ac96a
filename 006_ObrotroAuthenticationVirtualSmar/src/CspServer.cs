/*
 * Acts on behalf of a single client process for a single certificate. Initialize must run first:
 * it confirms the certificate exists and records the thumbprint and the owning process. Each later
 * call rejects a different calling process id with AccessDenied. GetCertificate returns the
 * certificate bytes from the local store. Signing and decryption first obtain a
 * CertificateAuthorization, which may prompt the user, then open a fresh WCF channel to that
 * server's virtual smart card service and pass along the in-session handle. The channel factory is
 * always closed, and operation failures are logged as security events and rethrown.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Obrotro.Authentication.UserCredentialServices;
using System.Diagnostics;


namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    public class CspServer
    {
        /// <summary>
        /// Set only by Initialize. Before it runs, the owner id is 0 and the thumbprint is null.
        /// </summary>
        string _thumbprint;
        int _owningProcessId;
        string _owningProcessName;

        /// <summary>
        /// The certificate is looked up only to prove it exists and is disposed at once. The fields
        /// are assigned after that check, so a failed call leaves any earlier values in place.
        /// </summary>
        public void Initialize(int processId, string processName, string thumbprint)
        {
            Logging.TraceInformation("CspServer::Initialize [Thumbprint: {0}][ProcessId: {1}][ProcessName: {2}]", thumbprint, processId, processName);
            using (var certificate = ManagedCertificates.FindCertificate(thumbprint))
            {
                if (certificate == null)
                {
                    Logging.TraceInformation("CspServer::Initialize Could not find certificate [Thumbprint: {0}]", thumbprint);
                    throw new VirtualSmartcardException(VirtualSmartcardException.ErrorCodes.AccessDenied, "CspServer::Initialize Could not find certificate [Thumbprint: {0}]", thumbprint);
                }
            }

            _thumbprint = thumbprint;
            _owningProcessId = processId;
            _owningProcessName = processName;
        }

        public void GetCertificate(int callingProcessId, out byte[] certificateBytes)
        {
            Logging.TraceInformation("CspServer::GetCertificate");

            if (_owningProcessId != callingProcessId)
            {
                Logging.TraceInformation("CspServer::GetCertificate Incorrect ProcessId [CallingProcessId: {0}][OwningProcessId: {1}]", callingProcessId, _owningProcessId);
                throw new VirtualSmartcardException(VirtualSmartcardException.ErrorCodes.AccessDenied, "CspServer::GetCertificate Incorrect CallingProcessId");
            }
            // Looked up again on every call, so a certificate removed from the store after
            // Initialize now yields AccessDenied.
            using (var managedCertificate = ManagedCertificates.FindCertificate(_thumbprint))
            {
                if (managedCertificate == null)
                {
                    Logging.TraceInformation("CspServer::GetCertificate unknown certificate [Thumbprint: {0}]", _thumbprint);
                    throw new VirtualSmartcardException(VirtualSmartcardException.ErrorCodes.AccessDenied, "CspServer::GetCertificate unknown certificate [Thumbprint: {0}]", _thumbprint);
                }
                certificateBytes = managedCertificate.RawData;
            }
        }

        /// <summary>
        /// The hash is computed by the caller; hash and hashAlgorithm are forwarded unchanged to
        /// the server, which produces the signature.
        /// </summary>
        public void PerformCertificateHash(int callingProcessId, byte[] hash, int hashAlgorithm, out byte[] signatureOut)
        {
            Logging.TraceInformation("CspServer::PerformCertificateHash");

            if (_owningProcessId != callingProcessId)
            {
                Logging.TraceInformation("CspServer::PerformCertificateHash Incorrect ProcessId [CallingProcessId: {0}][OwningProcessId: {1}]", callingProcessId, _owningProcessId);
                throw new VirtualSmartcardException(VirtualSmartcardException.ErrorCodes.AccessDenied, "CspServer::PerformCertificateHash Incorrect CallingProcessId");
            }

            // May show the consent dialog and block here until the user answers. Null means denied
            // or no handle could be obtained.
            var authorization = CertificateAuthorization.PromptForAuthorization(_thumbprint, _owningProcessId, _owningProcessName);
            if (authorization == null)
            {
                Logging.TraceInformation("CspServer::PerformCertificateHash Access Denied");
                throw new VirtualSmartcardException(VirtualSmartcardException.ErrorCodes.AccessDenied, "CspServer::PerformCertificateHash Access Denied");
            }

            try
            {
                // Each operation creates, and later closes, its own factory and channel, so no WCF
                // state carries over between calls.
                var factory = authorization.UserCredentialService.GetVirtualSmartcard();
                try
                {
                    var smartcard = factory.CreateChannel();
                    // Makes this channel's operation context current for both calls inside the
                    // block.
                    using (new OperationContextScope((IContextChannel)smartcard))
                    {
                        // Its return value is discarded. An exception here skips the signing call
                        // and goes to the outer catch.
                        smartcard.GetVirtualSmartcardVersionNumber(1);
                        signatureOut = smartcard.VirtualSmartcardSignHash(authorization.InSessionFasHandle, _thumbprint, (int)X509KeySpec.XCN_AT_NONE, hashAlgorithm, hash);
                    }
                }
                finally
                {
                    try
                    {
                        // A failure while closing is only logged, so it cannot replace the
                        // signature or hide an exception from the operation itself.
                        factory.Close();
                    }
                    catch (Exception e)
                    {
                        Logging.TraceError("Factory.Close() failed [Error: {0}{1}]", e.Message, e.StackTrace);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.TraceSecurity(304, "Virtual Smart Card: Private Key operation {0} failed  [Exception: {1}{2}]", "SignHash", e.Message, e.StackTrace);
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Follows the same owner check, authorization and channel lifetime as
        /// PerformCertificateHash.
        /// </summary>
        public void PerformCertificateDecrypt(int callingProcessId, byte[] encryptedData, int paddingType, int keyAlgorithm, out byte[] decryptedDataOut)
        {
            Logging.TraceInformation("CspServer::PerformCertificateDecrypt");

            if (_owningProcessId != callingProcessId)
            {
                Logging.TraceInformation("CspServer::PerformCertificateDecrypt Incorrect ProcessId [CallingProcessId: {0}][OwningProcessId: {1}]", callingProcessId, _owningProcessId);
                throw new VirtualSmartcardException(VirtualSmartcardException.ErrorCodes.AccessDenied, "CspServer::PerformCertificateDecrypt Incorrect CallingProcessId");
            }

            var authorization = CertificateAuthorization.PromptForAuthorization(_thumbprint, _owningProcessId, _owningProcessName);
            if (authorization == null)
            {
                Logging.TraceInformation("CspServer::PerformCertificateDecrypt Access Denied");
                throw new VirtualSmartcardException(VirtualSmartcardException.ErrorCodes.AccessDenied, "CspServer::PerformCertificateDecrypt Access Denied");
            }

            try
            {
                var factory = authorization.UserCredentialService.GetVirtualSmartcard();
                try
                {
                    var smartcard = factory.CreateChannel();
                    using (new OperationContextScope((IContextChannel)smartcard))
                    {
                        smartcard.GetVirtualSmartcardVersionNumber(1);
                        // The encrypted data and padding type go to the server with the in-session
                        // handle and thumbprint; the result comes back as decryptedDataOut.
                        decryptedDataOut = smartcard.VirtualSmartcardDecryptData(authorization.InSessionFasHandle, _thumbprint, (int)X509KeySpec.XCN_AT_NONE, 0, paddingType, encryptedData);
                    }
                }
                finally
                {
                    try
                    {
                        factory.Close();
                    }
                    catch (Exception e)
                    {
                        Logging.TraceError("Factory.Close() failed [Error: {0}{1}]", e.Message, e.StackTrace);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.TraceSecurity(304, "Virtual Smart Card: Private Key operation {0} failed  [Exception: {1}{2}]", "Decrypt", e.Message, e.StackTrace);
                throw;
            }
        }
    }
}
