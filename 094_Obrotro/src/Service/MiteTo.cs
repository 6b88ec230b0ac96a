using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Obrotro.VirtApp.Vda.Common;
using Obrotro.VirtApp.Vda.Common.Server;

namespace Obrotro.Service
{
    /// <summary>
    /// The virtual-app service. It answers the requests that AppVService sends over two local
    /// pipes: the broker agent pipe, open to the system and administrators, and the user pipe,
    /// open to signed-in users, whose requests run impersonating the caller. Each connection
    /// carries one request and its response.
    /// </summary>
    public class MiteTo : ServiceBase
    {
        internal const string BrokerAgentPipeName = "galretiaAppVSeviceBrokerAgentPipe";

        internal const string UserPipeName = "galretiaAppVSeviceUserPipe";

        private readonly RequestDispatcher dispatcher;

        private readonly List<NamedPipeServerStream> waitingPipes = new List<NamedPipeServerStream>();

        private volatile bool stopping;

        public MiteTo()
        {
            ServiceName = "MiteTo";
            dispatcher = new RequestDispatcher(Stop);
        }

        protected override void OnStart(string[] args)
        {
            Logger.LogEntry();
            stopping = false;
            StartPipeServer(BrokerAgentPipeName, false);
            StartPipeServer(UserPipeName, true);
            Logger.LogExit();
        }

        protected override void OnStop()
        {
            Logger.LogEntry();
            stopping = true;
            lock (waitingPipes)
            {
                // Closing a waiting pipe ends its WaitForConnection, so the serving thread exits.
                waitingPipes.ForEach(pipe => pipe.Dispose());
                waitingPipes.Clear();
            }
            Logger.LogExit();
        }

        private void StartPipeServer(string pipeName, bool isUserPipe)
        {
            new Thread(() => Serve(pipeName, isUserPipe)) { IsBackground = true, Name = pipeName }.Start();
        }

        private void Serve(string pipeName, bool isUserPipe)
        {
            var pipe = CreateWaitingPipe(pipeName, isUserPipe);
            while (pipe != null)
            {
                NamedPipeServerStream next = null;
                using (pipe)
                {
                    try
                    {
                        pipe.WaitForConnection();
                        // The next instance listens before this one is served and closed, so a
                        // client connecting meanwhile is not dropped with it (under Mono the
                        // instances share one socket, which closes with the last of them).
                        next = CreateWaitingPipe(pipeName, isUserPipe);
                        lock (waitingPipes)
                        {
                            waitingPipes.Remove(pipe);
                        }

                        var request = ServiceBrokerProtocolHelper.ReadRequest(pipe);
                        Response response = null;
                        if (isUserPipe)
                        {
                            pipe.RunAsClient(() => response = dispatcher.Dispatch(request, true));
                        }
                        else
                        {
                            response = dispatcher.Dispatch(request, false);
                        }
                        ServiceBrokerProtocolHelper.SendResponse(response, pipe);
                        pipe.WaitForPipeDrain();
                    }
                    catch (Exception ex)
                    {
                        if (!stopping)
                        {
                            Logger.LogError("The pipe server " + pipeName + " failed to serve a request", ex);
                        }
                    }
                }
                pipe = next ?? CreateWaitingPipe(pipeName, isUserPipe);
            }
        }

        /// <summary>
        /// Returns null once the service is stopping, so OnStop closes every pipe still waiting.
        /// </summary>
        private NamedPipeServerStream CreateWaitingPipe(string pipeName, bool isUserPipe)
        {
            lock (waitingPipes)
            {
                if (stopping)
                {
                    return null;
                }
                try
                {
                    var pipe = CreatePipe(pipeName, isUserPipe);
                    waitingPipes.Add(pipe);
                    return pipe;
                }
                catch (Exception ex)
                {
                    Logger.LogError("The pipe " + pipeName + " could not be created", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// The broker agent pipe keeps the default access (full for the system and administrators,
        /// read for others); the user pipe also lets signed-in users write.
        /// </summary>
        private static NamedPipeServerStream CreatePipe(string pipeName, bool isUserPipe)
        {
            if (!isUserPipe)
            {
                return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.WriteThrough);
            }
            var security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.WriteThrough, 0, 0, security);
        }
    }
}
