/*
 * Works out facts about the remote client of the current session (its OS, IP address and name,
 * plus the published resource name and initial program) by asking a chain of sources and returning
 * the first non-empty answer. Each getter asks the RDS session helper first. It then tries lookup
 * methods that either take no session or take the RDS session id stored in the agent's runtime
 * values. For OS, address and name it finally reads a per-user environment variable. Every path
 * returns either a non-empty string or string.Empty. The class keeps no mutable state, so each
 * call queries its sources again, and a hit is logged only in agent debug mode.
 */
#region Using Directives

using System;
using Dravenor.Utilities.Obrotro;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Utils;

#endregion

namespace Dravenor.Agents.Configuration
{
    #region Definitions

    /// <summary>
    /// Class helping to get the remote client by trying different alternatives.
    /// </summary>
    public class RemoteClientHelper
    {
        #region Private Variables

        /// <summary>
        /// Read for the debug-mode flag on every logged hit, and for RuntimeValues.RdsSessionId,
        /// which the session-id lookups receive; there is no null check on it.
        /// </summary>
        private readonly IAgentSettings _mAgentSettings;
        /// <summary>
        /// Used only inside the debug-mode checks, so no event is written while AgentDebugMode is
        /// false.
        /// </summary>
        private readonly ILogger _mLogger;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public RemoteClientHelper(ILogger logger, IAgentSettings agentSettings)
        {
            _mLogger = logger;
            _mAgentSettings = agentSettings;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the remote OS of the client
        /// </summary>
        public string GetClientRemoteOs()
        {
            // Sources are tried in a fixed order: the session query first, then Obrotro for the
            // current session, then Obrotro for the stored RDS session id, then the user's REMOTEOS
            // variable. The first non-empty value wins.
            var remoteOs = RdsHelper.GetCurrentUserClientOs().ToString();
            // IsNullOrEmpty rather than a null check: an empty answer from a source counts as not
            // found, and the chain moves on.
            if (!string.IsNullOrEmpty(remoteOs))
            {
                // Debug mode is read from settings at each hit rather than held here, so turning
                // it on takes effect on the next call.
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client remote os in WTSQuerySessionInformation: " + remoteOs);
                return remoteOs;
            }

            remoteOs = ObrotroProductsInfos.GetXdUserClientOs().ToString();
            if (!string.IsNullOrEmpty(remoteOs))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client remote os in ObrotroProductsInfos: " + remoteOs);
                return remoteOs;
            }

            remoteOs = ObrotroProductsInfos.GetXdUserClientOs(_mAgentSettings.RuntimeValues.RdsSessionId).ToString();
            if (!string.IsNullOrEmpty(remoteOs))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client remote os in environment with sessionId :" + remoteOs);
                return remoteOs;
            }

            remoteOs = new EnvironmentReader(@"REMOTEOS", EnvironmentVariableTarget.User).GetVariableValue();
            if (!string.IsNullOrEmpty(remoteOs))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client remote os in environment : " + remoteOs);
                return remoteOs;
            }

            // Reached only when all four sources give null or empty; callers get string.Empty,
            // never null.
            return string.Empty;
        }

        /// <summary>
        /// Get the ip address of the client
        /// </summary>
        public string GetClientIpAddress()
        {
            // Same four-step chain as GetClientRemoteOs: session query, parameterless address
            // lookup, lookup with the stored RDS session id, then the per-user CLIENTADDRESS
            // variable through EnvironmentReader. Unlike the OS lookup, results are used as
            // returned, with no ToString call.
            var clientIpAddress = RdsHelper.GetCurrentRdsSessionClntIpAddress();
            if (!string.IsNullOrEmpty(clientIpAddress))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client ip address in WTSQuerySessionInformation: " + clientIpAddress);
                return clientIpAddress;
            }

            clientIpAddress = ObrotroProductsInfos.XdClientAddress();
            if (!string.IsNullOrEmpty(clientIpAddress))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client ip address in ObrotroProductsInfos: " + clientIpAddress);
                return clientIpAddress;
            }

            // RdsSessionId is read from settings at call time rather than stored in the
            // constructor, so a session id set later is still used.
            clientIpAddress = ObrotroProductsInfos.XdClientAddress(_mAgentSettings.RuntimeValues.RdsSessionId);
            if (!string.IsNullOrEmpty(clientIpAddress))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client ip address in environment with sessionId :" + clientIpAddress);
                return clientIpAddress;
            }

            clientIpAddress = new EnvironmentReader(@"CLIENTADDRESS", EnvironmentVariableTarget.User).GetVariableValue();
            if (!string.IsNullOrEmpty(clientIpAddress))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client ip address in environment : " + clientIpAddress);
                return clientIpAddress;
            }

            // Empty string means no source gave an address; nothing is logged in this case,
            // because only hits are logged.
            return string.Empty;
        }

        /// <summary>
        /// Get client name (Obrotro)
        /// </summary>
        public string GetClientName()
        {
            // Example: if the session query returns empty and the parameterless name lookup
            // returns "PC-01", the method logs that hit in debug mode and returns "PC-01" without
            // calling the session-id lookup or reading CLIENTNAME.
            var clientName = RdsHelper.GetCurrentRdsClientName();
            if (!string.IsNullOrEmpty(clientName))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client name in WTSQuerySessionInformation: " + clientName);
                return clientName;
            }

            clientName = ObrotroProductsInfos.XdClientName();
            if (!string.IsNullOrEmpty(clientName))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client name in ObrotroProductsInfos: " + clientName);
                return clientName;
            }

            clientName = ObrotroProductsInfos.XdClientName(_mAgentSettings.RuntimeValues.RdsSessionId);
            if (!string.IsNullOrEmpty(clientName))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client name in environment with sessionId :" + clientName);
                return clientName;
            }

            // Last resort, the per-user CLIENTNAME variable read through EnvironmentReader.
            clientName = new EnvironmentReader(@"CLIENTNAME", EnvironmentVariableTarget.User).GetVariableValue();
            if (!string.IsNullOrEmpty(clientName))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found client name in environment : " + clientName);
                return clientName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Get the name of the published resource
        /// </summary>
        public string GetPublishedResourceName()
        {
            // Only two sources here: the session query, then Obrotro with the stored session id;
            // there is no environment fallback.
            var publishedResourceName = RdsHelper.GetCurrentRdsAppName();
            if (!string.IsNullOrEmpty(publishedResourceName))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found publishedResourceName in WTSQuerySessionInformation: " + publishedResourceName);
                return publishedResourceName;
            }

            publishedResourceName = ObrotroProductsInfos.XdPublishedName(_mAgentSettings.RuntimeValues.RdsSessionId);
            // A miss here returns string.Empty itself rather than the lookup's own value, so a
            // null result is never passed on.
            if (string.IsNullOrEmpty(publishedResourceName)) return string.Empty;
            if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found publishedResourceName in ObrotroProductsInfos : " + publishedResourceName);
            return publishedResourceName;
        }

        /// <summary>
        /// Get the initial program name
        /// </summary>
        public string GetInitialProgram()
        {
            // Same two-source shape as GetPublishedResourceName: session query, then the
            // session-id lookup, with no environment fallback.
            var initialProgram = RdsHelper.GetCurrentRdsInitialProgram();
            if (!string.IsNullOrEmpty(initialProgram))
            {
                if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                    this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found InitialProgram in WTSQuerySessionInformation: " + initialProgram);
                return initialProgram;
            }

            initialProgram = ObrotroProductsInfos.XdInitialProgram(_mAgentSettings.RuntimeValues.RdsSessionId);
            // Empty and null from the second source both become string.Empty.
            if (string.IsNullOrEmpty(initialProgram)) return string.Empty;
            if (this._mAgentSettings.AgentLogs.AgentDebugMode)
                this._mLogger.AddEvent(MiscUtils.GetCodePath(), "Found InitialProgram in ObrotroProductsInfos : " + initialProgram);
            return initialProgram;
        }
        #endregion
    }

    #endregion
}
