using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using Dravenor.Utilities.Extensions;
using System.ServiceModel;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Maps local account SIDs to universal claim OIDs and to the identities associated with them.
    /// </summary>
    public interface IAgentLocalMappedAccountHelper
    {
        /// <summary>
        /// Given an SID, returns the oid value
        /// </summary>
        /// <param name="localAccountSid"></param>
        /// <returns></returns>
        (string oid, string ldapath) GetUniversalClaimOidOfLocalAccount(string localAccountSid);

        /// <summary>
        /// Given an SID, returns the oid value or string.empty.
        /// This was brought down to Utilities as a means to ensure consistency in other code.
        /// However, Utilities did not have access to the Cache (IVEUMAgentDataRepository)
        /// That access was brought down with the Plugin.
        /// </summary>
        /// <param name="localAccountSid"></param>
        /// <returns></returns>
        string TryGetUniversalClaimOidOfLocalAccount(string localAccountSid);

        /// <summary>
        /// Given an SID, returns a list of all resolvable associated users.
        /// This list will be relative to the mapped local object.
        /// If the local object is a user, then the list will be filled with user SIDS.
        /// If the local object is a group, then the list will be filled with all user SIDS belonging to the group + the group sid.
        /// </summary>
        /// <param name="localAccountSid"></param>
        /// <returns></returns>
        IList<string> GetAssociatedIdentitiesOfLocalAccount(string localAccountSid, out string mappedUser, AgentBrokerClient agentBrokerClient = null, TimeSpan? brokerTimeout = null);
        /// <summary>
        /// Works like GetAssociatedIdentitiesOfLocalAccount but starts from a claim OID within the
        /// given directory context. The broker client and timeout are optional and default to null.
        /// </summary>
        IList<string> GetAssociatedIdentitiesOfUniversalClaim(string oid, string directoryContext, out string mappedUser, AgentBrokerClient agentBrokerClient = null, TimeSpan? brokerTimeout = null);
    }
}
