// Stand-in for the maker's cloud sign-in client library (namespace Obrotro.CloudServices.Security.CCAuth),
// which cannot be had. It makes and checks service keys with the caller's own key through the given
// signer: a key is the service name and instance, and the signer's signature over them and the
// request's method and URI. It talks to no sign-in service.
using System;
using System.Text;
using Obrotro.CloudServices.Security.CCAuth.Cryptography;
using Obrotro.CloudServices.Security.CCAuth.Logging;
using Obrotro.CloudServices.Security.CCAuth.Net;
using Obrotro.CloudServices.Security.CCAuth.Security;

namespace Obrotro.CloudServices.Security.CCAuth
{
    public class CCAuthOptions
    {
        public string RouteTemplate { get; set; }
        public string ServiceName { get; set; }
        public string ServiceInstanceId { get; set; }
        public SigningAlgorithm SigningAlgorithm { get; set; }
    }

    public class CCAuthHandleOptions
    {
        public CCAuthOptions ConfigurationOptions { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public ISigner Signer { get; set; }
        public ILogger Logger { get; set; }
        public bool DisposeLogger { get; set; } = true;
        public LoggingLevel LoggingLevel { get; set; } = LoggingLevel.Information;
    }

    public class CCAuthException : Exception
    {
        public CCAuthException(string message) : base(message)
        {
        }
    }

    public class CCAuthHandle : IDisposable
    {
        private const string Scheme = "CWSAuth";
        private const string ServicePrefix = "service=";
        private readonly CCAuthHandleOptions _options;

        public CCAuthHandle(CCAuthHandleOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public static string CreateAuthorizationHeader(string bearerToken, string serviceKey)
        {
            var header = Scheme + " ";
            if (!string.IsNullOrEmpty(bearerToken))
                header += "bearer=" + bearerToken + ", ";
            return header + ServicePrefix + serviceKey;
        }

        public string CreateServiceKey(RequestMessage request, SigningAlgorithm algorithm)
        {
            var config = _options.ConfigurationOptions ?? new CCAuthOptions();
            if (_options.Signer == null || string.IsNullOrEmpty(config.ServiceName))
                throw new CCAuthException("A signer and a service name are needed to create a service key.");
            var identity = config.ServiceName + "\n" + config.ServiceInstanceId;
            var signature = _options.Signer.Sign(SignedBytes(identity, request), algorithm);
            Log(LoggingLevel.Verbose, "Created a service key for " + request.Method + " " + request.Uri);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(identity)) + "." + Convert.ToBase64String(signature);
        }

        public IdentityValidationResult ValidateIdentity(string authorizationHeader, RequestMessage request, IdentityValidationContext context)
        {
            var code = Validate(authorizationHeader, request);
            if (code != AuthorizationCode.Success)
                Log(LoggingLevel.Warning, "Identity validation failed: " + code);
            return new IdentityValidationResult(code);
        }

        private AuthorizationCode Validate(string authorizationHeader, RequestMessage request)
        {
            var at = authorizationHeader == null ? -1 : authorizationHeader.IndexOf(ServicePrefix, StringComparison.Ordinal);
            if (at < 0 || !authorizationHeader.StartsWith(Scheme + " ", StringComparison.Ordinal))
                return AuthorizationCode.MissingCredentials;
            // Only the signer's own key can check a signature here; there is no service to ask.
            if (_options.Signer == null)
                return AuthorizationCode.Unverifiable;
            var parts = authorizationHeader.Substring(at + ServicePrefix.Length).Split('.');
            try
            {
                var identity = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));
                var config = _options.ConfigurationOptions;
                if (parts.Length != 2 || (config?.ServiceName != null && identity != config.ServiceName + "\n" + config.ServiceInstanceId))
                    return AuthorizationCode.InvalidCredentials;
                return _options.Signer.Verify(SignedBytes(identity, request), Convert.FromBase64String(parts[1]), config?.SigningAlgorithm ?? SigningAlgorithm.RS256)
                    ? AuthorizationCode.Success : AuthorizationCode.InvalidCredentials;
            }
            catch (FormatException)
            {
                return AuthorizationCode.InvalidCredentials;
            }
        }

        private static byte[] SignedBytes(string identity, RequestMessage request)
        {
            return Encoding.UTF8.GetBytes(identity + "\n" + request.Method.ToString().ToUpperInvariant() + "\n" + request.Uri);
        }

        private void Log(LoggingLevel level, string message)
        {
            if (_options.Logger != null && _options.LoggingLevel != LoggingLevel.Off && level >= _options.LoggingLevel)
                _options.Logger.Write(level, message);
        }

        public void Dispose()
        {
            if (_options.DisposeLogger)
                (_options.Logger as IDisposable)?.Dispose();
        }
    }
}
