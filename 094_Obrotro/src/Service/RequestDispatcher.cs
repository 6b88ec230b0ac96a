/*
 * Dispatch first checks which pipe a request came on; Handle then picks the work by RequestTask,
 * and RunAdminTask carries out the package and cache tasks. A task is therefore routed in three
 * places: IsUserTask, Handle's switch and RunAdminTask's switch. Exceptions thrown by the check,
 * by an unknown task or by a failing script stop at Dispatch's catch and become an Error response
 * for the pipe loop to send.
 */
using System;
using System.Management.Automation.Runspaces;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Obrotro.Service.PackageDiscovery;
using Obrotro.VirtApp.Studio.PowerShellManager;
using Obrotro.VirtApp.Vda.Common;

namespace Obrotro.Service
{
    /// <summary>
    /// Hands each pipe request to its handler: the discovery requests to the DiscoveryManager
    /// (answered with the result as JSON), the package and cache requests to CommonAdminFunctions on
    /// a runspace of their own. The user pipe may only add and mount packages for its user; every
    /// other request is for the broker agent pipe only. A failed request is answered with Error and
    /// the exception's message.
    /// </summary>
    internal class RequestDispatcher
    {
        /// <summary>
        /// One instance serves every request, so any state the DiscoveryManager keeps lives on from
        /// one discovery request to the next.
        /// </summary>
        private readonly DiscoveryManager discoveryManager = new DiscoveryManager();

        private readonly Action stopServer;

        internal RequestDispatcher(Action stopServer)
        {
            this.stopServer = stopServer;
        }

        internal Response Dispatch(Request request, bool fromUserPipe)
        {
            Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Received request {0} on the {1} pipe", request.RequestTask, fromUserPipe ? "user" : "broker agent"));
            try
            {
                // This check runs before Handle, so a task refused here never reaches its handler.
                // For example, CleanupCache on the user pipe throws, and the catch answers Error
                // with the message that it is accepted on the broker agent pipe only.
                if (fromUserPipe && !IsUserTask(request.RequestTask))
                {
                    throw new UnauthorizedAccessException($"The request {request.RequestTask} is accepted on the broker agent pipe only");
                }
                // MessageBody holds the JSON of a discovery result, or null for the admin tasks
                // and StopNamedPipeServer.
                return new Response { ResponseCode = ResponseCode.Success, MessageBody = Handle(request) };
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
                // This includes the NotSupportedException for an unknown task, so no exception
                // from Handle or RunAdminTask reaches the pipe loop.
                return new Response { ResponseCode = ResponseCode.Error, MessageBody = ex.Message };
            }
        }

        private static bool IsUserTask(RequestTask task)
        {
            // A task added here also needs a case in Handle and in RunAdminTask. Without the first
            // it is answered with NotSupportedException; without the second it does nothing yet
            // reports Success.
            return task == RequestTask.AddAppVPackage || task == RequestTask.MountAppAttachDisk
                || task == RequestTask.StageAppAttachMsixPackage || task == RequestTask.RegisterAppAttachMsixPackage;
        }

        private string Handle(Request request)
        {
            switch (request.RequestTask)
            {
                case RequestTask.PrepareAppVServerDiscovery:
                    return JsonConvert.SerializeObject(discoveryManager.PrepareAppVServerDiscovery(request.MessageBody));
                case RequestTask.StartAppVServerDiscovery:
                    return JsonConvert.SerializeObject(discoveryManager.StartAppVServerDiscovery(request.MessageBody));
                case RequestTask.StartPackageDiscovery:
                    return JsonConvert.SerializeObject(discoveryManager.StartPackageDiscovery(request.MessageBody));
                case RequestTask.ReportDiscoveryProgress:
                    return JsonConvert.SerializeObject(discoveryManager.ReportDiscoveryProgress(request.MessageBody));
                case RequestTask.StopNamedPipeServer:
                    // MiteTo passes ServiceBase.Stop here. The pipe carrying this request was
                    // already taken out of waitingPipes, so OnStop leaves it open and the null
                    // response is still sent.
                    stopServer();
                    return null;
                case RequestTask.AddAppVPackage:
                case RequestTask.AddPublishingServer:
                case RequestTask.UpdateIsolationGroups:
                case RequestTask.RemoveAllPublishingServers:
                case RequestTask.CleanupCache:
                case RequestTask.MountAppAttachDisk:
                case RequestTask.StageAppAttachMsixPackage:
                case RequestTask.RegisterAppAttachMsixPackage:
                    // Returns null only after the task has finished; an exception from the task
                    // goes up to Dispatch's catch.
                    RunAdminTask(request);
                    return null;
                default:
                    throw new NotSupportedException($"The request {request.RequestTask} is not supported by this service");
            }
        }

        /// <summary>
        /// Kept in a method of its own so that only these requests load the script host.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunAdminTask(Request request)
        {
            // Each admin request gets a new runspace, opened before the admin functions use it.
            var runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();
            try
            {
                // The runspace is passed by ref, so CommonAdminFunctions may replace the variable;
                // the finally disposes whatever runspace it holds by then.
                var adminFunctions = new CommonAdminFunctions(ref runspace);
                switch (request.RequestTask)
                {
                    case RequestTask.AddAppVPackage:
                        adminFunctions.AddAppVPackageWithUpdatedDynamicDeploymentFile(request.MessageBody);
                        break;
                    case RequestTask.AddPublishingServer:
                        adminFunctions.AddPublishingServer(request.MessageBody);
                        break;
                    case RequestTask.UpdateIsolationGroups:
                        adminFunctions.UpdateIsolationGroups();
                        break;
                    case RequestTask.RemoveAllPublishingServers:
                        adminFunctions.RemoveAllPublishingServers();
                        break;
                    case RequestTask.CleanupCache:
                        adminFunctions.CleanupAppVCache();
                        break;
                    case RequestTask.MountAppAttachDisk:
                        adminFunctions.MountAppAttachDisk(request.MessageBody);
                        break;
                    case RequestTask.StageAppAttachMsixPackage:
                        adminFunctions.StageAppAttachMsixPackage(request.MessageBody);
                        break;
                    case RequestTask.RegisterAppAttachMsixPackage:
                        adminFunctions.RegisterAppAttachMsixPackage(request.MessageBody);
                        break;
                }
            }
            finally
            {
                // This runs even when the task throws, so the runspace is not left open when
                // Dispatch turns the exception into an Error response.
                runspace.Dispose();
            }
        }
    }
}
