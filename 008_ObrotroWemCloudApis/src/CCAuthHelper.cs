/*
 * Creates and checks the signed service keys carried in "CWSAuth service=<key>" authorization
 * headers, and derives per-customer server host names. CCAuthHelper holds a route template,
 * private key and service identity, and hands them to CCAuthHandle from the CCAuth library to
 * validate incoming keys. It also offers a static method that signs a GET request with RS256 to
 * produce a new key. CCAuthRequestHandler calls that static method to stamp outgoing requests.
 * CloudServerHelper turns a customer id into a host name with SHA-1 and Base32. CCAuthLogger
 * forwards library log output to a caller-supplied IAuthLogger.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Security.Authentication;
using Obrotro.CloudServices.Security.CCAuth;
using Obrotro.CloudServices.Security.CCAuth.Net;
using Obrotro.CloudServices.Security.CCAuth.Cryptography;
using Obrotro.CloudServices.Security.CCAuth.Security;

namespace Obrotro.Wem.Cloud.Apis
{
    /// <summary>
    /// Keeps the configuration shared by both validation methods, so one instance can check many
    /// keys against the same route template and service identity.
    /// </summary>
    public class CCAuthHelper
    {
        public const string VDAServiceName = "vdaservice";

        private readonly string _routeTemplate;
        private readonly string _serviceName;
        private readonly string _serviceInstance;
        private readonly string _privateKey;
        private readonly IAuthLogger _logger;
        private readonly bool _debug;

        /// <summary>
        /// Throws ArgumentException when routeTemplate, privateKey or serviceName is null or empty.
        /// serviceInstance, logger and debug are optional and passed through unchanged.
        /// </summary>
        public CCAuthHelper(string routeTemplate, string privateKey, string serviceName, string serviceInstance = null, IAuthLogger logger = null, bool debug = false)
        {
            if (string.IsNullOrEmpty(routeTemplate)
                || string.IsNullOrEmpty(privateKey)
                || string.IsNullOrEmpty(serviceName))
            {
                throw new ArgumentException("Invalid arguments.");
            }
            _routeTemplate = routeTemplate;
            _serviceName = serviceName;
            _serviceInstance = serviceInstance;
            _privateKey = privateKey;
            _logger = logger;
            _debug = debug;
        }

        /// <summary>
        /// Validates a key without giving the handle a signer. Instead, CCAuthRequestHandler is the
        /// handle's RequestHandler, and it adds its own freshly created service key to each request
        /// it sends. On failure the AuthenticationException message includes the AuthorizationCode,
        /// unlike ValidateServiceKey.
        /// </summary>
        public void ValidateFMAServiceKey(string targetUrl, string serviceKey, string customerId)
        {
            if (String.IsNullOrEmpty(targetUrl) || String.IsNullOrEmpty(serviceKey) || String.IsNullOrEmpty(customerId))
            {
                throw new ArgumentNullException("Invalid service key arguments.");
            }

            // A new request handler is built for each call from the same private key, service name
            // and instance the helper was constructed with.
            var ccAuthHandleOptions = new CCAuthHandleOptions
            {
                ConfigurationOptions = new CCAuthOptions
                {
                    RouteTemplate = _routeTemplate
                },
                RequestHandler = new CCAuthRequestHandler(_privateKey, _serviceName, _serviceInstance, _logger, _debug)
            };
            // Library logging is wired only when a logger was supplied. DisposeLogger is false
            // because the wrapped IAuthLogger belongs to the caller. With debug set, Verbose is
            // requested, which CCAuthLogger maps back to AuthLogLevel.Debug.
            if (_logger != null)
            {
                ccAuthHandleOptions.Logger = new CCAuthLogger(_logger);
                ccAuthHandleOptions.DisposeLogger = false;
                ccAuthHandleOptions.LoggingLevel = _debug ? Obrotro.CloudServices.Security.CCAuth.Logging.LoggingLevel.Verbose : Obrotro.CloudServices.Security.CCAuth.Logging.LoggingLevel.Information;
            }

            // The header uses the same "CWSAuth service=" prefix that CCAuthRequestHandler writes,
            // followed by the raw key.
            var authHeader = String.Format("CWSAuth service={0}", serviceKey);
            var identityValidationContext = new IdentityValidationContext
            {
                CustomerId = customerId
            };

            // The key is checked against a GET to targetUrl. The request message and the handle
            // are both disposed when their using blocks end, on success and on throw alike.
            using (var requestMessage = new RequestMessage())
            {
                requestMessage.Method = RequestMethod.Get;
                requestMessage.Uri = targetUrl;
                using (var ccAuthHandle = new CCAuthHandle(ccAuthHandleOptions))
                {
                    var identityValidationResult = ccAuthHandle.ValidateIdentity(authHeader, requestMessage, identityValidationContext);
                    // Any non-success authorization code becomes an exception, so a normal return
                    // means the key was accepted.
                    if (!identityValidationResult.IsSuccessAuthorizationCode)
                    {
                        var message = String.Format("Failed to validate the service key. AuthorizationCode: {0}", identityValidationResult.AuthorizationCode);
                        throw new AuthenticationException(message);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike ValidateFMAServiceKey, this variant puts an RS256 RSASigner and the service
        /// identity directly into the options and sets RejectCustomAdministrators. Its failure
        /// message carries no authorization code.
        /// </summary>
        public void ValidateServiceKey(string targetUrl, string serviceKey, string customerId)
        {
            if (String.IsNullOrEmpty(targetUrl) || String.IsNullOrEmpty(serviceKey) || String.IsNullOrEmpty(customerId))
            {
                throw new ArgumentNullException("Invalid service key arguments.");
            }

            // The handle is created and disposed inside the signer's using block, so the signer
            // stays alive for every call the handle makes.
            using (var signer = new RSASigner(_privateKey))
            {
                var ccAuthHandleOptions = new CCAuthHandleOptions
                {
                    ConfigurationOptions = new CCAuthOptions
                    {
                        RouteTemplate = _routeTemplate,
                        ServiceName = _serviceName,
                        ServiceInstanceId = _serviceInstance,
                        SigningAlgorithm = SigningAlgorithm.RS256,
                    },
                    Signer = signer,
                };

                var authHeader = String.Format("CWSAuth service={0}", serviceKey);
                var identityValidationContext = new IdentityValidationContext
                {
                    CustomerId = customerId,
                    RejectCustomAdministrators = true,
                };

                using (var requestMessage = new RequestMessage())
                {
                    requestMessage.Method = RequestMethod.Get;
                    requestMessage.Uri = targetUrl;
                    using (var ccAuthHandle = new CCAuthHandle(ccAuthHandleOptions))
                    {
                        var identityValidationResult = ccAuthHandle.ValidateIdentity(authHeader, requestMessage, identityValidationContext);
                        if (!identityValidationResult.IsSuccessAuthorizationCode)
                        {
                            throw new AuthenticationException(String.Format("Failed to validate service key."));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so it needs no route template or helper instance. serviceInstance may be null;
        /// the other three arguments must be non-empty or ArgumentNullException is thrown. The key
        /// is produced for a GET to targetUrl, so CCAuthRequestHandler gets a different key for
        /// each request URI.
        /// </summary>
        public static string CreateServiceKey(string targetUrl, string privateKey, string serviceName, string serviceInstance)
        {
            if (String.IsNullOrEmpty(targetUrl) || String.IsNullOrEmpty(privateKey) || String.IsNullOrEmpty(serviceName))
            {
                throw new ArgumentNullException("Invalid service key arguments.");
            }

            using (var requestMsg = new RequestMessage())
            {
                requestMsg.Method = RequestMethod.Get;
                requestMsg.Uri = targetUrl;
                using (var signer = new RSASigner(privateKey))
                {
                    var handleOptions = new CCAuthHandleOptions();
                    handleOptions.ConfigurationOptions = new CCAuthOptions
                    {
                        ServiceName = serviceName,
                        ServiceInstanceId = serviceInstance
                    };
                    handleOptions.Signer = signer;
                    using (var ccAuthHandle = new CCAuthHandle(handleOptions))
                    {
                        const SigningAlgorithm signingAlgorithm = SigningAlgorithm.RS256;
                        var serviceKey = ccAuthHandle.CreateServiceKey(requestMsg, signingAlgorithm);
                        // A null or empty key from the library is reported as
                        // AuthenticationException rather than returned.
                        if (string.IsNullOrEmpty(serviceKey))
                        {
                            const string message = "Failed to generate service key.";
                            throw new AuthenticationException(message);
                        }
                        return serviceKey;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Request handler that attaches a CWSAuth service key to outgoing requests before passing them
    /// to an HttpRequestHandler. It owns that inner handler and releases it in Dispose.
    /// </summary>
    internal class CCAuthRequestHandler : IRequestHandler, IDisposable
    {
        private readonly HttpRequestHandler _baseRequestHandler;
        private readonly string _privateKey;
        private readonly string _serviceName;
        private readonly string _serviceInstance;
        private readonly IAuthLogger _logger;
        private readonly bool _debug;
        private const string AuthorizationHeader = "Authorization";

        public CCAuthRequestHandler(string privateKey, string serviceName, string serviceInstance = null, IAuthLogger logger = null, bool debug = false)
        {
            _privateKey = privateKey;
            _serviceName = serviceName;
            _serviceInstance = serviceInstance;
            _logger = logger;
            _debug = debug;
            // One inner handler is created per instance and reused for every SendAsync call.
            _baseRequestHandler = new HttpRequestHandler(null, true);
        }

        public void Dispose()
        {
            _baseRequestHandler.Dispose();
        }

        public async Task<ResponseMessage> SendAsync(RequestMessage request, CancellationToken cancellationToken)
        {
            // A missing header list is created first so the Any check and Add below can run.
            if (request.Headers == null)
            {
                request.Headers = new List<KeyValuePair<string, string>>();
            }
            // The key match is exact and case-sensitive. A request that already has an
            // "Authorization" header is sent unchanged; otherwise a new key is signed for
            // request.Uri on every call.
            if (!request.Headers.Any(header => header.Key == AuthorizationHeader))
            {
                if (_debug && _logger != null) _logger.WriteLog(AuthLogLevel.Debug, "Adding CCAuth header to request: " + request.Uri);
                request.Headers.Add(new KeyValuePair<string, string>(AuthorizationHeader, "CWSAuth service=" + CCAuthHelper.CreateServiceKey(request.Uri, _privateKey, _serviceName, _serviceInstance)));
            }

            // ConfigureAwait(false) keeps the continuation off any captured synchronization
            // context.
            return await _baseRequestHandler.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Static helpers that map a customer id and a service address to a server host name.
    /// </summary>
    public static class CloudServerHelper
    {
        /// <summary>
        /// Standard RFC 4648 Base32 alphabet: 26 upper-case letters, then digits 2 through 7,
        /// indexed by a 5-bit value.
        /// </summary>
        private const string Base32Table = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Encodes each 5-byte group as 8 characters, most significant bits first. Null or empty
        /// input yields an empty string. Example: a 20-byte SHA-1 hash is 4 full groups, giving 32
        /// characters and no padding. One byte gives 2 characters, plus 6 padding characters only
        /// when padded is true.
        /// </summary>
        public static string Base32Encode(byte[] data, bool padded = false, Char paddingChar = '=')
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            var length = data.Length;
            var builder = new System.Text.StringBuilder();
            // Number of groups is length / 5 rounded up; for 7 bytes this is 1 + 1 = 2.
            var count = length / 5;
            count = count + (length % 5 == 0 ? 0 : 1);
            for (var i = 0; i < count; i++)
            {
                // A group holds at most 40 bits, which fits in the 64-bit accumulator.
                UInt64 value = 0;
                var bits = 0;
                for (var j = i * 5; j < (i + 1) * 5 && j < length; j++)
                {
                    value = (value << 8) | data[j];
                    bits = bits + 8;
                }

                // Only a final partial group has a nonzero remainder: 8, 16, 24 and 32 bits leave
                // 3, 1, 4 and 2. A full group has 40 bits and none.
                var remains = bits % 5;
                if (remains > 0)
                {
                    // Addition binds tighter than shift, so this shifts by (5 - remains). Example:
                    // 8 bits become 10 bits, two 5-bit digits.
                    value = value << 5 - remains;
                    bits = bits + 5 - remains;
                }

                for (var j = bits / 5 - 1; j >= 0; j--)
                {
                    var index = (Int32)((value >> j * 5) & 0x1F);
                    builder.Append(Base32Table[index]);
                }

                // Padding brings a partial group up to 8 characters. Example: 16 bits become 20,
                // which is 4 characters, so 4 padding characters are added.
                if (remains > 0 && padded)
                {
                    builder.Append(paddingChar, 8 - (bits / 5));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Hashes the UTF-8 text "BrokerService:" plus the customer id with SHA-1. The 20 bytes are
        /// encoded as 32 lower-case Base32 characters and placed at {0} in addressTemplate. Either
        /// argument null or empty throws ArgumentNullException.
        /// </summary>
        public static string GetServerFQDN(string customerId, string addressTemplate)
        {
            if (string.IsNullOrEmpty(customerId) || string.IsNullOrEmpty(addressTemplate))
            {
                throw new ArgumentNullException("Invalid parameters.");
            }

            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                var key = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(string.Format("BrokerService:{0}", customerId)));
                // string.Format throws FormatException if the template references any placeholder
                // index above 0 or is malformed.
                var server = string.Format(addressTemplate, Base32Encode(key, false, '=').ToLower());
                return server;
            }
        }

        /// <summary>
        /// Picks the prod or staging template directly, with no address matching.
        /// </summary>
        public static string GetServerFQDN(string customerId, bool staging)
        {
            return GetServerFQDN(customerId, staging ? "{0}.wem.staging-hosting.example" : "{0}.wem.prod-hosting.example");
        }

        /// <summary>
        /// Returns true for null and for any template that lacks "api-prod.example", compared
        /// case-insensitively. Japan addresses therefore count as staging here.
        /// </summary>
        public static bool IsStagingCloud(string serviceTemplate)
        {
            return serviceTemplate == null || serviceTemplate.IndexOf("api-prod.example", 0, StringComparison.OrdinalIgnoreCase) < 0;
        }

        /// <summary>
        /// Chooses the host template from the service address via CloudDomain, then derives the
        /// host name.
        /// </summary>
        public static string GetServerFQDNViaServiceAddress(string customerId, string serviceAddress)
        {
            return GetServerFQDN(customerId, CloudDomain(serviceAddress));
        }

        /// <summary>
        /// Finds the first known API host fragment, compared case-insensitively, and returns the
        /// matching host template with a {0} slot for the hashed customer id. Null or unrecognised
        /// input falls through to the staging template.
        /// </summary>
        public static string CloudDomain(string serviceTemplate)
        {
            if (serviceTemplate != null)
            {
                if (serviceTemplate.IndexOf("api-prod.example", 0, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "{0}.wem.prod-hosting.example";
                }
                else if (serviceTemplate.IndexOf("api-staging.example", 0, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "{0}.wem.staging-hosting.example";
                }
                else if (serviceTemplate.IndexOf("api-jp.example", 0, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "{0}.wem.jp-hosting.example";
                }
                else if (serviceTemplate.IndexOf("api-jp-staging.example", 0, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "{0}.wem.jp-staging-hosting.example";
                }
            }

            // default is staging
            return "{0}.wem.staging-hosting.example";
        }

    }

    /// <summary>
    /// Adapts the CCAuth library's ILogger to the caller's IAuthLogger by translating levels.
    /// </summary>
    internal class CCAuthLogger : Obrotro.CloudServices.Security.CCAuth.Logging.ILogger, IDisposable
    {
        private readonly IAuthLogger _logger;

        public CCAuthLogger(IAuthLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Does nothing, because the wrapped IAuthLogger is not owned here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Exceptions from the caller's logger are swallowed, so a failing log sink cannot break
        /// validation or signing.
        /// </summary>
        public void Write(Obrotro.CloudServices.Security.CCAuth.Logging.LoggingLevel level, string message)
        {
            try
            {
                if (_logger != null) _logger.WriteLog(MapLogLevel(level), message);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps each library level to the AuthLogLevel with the same meaning. Any other value falls
        /// back to Debug.
        /// </summary>
        private AuthLogLevel MapLogLevel(Obrotro.CloudServices.Security.CCAuth.Logging.LoggingLevel level)
        {
            switch (level)
            {
                case Obrotro.CloudServices.Security.CCAuth.Logging.LoggingLevel.Verbose:
                    return AuthLogLevel.Debug;
                case Obrotro.CloudServices.Security.CCAuth.Logging.LoggingLevel.Information:
                    return AuthLogLevel.Info;
                case Obrotro.CloudServices.Security.CCAuth.Logging.LoggingLevel.Warning:
                    return AuthLogLevel.Warning;
                case Obrotro.CloudServices.Security.CCAuth.Logging.LoggingLevel.Error:
                    return AuthLogLevel.Error;
                case Obrotro.CloudServices.Security.CCAuth.Logging.LoggingLevel.Off:
                    return AuthLogLevel.Off;
            }
            return AuthLogLevel.Debug;
        }
    }

    /// <summary>
    /// Level set exposed to callers, so they need not reference the CCAuth library's own level
    /// type.
    /// </summary>
    public enum AuthLogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Off
    }

    /// <summary>
    /// Implemented by the caller. It receives mapped library log output and, in debug mode, a
    /// message each time CCAuthRequestHandler adds a header.
    /// </summary>
    public interface IAuthLogger
    {
        void WriteLog(AuthLogLevel level, string message);
    }
}
