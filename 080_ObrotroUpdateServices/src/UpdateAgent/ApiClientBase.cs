/*
 * Base for clients that call the update controller's REST API with signed service-key
 * authorization. A subclass first fills _requestSettings through GenerateRequestSettings, which
 * reads connection data from a key file or, failing that, the registry, and turns the site address
 * into an HTTPS base URI. Each call then builds an HttpRequestMessage and passes it to
 * PrepareRequest, which sets the URL, authorization and identity headers. GetResponseFromRequest
 * sends it and deserializes a JSON body only for status 200. The authorization value is recomputed
 * for every request from its absolute URL and the stored private key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Obrotro.CloudServices.Security.CCAuth;
using Obrotro.CloudServices.Security.CCAuth.Cryptography;
using Obrotro.CloudServices.Security.CCAuth.Net;
using Obrotro.CloudServices.Security.CCAuth.Security;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;


namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary> Base class for API clients. </summary>
    internal abstract class ApiClientBase
    {
        /// <summary>
        /// Must be assigned by the derived constructor before PrepareRequest runs; CreateServiceKey
        /// and PrepareRequest dereference it without a null check.
        /// </summary>
        protected RequestSettings _requestSettings;
        /// <summary>
        /// Created once per instance in the constructor; each request takes a fresh client from it.
        /// </summary>
        private IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Header names, registry locations and auth type labels used only inside this class.
        /// </summary>
        private static class Constants
        {
            public const string AuthorizationHeader = "Authorization";
            public const string VirtualSiteIdHeader = "VirtualSiteId";
            public const string XVirtualSiteIdHeader = "X-Obrotro-VirtualSiteId";
            public const string XCustomerIdHeader = "X-Obrotro-CustomerId";
            public const string XObrotroAuthType = "X-Obrotro-AuthType";

            /// <summary>
            /// Read-only location consulted by GetConnectionInfo, under HKEY_LOCAL_MACHINE, only
            /// when no key data could be read from file.
            /// </summary>
            public const string WebSocketKey = @"SYSTEM\CurrentControlSet\Services\ObrotroBrokerAgent\WebSocket";
            public const string SiteAddressValueName = "SiteAddress";
            public const string PrivateKeyValueName = "PrivateKey";
            public const string CustomerIdValueName = "CustomerId";
            public const string InstanceIdValueName = "VdaHostId";
            public const string VirtualSiteIdValueName = "VirtualSiteId";

            public const int GuidLength = 36;
            internal static class AuthType
            {
                public const string FMATrust = "FMATrust";
                public const string CCTrust = "CCTrust";
            }
        }

        /// <summary>
        /// Each instance builds its own service provider with only the HTTP client factory
        /// registered; the provider itself is not kept.
        /// </summary>
        public ApiClientBase()
        {
            var serviceProvider = new ServiceCollection()
                                      .AddHttpClient()
                                      .BuildServiceProvider();
            _httpClientFactory = serviceProvider.GetService<IHttpClientFactory>();
        }

        /// <summary> Create an HTTP authorization header value. </summary>
        protected string GetAuthorizationHeaderValue(string requestUrl)
        {
            // RS256 is the only algorithm used here; a null key means signing failed and was
            // already logged by CreateServiceKey.
            var authHeader = CreateServiceKey(requestUrl, SigningAlgorithm.RS256);
            if (authHeader != null)
            {
                // Wraps the service key into the Authorization header value; the first argument is
                // passed as null.
                return CCAuthHandle.CreateAuthorizationHeader(null, authHeader);
            }
            return null;
        }

        /// <summary>Create a service key for use by the specified request.</summary>
        private string CreateServiceKey(string requestUrl, SigningAlgorithm algorithm)
        {
            try
            {
                // The message handed to the signer always has method Post and the given URL,
                // whatever verb the real request uses; no body or headers are passed to it.
                using (var request = new RequestMessage() { Method = RequestMethod.Post, Uri = requestUrl })
                using (var signer = new RSASigner(_requestSettings.ServiceKeyParameters.PrivateKey))
                {
                    var CCOpts = new CCAuthHandleOptions
                    {
                        ConfigurationOptions = new CCAuthOptions() { SigningAlgorithm = algorithm, ServiceName = _requestSettings.ServiceKeyParameters.ServiceName, ServiceInstanceId = _requestSettings.ServiceKeyParameters.InstanceId},
                        Signer = signer
                    };

                    // Request message, signer and handle are all disposed once the key string is
                    // returned.
                    using (var bearerHandler = new CCAuthHandle(CCOpts))
                    {
                        return bearerHandler.CreateServiceKey(request, algorithm);
                    }
                }
            }
            catch (CCAuthException ex)
            {
                // Only CCAuthException is turned into a null result; any other exception
                // propagates to the caller.
                CustomLogger.TraceError(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Prepare request by adding custom headers and content type.
        /// </summary>
        protected void PrepareRequest(HttpMethod httpMethod, HttpRequestMessage request, string requestPath)
        {
            // Prepare URL
            var url = new Uri(_requestSettings.ServiceUri + requestPath);

            // The URL is plain concatenation, so requestPath must begin with '/'; the absolute URI
            // is what gets signed, so the header is tied to this exact URL.
            var authHeader = GetAuthorizationHeaderValue(url.AbsoluteUri);
            if (authHeader == null)
            {
                // Throws a plain Exception, so no request leaves here without an Authorization
                // header.
                throw new Exception("Could not generate authorization header.");
            }

            // TryAddWithoutValidation skips value format checks, and its bool result is ignored.
            request.Headers.TryAddWithoutValidation(Constants.AuthorizationHeader, authHeader);
            request.Headers.TryAddWithoutValidation(Constants.XCustomerIdHeader, _requestSettings.CustomerId);
            request.Headers.TryAddWithoutValidation(Constants.VirtualSiteIdHeader, _requestSettings.VirtualSiteId);
            // The virtual site id is sent under both the plain and the X-prefixed header name.
            request.Headers.TryAddWithoutValidation(Constants.XVirtualSiteIdHeader, _requestSettings.VirtualSiteId);
            // GenerateRequestSettings always sets this to FMATrust.
            request.Headers.TryAddWithoutValidation(Constants.XObrotroAuthType, _requestSettings.AuthType);
            // Accept is appended, not replaced, so PrepareRequest is meant to run once per
            // message; a second call would add duplicate entries.
            request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
            request.Method = httpMethod;
            request.RequestUri = url;
        }

        protected static RequestSettings GenerateRequestSettings(string serviceName, string baseServiceUri)
        {
            GetConnectionInfo(out string updateControllerAddress, out string privateKey, out string customerId, out string instanceId, out string virtualSiteId);

            var serviceUri = new StringBuilder();
            // TrimEnd('/') keeps a trailing slash on the address from doubling with the leading
            // slash of baseServiceUri; the address built by GetConnectionInfo never ends in '/',
            // so this only guards.
            serviceUri.Append(updateControllerAddress.TrimEnd('/')).Append(baseServiceUri);
            var serviceUriString = serviceUri.ToString();

            CustomLogger.TraceInfo("ServiceUri: " + serviceUriString);
            return new RequestSettings
            {
                ServiceUri = serviceUriString,
                ServiceKeyParameters = new ServiceKeyParameters 
                { 
                    PrivateKey = privateKey, 
                    ServiceName = serviceName, 
                    InstanceId = instanceId 
                },  
                CustomerId = customerId, 
                VirtualSiteId = virtualSiteId, 
                AuthType = Constants.AuthType.FMATrust 
            };
        }

        /// <summary>
        /// Prefers the key data file; the registry is read only when ReadKeyData returns null.
        /// </summary>
        private static void GetConnectionInfo(
            out string updateControllerAddress,
            out string privateKey,
            out string customerId,
            out string instanceId,
            out string virtualSiteId)
        {
            string siteAddrVal;
            string privKeyDataVal;
            string customerIdVal;
            string instanceIdVal;
            string virtualSiteIdVal;

            var keyData = KeyUtils.ReadKeyData();

            if (keyData != null)
            {
                siteAddrVal = keyData.SiteAddress;
                privKeyDataVal = keyData.PrivateKey;
                customerIdVal = keyData.CustomerId;
                instanceIdVal = keyData.VdaInstanceId;
                virtualSiteIdVal = keyData.VirtualSiteId;
            }
            else 
            {
                // Each value's kind is checked before reading it; anything but a plain string
                // aborts with an exception naming that value.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Constants.WebSocketKey, false))
                {
                    var siteAddrVk = key.GetValueKind(Constants.SiteAddressValueName);
                    if (siteAddrVk != Microsoft.Win32.RegistryValueKind.String)
                    {
                        throw new Exception("Unexpected registry key value type for SiteAddress.");
                    }
                    siteAddrVal =(string)key.GetValue(Constants.SiteAddressValueName);

                    var privKeyDataVk = key.GetValueKind(Constants.PrivateKeyValueName);
                    if (privKeyDataVk != Microsoft.Win32.RegistryValueKind.String)
                    {
                        throw new Exception("Unexpected registry key value type for PrivateKey.");
                    }
                    privKeyDataVal =(string)key.GetValue(Constants.PrivateKeyValueName);

                    var customerIdVk = key.GetValueKind(Constants.CustomerIdValueName);
                    if (customerIdVk != Microsoft.Win32.RegistryValueKind.String)
                    {
                        throw new Exception("Unexpected registry key value type for CustomerId.");
                    }
                    customerIdVal =(string)key.GetValue(Constants.CustomerIdValueName);

                    var instanceIdVk = key.GetValueKind(Constants.InstanceIdValueName);
                    if (instanceIdVk != Microsoft.Win32.RegistryValueKind.String)
                    {
                        throw new Exception("Unexpected registry key value type for VdaHostId.");
                    }
                    instanceIdVal = (string)key.GetValue(Constants.InstanceIdValueName);

                    var virtualSiteIdVk = key.GetValueKind(Constants.VirtualSiteIdValueName);
                    if (virtualSiteIdVk != Microsoft.Win32.RegistryValueKind.String)
                    {
                        throw new Exception("Unexpected registry key value type for VirtualSiteId.");
                    }
                    virtualSiteIdVal = (string)key.GetValue(Constants.VirtualSiteIdValueName);
                }
            }

            var regEx = @"^(?<proto>\w+)://(?<address>[^/:]+){1}(?<port>:\d+)?";
            // Case-insensitive, with a one-second timeout after which RegexMatchTimeoutException
            // is thrown.
            var siteAddrMatch = Regex.Match(siteAddrVal, regEx, RegexOptions.IgnoreCase | RegexOptions.Compiled,
                                TimeSpan.FromSeconds(1));
            string updateControllerAddressVal;
            if (siteAddrMatch.Success)
            {
                updateControllerAddressVal = siteAddrMatch.Result("${address}");
            }
            else
            {
                // No match, e.g. an address without '://', aborts with the raw site address in the
                // message.
                throw new Exception("Failed to match DDC address in string " + siteAddrVal);
            }

            updateControllerAddress = "https://" + updateControllerAddressVal;
            privateKey = privKeyDataVal;
            customerId = customerIdVal;
            instanceId = instanceIdVal;
            virtualSiteId = virtualSiteIdVal;
        }

        /// <summary> Send the request to the server and wait for the response. </summary>
        protected async Task<Tuple<T, System.Net.HttpStatusCode>> GetResponseFromRequest<T>(
            HttpRequestMessage request)
        {
            // A client is taken from the factory for each call and disposed at the end of it.
            using (var _client = _httpClientFactory.CreateClient())
            {
                // ResponseHeadersRead returns once headers arrive, so the body is read later,
                // while the response is still open. Send failures throw from here, before the try
                // block.
                var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                    .ConfigureAwait(false);
                try
                {
                    var status = ((int)response.StatusCode).ToString(CultureInfo.InvariantCulture);
                    T responseObj;
                    responseObj = default(T);
                    // Only exactly 200 is deserialized; any other code, including other 2xx codes,
                    // yields default(T) with the status, e.g. null for string or Guid.Empty for
                    // Guid.
                    if (status == "200")
                    {
                        var objectResponse = await ReadObjectResponseAsync<T>(response).ConfigureAwait(false);
                        responseObj = objectResponse.Object;
                    }      

                    return new Tuple<T, System.Net.HttpStatusCode>(responseObj, response.StatusCode);                   
                }
                finally
                {
                    // The response is disposed whether deserialization succeeds or throws.
                    response?.Dispose();
                }
            }
        }

        /// <summary>
        /// Pairs the deserialized body with the raw text it came from; Text is empty when the body
        /// was read as a stream.
        /// </summary>
        protected struct ObjectResponseResult<T>
        {
            public ObjectResponseResult(T responseObject, string responseText)
            {
                this.Object = responseObject;
                this.Text = responseText;
            }

            public T Object { get; }

            public string Text { get; }
        }

        /// <summary>
        /// Reads the response as string and deserializes
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>Task&lt;ObjectResponseResult&lt;T&gt;&gt;.</returns>
        protected virtual async Task<ObjectResponseResult<T>> ReadObjectResponseAsync<T>(
            HttpResponseMessage response, bool readResponseAsString = true)
        {
            // A missing response or content is treated as an empty body, not an error.
            if (response == null || response.Content == null)
            {
                return new ObjectResponseResult<T>(default(T), string.Empty);
            }

            if (readResponseAsString)
            {
                // The whole body is buffered as text so it can be quoted in the error message if
                // parsing fails.
                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                try
                {
                    var typedBody = JsonConvert.DeserializeObject<T>(responseString);
                    return new ObjectResponseResult<T>(typedBody, responseString);
                }
                catch (JsonException exception)
                {
                    // JSON failures are rethrown as a plain Exception carrying the target type,
                    // raw body and original exception text; other exceptions pass through
                    // unchanged.
                    throw new Exception(string.Format(
                        "Could not deserialize the response body string as {0}, responseText={1}, exception={2}",
                        typeof(T).FullName,
                        responseString,
                        exception));
                }

            }
            else
            {
                try
                {
                    // Stream mode deserializes without buffering, so Text is empty and a parse
                    // error message cannot include the body.
                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var reader = new StreamReader(stream))
                    using (var jsonReader = new JsonTextReader(reader))
                    {
                        var typedBody = JsonSerializer.Create().Deserialize<T>(jsonReader);
                        return new ObjectResponseResult<T>(typedBody, string.Empty);
                    }
                }
                catch (JsonException exception)
                {
                    throw new Exception(string.Format(
                        "Could not deserialize the response body stream as {0}, exception={1}.",
                        typeof(T).FullName,
                        exception));
                }
            }
        }
    }
}
