/*
 * Starts the service in process by invoking its non-public OnStart and OnStop through reflection,
 * so each test talks to live pipe servers. A discovery id can be prepared once and then reports
 * Pending progress. A repeated prepare, an unknown id, or a command sent to the wrong entry point
 * is an error. Broker-only and unsupported tasks are refused with an explaining message.
 */
using System;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using Obrotro.Service;
using Obrotro.VirtApp.Vda.Common;
using Xunit;

namespace Tests.Obrotro094
{
    /// <summary>
    /// Runs the service's pipe servers and sends requests the way AppVService does.
    /// </summary>
    public sealed class ServicePipeTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the service is started in the constructor
        /// and stopped in Dispose around every test.
        /// </summary>
        private readonly MiteTo service = new MiteTo();

        public ServicePipeTests()
        {
            typeof(MiteTo).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
        }

        public void Dispose()
        {
            typeof(MiteTo).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
        }

        private static byte[] Command(string name, Guid id)
        {
            // Requests are UTF-8 JSON objects carrying a command name and a discovery id.
            return Encoding.UTF8.GetBytes(new JObject { ["CommandName"] = name, ["DiscoveryId"] = id }.ToString());
        }

        [Fact]
        public void DiscoveryRequestsReachTheDiscoveryManager()
        {
            var id = Guid.NewGuid();

            var prepared = AppVService.PrepareAppVServerDiscovery(Command("PrepareAppVServerDiscovery", id));
            // The message body is passed as the failure text, so a refused prepare reports its
            // reason.
            Assert.True(prepared.ResponseCode == ResponseCode.Success, prepared.MessageBody);
            Assert.Equal(id, JObject.Parse(prepared.MessageBody)["DiscoveryId"].ToObject<Guid>());
            // A successful prepare echoes the id and returns a non-empty public key modulus.
            Assert.NotEmpty(JObject.Parse(prepared.MessageBody)["PublicKeyModulus"].ToString());

            var progress = AppVService.ReportDiscoveryProgress(Command("ReportDiscoveryProgress", id));
            Assert.Equal(ResponseCode.Success, progress.ResponseCode);
            Assert.Equal("Pending", JObject.Parse(progress.MessageBody)["Status"].ToString());

            // Preparing the same id a second time is an error.
            Assert.Equal(ResponseCode.Error, AppVService.PrepareAppVServerDiscovery(Command("PrepareAppVServerDiscovery", id)).ResponseCode);
            Assert.Equal(ResponseCode.Error, AppVService.ReportDiscoveryProgress(Command("ReportDiscoveryProgress", Guid.NewGuid())).ResponseCode);
            // The command name must match the call: a StartPackageDiscovery command sent to the
            // progress call is an error.
            Assert.Equal(ResponseCode.Error, AppVService.ReportDiscoveryProgress(Command("StartPackageDiscovery", id)).ResponseCode);
        }

        [Fact]
        public void BrokerOnlyAndUnknownRequestsAreRefused()
        {
            // The user pipe's access rules can't be set under Mono, so its requests are handed to
            // the dispatcher directly.
            var dispatcherType = typeof(MiteTo).Assembly.GetType("Obrotro.Service.RequestDispatcher");
            // The dispatcher gets an empty callback. The true passed to Dispatch marks the request
            // as arriving on the user pipe, where CleanupCache is refused.
            var dispatcher = Activator.CreateInstance(dispatcherType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { (Action)(() => { }) }, null);
            var onUserPipe = (Response)dispatcherType.GetMethod("Dispatch", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dispatcher, new object[] { new Request { RequestTask = RequestTask.CleanupCache }, true });
            Assert.Equal(ResponseCode.Error, onUserPipe.ResponseCode);
            Assert.Contains("broker agent pipe only", onUserPipe.MessageBody);

            // Sent on the broker pipe, AddMsixPackage is refused as not supported.
            var unsupported = AppVService.SendBrokerAgentPipeMessage(new Request { RequestTask = RequestTask.AddMsixPackage });
            Assert.Equal(ResponseCode.Error, unsupported.ResponseCode);
            Assert.Contains("not supported", unsupported.MessageBody);
        }
    }
}
