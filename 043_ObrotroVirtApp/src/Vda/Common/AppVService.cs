namespace Obrotro.VirtApp.Vda.Common
{
    using System.IO.Pipes;
    using System.Security.Principal;
    using System.Text;
    using Obrotro.VirtApp.Studio.PowerShellManager;
    using Obrotro.VirtApp.Vda.Common.Server;

    /// <summary>
    /// Contains methods for communicating with the ObrotroAppVService service.
    /// </summary>
    public static class AppVService
    {
        /// <summary>
        /// Separate locks let broker and user messages run in parallel while each pipe carries one
        /// request at a time.
        /// </summary>
        private static readonly object BrokerAgentPipeThreadLock = new object();
        private static readonly object UserPipeThreadLock = new object();

        /// <summary>
        /// How long a request waits for the service to accept the pipe connection. Connect throws
        /// TimeoutException when the service is stopped or its pipe does not exist.
        /// </summary>
        private const int ConnectTimeout = 5000;

        #region Public Methods and Operators

        public static Response SendBrokerAgentPipeMessage(Request request)
        {
            // Holding the lock across connect and send means other broker messages wait while
            // one connects, at most ConnectTimeout, and sends.
            lock (BrokerAgentPipeThreadLock)
            {
                Logger.LogMessage("Sending Broker Agent message to service...", "SendBrokerAgentPipeMessage");

                // Create a Broker Agent pipe connection
                NamedPipeClientStream pipeStream = new
                    NamedPipeClientStream(".",                          // computer name ("." for local)
                    "galretiaAppVSeviceBrokerAgentPipe",                     // pipe name
                    PipeDirection.InOut,                                // pipe direction
                    PipeOptions.WriteThrough,                           // wait until written to pipe before returning
                    TokenImpersonationLevel.Impersonation);             // allow service to do impersonation for our stuff

                Logger.LogMessage("Waiting to connect to service...", "SendBrokerAgentPipeMessage");
                // Connect gives up after ConnectTimeout if the service has not created the pipe.
                // The stream is never disposed here.
                pipeStream.Connect(ConnectTimeout);
                Logger.LogMessage("Connected to service.", "SendBrokerAgentPipeMessage");

                return ServiceBrokerProtocolHelper.SendRequest(request, pipeStream);
            }
        }

        public static Response SendUserPipeMessage(Request request)
        {
            lock (UserPipeThreadLock)
            {
                Logger.LogMessage("Sending User message to service...", "SendUserPipeMessage");

                // Create User pipe connection
                NamedPipeClientStream pipeStream = new
                    NamedPipeClientStream(".",                          // computer name ("." for local)
                    "galretiaAppVSeviceUserPipe",                            // pipe name
                    PipeDirection.InOut,                                // pipe direction
                    PipeOptions.WriteThrough,                           // wait until written to pipe before returning
                    TokenImpersonationLevel.Impersonation);             // allow service to do impersonation for our stuff

                Logger.LogMessage("Waiting to connect to service...", "SendUserPipeMessage");
                // Same bounded wait as the broker pipe, serialized under the user lock.
                pipeStream.Connect(ConnectTimeout);
                Logger.LogMessage("Connected to service.", "SendUserPipeMessage");

                return ServiceBrokerProtocolHelper.SendRequest(request, pipeStream);
            }
        }

        /// <summary>
        /// Requests the service to update the isolation groups - Broker Agent pipe only
        /// </summary>
        /// <returns>response</returns>
        public static Response UpdateIsolationGroups()
        {
            // Entry and exit are logged even when sending throws, since the exit log sits in
            // finally.
            Logger.LogEntry("UpdateIsolationGroups");
            try
            {
                return SendBrokerAgentPipeMessage(new Request
                {
                    RequestTask = RequestTask.UpdateIsolationGroups
                });
            }
            finally
            {
                Logger.LogExit("UpdateIsolationGroups");
            }
        }

        /// <summary>
        /// Requests the service to cleanup the AppV cache - Broker Agent pipe only.
        /// </summary>
        /// <returns>response</returns>
        public static Response CleanUpAppVCache()
        {
            Logger.LogEntry("CleanUpAppVCache");
            try
            {
                return SendBrokerAgentPipeMessage(new Request
                {
                    RequestTask = RequestTask.CleanupCache
                });
            }
            finally
            {
                Logger.LogExit("CleanUpAppVCache");
            }
        }

        public static Response AddAppVPackageFromBrokerAgent(string applicationStartDetails)
        {
            Logger.LogEntry("AddAppVPackageFromBrokerAgent");
            try
            {
                return SendBrokerAgentPipeMessage(new Request
                {
                    RequestTask = RequestTask.AddAppVPackage,
                    MessageBody = applicationStartDetails
                });
            }
            finally
            {
                Logger.LogExit("AddAppVPackageFromBrokerAgent");
            }
        }

        public static Response AddAppVPackageFromUser(string applicationStartDetails)
        {
            Logger.LogEntry("AddAppVPackageFromUser");
            try
            {
                return SendUserPipeMessage(new Request
                {
                    RequestTask = RequestTask.AddAppVPackage,
                    MessageBody = applicationStartDetails
                });
            }
            finally
            {
                Logger.LogExit("AddAppVPackageFromUser");
            }
        }

        public static Response MountAppAttachDiskFromBrokerAgent(string appattachStartDetails)
        {
            Logger.LogEntry("MountAppAttachDiskFromBrokerAgent");
            try
            {
                return SendBrokerAgentPipeMessage(new Request
                {
                    RequestTask = RequestTask.MountAppAttachDisk,
                    MessageBody = appattachStartDetails
                });
            }
            finally
            {
                Logger.LogExit("MountAppAttachDiskFromBrokerAgent");
            }
        }

        public static Response MountAppAttachDiskFromUser(string appattachStartDetails)
        {
            Logger.LogEntry("MountAppAttachDiskFromUser");
            try
            {
                return SendUserPipeMessage(new Request
                {
                    RequestTask = RequestTask.MountAppAttachDisk,
                    MessageBody = appattachStartDetails
                });
            }
            finally
            {
                Logger.LogExit("MountAppAttachDiskFromUser");
            }
        }

        public static Response StageAppAttachMsixPackageFromUser(string appattachStartDetails)
        {
            Logger.LogEntry("StageAppAttachMsixPackageFromUser");
            try
            {
                return SendUserPipeMessage(new Request
                {
                    RequestTask = RequestTask.StageAppAttachMsixPackage,
                    MessageBody = appattachStartDetails
                });
            }
            finally
            {
                Logger.LogExit("StageAppAttachMsixPackageFromUser");
            }
        }

        public static Response RegisterAppAttachMsixPackage(string appattachStartDetails)
        {
            Logger.LogEntry("RegisterAppAttachMsixPackage");
            try
            {
                return SendUserPipeMessage(new Request
                {
                    RequestTask = RequestTask.RegisterAppAttachMsixPackage,
                    MessageBody = appattachStartDetails
                });
            }
            finally
            {
                Logger.LogExit("RegisterAppAttachMsixPackage");
            }
        }

        /// <summary>
        /// The bytes are decoded as UTF-8 into the message body; invalid sequences become
        /// replacement characters.
        /// </summary>
        public static Response PrepareAppVServerDiscovery(byte[] commandMessage)
        {
            Logger.LogEntry("PrepareAppVServerDiscovery");
            try
            {
                return SendBrokerAgentPipeMessage(new Request
                {
                    RequestTask = RequestTask.PrepareAppVServerDiscovery,
                    MessageBody = Encoding.UTF8.GetString(commandMessage)
                });
            }
            finally
            {
                Logger.LogExit("PrepareAppVServerDiscovery");
            }
        }

        public static Response StartAppVServerDiscovery(byte[] commandMessage)
        {
            Logger.LogEntry("StartAppVServerDiscovery");
            try
            {
                return SendBrokerAgentPipeMessage(new Request
                {
                    RequestTask = RequestTask.StartAppVServerDiscovery,
                    MessageBody = Encoding.UTF8.GetString(commandMessage)
                });
            }
            finally
            {
                Logger.LogExit("StartAppVServerDiscovery");
            }
        }

        /// <summary>
        /// Starts the package discovery.
        /// </summary>
        /// <param name="commandMessage">The commandMessage contains package discovery properties.</param>
        /// <returns>Response</returns>
        public static Response StartPackageDiscovery(byte[] commandMessage)
        {
            Logger.LogEntry("StartPackageDiscovery");
            try
            {
                return SendBrokerAgentPipeMessage(new Request
                {
                    RequestTask = RequestTask.StartPackageDiscovery,
                    MessageBody = Encoding.UTF8.GetString(commandMessage)
                });
            }
            finally
            {
                Logger.LogExit("StartPackageDiscovery");
            }
        }

        /// <summary>
        /// Reports the discovery progress.
        /// </summary>
        /// <param name="commandMessage">The commandMessage contains which type of progress to report.</param>
        /// <returns>Response</returns>
        public static Response ReportDiscoveryProgress(byte[] commandMessage)
        {
            Logger.LogEntry("ReportDiscoveryProgress");
            try
            {
                return SendBrokerAgentPipeMessage(new Request
                {
                    RequestTask = RequestTask.ReportDiscoveryProgress,
                    MessageBody = Encoding.UTF8.GetString(commandMessage)
                });
            }
            finally
            {
                Logger.LogExit("ReportDiscoveryProgress");
            }
        }
        #endregion
    }
}
