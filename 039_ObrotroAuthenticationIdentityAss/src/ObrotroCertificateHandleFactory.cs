using System;
using System.ServiceModel;
using Obrotro.Authentication.UserCredentialServices;
using Obrotro.Authentication.UserCredentialServices.Tracing;
using static Obrotro.Authentication.UserCredentialServices.RequestSmartcardHandleMessage;

namespace Obrotro.Authentication.IdentityAssertion
{
    internal class ObrotroCertificateHandleFactory
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="ObrotroCertificateHandleFactory"/> class.
        /// </summary>
        /// <param name="sessionTracker">Session information where the virtual smart card request originated.</param>
        public ObrotroCertificateHandleFactory(SessionTracker sessionTracker)
        {
            SecurityLog.TraceInformation("ObrotroCertificateHandleFactory::ObrotroCertificateHandleFactory()");
            _sessionTracker = sessionTracker;
        }


        /// <summary>
        /// Request authorization token from the Obrotro Virtual Smart Card IdP.
        /// </summary>
        /// <param name="thumbprint">
        /// A certificate thumbprint.
        /// <para>
        /// This parameter is currently only used for display in <c>SecurityLog</c>.
        /// </para>
        /// </param>
        /// <param name="processId">
        /// A process ID in context of which the virtual smart card shall be used by the requesting application.
        /// </param>
        /// <param name="processName">
        /// A process name in context of which the virtual smart card shall be used by the requesting application.
        /// </param>
        /// <param name="ucsAddress">
        /// Obrotro.Authentication.UserCredentialServices server address, the smart card wants to use.
        /// </param>
        /// <param name="inSessionHandle">
        /// Smart card session token granting access to the virtual smart card.
        /// </param>
        /// <returns>
        /// <c>ErrorCode.Success</c> including <paramref name="ucsAddress"/>.
        /// <para>
        /// Normally <c>errorInfo.InSessionHandle</c> is set to the smart card session token granting access
        /// to the virtual smart card, valid within the context of <paramref name="ucsAddress"/>.
        /// The smart card session token represents a combination of a session generated shared key
        /// and authenticated user credentials the IdP maintains on behalf of the user.
        /// This session token is typically consumed by a logon certificate provider associated with
        /// the IdP, before the writing to the virtual smart card of private key information that belongs
        /// to the just logon authenticated user.        
        /// </para>
        /// </returns>
        public RequestSmartcardHandleMessage.ErrorCode RequestInSessionHandle(
            string thumbprint,
            int processId,
            string processName,
            out string ucsAddress,
            out string inSessionHandle)
        {
            // Both out values are assigned before the try so every return path, including the
            // catch blocks, leaves them defined; inSessionHandle stays null unless the server call
            // succeeds.
            inSessionHandle = null;
            ucsAddress = _sessionTracker.UcsAddress;
            try
            {
                // A null server means no federated authentication server is known for this
                // address, which is reported as ProgramNotAuthorized rather than a communication
                // failure.
                var server = FederatedAuthenticationServer.Get(ucsAddress);
                if (server == null)
                {
                    SecurityLog.TraceError($"ObrotroCertificateHandleFactory::RequestSmartcardHandle() -- could not locate [UCSAddress: {ucsAddress}]");
                    return ErrorCode.ProgramNotAuthorized;
                }

                // The factory is closed in the finally below on every path out of this block,
                // including a fault thrown by the channel call.
                var channelFactory = server.GetCredentialMapping();
                try
                {
                    var channel = channelFactory.CreateChannel();
                    // The scope makes the channel's operation context current for the call, and it
                    // ends before logging so it never outlives the request.
                    using (new OperationContextScope((IContextChannel)channel))
                    {
                        // obtain a session token
                        channel.ObtainVirtualSmartcardAccess(_sessionTracker.UcsHandle, processName, out inSessionHandle);
                    }

                    // An empty or whitespace thumbprint is logged as "<ALL>"; the thumbprint has
                    // no other effect on the request.
                    var certificateInfo = string.IsNullOrWhiteSpace(thumbprint) ? "<ALL>" : thumbprint;
                    // A non-zero process ID is written as a security audit event, while a zero
                    // process ID is only traced as information; both paths still return Success.
                    if (processId != 0)
                    {
                        SecurityLog.TraceSecurity(SecurityLog.AuthN.VirtualSmartCardAccessAuthorized,
                                                  "Virtual smart card access authorized by [{0}] for [PID: {1} Program Name: {2}][Certificate thumbprint: {3}]",
                                                  _sessionTracker.UserName, processId, processName, certificateInfo);
                    }
                    else
                    {
                        SecurityLog.TraceInformation("Virtual smart card access authorized by [{0}] for [PID: {1} Program Name: {2}][Certificate thumbprint: {3}]",
                                                     _sessionTracker.UserName, processId, processName, certificateInfo);
                    }
                    return ErrorCode.Success;
                }
                finally
                {
                    // Errors from closing are swallowed so they cannot replace the result already
                    // chosen or an exception already in flight.
                    try
                    {
                        channelFactory.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (FaultException<FederatedAuthenticationServerFault> fault)
            {
                SecurityLog.TraceError($"ObrotroCertificateHandleFactory::RequestSmartcardHandle() [UCSAddress: {ucsAddress}][Error: {fault.Message}]");
                var gettingCredentialException = fault.Detail;
                switch (gettingCredentialException.Reason)
                {
                    case FederatedAuthenticationServerFault.FaultReason.CredentialMappingError:
                        return ErrorCode.NoCredentialMapping;

                    case FederatedAuthenticationServerFault.FaultReason.ClientNotEnrolled:
                        return ErrorCode.ClientNotEnrolled;
                    default:
                        return ErrorCode.FailedCommunication;
                }
            }
            catch (Exception exception)
            {
                SecurityLog.TraceError($"ObrotroCertificateHandleFactory::RequestSmartcardHandle() [UCSAddress: {ucsAddress}][Error: {exception.Message}]");
                return ErrorCode.FailedCommunication;
            }
        }

        private readonly SessionTracker _sessionTracker;
    }
}
