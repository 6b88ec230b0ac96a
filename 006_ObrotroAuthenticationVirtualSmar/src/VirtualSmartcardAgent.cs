using Obrotro.Authentication.VirtualSmartcard.Agent;

namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    using System;
    using System.Collections.Generic;
    using System.IO.Pipes;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using Obrotro.Authentication.UserCredentialServices;
    using RequestSmartcardHandleMessage = Obrotro.Authentication.UserCredentialServices.RequestSmartcardHandleMessage;

    /// <summary>
    /// Starts the CSP pipe service, keeps the installed virtual smart card certificates in line
    /// with the credential server, and removes them on shutdown.
    /// </summary>
    public class VirtualSmartcardAgent
    {
        /// <summary>
        /// The Broker Agent Named Pipe
        /// </summary>
        private const string BrokerAgentNamedPipe = "Obrotro_VirtualSmartcard_Handle";

        /// <summary>
        /// The virtual smartcard protocol version reported to the server
        /// </summary>
        private const int ProtocolVersionNumber = 1;

        private readonly CspPipeService _cspPipeService;

        /// <summary>
        /// Try to create the new VDA Cred Agent host.
        /// </summary>
        public VirtualSmartcardAgent()
        {
            try
            {
                // Start CSP Pipe service.
                Logging.TraceInformation("VirtualSmartcardAgent::VirtualSmartcardAgent() -- Starting Named Pipe server");
                _cspPipeService = new CspPipeService();
                // The pipe server starts before the leftover cleanup, so if cleanup throws, the
                // constructor fails with the server already running.
                _cspPipeService.Start();

                // Remove any lingering certificates
                ManagedCertificates.DeleteCertificates();
            }
            catch (Exception e)
            {
                Logging.TraceError("VirtualSmartcardAgent::VirtualSmartcardAgent() error: {0} {1}", e.Message, e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Log in-session handle error as security event
        /// </summary>
        /// <param name="ucsAddress">The FAS address</param>
        /// <param name="errorCode">The error code</param>
        private void LogInSessionHandleError(string ucsAddress, RequestSmartcardHandleMessage.ErrorCode errorCode)
        {
            if (errorCode == RequestSmartcardHandleMessage.ErrorCode.NoFasServer)
            {
                if (ucsAddress == null)
                {
                    Logging.TraceSecurity(
                        ErrorCodes.CouldNotContactUserCredentialServer,
                        "Virtual Smart Card: Could not contact User Credential Server");
                }
                else
                {
                    Logging.TraceSecurity(
                        ErrorCodes.CouldNotContactUserCredentialServer,
                        "Virtual Smart Card: Could not contact User Credential Server {0}",
                        ucsAddress);
                }
            }
        }

        /// <summary>
        /// Get the list of virtual smartcards from the FAS service
        /// For each virtual smartcard, get the corresponding public key and add to the certificate store.
        /// Remove any certificates that's no longer valid.
        /// </summary>
        /// <returns>True if the sync is successful, false, otherwise.</returns>
        public bool SyncCertificates()
        {
            Logging.TraceInformation("VirtualSmartcardAgent::SyncCertificates()");

            try
            {
                string ucsAddress;
                string inSessionFasHandle;

                // Get FAS server info
                RequestSmartcardHandleMessage.ErrorCode errorCode = RequestInSessionCertificateHandle(
                    string.Empty,
                    0,
                    string.Empty,
                    out ucsAddress,
                    out inSessionFasHandle);

                if (errorCode != RequestSmartcardHandleMessage.ErrorCode.Success)
                {
                    LogInSessionHandleError(ucsAddress, errorCode);

                    // InvalidHandle means the agent restarted, so every certificate recorded
                    // earlier is removed.
                    if (errorCode == RequestSmartcardHandleMessage.ErrorCode.InvalidHandle)
                    {
                        // Remove all previous smartcard certificates because the smartcard agent was restarted.
                        ManagedCertificates.DeleteCertificates();
                    }

                    return false; // No domain, the broker will mark these as errors.
                }

                // Get the Federated Authentication Service (UCS)
                var fas = FederatedAuthenticationServer.Get(ucsAddress);
                if (fas == null)
                {
                    errorCode = RequestSmartcardHandleMessage.ErrorCode.NoFasServer;
                    LogInSessionHandleError(ucsAddress, errorCode);
                    return false; // No domain, the broker will mark these as errors.
                }

                // Get current virtual smartcards
                var currentVirtualSmartcards = ManagedCertificates.List().ToList();

                // Get list of updated virtual smartcards
                var factory = fas.GetVirtualSmartcard();
                try
                {
                    var server = factory.CreateChannel();
                    // The protocol version is sent before the container names are asked for.
                    server.GetVirtualSmartcardVersionNumber(ProtocolVersionNumber);
                    var updatedVirtualSmartcards = server.GetVirtualSmartcardContainerNames(inSessionFasHandle);
                    foreach (var updatedVirtualSmartcard in updatedVirtualSmartcards)
                    {
                        // Matching is exact and case-sensitive against the registry value names,
                        // so a thumbprint that differs only in case is installed again and the old
                        // one is deleted.
                        if (currentVirtualSmartcards.Contains(updatedVirtualSmartcard))
                        {
                            // This virtual smart card was already installed, no need to install it again.
                            Logging.TraceInformation("VirtualSmartcardAgent::SyncCertificates: Certificate with thumbprint '{0}' already installed", updatedVirtualSmartcard);
                            currentVirtualSmartcards.Remove(updatedVirtualSmartcard);
                        }
                        else
                        {
                            // This is a new virtual smartcard
                            Logging.TraceInformation("VirtualSmartcardAgent::SyncCertificates: Installing certificate with thumbprint '{0}'", updatedVirtualSmartcard);
                            // A failing install is logged and skipped so the remaining cards are
                            // still processed.
                            try
                            {
                                var obrotroCertificate = server.GetVirtualSmartcardPublicKey(
                                    inSessionFasHandle,
                                    updatedVirtualSmartcard,
                                    (int)VirtualSmartcardFlags.NoFlags);

                                using (var containerCertificate = new X509Certificate2(obrotroCertificate.X509Certificate))
                                {
                                    ManagedCertificates.InstallCertificate(containerCertificate);
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.TraceError(
                                    "VirtualSmartcardAgent::SyncCertificates: Error installing certificate with thumbprint '{0}' [ERROR: {1}]",
                                    updatedVirtualSmartcard,
                                    e.Message);
                            }
                        }
                    }
                }
                finally
                {
                    try
                    {
                        // Close can throw on a faulted channel; the error is logged so the stale
                        // certificates are still removed.
                        factory.Close();
                    }
                    catch (Exception e)
                    {
                        Logging.TraceError("VirtualSmartcardAgent::SyncCertificates: Failed to close Channel [Error {0} -- {1}]", e.Message, e.StackTrace);
                    }
                }

                // Everything that was left remaining in the current list is no longer valid
                foreach (var currentVirtualSmartcard in currentVirtualSmartcards)
                {
                    Logging.TraceInformation("VirtualSmartcardAgent::SyncCertificates: Removing certificate with thumbprint '{0}'", currentVirtualSmartcard);
                    ManagedCertificates.DeleteCertificate(currentVirtualSmartcard);
                }
            }
            catch (Exception e)
            {
                Logging.TraceError("VirtualSmartcardAgent::SyncCertificates: [Error: {0} -- {1}]", e.Message, e.StackTrace);
                return false; // Do not update, the broker will mark these as errors
            }

            return true;
        }

        /// <summary>
        /// Request a certificate handle from the smartcard manager.
        /// </summary>
        public static RequestSmartcardHandleMessage.ErrorCode RequestInSessionCertificateHandle(string thumbprint, int processId, string processName, out string fasAddress, out string inSessionFasHandle)
        {
            var errorCode = RequestSmartcardHandleMessage.ErrorCode.UnknownError;

            try
            {
                var request = new RequestSmartcardHandleMessage
                              {
                                  CertificateThumbprint = thumbprint,
                                  ProcessId = processId,
                                  ProcessName = processName
                              };

                using (var namedPipe = new NamedPipeClientStream(BrokerAgentNamedPipe))
                {
                    // The broker is allowed up to 100 seconds to accept the connection.
                    namedPipe.Connect(100000);
                    request.Serialize(namedPipe);

                    request = (RequestSmartcardHandleMessage)NamedPipeMessage.Deserialize(namedPipe);
                    fasAddress = request.UcsAddress;
                    inSessionFasHandle = request.SmartcardHandle;
                    errorCode = request.Error;
                }
            }
            catch (Exception e)
            {
                Logging.TraceError("VirtualSmartcardAgent::RequestInSessionCertificateHandle [Error: {0}]", e.Message);
                // On any failure both out values are null and the result stays UnknownError.
                fasAddress = null;
                inSessionFasHandle = null;
            }

            Logging.TraceWarning("VirtualSmartcardAgent::RequestInSessionCertificateHandle returning [errorCode:{0}] [ucsAddress:{1}]", errorCode, fasAddress);
            return errorCode;
        }

        /// <summary>
        /// Shutdown the agent
        /// </summary>
        public void Shutdown()
        {
            Logging.TraceInformation("VirtualSmartcardAgent::Shutdown()");
            // Certificates are removed before the pipe server stops, so callers can still reach
            // the server while cleanup runs.
            ManagedCertificates.DeleteCertificates();
            _cspPipeService.Stop();
        }
    }
}
