/*
 * Ends a user's remote session on this machine when a logoff event meets the fast logoff settings.
 * InternalRun waits briefly for configuration, then returns early unless fast logoff is on, the
 * session is a remote one with virtual desktop compatibility enabled, and the session's user token
 * can be read. It also returns when the user is in an excluded group, or is a local admin while
 * admins are left out. CheckUserAuthorizations has to run before the admin test because it sets
 * _isLocalAdmin. The token handle is closed in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Sens.Controllers
{
    public class LogoffController:BaseSensWorker
    {
        #region fields

        private readonly SensUserInfos _logoffUserInfo;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly SensOperationsHelper _sensOpHelper;
        private readonly SessionsMonitoringValues _sessionsMonitoringValues;
        /// <summary>
        /// Set as a side effect of CheckUserAuthorizations and read afterwards in InternalRun.
        /// </summary>
        private bool _isLocalAdmin = false;
        #endregion

        #region CTORS

        /// <summary>
        /// Logoff controller.
        /// </summary>
        /// <param name="queuedLogoff">user to disconnect information.</param>
        /// <param name="logger">Logger instance</param>
        /// <param name="agentServiceSettings">agent service settings instance.</param>
        public LogoffController(SensUserInfos queuedLogoff, ILogger logger, IAgentServiceSettings agentServiceSettings)
            : base(logger)
        {
            _logoffUserInfo = queuedLogoff;
            SessionId = queuedLogoff.SessionId;
            UserName = queuedLogoff.UserName;
            _agentServiceSettings = agentServiceSettings;
            _sessionsMonitoringValues = _agentServiceSettings.SessionsMonitoringValues;
            _sensOpHelper = new SensOperationsHelper(Logger, _agentServiceSettings);
        }

        #endregion

        #region PinvokeMethods
     
        #endregion

        #region Internal Run Method

        protected override void InternalRun(CancellationToken token)
        {
            IntPtr remoteUsrToken = IntPtr.Zero;
            try
            {
                if (!_agentServiceSettings.ConfigurationLoadedEvent.IsSet)
                {
                    // Waits up to 10 seconds; if configuration is still not loaded, the checks
                    // below read whatever settings exist.
                    _agentServiceSettings.ConfigurationLoadedEvent.Wait(10000);
                }

                if (!_agentServiceSettings.FastLogoff.FastLogoffEnabled)
                {
                    return;
                }

                // Session 0 or a protocol type of 0 counts as not remote; for example, session 2
                // with protocol 2 passes, session 0 returns.
                var isVmSession = (_logoffUserInfo.SessionId > 0) && (_logoffUserInfo.ProtocolType > 0);
                bool processNextCondition = (isVmSession && _agentServiceSettings.AgentServiceActions.EnableVirtualDesktopCompatibility);

                if (!processNextCondition)
                {
                    return;
                }

                //Check if target user
                remoteUsrToken = default(IntPtr);
                // Unlike the disconnect path, a missing token is logged and returns here rather
                // than being thrown.
                if (!ProcessUtilities.GetRemoteUserToken(_logoffUserInfo.SessionId, ref remoteUsrToken))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Unable to get user token for user.");
                    return;
                }
                bool isUsrExcluded;
                CheckUserAuthorizations(remoteUsrToken, out isUsrExcluded);
                if (isUsrExcluded)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), string.Format("{0} - The current user is part of the excluded rights list. the service will not be applied for user [{1}] with session id [{2}] .", Environment.NewLine, _logoffUserInfo.UserName, _logoffUserInfo.SessionId));
                    return;
                }

                // Local admins are skipped only when agent launch for admins is disabled.
                if (_isLocalAdmin && !_agentServiceSettings.AgentServiceActions.ProcessAgentLaunchForAdmins)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), "The current user is Local Admin and do not receive any user agents assignment. Therefore no service apply for user [" + _logoffUserInfo.UserName + "]");
                    return;
                }


                var srvName = Environment.MachineName;

                // The session id is narrowed to int for the RDS call on this machine's name; the
                // boolean result only decides which message is logged.
                if (RdsHelper.DisconnectRdsSession(srvName, ((int)_logoffUserInfo.SessionId)))
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("{0} - Current user [{1}] with session id [{2}] has been logged off successfully.", Environment.NewLine, _logoffUserInfo.UserName, _logoffUserInfo.SessionId));
                }
                else
                {
                    Logger.AddException(MiscUtils.GetCodePath(), string.Format("{0} - Current user [{1}] with session id [{2}] was NOT logged off successfully.", Environment.NewLine, _logoffUserInfo.UserName, _logoffUserInfo.SessionId));
                }
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            finally
            {
                if (remoteUsrToken != IntPtr.Zero)
                    ProcessUtilities.CloseHandle(remoteUsrToken);
            }
        }
        #endregion

        #region Logoff_methods

        #region CheckUserAuthorization

        /// <summary>
        /// Check if user is qualified for logoff call.
        /// </summary>
        /// <param name="remoteUsrToken">user token handle</param>
        /// <param name="isUsrExcluded">true if user is excluded. False if not.</param>
        protected void CheckUserAuthorizations(IntPtr remoteUsrToken, out bool isUsrExcluded)
        {
            var userIdentity = new WindowsIdentity(remoteUsrToken);
            // Before Vista the admin check uses the identity, from Vista on it uses the raw token.
            _isLocalAdmin = !VersionInfo.IsWindowsVistaOrGreater() ? UserRightsHelper.IsLocalAdmin(userIdentity) : UserRightsHelper.IsLocalAdmin(remoteUsrToken);
            isUsrExcluded = IsUserMemberOfExcludedGroups(userIdentity);
        }

        /// <summary>
        /// Check User group membership
        /// </summary>
        /// <param name="userIdentity">userIdentity object instance of user to check.</param>
        /// <returns>true if the user is member of an excluded group, otherwise false</returns>
        private bool IsUserMemberOfExcludedGroups(WindowsIdentity userIdentity)
        {
            var membershipChecked = _agentServiceSettings.FastLogoff.FastLogoffExcludeGroups;
            if (!membershipChecked)
                {
                    return false;
                }
            // A null group list counts as empty, so no user is excluded.
            var excludedList = _agentServiceSettings.FastLogoff.FastLogoffExcludedGroups ??  new List<string>();
            
            var recursiveCheck = false;

            // Group membership is fetched only when HasValuesIgnoreCase accepts the list;
            // otherwise the check below compares against an empty list and returns false.
            if (membershipChecked && excludedList.HasValuesIgnoreCase())
            {
                recursiveCheck = true;
            }

            List<string> userGroupList = new List<string>();
            if (recursiveCheck)
            {
                //iterate and get membership.
                userGroupList = _sensOpHelper.GetAllUserGroups(userIdentity, false);
            }
            // Matching ignores case, so an excluded entry "Sales" matches a user group "SALES".
            if (membershipChecked && excludedList.Any(excld => userGroupList.Contains(excld, StringComparer.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            return false;
        }
        #endregion CheckUserAuthorization


        #endregion
    }
}
