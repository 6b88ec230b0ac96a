/*
 * Serves a named pipe for the current Windows session that local clients use to reach the agent.
 * The constructor derives the pipe name from the session id and builds an SDDL string for the
 * current user before the base class creates any instances. Each incoming message is deserialized
 * into a NamedPipeSession, checked by running CheckCaller while impersonating the client, and then
 * processed. The check must run before Process.
 */
using System;
using System.IO;
using Obrotro.Authentication.UserCredentialServices;
using Obrotro.Authentication.UserCredentialServices.Pipes;

namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    public class CspPipeService : NamedPipeService
    {
        private const string PipeNameTemplate = @"Obrotro_VirtualSmartcard_Agent_{0}";
        private const int MaxConcurrentInstances = 10;
        private readonly string _pipeName;
        private readonly int _agentSessionId;

        private const string TracingTag = "VSCA";

        public CspPipeService()
            : base(TracingTag)
        {
            _agentSessionId = Utils.GetSessionId();
            // Session 3, for example, produces the pipe name "Obrotro_VirtualSmartcard_Agent_3".
            _pipeName = string.Format(PipeNameTemplate, _agentSessionId);
            SetPipeName(_pipeName);
            // Must be set here, before CreatePipeInstance can run, because every pipe instance is
            // created with this descriptor.
            _pipeSddl = GetSddl();

            Logging.TraceInformation("CspPipeService::Start Opening Pipe [{0}] with ACL [{1}] OS Version [{2}]", _pipeName, _pipeSddl, Environment.OSVersion.Version);
        }

        protected override IPipeInstance CreatePipeInstance()
        {
            // Up to 10 clients can hold instances of this pipe at once.
            return new NativeNamedPipeServerStream(_pipeName, MaxConcurrentInstances, _pipeSddl);
        }

        protected override void HandleMessage(IPipeInstance pipeInstance)
        {
            var pipe = (NativeNamedPipeServerStream)pipeInstance;

			// deserialize the message
            var message = NamedPipeMessage.Deserialize(pipe);
            var session = new NamedPipeSession(pipe, message, _agentSessionId);

            // Perform access check while impersonating the client
            pipe.RunAsClient(session.CheckCaller);

            // Handle the request
            session.Process();
        }

        protected override void SendNoOp(Stream stream)
        {
            var message = new NopMessage();
            message.Serialize(stream);
        }

		/// <summary>
		/// Windows version 6.2 is Windows 8, so this is true for Windows 7 and earlier.
		/// </summary>
		private static bool IsWin7()
		{
			return Environment.OSVersion.Version < new Version(6, 2);
		}

		private readonly string _pipeSddl;

		//  (A;;0x1f019f;;;{0}) Grant the current user Execute, Read and Write
		//  (A;;0x1f019f;;;AC) Grant ALL APPLICATION PACKAGES Execute, Read and Write
		//  (S:(ML;;NW;;;LW)) Low Mandatory integrity no write up
		private const string PipeSddlTemplate = "D:(A;;0x1f019f;;;{0})(A;;0x1f019f;;;AC)S:(ML;;NW;;;LW)";
        /// <summary>
        /// Omits the ALL APPLICATION PACKAGES entry, because that SID only exists from Windows 8
        /// on.
        /// </summary>
        private const string PipeSddlTemplateWin7 = "D:(A;;0x1f019f;;;{0})S:(ML;;NW;;;LW)";


        /// <summary>
        /// Puts the SID of the account running the agent into {0}, so only that user (and, from
        /// Windows 8, app packages) is granted pipe access.
        /// </summary>
        private static string GetSddl()
        {
            using (var id = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                var format = IsWin7() ? PipeSddlTemplateWin7 : PipeSddlTemplate;
                return string.Format(format, id.User.Value);
            }
        }
    }
}
