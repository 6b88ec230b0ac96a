/*
 * Serves one request message read from the agent's named pipe. The caller's token is checked, the
 * message is dispatched on its number, and the same message object, filled in with results, is
 * serialized back to the stream. Process reads the process id and name stored by CheckCaller,
 * which stay 0 and null if CheckCaller has not run. Server contexts made by an initialize request
 * live in a static dictionary shared by every session, and are found again by the integer handle
 * returned to the client as ProcessSecret.
 */
namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using Obrotro.Authentication.UserCredentialServices;

    public class NamedPipeSession
    {
        private readonly Stream _stream;
        private NamedPipeMessage _message;
        /// <summary>
        /// Session id the caller's token must carry for CheckCaller to pass.
        /// </summary>
        private readonly int _agentSessionId;
        private int _callingProcessId;
        private string _callingProcessName;

        private static readonly IDictionary<int, CspServer> CspContexts = new ConcurrentDictionary<int, CspServer>();
        /// <summary>
        /// Last handle issued; Interlocked.Increment gives each concurrent initialize request a
        /// distinct value, starting at 1.
        /// </summary>
        private static int _currentHandle = 0;

        public NamedPipeSession(Stream stream, NamedPipeMessage message, int agentSessionId)
        {
            this._stream = stream;
            this._message = message;
            this._agentSessionId = agentSessionId;
        }

        public void CheckCaller(int processId, string processName)
        {
            _callingProcessId = processId;
            _callingProcessName = processName;
            CheckCallerSession();
        }

        /// <summary>
        /// Any exception, including a failed cast or an unknown handle, is logged and swallowed, so
        /// the client then receives no reply.
        /// </summary>
        public void Process()
        {
            try
            {
                Logging.TraceInformation("NamedPipeSession::Process [MessageId={0}]", _message.MessageNumber);
                switch (_message.MessageNumber)
                {
                    case NamedPipeMessage.NamedPipeMessageId.KeepAlive:
                        // Returns before the write below, so a keep-alive gets no reply.
                        return;

                    case NamedPipeMessage.NamedPipeMessageId.InitializeSmartcardSession:
                        var request = (InitializeSmartcardSessionMessage)_message;
                        var context = new CspServer();
                        context.Initialize(_callingProcessId, _callingProcessName, request.CertificateThumbprint);
                        request.ProcessSecret = Interlocked.Increment(ref _currentHandle);
                        // Only true once the counter has overflowed and wrapped round onto a
                        // handle still in the dictionary; the throw leaves the new context
                        // unregistered.
                        if (CspContexts.ContainsKey(request.ProcessSecret))
                        {
                            throw new Exception("NamedPipeSession - no more handles are available");
                        }

                        CspContexts[request.ProcessSecret] = context;
                        break;

                    case NamedPipeMessage.NamedPipeMessageId.GetSmartcardCertificate:
                        var getRequest = (GetSmartcardCertificateMessage)_message;
                        // An unknown handle throws KeyNotFoundException; the catch below logs
                        // it and no reply is written.
                        var getContext = CspContexts[getRequest.ProcessSecret];
                        byte[] certificate;
                        getContext.GetCertificate(_callingProcessId, out certificate);
                        getRequest.Certificate = certificate;
                        break;

                    case NamedPipeMessage.NamedPipeMessageId.PerformSmartcardDecrypt:
                        var decryptRequest = (PerformSmartcardDecryptMessage)_message;
                        var decryptContext = CspContexts[decryptRequest.ProcessSecret];
                        byte[] decryptedData;
                        decryptContext.PerformCertificateDecrypt(_callingProcessId, decryptRequest.EncryptedData, decryptRequest.PaddingType, decryptRequest.KeyAlgorithm, out decryptedData);
                        decryptRequest.DecryptedBlock = decryptedData;
                        break;

                    case NamedPipeMessage.NamedPipeMessageId.PerformSmartcardSign:
                        var signRequest = (PerformSmartcardSignMessage)_message;
                        var signContext = CspContexts[signRequest.ProcessSecret];
                        byte[] signature;
                        signContext.PerformCertificateHash(_callingProcessId, signRequest.HashToSign, signRequest.HashType, out signature);
                        signRequest.SignedData = signature;
                        break;

                    default:
                        // An unrecognised id is answered with a NopMessage, so the client still
                        // reads one reply.
                        _message = new NopMessage();
                        break;
                }

                // The reply is the request object itself, now holding the certificate, decrypted
                // block, signature or handle.
                _message.Serialize(_stream);
                _stream.Flush();
            }
            catch (System.Exception ex)
            {
                Logging.TraceSecurity(
                    ErrorCodes.VirtualSmartcardOperationFailed,
                    "NamedPipeSession::Process failed [MessageId={0}]: {1}",
                    _message.MessageNumber,
                    ex.Message);
            }
        }

        private void CheckCallerSession()
        {
            var userInfo = "";
            var success = false;

            try
            {
                // With true, GetCurrent returns null when the thread is not impersonating, so a
                // null here means there is no client token to check.
                var identity = WindowsIdentity.GetCurrent(true);
                
                if (identity == null)
                {
                    // userInfo is still empty at this point, so the message carries no caller
                    // details.
                    throw new VirtualSmartcardException("Access Denied: " + userInfo);
                }

                var sid = identity.User;
                var userAccount = identity.Name;
                var impersonationLevel = identity.ImpersonationLevel;
                userInfo = "CheckCaller() [caller: " + userAccount + ", sid: " + sid + ", impersonationLevel: " + impersonationLevel.ToString() + "]";
                // Only the Identification, Impersonation and Delegation levels go on to the
                // session check.
                if ((impersonationLevel == TokenImpersonationLevel.None) || (impersonationLevel == TokenImpersonationLevel.Anonymous))
                {
                    throw new VirtualSmartcardException("Access Denied: " + userInfo);
                }
                
                var callerSessionId = Utils.GetSessionId(identity);
                userInfo = userInfo + "[Session: " + callerSessionId + "][User Session ID: " + _agentSessionId.ToString() + "]";
                // success is set only if every step above completes and the sessions match; on any
                // exception it stays false, so the finally block logs a security failure before
                // the exception propagates.
                success = (_agentSessionId == callerSessionId);
            }
            finally
            {
                if (success)
                {
                    Logging.TraceInformation("Obrotro_VirtualSmartcard_Agent::CheckCaller() ok: [{0}]", userInfo);
                }
                else
                {
                    Logging.TraceSecurity(
                        ErrorCodes.VirtualSmartcardOperationFailed,
                        "Virtual Smart Card: Private Key operation failed [{0}]",
                        userInfo);
                }
            }

            // A session mismatch throws here; for example, agent session 2 with caller session 3
            // is denied with both ids in the message.
            if (!success)
            {
                throw new VirtualSmartcardException("Access Denied: " + userInfo);
            }
        }
    }
}
