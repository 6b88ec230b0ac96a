/*
 * Resolves, for a local account SID, the universal claim it is mapped to and the identities tied
 * to that claim: a user identity plus group identities. A local SID is first looked up through the
 * registry helper to get an oid and a directory context. The public entry points then share one
 * internal method. That method uses a cached claim item from the local data repository when it is
 * fresh. Otherwise it fetches one from the broker on a long-running task bounded by a timeout and
 * saves the result back to the cache. The claim JSON is then reduced to SIDs for AD or object ids
 * for Azure AD, and the lookup methods log failures and return null or empty results instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Common.Data.Faults;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Obrotro.Wem.Agent.UniversalClaims.Controller
{
    /// <summary>
    /// Used to help local mapped account management on VDA.
    /// </summary>
    public class CvadLocalMappedAccountHelper : IAgentLocalMappedAccountHelper
    {
        /// <summary>
        /// Used by every lookup method only to log events, warnings and exceptions.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _agentServiceSettings;
        /// <summary>
        /// Taken from the settings once at construction, so later changes to the settings'
        /// repository are not picked up.
        /// </summary>
        private readonly IVuemLocalDataRepository _localDataRepository;

        /// <summary>
        /// A cached claim item older than this, measured from its UTC Timestamp, is treated as
        /// expired and fetched again.
        /// </summary>
        private readonly TimeSpan UniversalClaimCacheExpiration = TimeSpan.FromDays(1);

        public CvadLocalMappedAccountHelper(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;
            _localDataRepository = _agentServiceSettings.LocalDataRepository;
        }

        /// <summary>
        /// Returns (null, null) on any failure, including an empty SID, no registry entry, or a
        /// missing oid or directory context; the error is logged and not thrown.
        /// </summary>
        public (string oid, string ldapath) GetUniversalClaimOidOfLocalAccount(string localAccountSid)
        {
            try
            {
                if (string.IsNullOrEmpty(localAccountSid))
                    throw new ArgumentException("Invalid local account sid.");

                // The result is dynamic, so a missing member or a null DirectoryContext surfaces
                // as a runtime exception, which the catch below turns into (null, null).
                dynamic localMappedAccount = CvadRegistryHelper.LocalMappedAccounts.GetUniversalClaimContext(localAccountSid);
                if (localMappedAccount != null)
                {
                    // DirectoryContext is converted with ToString so the caller receives its text
                    // form, which is passed on to the broker and cache lookups.
                    string oid = localMappedAccount.UserOid, directoryContext = localMappedAccount.DirectoryContext.ToString();
                    if (string.IsNullOrEmpty(oid) || string.IsNullOrEmpty(directoryContext))
                        throw new ArgumentException("Invalid oid or directoryContext.");

                    return (oid, directoryContext);
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    $"Cannot get universal claim oid of local account {localAccountSid}. Exception: {ex.Message}");
            }

            return (null, null);
        }

        /// <summary>
        /// The optional broker client and timeout are passed straight through to the internal
        /// method; if the account has no universal claim, the result is an empty list with
        /// mappedUser null.
        /// </summary>
        public IList<string> GetAssociatedIdentitiesOfLocalAccount(string localAccountSid, out string mappedUser,
            AgentBrokerClient agentBrokerClient = null, TimeSpan? brokerTimeout = null)
        {
            try
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Getting associated identities of local account {localAccountSid} ...");

                var (oid, directoryContext) = GetUniversalClaimOidOfLocalAccount(localAccountSid);
                // An empty oid or directory context here is the normal "not mapped" outcome, so it
                // is logged only in debug mode rather than as an exception.
                if (string.IsNullOrEmpty(oid) || string.IsNullOrEmpty(directoryContext))
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(), "Universal claim not found for local account. Skip.");

                    mappedUser = null;
                    return new List<string>();
                }

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Found universal claim for local account. Oid: {oid}; DirectoryContext:{Environment.NewLine}{directoryContext}");

                return GetAssociatedIdentitiesInternal(oid, directoryContext, out mappedUser, agentBrokerClient, brokerTimeout);
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    $"Cannot get associated identities of local account {localAccountSid}. Exception: {ex.Message}");
            }

            mappedUser = null;
            return new List<string>();
        }

        /// <summary>
        /// Same as the local-account variant but starts from a known oid and directory context,
        /// rejecting empty values before any cache or broker access.
        /// </summary>
        public IList<string> GetAssociatedIdentitiesOfUniversalClaim(string oid, string directoryContext, out string mappedUser,
            AgentBrokerClient agentBrokerClient = null, TimeSpan? brokerTimeout = null)
        {
            try
            {
                if (string.IsNullOrEmpty(oid) || string.IsNullOrEmpty(directoryContext))
                    throw new ArgumentException("Invalid oid or directoryContext.");

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Getting associated identities of universal claim {oid} ...");

                return GetAssociatedIdentitiesInternal(oid, directoryContext, out mappedUser, agentBrokerClient, brokerTimeout);
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    $"Cannot get associated identities of universal claim {oid}. Exception: {ex.Message}");
            }

            mappedUser = null;
            return new List<string>();
        }

        /// <summary>
        /// Returns the group identities and sets mappedUser; on any failure, including a broker
        /// timeout, both come back as an empty list and null.
        /// </summary>
        private List<string> GetAssociatedIdentitiesInternal(string oid, string directoryContext, out string mappedUser,
            AgentBrokerClient agentBrokerClient, TimeSpan? brokerTimeout)
        {
            try
            {
                UniversalClaimItem universalClaimItem = null;

                var cachedUniversalClaimItem = _localDataRepository.GetCachedUniversalClaim(oid);
                if (cachedUniversalClaimItem != null)
                {
                    // A timestamp in the future is also treated as expired. For example, a
                    // timestamp 25 hours ago exceeds the 1-day limit and is refetched; one 2 hours
                    // ago is reused.
                    if (cachedUniversalClaimItem.Timestamp > DateTime.UtcNow ||
                        DateTime.UtcNow - cachedUniversalClaimItem.Timestamp > UniversalClaimCacheExpiration)
                    {
                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            _logger.AddWarning(MiscUtils.GetCodePath(), "Cached universal claim item has expired.");
                    }
                    else
                    {
                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            _logger.AddEvent(MiscUtils.GetCodePath(), "Found cached universal claim item.");

                        universalClaimItem = cachedUniversalClaimItem;
                    }
                }

                if (universalClaimItem == null)
                {
                    // The broker call runs on its own long-running task so that the wait below can
                    // bound it with a timeout.
                    var universalClaimItemTask = Task.Factory.StartNew(() =>
                        GetUniversalClaimItemFromBroker(oid, directoryContext, agentBrokerClient), TaskCreationOptions.LongRunning);

                    // Without an explicit timeout, the VuemValues default in milliseconds is used.
                    // On timeout, Wait returns false and the task keeps running, but its result is
                    // neither used nor saved.
                    if (universalClaimItemTask.Wait(brokerTimeout ?? TimeSpan.FromMilliseconds(VuemValues.AgentBrokerServiceTimeoutValue)))
                    {
                        var universalClaimItemFromBroker = universalClaimItemTask.Result;
                        // A null result from the broker leaves universalClaimItem null, which ends
                        // in the "Cannot get universal claim item" exception below.
                        if (universalClaimItemFromBroker != null)
                        {
                            universalClaimItem = universalClaimItemFromBroker;

                            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                                _logger.AddEvent(MiscUtils.GetCodePath(), "Saving universal claim item to local database...");
                            // Only broker results are saved; a reused cached item is not written
                            // back, so its timestamp is not refreshed here.
                            _localDataRepository.SaveUniversalClaim(universalClaimItemFromBroker);
                        }
                    }
                    else
                    {
                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            _logger.AddWarning(MiscUtils.GetCodePath(), "Getting universal claim item from broker timed out.");
                    }
                }

                // Both the response JSON and the directory context JSON must be present, because
                // both are deserialized next.
                if (universalClaimItem == null || string.IsNullOrEmpty(universalClaimItem.ResponseData) ||
                    string.IsNullOrEmpty(universalClaimItem.DirectoryContext))
                    throw new ArgumentException("Cannot get universal claim item.");

                var directoryContextModel = JsonHelper.Deserialize<DirectoryContext>(universalClaimItem.DirectoryContext);
                var userModel = JsonHelper.Deserialize<UserModel>(universalClaimItem.ResponseData);
                if (directoryContextModel == null || userModel == null)
                    throw new ArgumentNullException("Invalid universal claim item data.");

                string mappedUserIdentity = null;
                IList<string> associatedIdentities = null;
                // Only AD and Azure AD are handled. Any other provider leaves mappedUserIdentity
                // null and fails the check below.
                if (directoryContextModel.IdentityProvider == IdentityProviderType.AD)
                {
                    mappedUserIdentity = ExtractUniversalClaimSid(userModel.Identity?.Sid);
                    // Group entries whose SID is null or cannot be parsed by
                    // ExtractUniversalClaimSid are dropped rather than failing the whole lookup.
                    associatedIdentities = userModel.Groups?.Select(i => ExtractUniversalClaimSid(i?.Sid))
                        .Where(s => !string.IsNullOrEmpty(s)).ToList();
                }
                else if (directoryContextModel.IdentityProvider == IdentityProviderType.AzureAD)
                {
                    mappedUserIdentity = userModel.Identity?.Oid;
                    associatedIdentities = userModel.Groups?.Select(i => i?.Oid).Where(o => !string.IsNullOrEmpty(o)).ToList();
                }

                // A missing user identity fails the whole call, even if group identities were
                // found.
                if (string.IsNullOrEmpty(mappedUserIdentity))
                    throw new ArgumentException("Unrecognized mapped user identity.");

                mappedUser = mappedUserIdentity;

                // Reuses the list when it already is a List<string>; a null Groups collection
                // becomes an empty list.
                var associatedIdentityList = associatedIdentities as List<string> ?? associatedIdentities?.ToList() ?? new List<string>();

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Found {associatedIdentityList.Count} associated identities of the mapped user. Mapped user identity: {mappedUserIdentity}");

                return associatedIdentityList;
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    $"Cannot get associated identities of universal claim {oid}. Exception: {ex.Message}");
            }

            mappedUser = null;
            return new List<string>();
        }

        /// <summary>
        /// Returns null on any failure. A caller-supplied client is borrowed and left open, while a
        /// client created here is owned by this method and closed in finally.
        /// </summary>
        private UniversalClaimItem GetUniversalClaimItemFromBroker(string oid, string directoryContext, AgentBrokerClient agentBrokerClient)
        {
            AgentBrokerClient brokerClient = null;
            var disposeBrokerClient = true;

            try
            {
                if (agentBrokerClient != null)
                {
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(), "Use existing broker connection to get universal claim item...");

                    brokerClient = agentBrokerClient;
                    disposeBrokerClient = false;
                }
                else
                {
                    // With no client supplied, the broker is contacted only when online and when
                    // UseCacheEvenIfOnline is off. Otherwise the exception is caught below and the
                    // method returns null.
                    if (_agentServiceSettings.RuntimeValues.ConnectivityState != ConnectivityState.Online ||
                        _agentServiceSettings.ServiceAdvancedOptions.UseCacheEvenIfOnline)
                        throw new InvalidOperationException("Agent service is offline.");

                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(), "Create new broker connection to get universal claim item...");

                    var newBrokerClient = new AgentBrokerClient(_logger)
                    {
                        ServiceName = _agentServiceSettings.BrokerSvcName,
                        ServicePort = _agentServiceSettings.BrokerSvcPort
                    };
                    // The client must be opened before the GetUniversalClaimItem call.
                    newBrokerClient.Open();

                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        _logger.AddEvent(MiscUtils.GetCodePath(),
                            $"Connected to broker service. Authentication method: {newBrokerClient.ServiceCredentialsType}");

                    brokerClient = newBrokerClient;
                }

                return brokerClient.GetUniversalClaimItem(oid, directoryContext);
            }
            catch (FaultException<AgentSiteBindingFault> fex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), fex.Detail.Details);
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Cannot get universal claim item from broker. Exception: " + ex.Message);
            }
            finally
            {
                // Close errors are swallowed so that a failed close cannot replace the return
                // value or escape the finally block.
                if (brokerClient != null && disposeBrokerClient)
                {
                    try
                    {
                        brokerClient.Close();
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only values beginning with "SID:" are parsed. For example, "SID:/x/S-1-5-21-1-2-3-1001"
        /// splits on '/' into ["SID:", "x", "S-1-5-21-1-2-3-1001"], and the last part starting with
        /// "S-" is normalized through SecurityIdentifier. If no part starts with "S-", or the SID
        /// is malformed, the thrown exception is swallowed and null is returned.
        /// </summary>
        private string ExtractUniversalClaimSid(string sid)
        {
            try
            {
                if (!string.IsNullOrEmpty(sid) && sid.StartsWith("SID:"))
                    return new System.Security.Principal.SecurityIdentifier(
                        sid.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last(x => x.StartsWith("S-"))).Value;
            }
            catch
            {
                // ignore
            }

            return null;
        }

        /// <summary>
        /// Looks up the registry only when UserSidHelper reports a valid SID and sets
        /// isDomainAccountSid. It returns the mapped oid when both oid and directory context are
        /// found, and otherwise returns the input SID unchanged.
        /// </summary>
        public string TryGetUniversalClaimOidOfLocalAccount(string localAccountSid)
        {
            if (UserSidHelper.IsValidAccountSid(localAccountSid, out var isDomainAccountSid) &&
                isDomainAccountSid)
            {
                var (oid, directoryContext) = GetUniversalClaimOidOfLocalAccount(localAccountSid);
                if (!string.IsNullOrEmpty(oid) && !string.IsNullOrEmpty(directoryContext))
                    return oid;
            }

            return localAccountSid;
        }
    }

    /// <summary>
    /// Shape into which the claim ResponseData JSON is deserialized. Identity gives the mapped
    /// user, and Groups gives the associated identities.
    /// </summary>
    internal class UserModel
    {
        public IdentityModel Identity { get; set; }
        public List<IdentityModel> Groups { get; set; }
    }

    /// <summary>
    /// Sid is read for AD and expected in the "SID:..." form; Oid is read for Azure AD.
    /// </summary>
    internal class IdentityModel
    {
        public string Oid { get; set; }
        public string Sid { get; set; }
    }

}
