/*
 * Client-side handle for one configured credential server, identified by a validated host address
 * and a zero-based index from the registry list. List turns Configuration's address map into
 * instances. Pick hashes a user principal name to choose among them, probing each candidate over
 * WCF and dropping any that fails or reports full load. PrepareIdentity and AssertIdentity build a
 * new channel factory through SecureConnection on every call, using the version 2 contract only
 * when a disposition or evidence is supplied. AssertIdentity also prefixes the returned cookie
 * with a letter derived from Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;

namespace Obrotro.Authentication.UserCredentialServices
{
    public class FederatedAuthenticationServer : IFasIdentityAsserter
    {
        public const string VdaLogonDataType = "ObrotroAuthenticationAssertion";

        /// <summary>
        /// Filled on the first DefaultRole read, without locking; a later change to the registry is
        /// not seen by this process.
        /// </summary>
        private static string _defaultRole;

        public static string DefaultRole => _defaultRole ?? (_defaultRole = Configuration.GetDefaultRole());

        public const int LogonCspVersion = 1;
        public const int ConvertCredentialsVersion = 1;
        public const int LifeCycleManagementVersion = 1;
        public const int VirtualSmartcardVersion = 1;

        private const string EndpointPrefix = "ObrotroUserCredentialService/";

        public const string ConvertCredentialsEndpoint = EndpointPrefix + "IdentityProvider";
        public const string LogonCspEndpoint = EndpointPrefix + "LogonCsp";
        public const string VirtualSmartcardEndpoint = EndpointPrefix + "VirtualSmartcard";
        public const string LifecycleEndpoint = EndpointPrefix + "LifecycleManagement";

        private string _address;

        public const int UnconfiguredFasServerIndex = -1;

        /// <summary>
        /// Upper bound that Probe waits for the version and load calls before it treats the server
        /// as unavailable.
        /// </summary>
        private int TimeoutMillis = 5000;

        /// <summary>
        /// Protected, so outside derived classes, instances come only from List and Get2.
        /// </summary>
        protected FederatedAuthenticationServer()
        {
        }

        public void PrepareIdentity(string userPrincipalName, System.Security.Principal.SecurityIdentifier sid = null, string userRole = null, string securityContext = null)
        {
            // Null disposition and evidence route the call to PrepareSecurityContext on the
            // version 1 contract.
            PrepareIdentity(userPrincipalName, sid, userRole, securityContext, disposition: null, evidence: null);
        }

        public virtual void PrepareIdentity(
            string userPrincipalName, 
            System.Security.Principal.SecurityIdentifier sid, 
            string userRole, 
            string securityContext, 
            string disposition, 
            List<KeyValuePair<string, byte[]>> evidence)
        {
            var sidString = sid?.ToString();
            var role = userRole ?? DefaultRole;

            // Each branch opens and disposes its own channel factory; the OperationContextScope
            // gives the call an operation context bound to the proxy's channel.
            if (NeedsIConvertCredentials2(disposition, evidence))
            {
                using (var channel = GetCredentialMapping2())
                {
                    var proxy = channel.CreateChannel();
                    using (new OperationContextScope((IContextChannel)proxy))
                    {
                        proxy.PrepareSecurityContext2(userPrincipalName, sidString, role, securityContext, disposition, evidence);
                    }
                }
            }
            else
            {
                using (var channel = GetCredentialMapping())
                {
                    var proxy = channel.CreateChannel();
                    using (new OperationContextScope((IContextChannel)proxy))
                    {
                        proxy.PrepareSecurityContext(userPrincipalName, sidString, role, securityContext);
                    }
                }
            }
        }

        public string AssertIdentity(string userPrincipalName, System.Security.Principal.SecurityIdentifier sid = null, string userRole = null, string securityContext = null)
        {
            // Forwards with no disposition or evidence, so CreateCookie on the version 1 contract
            // is used.
            return AssertIdentity(userPrincipalName, sid, userRole, securityContext, disposition: null, evidence: null);
        }

        public virtual string AssertIdentity(
            string userPrincipalName, 
            System.Security.Principal.SecurityIdentifier sid, 
            string userRole, 
            string securityContext, 
            string disposition, 
            List<KeyValuePair<string, byte[]>> evidence)
        {
            string codedCookie;
            var sidString = sid == null ? null : sid.ToString();
            var role = userRole ?? DefaultRole;

            if (NeedsIConvertCredentials2(disposition, evidence))
            {
                using (var channel = GetCredentialMapping2())
                {
                    var proxy = channel.CreateChannel();
                    using (new OperationContextScope((IContextChannel)proxy))
                    {
                        codedCookie = proxy.CreateCookie2(userPrincipalName, sidString, role, securityContext, disposition, evidence);
                    }
                }
            }
            else
            {
                using (var channel = GetCredentialMapping())
                {
                    var proxy = channel.CreateChannel();
                    using (new OperationContextScope((IContextChannel)proxy))
                    {
                        codedCookie = proxy.CreateCookie(userPrincipalName, sidString, role, securityContext);
                    }
                }
            }

            // The letter encodes Index: 0 gives "A", 2 gives "C", and an instance from Get2
            // without the policy check, whose index is -1, gives "@".
            var cookie = string.Format("{0}{1}", (char)('A' + Index), codedCookie);

            return cookie;
        }

        /// <summary>
        /// An empty disposition counts as absent, but any non-null evidence list selects version 2,
        /// even an empty one.
        /// </summary>
        private bool NeedsIConvertCredentials2(string disposition, List<KeyValuePair<string, byte[]>> evidence)
        {
            return !string.IsNullOrEmpty(disposition) || evidence != null;
        }

        /// <summary>
        /// Order follows dictionary enumeration, not necessarily index order. Configuration.Load
        /// throws a NetworkError fault when no Addresses subkey exists, and an address that fails
        /// validation makes the Address setter throw.
        /// </summary>
        public static IList<FederatedAuthenticationServer> List()
        {
            var list = new List<FederatedAuthenticationServer>();
            var addresses = Configuration.Load().GetUserCredentialServiceAddresses();
            foreach (var e in addresses)
            {
                list.Add(new FederatedAuthenticationServer { Address = e.Value, Index = e.Key});
            }
            
            return list;
        }

        /// <summary>
        /// Randomly selects a service instance based on a selection criteria, defaults to choosing at random
        /// </summary>
        /// <param name="upn">
        /// The service is chosen deterministically but pseudo-randomly by hashing the upn.  If you do not provide a upn,
        /// a random value is generated
        /// </param>        
        public static FederatedAuthenticationServer Pick(string upn = null)
        {
            IList<FederatedAuthenticationServer> list = List();

            if (upn == null)
            {
                // Without a UPN, a random string is hashed, so the choice varies from call to
                // call.
                upn = "Random " + new Random().NextDouble().ToString();
            }

            // Lowercased so that UPNs differing only in case map to the same server.
            upn = upn.ToLowerInvariant();

            // Hashing avoids using the full output such that resulting load distribution
            // will be uneven based on the users for small numbers of servers

            // This algorithm (hash key + round number) allows for unavailable servers to be retried up to the length of the list

            using (var hash = new SHA512CryptoServiceProvider())
            {
                // Each rejected candidate is removed, so the loop probes at most as many servers
                // as were configured and stops once the list is empty.
                for (var round = 0; list.Count > 0; ++round)
                {
                    // The round number changes the hash, so after a removal the same UPN chooses
                    // again among the remaining servers.
                    var digest = hash.ComputeHash(Encoding.Unicode.GetBytes(upn + "_" + round));

                    // Shift into the server index range [0, list.Count)
                    var index = (int)Math.Floor(((digest[0] & 0xFF) * list.Count) / 256.0);
                    var candidate = list.ToArray()[index];
                    // A server is accepted only if the probe finishes within TimeoutMillis and
                    // reports load under 100 percent.
                    if (candidate.Probe(out var load) && load < 100)
                    {
                        return candidate;
                    }

                    list.RemoveAt(index);
                }
            }

            // Reached when every server has been probed and rejected, or when the Addresses subkey
            // held no usable address.
            var fault = new FederatedAuthenticationServerFault
            {
                Reason = (int) FederatedAuthenticationServerFault.ReasonCode.NetworkError,
                Details = "Could not contact any Federated Authentication Servers"
            };
            throw new FaultException<FederatedAuthenticationServerFault>(fault, new FaultReason(fault.Details), new FaultCode(fault.Reason.ToString()));
        }

        /// <summary>
        /// Returns the Federated Authentication Server with the specified address
        /// If multiple servers have the address the first one found gets returned
        /// </summary>
        /// <param name="address">The address of the server to retrieve</param>
        public static FederatedAuthenticationServer Get(string address)
        {
            // Rebuilds the list from the registry on every call; the comparison ignores case, and
            // Configuration.Load's fault propagates when nothing is configured.
            foreach (FederatedAuthenticationServer server in List())
            {
                if (server.Address.Equals(address, StringComparison.InvariantCultureIgnoreCase))
                {
                    return server;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a prepared Federated Authentication Server
        /// </summary>
        /// <param name="address">The address of the server to retrieve</param>
        /// <param name="checkGpo">Check against the GPO</param>
        public static FederatedAuthenticationServer Get2(string address, bool checkGpo)
        {
            // Skipping the check still validates the address through the Address setter, but gives
            // index -1, which no configured server has; with the check, an unknown address yields
            // null.
            if (!checkGpo)
            {
                // We aren't checking against the GPO - so use a default uninitialised index
                return new FederatedAuthenticationServer { Address = address,  Index = UnconfiguredFasServerIndex };
            }
            else
            {
                return Get(address);
            }
        }

        // Should never end up with a null address
        public virtual string Address
        {
            get => _address;
            protected set
            {
                if (!ValidateAddress(value))
                    throw new ArgumentException("The supplied address is not a valid hostname");

                _address = value;
            }
        }

        /// <summary>
        /// Zero-based position taken from the AddressN registry values, or
        /// UnconfiguredFasServerIndex for an address taken without the policy check.
        /// </summary>
        public virtual int Index { get; protected set; }

        public NetworkCredential Credentials { get; set; }

        /// <summary>
        /// Each getter returns a newly opened channel factory for its endpoint under this server's
        /// root URI; the caller is responsible for closing or disposing it.
        /// </summary>
        public ChannelFactory<ILogonCsp> GetLogonCsp()
        {
            return SecureConnection.GetChannelConnection<ILogonCsp>(GetServiceRootUri(), LogonCspEndpoint);
        }

        public ChannelFactory<IConvertCredentials> GetCredentialMapping()
        {
            return SecureConnection.GetChannelConnection<IConvertCredentials>(GetServiceRootUri(), ConvertCredentialsEndpoint);
        }

        public ChannelFactory<IConvertCredentials2> GetCredentialMapping2()
        {
            // Same endpoint path as GetCredentialMapping, but typed to the version 2 contract.
            return SecureConnection.GetChannelConnection<IConvertCredentials2>(GetServiceRootUri(), ConvertCredentialsEndpoint);
        }

        public ChannelFactory<IVirtualSmartcard> GetVirtualSmartcard()
        {
            return SecureConnection.GetChannelConnection<IVirtualSmartcard>(GetServiceRootUri(), VirtualSmartcardEndpoint);
        }

        public ChannelFactory<IVirtualSmartcard> GetVirtualSmartcard2(NetworkCredential credentials)
        {
            // Uses the supplied Windows credentials instead of the current principal's.
            return SecureConnection.GetChannelConnection<IVirtualSmartcard>(GetServiceRootUri(), VirtualSmartcardEndpoint, credentials);
        }

        public virtual bool Probe(out int loadPercent)
        {
            // Starts at 100, so a timeout or failure reports full load as well as returning false.
            var load = 100;
            try
            {
                // Runs on the thread pool so the wait below can give up after TimeoutMillis; on
                // timeout the task keeps running in the background.
                var task = Task.Run(
                    () =>
                    {
                        var channel = GetCredentialMapping();
                        try
                        {
                            var proxy = channel.CreateChannel();
                            using (new OperationContextScope((IContextChannel)proxy))
                            {
                                // The version check runs first, so a server that throws here fails
                                // the probe before its load is read.
                                proxy.GetConvertCredentialsVersionNumber(FederatedAuthenticationServer.ConvertCredentialsVersion);
                                load = proxy.GetLoadPercent();
                            }
                        }
                        finally
                        {
                            try
                            {
                                // Close errors are swallowed so they cannot replace an exception
                                // from the calls above or fail an otherwise good probe.
                                channel.Close();
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }
                    });
                // Wait returns false on timeout, and for a faulted task it throws an
                // AggregateException, which the catch below turns into false.
                var ret = task.Wait(TimeoutMillis);
                loadPercent = load;
                return ret;
            }
            catch (Exception)
            {
                loadPercent = load;
                return false;
            }
        }

        public override string ToString()
        {
            // For example "UserCredentialService [Address: server1:8080][Index: 0]".
            return "UserCredentialService [Address: " + Address + "][Index: " + Index.ToString() + "]";
        }

        protected Uri GetServiceRootUri()
        {
            // This is the same construction ValidateAddress checks, so it succeeds for any address
            // the setter accepted.
            return SecureConnection.BuildServiceRootUri(Address);
        }

        private static bool ValidateAddress(string address)
        {
            try
            {
                // The result is discarded; all that matters is whether the Uri constructor throws.
                SecureConnection.BuildServiceRootUri(address);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
