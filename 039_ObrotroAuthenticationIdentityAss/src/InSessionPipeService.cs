using System.IO;
using System.Security.Principal;
using Obrotro.Authentication.UserCredentialServices;
using Obrotro.Authentication.UserCredentialServices.Pipes;
using Obrotro.Authentication.UserCredentialServices.Tracing;

namespace Obrotro.Authentication.IdentityAssertion
{
    /// <summary>
    /// Answers the in-session virtual smart card agents' handle requests on the broker pipe, for the
    /// user whose certificate logon the credential selector tracked.
    /// </summary>
    public class InSessionPipeService : NamedPipeService
    {
        private const string PipeName = "Obrotro_VirtualSmartcard_Handle";
        private const int MaxConcurrentInstances = 10;

        //  (A;;GA;;;SY) Grant Local System full access
        //  (A;;GRGW;;;AU) Grant Authenticated Users Read and Write
        private const string PipeSddl = "D:(A;;GA;;;SY)(A;;GRGW;;;AU)";

        private const string TracingTag = "IDAS";

        public InSessionPipeService()
            : base(TracingTag)
        {
            SetPipeName(PipeName);
            SecurityLog.TraceInformation("InSessionPipeService::InSessionPipeService Opening Pipe [{0}] with ACL [{1}]", PipeName, PipeSddl);
        }

        protected override IPipeInstance CreatePipeInstance()
        {
            return new NativeNamedPipeServerStream(PipeName, MaxConcurrentInstances, PipeSddl);
        }

        protected override void HandleMessage(IPipeInstance pipeInstance)
        {
            var pipe = (NativeNamedPipeServerStream)pipeInstance;

            // Stop wakes the listener with a no-op, which gets no reply.
            var request = NamedPipeMessage.Deserialize(pipe) as RequestSmartcardHandleMessage;
            if (request == null)
            {
                return;
            }

            // The client's user is read while impersonating it.
            SecurityIdentifier sid = null;
            pipe.RunAsClient((processId, processName) =>
            {
                using (var client = WindowsIdentity.GetCurrent())
                {
                    sid = client.User;
                }
                SecurityLog.TraceInformation("InSessionPipeService::HandleMessage {0} [Agent PID: {1} Name: {2}][User: {3}]", request, processId, processName, sid);
            });

            ProcessRequest(request, sid);
            request.Serialize(pipe);
            pipe.Flush();
        }

        /// <summary>
        /// Fills in the reply fields of the request. A user with no tracked logon gets InvalidHandle.
        /// </summary>
        internal static void ProcessRequest(RequestSmartcardHandleMessage request, SecurityIdentifier sid)
        {
            var sessionTracker = SessionTracker.Get(sid);
            if (sessionTracker == null)
            {
                SecurityLog.TraceWarning("InSessionPipeService::ProcessRequest no logon tracked for [User: {0}]", sid);
                request.Error = RequestSmartcardHandleMessage.ErrorCode.InvalidHandle;
                return;
            }

            string ucsAddress;
            string inSessionHandle;
            request.Error = new ObrotroCertificateHandleFactory(sessionTracker).RequestInSessionHandle(
                request.CertificateThumbprint, request.ProcessId, request.ProcessName, out ucsAddress, out inSessionHandle);
            request.UcsAddress = ucsAddress;
            request.SmartcardHandle = inSessionHandle;
        }

        protected override void SendNoOp(Stream stream)
        {
            var message = new NopMessage();
            message.Serialize(stream);
        }
    }
}
