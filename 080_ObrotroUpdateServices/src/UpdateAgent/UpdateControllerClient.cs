/*
 * Process-wide client for the update controller's VDA update API. GetInstance lazily creates one
 * object, whose constructor reads connection info and fixes the service URI and service name. Each
 * public method builds a request path under /machines or /logs and attaches a JSON body where
 * needed. It then prepares and signs the request through the base class and returns the status
 * code paired with the typed body, which holds a value only on status 200.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Obrotro.UpdateServices.UpdateAgent.Model;
using Newtonsoft.Json;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Client of interfacing with UpdateController.
    /// </summary>
    internal class UpdateControllerClient : ApiClientBase
    {
        /// <summary>
        /// Guards creation of the single instance.
        /// </summary>
        private static readonly object _lock = new object();
        private const string VdaServiceName = "vdaservice";
        private const string BaseServiceUri = "/obrotro/vdaupdateservice/api";
        /// <summary>
        /// Null until the first successful GetInstance; if the constructor throws, it stays null
        /// and the next call tries again.
        /// </summary>
        private static UpdateControllerClient _instance;
        public string _machineId { get; set; }

        /// <summary>
        /// Singleton for UpdateControllerClient.
        /// </summary>
        public static UpdateControllerClient GetInstance()
        {
            // Double-checked: the outer test skips the lock once the instance exists, and the
            // inner one stops two threads that both saw null from building two instances.
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new UpdateControllerClient();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateControllerClient"/> class.
        /// </summary>
        private UpdateControllerClient()
        {
            // Reads key file, registry or WMI data now, so configuration errors surface from the
            // first GetInstance call.
            _requestSettings = GenerateRequestSettings(VdaServiceName, BaseServiceUri);
        }

        public async Task<Tuple<string, HttpStatusCode>> PostComponentVersions(string machineId, ComponentType componentType, string version)
        {
            using (var request = new HttpRequestMessage())
            {
                // machineId is inserted into the path as given, without URL encoding.
                var requestPath = $"/machines/{machineId}/componentVersions";
                
                // The anonymous type serializes to an object with componentType and version
                // properties.
                var dictionary = new
                {
                    componentType,
                    version
                };

                var content = new StringContent(JsonConvert.SerializeObject(dictionary));
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                request.Content = content;
                
                // PrepareRequest computes the authorization value from the URL alone, so attaching
                // the body first does not affect it.
                PrepareRequest(HttpMethod.Post, request, requestPath);
                return await GetResponseFromRequest<string>(request).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The UpgradeInfo in the result is null for any status other than 200.
        /// </summary>
        public async Task<Tuple<UpgradeInfo, HttpStatusCode>> GetScheduledUpdatesByMachineId(string machineId)
        {
            using (var request = new HttpRequestMessage())
            {
                var requestPath = $"/machines/{machineId}/schedules";
                PrepareRequest(HttpMethod.Get, request, requestPath);
                return await GetResponseFromRequest<UpgradeInfo>(request).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// message is assigned even when null, so UpgradeStateInfo's 'Not provided' default does
        /// not apply, and null is serialized.
        /// </summary>
        public async Task<Tuple<string, HttpStatusCode>> PutScheduledUpdatesState(string machineId, string scheduleId, MachineScheduleState state, string message)
        {
            using (var request = new HttpRequestMessage())
            {
                var upgradeStateInfo = new UpgradeStateInfo
                {
                    State = state,
                    StatusMessage = message
                };

                var requestPath = $"/machines/{machineId}/schedules/{scheduleId}/state";

                var content = new StringContent(JsonConvert.SerializeObject(upgradeStateInfo));
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                request.Content = content;

                PrepareRequest(HttpMethod.Put, request, requestPath);
                return await GetResponseFromRequest<string>(request).ConfigureAwait(false);
            }
        }

        public async Task<Tuple<string, HttpStatusCode>> PutScheduledUpdateDownloadTime(string machineId, int time)
        {
            using (var request = new HttpRequestMessage())
            {
                var requestPath = $"/machines/{machineId}/downloadTime";

                // The body is a bare JSON number, e.g. 45 is sent as the text 45.
                var content = new StringContent(JsonConvert.SerializeObject(time));
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                request.Content = content;

                PrepareRequest(HttpMethod.Put, request, requestPath);
                return await GetResponseFromRequest<string>(request).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The id comes back as a Guid; for any status other than 200 the value is Guid.Empty.
        /// </summary>
        public async Task<Tuple<Guid, HttpStatusCode>> GetMachineId(string machineSid)
        {
            using (var request = new HttpRequestMessage())
            {
                var requestPath = $"/machines/{machineSid}";
                PrepareRequest(HttpMethod.Get, request, requestPath);
                return await GetResponseFromRequest<Guid>(request).ConfigureAwait(false);
            }
        }

        public async Task<Tuple<string, HttpStatusCode>> PostLogs(string severity, string message)
        {
            using (var request = new HttpRequestMessage())
            {
                var requestPath = $"/logs";
                // Serialized as an object with severity and message properties, e.g.
                // {"severity":"Error","message":"x"}.
                var dictionary = new
                {
                    severity,
                    message
                };

                var content = new StringContent(JsonConvert.SerializeObject(dictionary));
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                request.Content = content;

                PrepareRequest(HttpMethod.Post, request, requestPath);
                return await GetResponseFromRequest<string>(request).ConfigureAwait(false);
            }
        }
    }
}
