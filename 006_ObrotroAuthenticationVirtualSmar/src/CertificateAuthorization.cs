/*
 * Keeps a process-wide cache of consent decisions for signing certificates, together with the
 * in-session handle that each decision obtained from a federated authentication server.
 * PromptForAuthorization builds a cache key and asks CheckForAuthorization for an entry whose
 * consent window is still open. It returns that entry unchanged while it is younger than 30
 * minutes. Otherwise it shows the consent dialog (first grant only, and only when consent is
 * required), requests a fresh handle through VirtualSmartcardAgent, resolves the server by the
 * address it returns, and stores the new entry under the same key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using Obrotro.Authentication.UserCredentialServices;

namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    public class CertificateAuthorization
    {
        public FederatedAuthenticationServer UserCredentialService { get; private set; }
        public string InSessionFasHandle { get; private set; }
        public DateTime Expiry { get; private set; }
        public DateTime Creation { get; private set; }

        /// <summary>
        /// Expiry comes from the configured consent timeout. A negative timeout means the entry
        /// never expires; 300 gives five minutes from construction. A timeout of 0 sets Expiry to
        /// the construction time, so any later check treats the entry as expired.
        /// </summary>
        public CertificateAuthorization()
        {
            var expirySeconds = Configuration.ReadConsentTimeoutSeconds();
            Expiry = expirySeconds >= 0 ? DateTime.Now.AddSeconds(expirySeconds) : DateTime.MaxValue;
            Creation = DateTime.Now;
        }

        /// <summary>
        /// Bounds how long a cached in-session handle is reused. An entry older than this gets a
        /// fresh handle even while its consent window is still open.
        /// </summary>
        private static readonly TimeSpan MaxInSessionHandleLifetime = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Static, so every CspServer in the process shares it. Expired entries are not removed;
        /// they stay until the same key is written again.
        /// </summary>
        private static readonly IDictionary<string, CertificateAuthorization> AuthorizationList = new ConcurrentDictionary<string, CertificateAuthorization>();
       
        /// <summary>
        /// ucsAddress may be null when the handle request failed before a server address was known,
        /// so the message omits it in that case.
        /// </summary>
        private static void LogInSessionHandleError(string ucsAddress, RequestSmartcardHandleMessage.ErrorCode errorCode)
        {
            if (ucsAddress == null)
            {
                Logging.TraceSecurity(303, "Virtual Smart Card: Unable to grant in-session certificate access [error: {0}]", errorCode);
            }
            else
            {
                Logging.TraceSecurity(303, "Virtual Smart Card: Unable to grant in-session certificate access for FAS server {0} [error: {1}]", ucsAddress, errorCode);
            }
        }

        public static CertificateAuthorization PromptForAuthorization(string thumbprint, int processId, string processName)
        {
            var authorizationScope = Configuration.ReadConsentScope();

            // Only PerSession shares one entry across processes. PerProcess and NoConsentRequired
            // both append the process id, so thumbprint "AB12" with process 4242 gives the key
            // "AB12-4242".
            var key = thumbprint;
            if (authorizationScope != Configuration.ConsentScope.PerSession)
            {
                key = key + "-" + processId;
            }
			
            var existingAuthorization = CheckForAuthorization(key);

            // If we have an existing authorization that hasn't expired then just use that regardless of what 
            // the authorization scope is set to. The scope was the principle when it was granted.

            if (existingAuthorization != null)
            {
                var age = DateTime.Now - existingAuthorization.Creation;
                // An entry younger than 30 minutes is returned as is. An older one falls through
                // and is refreshed without prompting again, because consent is still within
                // Expiry.
                if (age < MaxInSessionHandleLifetime)
                {
                    return existingAuthorization;
                }
                // Otherwise we need to refresh it 
            }

            // The dialog blocks the calling thread until the user answers. Refusing returns null
            // and leaves the cache unchanged.
            if (existingAuthorization == null && authorizationScope != Configuration.ConsentScope.NoConsentRequired)
            {
                Logging.TraceInformation("CertificateAuthorization::PromptForAuthorization() Requesting Authorization for '{0}'",key);
                using (var securityPrompt = new SecurityPrompt(processName, thumbprint))
                {
                    securityPrompt.ShowDialog();
                    if (!securityPrompt.IsClickOk)
                    {
                        Logging.TraceSecurity(301, "Virtual Smart Card: The user denied access to '{0}'." ,key);
                        return null;
                    }
                }
            }

            // This is also logged under NoConsentRequired, where no dialog was shown.
            if (existingAuthorization == null)
            {
                Logging.TraceSecurity(302, "Virtual Smart Card: The user permitted access to {0}." , key);
            }

            string ucsAddress;
            string inSessionHandle;

            // Any non-success code returns null, which callers treat as access denied.
            var errorCode = VirtualSmartcardAgent.RequestInSessionCertificateHandle(thumbprint, processId, processName, out ucsAddress,
                out inSessionHandle);
            if (errorCode != RequestSmartcardHandleMessage.ErrorCode.Success)
            {
                LogInSessionHandleError(ucsAddress, errorCode);
                return null;
            }

            // A handle with no resolvable server is reported as GeneralFailure.
            var fas = FederatedAuthenticationServer.Get(ucsAddress);
            if (fas == null)
            {
                errorCode = RequestSmartcardHandleMessage.ErrorCode.GeneralFailure;
                LogInSessionHandleError(ucsAddress, errorCode);
                return null;
            }

            // The object initializer runs the constructor first, so Expiry is already set from the
            // current configuration before the branch below may overwrite it.
            var authorization = new CertificateAuthorization
            {
                UserCredentialService = fas,
                InSessionFasHandle = inSessionHandle
            };

            if (existingAuthorization != null)
            {
                // A refresh keeps the original consent deadline, so renewing the handle never
                // extends how long the user's consent lasts.
                authorization.Expiry = existingAuthorization.Expiry;
                Logging.TraceInformation("CertificateAuthorization::PromptForAuthorization() Updating in-session handle of Authorization for '{0}'",key);
            }
            else
            {
                Logging.TraceInformation("CertificateAuthorization::PromptForAuthorization() Adding Authorization for '{0}'",key);
            }

            // Assignment is atomic but object may not be fully initialized before returned.
            AuthorizationList[key] = authorization;

            return authorization;

        }

        
        /// <summary>
        /// Returns null both when the key is absent and when the current time is past Expiry. An
        /// entry exactly at its Expiry still counts as valid, because the comparison is strictly
        /// greater.
        /// </summary>
        private static CertificateAuthorization CheckForAuthorization(string key)
        {
            if (AuthorizationList.TryGetValue(key, out var cachedAuthorization))
            {
                var now = DateTime.Now;

                //test to see if  authorization is still valid. 
                if (now.CompareTo(cachedAuthorization.Expiry) > 0)
                {
                    Logging.TraceInformation("CertificateAuthorization::PromptForAuthorization() Existing Authorization for '{0}' cannot be used [Expiry: {1}]", key, cachedAuthorization.Expiry);
                    return null;
                }

                Logging.TraceInformation("CertificateAuthorization::PromptForAuthorization() Found existing Authorization for '{0}'",key);
                return cachedAuthorization;
            }
            return null;
        }

    }
}
