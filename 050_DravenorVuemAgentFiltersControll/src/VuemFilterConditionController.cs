/*
 * Evaluates the agent's filter conditions, one Get…ConditionState method per kind of condition,
 * each checking one fact about the machine, session, user or environment against the condition
 * text configured for a filter. Most of them expand that text (ExpandEnvironmentVariables, then
 * ReplaceDynamicTokens), split it on ';', drop blank entries and return true as soon as any entry
 * matches. Matching goes through the shared helpers near the end: case-insensitive equality, '*'
 * substring matching and the '?' non-empty test. User-bound checks throw FilterSkippedException
 * under the system account, and most other failures are logged and become false.
 */
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network;
using Dravenor.Utilities;
using Dravenor.Utilities.Obrotro;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DirectoryServices.Controller;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Agent.Libraries.Common;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace Dravenor.Vuem.Agent.Filters.Controllers
{
    /// <summary>
    /// Keeps no state of its own beyond the injected settings and the helpers built in the
    /// constructor, so its methods can be called in any order. The values tested are fetched on
    /// each call rather than cached in this class. Debug output everywhere is gated on
    /// AgentLogs.AgentDebugMode from the shared settings.
    /// </summary>
    public class VuemFilterConditionController
    {
        private readonly ILogger _myLogger;
        /// <summary>
        /// Read on almost every call: AgentLogs.AgentDebugMode decides whether debug entries are
        /// written, and RuntimeValues.IsSystemAccount decides whether user-bound filters are
        /// skipped. The same object also supplies UserGroups, Kiosk, ExtraFeatures and
        /// ConnectivityState.
        /// </summary>
        private readonly IAgentSettings _myAgentSettings;
        /// <summary>
        /// These four helpers are created once by the constructor from the same logger and settings
        /// and are never reassigned, as they are readonly.
        /// </summary>
        private readonly VuemAgentHelper _myAgentHelper;
        private readonly DynamicTokensController _myDynamicTokensController;
        private readonly RemoteClientHelper _myRemoteClientHelper;
        private readonly DirectoryServicesController _myDirectoryServicesController;

        /// <summary>
        /// Builds its own helper instances from the given logger and settings instead of receiving
        /// them. Each controller instance therefore has a separate set of helpers, all sharing one
        /// logger and one settings object.
        /// </summary>
        public VuemFilterConditionController(ILogger logger, IAgentSettings agentSettings)
        {
            _myLogger = logger;
            _myAgentSettings = agentSettings;
            _myAgentHelper = new VuemAgentHelper(_myLogger, _myAgentSettings);
            _myDynamicTokensController = new DynamicTokensController(_myLogger,_myAgentSettings);
            _myRemoteClientHelper = new RemoteClientHelper(_myLogger, _myAgentSettings);
            _myDirectoryServicesController = new DirectoryServicesController(_myLogger, _myAgentSettings);
        }

        #region ComputerName Filter
        /// <summary>
        /// Used to check if the machine name complies with the filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetComputerNameFilterConditionState(string myTestResult)
        {
            // Environment variables are expanded first and dynamic tokens second, so text produced
            // by a token is not expanded again as an environment variable. Example: for
            // 'WS*;;LAB01' the empty middle entry is dropped, and the machine name matches if it
            // contains 'ws' in any case or equals 'lab01' ignoring case.
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.computer_name + Environment.MachineName);
            // A condition that expands to null or empty is logged in debug mode and fails.
            // Otherwise Any stops at the first matching entry, so later entries are neither tested
            // nor logged.
            return !IsConditionResultNullOrEmpty(myTestResult) && myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => IsMachineNameCompliantWithCondition(Environment.MachineName, tstResult));
        }
        #endregion

        #region ClientName Filter
        /// <summary>
        /// Used to check if the client name complies with the filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetClientNameFilterConditionState(string myTestResult)
        {
            // The client name belongs to a user session. Under the system account the method
            // reports neither true nor false and throws FilterSkippedException, leaving the caller
            // to decide how a skipped filter counts.
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.cannot_retrieve_clientName);
                throw new FilterSkippedException();
            }
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));
            // The client name is fetched after the condition text is expanded but before that text
            // is checked for emptiness, so the lookup also runs for an empty condition.
            var clientName = _myRemoteClientHelper.GetClientName();
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.client_name + clientName);
            // Reuses the machine-name matcher, so client names follow the same rules: '*'
            // substring matching or case-insensitive equality per entry.
            return !IsConditionResultNullOrEmpty(myTestResult) && myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => IsMachineNameCompliantWithCondition(clientName, tstResult));
        }
        #endregion

        #region PublishedResourceName Filter
        /// <summary>
        /// Used to check if the published resource name complies with the filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetPublishedResourceNameFilterConditionState(string myTestResult)
        {
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.cannot_retrieve_publishedResourceName);
                throw new FilterSkippedException();
            }
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));
            // Same flow as the client-name filter: skip under the system account, expand, fetch
            // the published resource name from RemoteClientHelper, log it in debug mode, then
            // match each entry.
            var publishedResourceName = _myRemoteClientHelper.GetPublishedResourceName();
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.publishedResource_name + publishedResourceName);
            // Calls TestForWildcardAndCompareStringValues directly, which is the same matcher that
            // IsMachineNameCompliantWithCondition wraps, so the rules are identical to the name
            // filters.
            return !IsConditionResultNullOrEmpty(myTestResult) && myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => TestForWildcardAndCompareStringValues(publishedResourceName, tstResult));
        }

        /// <summary>
        /// Thin wrapper over TestForWildcardAndCompareStringValues, used by the computer-name,
        /// client-name and AD-site filters; changing it changes all three.
        /// </summary>
        public bool IsMachineNameCompliantWithCondition(string machineName, string myTestResult)
        {
            return TestForWildcardAndCompareStringValues(machineName, myTestResult);
        }
        #endregion

        #region IpAddress Filter
        /// <summary>
        /// Used to check if the machine IP addressed complies with the filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetIpAddressFilterConditionState(string myTestResult)
        {
            // Create the array of IP address for the test
            var addrArray = Dns.GetHostAddresses(Environment.MachineName);

            // Dns.GetHostAddresses on the local machine name can return several IPv4 and IPv6
            // addresses, and the filter passes when any entry matches any of them. Unlike the name
            // filters, this condition text is not expanded, and the DNS lookup runs before the
            // empty check.
            return !IsConditionResultNullOrEmpty(myTestResult) && myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => IsIpAddressCompliantWithCondition(addrArray, tstResult));
        }
        #endregion

        #region ClientIpAddress Filter
        /// <summary>
        /// Used to check if the client's IP address(es) complies with the filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetClientIpAddressFilterConditionState(string myTestResult)
        {
            // The client address belongs to the remote session, so under the system account the
            // filter is skipped through FilterSkippedException rather than evaluated.
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.cannot_retreive_clientAddress_forSystemAccount);
                throw new FilterSkippedException();
            }

            // Exit the test if there are no IP addresses to check
            if (IsConditionResultNullOrEmpty(myTestResult))
                return false;

            // Retreive client address value
            var myClientIpAddress = _myRemoteClientHelper.GetClientIpAddress();

            // Exit the test if the client IP address value is invalid
            if (IsConditionResultNullOrEmpty(myClientIpAddress))
                return false;

            // At this point both the condition text and the client address are known to be
            // non-empty; each failed check above has already returned false.
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.clientAddress + myClientIpAddress);
            IPAddress addr;

            // Only a textual address that IPAddress.TryParse accepts is tested. Any other text is
            // logged in debug mode as an exception entry and fails the filter without looking at
            // the entries.
            if (!IPAddress.TryParse(myClientIpAddress, out addr))
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddException(MiscUtils.GetCodePath(), Resources.clientAddress_invalid);
                return false;
            }

            // Wrapping the single client address in an array lets it share
            // IsIpAddressCompliantWithCondition with the local-address filter, which works over
            // several addresses.
            var addrArray = new[] { addr };

            // The condition was checked for emptiness above, so it is split without a further
            // guard. Entries may be single addresses, '*' segment patterns or 'start-end' ranges,
            // mixed freely.
            return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => IsIpAddressCompliantWithCondition(addrArray, tstResult));
        }

        /// <summary>
        /// Check if single IP address complies with condition test result
        /// </summary>
        /// <param name="myIpAddresses"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool IsIpAddressCompliantWithCondition(IPAddress[] myIpAddresses, string myTestResult)
        {
            // A null or empty entry is logged and rejected first. Any entry that contains '-' is
            // then handled as a range, and everything else as a single address or a '*' pattern.
            if (IsConditionResultNullOrEmpty(myTestResult))
                return false;

            if (myTestResult.Contains('-'))
            {
                // Only the text before the first '-' and between the first and second '-' is used.
                // For an entry 'A-B' the start is A and the end is B; any text after a second '-'
                // does not take part.
                var rangeStartAddr = myTestResult.Split('-')[0];
                var rangeEndAddr = myTestResult.Split('-')[1];

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.ipAddressCompliance_test, rangeStartAddr, rangeEndAddr));
                // Both range ends are converted to ComparableIPAddress once per entry and reused
                // for every local address. The original strings are passed on only for log
                // messages.
                var rStartAddr = new ComparableIPAddress(rangeStartAddr);
                var rEndAddr = new ComparableIPAddress(rangeEndAddr);
                if (myIpAddresses.Any(addrItem => IsIpAddressInRange(addrItem, rStartAddr, rEndAddr, rangeStartAddr, rangeEndAddr)))
                    return true;
            }
            else
            {
                // Without '-', each address is tried in turn until one matches the entry, either
                // exactly or through segment wildcards.
                if (myIpAddresses.Any(addrItem => CompareSingleIpAddress(myTestResult, addrItem)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compare single IP address using IPAddress.ToString() == myTestResult
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <param name="addrItem"></param>
        /// <returns></returns>
        public bool CompareSingleIpAddress(string myTestResult, IPAddress addrItem)
        {
            try
            {
                LogDebugDetectedIpAddress(addrItem);
                // A '*' anywhere in the entry switches to the segment comparison in
                // ProcessIpAddressWildcardTest. Otherwise the address text from IPAddress.ToString
                // must equal the entry.
                if (IsConditionResultUsingWildcard(myTestResult))
                {
                    return ProcessIpAddressWildcardTest(myTestResult, addrItem);
                }
                LogDebugNoWildcardDetected();

                // The comparison ignores case, which matters for IPv6 hexadecimal digits: an entry
                // typed in upper case still equals the ToString form whatever case that uses.
                return CompareConditionStringValues(addrItem.ToString(), myTestResult);
            }
            catch (Exception ex)
            {
                // Any exception while matching is logged regardless of debug mode and counts as no
                // match. Because the catch is per address, the caller's Any goes on to the
                // remaining addresses and entries.
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Process IP address test result containing a wildcard
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <param name="addrItem"></param>
        /// <returns></returns>
        public bool ProcessIpAddressWildcardTest(string myTestResult, IPAddress addrItem)
        {
            // Splits the pattern and the address text into segments and compares them position by
            // position. A pattern segment containing '*' accepts any value in that position, and
            // every other segment must equal the address segment exactly, with case-sensitive
            // ordinal comparison.
            LogDebugWildcardDetected();
            string[] strIpArray, strIpArrayItem;

            var isAddrMatching = true;

            // Define the " * " separator(s) to use
            switch (addrItem.AddressFamily)
            {
                // IPv4 and any other address family split on '.', and IPv6 splits on ':'. Example:
                // the pattern '10.*.*.*' against a four-part IPv4 address gives four segments on
                // each side, so only the first segment has to be '10'.
                case System.Net.Sockets.AddressFamily.InterNetwork:

                    strIpArray = myTestResult.Split('.');
                    strIpArrayItem = addrItem.ToString().Split('.');
                    break;

                case System.Net.Sockets.AddressFamily.InterNetworkV6:

                    // IPv6 text from ToString is normally in compressed form. The pattern must
                    // therefore have exactly as many ':'-separated parts as that form, counting
                    // the empty parts that '::' produces.
                    strIpArray = myTestResult.Split(':');
                    strIpArrayItem = addrItem.ToString().Split(':');
                    break;

                default:
                    strIpArray = myTestResult.Split('.');
                    strIpArrayItem = addrItem.ToString().Split('.');
                    break;
            }

            // Exit the test if the machine's array length is greater than the test one
            if (strIpArray.Length != strIpArrayItem.Length)
            {
                // A different segment count fails the test whichever side is longer. Example: the
                // three-part pattern '10.*.*' never matches a four-part IPv4 address.
                LogDebugNoIpAddressMatchFound(addrItem);
                return false;
            }

            // After the early return the two lengths are equal here, so the loop compares every
            // position. isAddrMatching starts true and is only ever cleared, so one differing
            // segment decides the result and later segments cannot restore it.
            if (strIpArray.Length == strIpArrayItem.Length)
            {
                for (var i = 0; i < strIpArrayItem.Length; i++)
                {
                    // The test is for '*' anywhere in the segment. Example: the segment '1*'
                    // accepts any value in that position, not only values starting with 1.
                    if (!strIpArray[i].Contains("*") && strIpArray[i] != strIpArrayItem[i])
                        isAddrMatching = false;
                }
            }

            if (isAddrMatching)
            {
                LogDebugIpAddressMatchFound(addrItem);
                return true;
            }

            LogDebugNoIpAddressMatchFound(addrItem);
            return false;
        }

        /// <summary>
        /// Used to check if an IP address is in a range
        /// </summary>
        /// <param name="addrItem"></param>
        /// <param name="rStartAddr"></param>
        /// <param name="rEndAddr"></param>
        /// <param name="rangeStartAddr"></param>
        /// <param name="rangeEndAddr"></param>
        /// <returns></returns>
        public bool IsIpAddressInRange(IPAddress addrItem, ComparableIPAddress rStartAddr, ComparableIPAddress rEndAddr,
            string rangeStartAddr, string rangeEndAddr)
        {
            // The tested address is rebuilt from its raw bytes as a ComparableIPAddress and
            // checked with IsInRange against the two ends the caller prepared. The range strings
            // are used only in log text.
            try
            {
                LogDebugDetectedIpAddress(addrItem);
                // GetAddressBytes returns 4 bytes for IPv4 and 16 for IPv6, so the comparable form
                // carries the full width of the address family.
                var testedAddr = new ComparableIPAddress(addrItem.GetAddressBytes());

                if (testedAddr.IsInRange(rStartAddr, rEndAddr))
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.ipAddregss_withinRange, testedAddr, rangeStartAddr, rangeEndAddr));
                    return true;
                }

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.ipAddregss_notWithinRange, testedAddr, rangeStartAddr, rangeEndAddr));
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // ArgumentOutOfRangeException from building or comparing the address is logged
                // only as a debug warning and counts as not in range. Any other exception is
                // always logged as an error, and it also yields false.
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddWarning(MiscUtils.GetCodePath(), ex.Message);
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Used to debug no IP address match is found
        /// </summary>
        /// <param name="addrItem"></param>
        public void LogDebugNoIpAddressMatchFound(IPAddress addrItem)
        {
            // The three LogDebug… address helpers write only when AgentDebugMode is on, and they
            // append the address text to a fixed resource message.
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.ipAddress_noMatchFound + addrItem);
        }

        /// <summary>
        /// Used to debug IP address match is found
        /// </summary>
        /// <param name="addrItem"></param>
        public void LogDebugIpAddressMatchFound(IPAddress addrItem)
        {
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.ipAddress_matchFound + addrItem);
        }

        /// <summary>
        /// Used to debug detected IP address
        /// </summary>
        /// <param name="addrItem"></param>
        public void LogDebugDetectedIpAddress(IPAddress addrItem)
        {
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.ipAddress_detected + addrItem);
        }
        #endregion

        #region AdSite Filter
        /// <summary>
        /// Used to check if client device is associated with a site in active Directory complies with the filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetAdSiteFilterConditionState(string myTestResult)
        {
            // The condition text is not expanded here. After the site lookup, entries are compared
            // to the site name with the same '*' and equality rules as the computer name.
            if (IsConditionResultNullOrEmpty(myTestResult))
                return false;

            string currentAdSiteName;
            // GetCurrentAdSiteName reports success through its return value and the name through
            // the out parameter. A successful call that yields an empty name is still treated as
            // no match.
            if (_myDirectoryServicesController.GetCurrentAdSiteName(out currentAdSiteName))
            {
                if (IsConditionResultNullOrEmpty(currentAdSiteName))
                    return false;

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.ad_siteName + currentAdSiteName);
                return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => IsMachineNameCompliantWithCondition(currentAdSiteName, tstResult));
            }

            // A failed site lookup is logged only in debug mode, as an exception entry, and the
            // filter evaluates to false.
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddException(MiscUtils.GetCodePath(), Resources.ad_siteName_failure);

            return false;
        }
        #endregion

        #region Scheduling Filter
        /// <summary>
        /// Used to check if today's day of week is coherent with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetSchedulingFilterConditionState(string myTestResult)
        {
            if (IsConditionResultNullOrEmpty(myTestResult))
                return false;

            // DayOfWeek.ToString returns the enum member name, such as 'Monday', whatever the
            // current culture. Entries must therefore be English day names, although the
            // comparison ignores case.
            var dayofWeek = DateTime.Now.DayOfWeek.ToString();

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.todaysDayOfWeek + dayofWeek);

            // Entries are checked in order, and the first matching day returns true. An entry that
            // TimeHelper.IsACorrectDay rejects is logged in debug mode and skipped rather than
            // failing the whole filter. Example: 'Monday;Funday;Friday' on a Friday logs 'Funday'
            // and then matches 'Friday'.
            foreach (var tstResult in myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace))
            {
                // Continue the test if the arrayItem contains a day of week value
                if (TimeHelper.IsACorrectDay(tstResult))
                {
                    if (CompareConditionStringValues(dayofWeek, tstResult))
                        return true;
                }
                else
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddException(MiscUtils.GetCodePath(), tstResult + Resources.is_notCorrect);
                }
            }
            return false;
        }
        #endregion

        #region EnvironmentVariable Filter
        /// <summary>
        /// Used to check if environment variable's name or value complies with the filter's tested value
        /// </summary>
        /// <param name="myTestValue"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetEnvironmentVariableFilterConditionState(string myTestValue, string myTestResult)
        {
            // Only the expected values are expanded; the variable name in myTestValue is used as
            // given, apart from removing the Resources._Value_ marker. Expansion runs before the
            // empty checks, so a condition that expands to nothing fails.
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(
                _myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));

            if (IsConditionResultNullOrEmpty(myTestValue))
                return false;

            if (IsConditionResultNullOrEmpty(myTestResult))
                return false;

            // Replace removes every occurrence of the marker, leaving the plain variable name for
            // the lookups below.
            if (myTestValue.Contains(Resources._Value_))
                myTestValue = myTestValue.Replace(Resources._Value_, string.Empty);

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.environmentVariable + myTestValue);

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.environmentVariable_isPresent + myTestValue);

            // The user-scope value is tried first, and the machine scope only when that value is
            // null or empty, so a user variable takes precedence over a machine variable of the
            // same name.
            var evValue = _myDynamicTokensController.GetEnvironmentVariable(myTestValue, EnvironmentVariableTarget.User);
            if (string.IsNullOrEmpty(evValue))
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.environmentVariable_fetchForMachineTarget + myTestValue);
                evValue = _myDynamicTokensController.GetEnvironmentVariable(myTestValue, EnvironmentVariableTarget.Machine);
            }

            if (IsConditionResultNullOrEmpty(evValue))
                return false;

            // Each entry passes either as a presence test, where any entry containing '?' succeeds
            // because the variable has a value here, or through '*' substring matching or
            // case-insensitive equality. Example: for the value 'C:\Tools', both '*tools' and '?'
            // match.
            return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => DoesConditionResultMatchNonNullPattern(tstResult, evValue) || TestForWildcardAndCompareStringValues(evValue, tstResult));
        }
        #endregion

        #region RegistryValue Filter
        /// <summary>
        /// Used to check if Windows registry name/value complies with filter's tested value
        /// </summary>
        /// <param name="myTestValue"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetRegistryValueFilterConditionState(string myTestValue, string myTestResult)
        {
            // The whole evaluation sits in one try, so failures from path parsing, hive lookup or
            // registry access are logged and give false. Only FilterSkippedException is let
            // through, by the dedicated catch below.
            try
            {
                if (IsConditionResultNullOrEmpty(myTestValue))
                    return false;

                // Both the registry path and the expected values are expanded before use, unlike
                // the environment-variable filter, which expands only the expected values.
                myTestValue = _myDynamicTokensController.ReplaceDynamicTokens(
                    _myDynamicTokensController.ExpandEnvironmentVariables(myTestValue));
                myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(
                    _myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));

                // The path is split on '\', and its first part names the hive. The agent helper
                // then derives the hive key, the subkey path and the value name from these parts.
                var myRegistryItem = myTestValue.Split('\\');

                switch (myRegistryItem[0].ToUpper())
                {   // Exit the test if the SYSTEM account(s) try to check HKCU hive
                    // Only the current-user hive is refused for the system account, in both its
                    // long and short spellings, matched case-insensitively through ToUpper. Every
                    // other hive continues normally.
                    case "HKEY_CURRENT_USER":
                    case "HKCU":
                        {
                            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
                            {
                                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.cannotCheck_hkcu_system);
                                throw new FilterSkippedException();
                            }

                            break;
                        }
                }

                // A null result from GetRegistryValueRootKey ends the test with false and writes
                // no log entry.
                var hiveKey = _myAgentHelper.GetRegistryValueRootKey(myRegistryItem);

                if (hiveKey == null)
                    return false;

                var regRootValue = _myAgentHelper.GetRegistryValueRootFromString(myRegistryItem);
                var regValueName = _myAgentHelper.GetRegistryValueNameFromString(myRegistryItem);

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.registry_rootValue + regRootValue);

                // Passing false opens the key read-only. OpenSubKey returns null when the subkey
                // does not exist, and that case is handled inside the try so the finally block
                // still runs.
                var key = hiveKey.OpenSubKey(regRootValue, false); // Open registry root key

                try
                {
                    if (key == null)
                    {
                        if (_myAgentSettings.AgentLogs.AgentDebugMode)
                            _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.registry_rootKeyNotPresent, regRootValue));
                        return false;
                    }

                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.registry_valueName + regValueName);

                    // GetValue with a null default returns null for a missing value. A present
                    // value is converted with ToString and tested like an environment variable:
                    // '?' for presence, then '*' substring matching or case-insensitive equality.
                    if (key.GetValue(regValueName, null) != null)
                    {
                        var regValue = key.GetValue(regValueName, null).ToString();
                        return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => DoesConditionResultMatchNonNullPattern(tstResult, regValue) || TestForWildcardAndCompareStringValues(regValue, tstResult));
                    }

                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.registry_valueNameNotPresent, regValueName));
                }
                finally
                {
                    // The opened key is disposed on every exit from the inner try, including the
                    // early returns and the match result.
                    key?.Dispose();
                }
            }
            catch (FilterSkippedException)
            {
                // rethrow to the main controller
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged as an exception entry regardless of debug mode, and
                // the filter evaluates to false.
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region WmiQueryResult Filter
        /// <summary>
        /// Used to check if Wmi query result among filter's tested values
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetWmiQueryResultFilterConditionState(string myTestResult)
        {
            // First replace environment variables if any and dynamic tokens
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(
                _myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));

            // After expansion, the whole condition text is used as one WMI query and is not split
            // on ';'. A text that expands to null or empty fails before any connection is made.
            if (IsConditionResultNullOrEmpty(myTestResult))
                return false;

            try
            {
                // The helper targets the local machine by name. Poll runs before the query, and
                // HasErrors is checked after both Poll and the query, because the helper reports
                // problems through HasErrors and ErrorMessage.
                var myWmi = new WMIHelper { ServerName = Environment.MachineName };

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.wmi_connectTarget, Environment.MachineName));

                myWmi.Poll();
                if (myWmi.HasErrors)
                {
                    LogWmiError(myWmi);
                    return false;
                }

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.wmi_queryCheck, myTestResult, Environment.MachineName));

                // Check if current machine's is supposed to get applired the object
                var myWmiResult = myWmi.ExecWmiQueryandCheckIfResult(myTestResult);
                // The filter passes only when the query ran without errors and
                // ExecWmiQueryandCheckIfResult returned true. An error after the query is logged,
                // and a clean query without a result simply returns false.
                if (!myWmi.HasErrors && myWmiResult)
                    return true;

                if (myWmi.HasErrors)
                    LogWmiError(myWmi);
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Writes two exception entries, the helper's ErrorMessage and a no-result notice, whatever
        /// the debug setting.
        /// </summary>
        public void LogWmiError(WMIHelper myWmi)
        {
            _myLogger.AddException(MiscUtils.GetCodePath(), Resources.wmi_retrieveFailure + myWmi.ErrorMessage);
            _myLogger.AddException(MiscUtils.GetCodePath(), Resources.wmi_noResult);
        }
        #endregion

        #region UserCountry Filter
        /// <summary>
        /// Used to check if user's country complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetUserCountryFilterConditionState(string myTestResult)
        {
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.canNot_retrieveUserCountryCode_inSystem);
                throw new FilterSkippedException();
            }

            // The culture name comes from MiscUtils.GetUserCultureName, and an empty one fails the
            // filter. Entries are not expanded and must equal the culture name ignoring case; '*'
            // has no special meaning here.
            var cultureName = MiscUtils.GetUserCultureName();

            if (IsConditionResultNullOrEmpty(cultureName))
                return false;

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.userCountry + cultureName);

            return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => CompareConditionStringValues(cultureName, tstResult));
        }
        #endregion

        #region UserUILanguage Filter
        /// <summary>
        /// Used to check if user's UI culture name complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetUserUiLanguageFilterConditionState(string myTestResult)
        {
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.uiCountry_cantBeRetrieved_inSystem);
                throw new FilterSkippedException();
            }

            // Same matching as the country filter, but against the UI culture name from
            // GetUserUiCultureName.
            var cultureName = MiscUtils.GetUserUiCultureName();

            if (IsConditionResultNullOrEmpty(cultureName))
                return false;

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.uiCountry + cultureName);

            return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => CompareConditionStringValues(cultureName, tstResult));
        }
        #endregion

        #region UserSbcInitialProgramResourceType Filter
        /// <summary>
        /// Used to check if user's resource type complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetUserSbcResourceTypeFilterConditionState(string myTestResult)
        {
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.const_cantTest_UserSbcCcpType_inSystem);
                throw new FilterSkippedException();
            }

            try
            {
                // The outcome depends only on whether RemoteClientHelper reports an initial
                // program. A non-empty value satisfies the user-session choice, and an empty or
                // null one satisfies the device-session choice.
                var sbcTkInitProgram = _myRemoteClientHelper.GetInitialProgram();
                var isRemote_TkInitProgramVarNullOrEmpty = string.IsNullOrEmpty(sbcTkInitProgram);
                if (!isRemote_TkInitProgramVarNullOrEmpty)
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.sbcCcp + sbcTkInitProgram);
                }
                else
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddException(MiscUtils.GetCodePath(), Resources.sbcTkInitProgramVar_cantBeRetireved);
                }

                // Both checks use ==, so they are exact and case-sensitive comparisons against the
                // resource constants. Any other condition text falls through to false.
                if (myTestResult == Resources.const_subTab_userSession && !isRemote_TkInitProgramVarNullOrEmpty)
                    return true;

                if (myTestResult == Resources.const_subTab_devicesession && isRemote_TkInitProgramVarNullOrEmpty)
                    return true;
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region UserPlatformType Filter
        /// <summary>
        /// Used to check if user's UI in 32 or 64 bit complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetUserPlatformTypeFilterConditionState(string myTestResult)
        {
            try
            {
                // If GetPlatform returns Unknown the filter fails. Otherwise the enum member name
                // is compared with the condition text ignoring case, so a match requires the text
                // to spell that member name.
                var platForm = GetSysInfos.GetPlatform();

                if(platForm != GetSysInfos.Platform.Unknown)
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.userPlatform + platForm);

                    return CompareConditionStringValues(platForm.ToString(), myTestResult);
                }

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddException(MiscUtils.GetCodePath(), Resources.cannot_retrieve_userPlatform);
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region UserConnectionState Filter
        /// <summary>
        /// Used to check if user's connection state complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetUserConnectionStateFilterConditionState(string myTestResult)
        {
            // Only a state equal to ConnectivityState.Connected counts as connected. Every other
            // state maps to the disconnected constant before the case-insensitive comparison.
            var tkConnectivityState = _myAgentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Connected ? Resources.const_connectivityState_connected : Resources.const_connectivityState_disconnected;

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.connectionState + tkConnectivityState);

            return CompareConditionStringValues(tkConnectivityState, myTestResult);
        }
        #endregion

        #region XenAppVersion Filter
        /// <summary>
        /// Used to check if XenApp version complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetXenAppVersionFilterConditionState(string myTestResult)
        {
            // Both the current product version and the condition text are parsed with
            // System.Version. Text that does not parse, including a null condition, makes the
            // constructor throw, and the catch returns false without logging.
            var myXenAppVersion = ObrotroProductsInfos.GetXaVer();

            if (IsConditionResultNullOrEmpty(myXenAppVersion))
                return false;

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.xenApp_tkVersion + myXenAppVersion);

            try
            {
                var currentApparam = new Version(myXenAppVersion);
                var tstApParam = new Version(myTestResult);

                if (currentApparam.Major > 6)
                    return (tstApParam.Revision == -1 || tstApParam.Revision == currentApparam.Revision)
                        && (tstApParam.Build == -1 || tstApParam.Build == currentApparam.Build)
                        && currentApparam.Major == tstApParam.Major
                        && currentApparam.Minor == tstApParam.Minor;

                // For major versions up to 6, only major and minor count. Example: a current
                // 6.5.100 matches '6.5' and also '6.5.999'.
                return currentApparam.Major == tstApParam.Major && currentApparam.Minor == tstApParam.Minor;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region XenAppFarmName Filter
        /// <summary>
        /// Used to check if XenApp farm name complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetXenAppFarmNameFilterConditionState(string myTestResult)
        {
            // Unlike most filters, the farm, zone, desktop and desktop group names are compared to
            // the whole expanded condition text as a single value. There is no ';' split and no
            // '*' support, only case-insensitive equality.
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));
            var myFarmName = ObrotroProductsInfos.CxaFarmName;

            if (IsConditionResultNullOrEmpty(myFarmName))
                return false;

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.xenApp_tkFarmName + myFarmName);

            return CompareConditionStringValues(myFarmName, myTestResult);
        }
        #endregion

        #region XenAppZoneName Filter
        /// <summary>
        /// Used to check if XenApp zone name complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetXenAppZoneNameFilterConditionState(string myTestResult)
        {
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));
            // The zone name is read from ObrotroProductsInfos.CxaZoneName, and an empty value
            // fails the filter before any comparison.
            var myZoneName = ObrotroProductsInfos.CxaZoneName;

            if (IsConditionResultNullOrEmpty(myZoneName))
                return false;

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.xenApp_tkZoneName + myZoneName);

            return CompareConditionStringValues(myZoneName, myTestResult);
        }
        #endregion

        #region XenDesktopName Filter
        /// <summary>
        /// Used to check if XenDesktop name complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetXenDesktopFarmNameFilterConditionState(string myTestResult)
        {
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));
            // GetXdFarmName supplies the name, which is matched against the condition as one
            // case-insensitive value, like the farm-name filter.
            var myXdsName = ObrotroProductsInfos.GetXdFarmName();

            if (IsConditionResultNullOrEmpty(myXdsName))
                return false;

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.xenDesktop_name + myXdsName);

            return CompareConditionStringValues(myXdsName, myTestResult);
        }
        #endregion

        #region XenDesktopDesktopGroupName Filter
        /// <summary>
        /// Used to check if XenDesktop Desktop Group name complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetXenDesktopDesktopGroupNameFilterConditionState(string myTestResult)
        {
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));
            // GetXdDesktopGroupName supplies the group name. An empty name fails, and a non-empty
            // one must equal the whole expanded condition ignoring case.
            var myXdsDgName = ObrotroProductsInfos.GetXdDesktopGroupName();

            if (IsConditionResultNullOrEmpty(myXdsDgName))
                return false;

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.xenDesktop_tkGroupName + myXdsDgName);

            return CompareConditionStringValues(myXdsDgName, myTestResult);
        }
        #endregion

        #region PvsImageType Filter
        /// <summary>
        /// Used to check if machine is running in PVS complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetPvsImageTypeFilterConditionState(string myTestResult)
        {
            try
            {
                // The shared-image flag selects one of two resource constants, and the condition
                // text must equal that constant ignoring case. An exception while reading the flag
                // is logged, and the filter yields false.
                var type = SystemHelper.RunningInaSharedPVSImage ? Resources.const_pvsState_shared : Resources.const_pvsState_private;

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.pvsState + type);

                return CompareConditionStringValues(type, myTestResult);
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region ClientOsName Filter
        /// <summary>
        /// Used to check if client OS name complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetClientOsNameFilterConditionState(string myTestResult)
        {
            try
            {
                var clientOSName = SystemHelper.getOSInfo();

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.clientOsName + clientOSName);

                // The first seven characters of the condition text are dropped before the
                // case-insensitive containment test. Example: 'Windows 10' becomes ' 10', is
                // trimmed to '10', and is then searched for inside the OS description. A condition
                // shorter than seven characters makes Substring throw ArgumentOutOfRangeException,
                // which the catch logs before returning false.
                if (clientOSName.ToLower().Contains(myTestResult.ToLower().Substring(7).Trim()))
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.clientOsName_greaterThanWin8 + clientOSName);

                    return true;
                }

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.clientOsName_notGreaterThanWin8 + clientOSName);
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region ActiveDirectoryPath Filter
        /// <summary>
        /// Used to check if user's Active Directory path complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetActiveDirectoryPathFilterConditionState(string myTestResult)
        {
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.cannotTestUserAdPath_ifInSystemAccount);
                throw new FilterSkippedException();
            }
            try
            {
                // The condition text is not expanded in this filter; entries are compared with the
                // distinguished name exactly as configured.
                if (IsConditionResultNullOrEmpty(myTestResult))
                    return false;

                string userDn;

                // A failed GetCurrentUserDn is logged even outside debug mode. An empty
                // distinguished name after a successful call fails with only the debug null-check
                // entry.
                if (!_myDirectoryServicesController.GetCurrentUserDn(out userDn))
                {
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.unableToGetAdInformation);
                    return false;
                }

                if (IsConditionResultNullOrEmpty(userDn))
                    return false;

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.userDN + userDn);

                // Entries are compared to the full distinguished name, so testing for one part of
                // the path needs '*'. Example: '*OU=Sales*' reduces to 'ou=sales' and matches any
                // DN containing it, in any case.
                return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => TestForWildcardAndCompareStringValues(userDn, tstResult));
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region ActiveDirectoryAttribute Filter
        /// <summary>
        /// Used to check if user's AD attribute complies with filter's tested value
        /// </summary>
        /// <param name="myTestValue"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetActiveDirectoryAttributeFilterConditionState(string myTestValue, string myTestResult)
        {
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.cannotTestUserAdAttribute_ifInSystemAccount);
                throw new FilterSkippedException();
            }

            try
            {
                // Here the empty checks run before expansion, so a condition that only becomes
                // empty after expansion is not rejected by them. It is handled later, when the
                // split yields no usable entries.
                if (IsConditionResultNullOrEmpty(myTestResult))
                    return false;

                if (IsConditionResultNullOrEmpty(myTestValue))
                    return false;

                // Expand environment variables if any
                myTestValue = _myDynamicTokensController.ReplaceDynamicTokens(
                    _myDynamicTokensController.ExpandEnvironmentVariables(myTestValue));
                myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(
                    _myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));

                // The attribute named by the expanded test value is read for the current user,
                // identified by Environment.UserName and Environment.UserDomainName. An empty
                // attribute value fails the filter.
                var adTkAttribute = _myDirectoryServicesController.GetActiveDirectoryUserAttribute(Environment.UserName, Environment.UserDomainName, myTestValue);

                if (IsConditionResultNullOrEmpty(adTkAttribute))
                    return false;

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.adAttribute_nameValue,myTestValue, adTkAttribute));

                // Matching is the same as for registry and environment values: '?' accepts any
                // non-empty attribute, and other entries use '*' substring matching or
                // case-insensitive equality.
                return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => DoesConditionResultMatchNonNullPattern(tstResult, adTkAttribute) || TestForWildcardAndCompareStringValues(adTkAttribute, tstResult));
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return false;
        }
        #endregion

        #region NameValueIsInList Filter
        /// <summary>
        /// Used to check if user's name/value among existing list complies with filter's tested value
        /// </summary>
        /// <param name="myTestValue"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool TestConditionResultForWildcardStringValue(string myTestValue, string myTestResult)
        {
            // Every '*' is removed, and the remainder must occur anywhere in the value, ignoring
            // case through ToLower, so the position of '*' does not matter. Example: 'ab*cd'
            // becomes 'abcd' and matches 'xABCDx' but not 'ab-cd'. A lone '*' becomes empty and
            // matches every value.
            LogDebugWildcardDetected();

            var tstResult = myTestResult.Replace("*", string.Empty);

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.checkingStringValue + tstResult);
            if (myTestValue.ToLower().Contains(tstResult.ToLower()))
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.userValue_foundInTestNameValue, myTestResult, myTestValue));
                return true;
            }

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.userValue_didNot_foundInTestNameValue, myTestResult, myTestValue));

            return false;
        }

        /// <summary>
        /// myTestValue names the XML list file and myTestResult the member details to find; both
        /// are expanded after the empty checks. A missing file, or a document without the name or
        /// value, fails quietly. Any exception during loading or searching is logged, and the
        /// filter yields false.
        /// </summary>
        public bool GetNameValueIsInListFilterConditionState(string myTestValue, string myTestResult)
        {
            try
            {
                if (IsConditionResultNullOrEmpty(myTestResult))
                    return false;

                if (IsConditionResultNullOrEmpty(myTestValue))
                    return false;

                var myFileName = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestValue));
                var myMemberDetails = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));

                if (!_myAgentHelper.TestXmlFileExistence(myFileName))
                    return false;

                var myXmlSource = _myAgentHelper.LoadXmlFile(myFileName);

                if (!_myAgentHelper.DoesXmlDocumentContainsTestedNameOrValue(myXmlSource, myMemberDetails))
                    return false;

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.nameValueList_SuccessCheckedMemberData, myMemberDetails));

                return true;
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region NameIsInList Filter
        /// <summary>
        /// Used to check if user's name value among existing list complies with filter's tested value
        /// </summary>
        /// <param name="myTestValue"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetNameIsInListFilterConditionState(string myTestValue, string myTestResult)
        {
            try
            {
                if (IsConditionResultNullOrEmpty(myTestResult))
                    return false;

                if (IsConditionResultNullOrEmpty(myTestValue))
                    return false;

                var myFileName = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestValue));
                var myMemberDetails = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));

                if (!_myAgentHelper.TestXmlFileExistence(myFileName))
                    return false;

                var myXmlSource = _myAgentHelper.LoadXmlFile(myFileName);

                // Same flow as the name/value list filter, except that the search is delegated to
                // DoesXmlDocumentContainsTestedName instead of the name-or-value search.
                if (!_myAgentHelper.DoesXmlDocumentContainsTestedName(myXmlSource, myMemberDetails))
                    return false;

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.nameValueList_SuccessCheckedMemberData, myMemberDetails));

                return true;
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }


            return false;
        }
        #endregion

        #region ClientRemoteOs Filter
        /// <summary>
        /// This is used to check if client OS complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetClientRemoteOsFilterConditionState(string myTestResult)
        {
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.clientOs_cannot_retrieveForSystemAccount);
                throw new FilterSkippedException();
            }

            try
            {
                // The client OS text from RemoteClientHelper must equal the whole condition
                // ignoring case. No split, expansion or wildcard applies, and an exception is
                // logged and gives false.
                var sessionClientOs = _myRemoteClientHelper.GetClientRemoteOs();

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.clientOs + sessionClientOs);

                return CompareConditionStringValues(sessionClientOs, myTestResult);
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region DynamicValue Filter
        /// <summary>
        /// Used to check if dynamic value complies with filter's tested value
        /// </summary>
        /// <param name="myTestValue"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetDynamicValueFilterConditionState(string myTestValue, string myTestResult)
        {
            // The raw value is logged before expansion. After expansion the value itself is what
            // is tested: '?' passes whenever it is non-empty, and otherwise an entry must equal it
            // ignoring case. '*' has no special meaning in this filter.
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.dynamicValue + myTestValue);

            myTestValue = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestValue));
            myTestResult = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));

            if (IsConditionResultNullOrEmpty(myTestValue))
                return false;

            return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => DoesConditionResultMatchNonNullPattern(tstResult, myTestValue) || CompareConditionStringValues(myTestValue, tstResult));
        }
        #endregion

        #region UserTransformerMode Filter
        /// <summary>
        /// Used to check if transformer mode complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetUserTransformerModeFilterConditionState(string myTestResult)
        {
            // Only text exactly equal to Resources.enabled asks for kiosk mode on. Any other text,
            // including null, is read as asking for it off, and the method returns the negation of
            // Kiosk.Enabled.
            if (myTestResult == Resources.enabled)
                return _myAgentSettings.Kiosk.Enabled;

            return !_myAgentSettings.Kiosk.Enabled;
        }
        #endregion

        #region UserGroup Filter
        /// <summary>
        /// Used to check if user is member of group complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool IsUserMemberOfSpecifiedGroups(string myTestResult)
        {
            if (_myAgentSettings.RuntimeValues.IsSystemAccount)
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.canNotTest_ifSystemAccount);
                throw new FilterSkippedException();
            }

            // The user's group set comes from the settings' UserGroups. Each entry is not compared
            // by name; its value from GetSidFromItemsNamesDictionary is looked up in that set.
            var myRedirector = _myAgentSettings.UserGroups;

            var testResultList = myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).ToList();

            // The entries are passed to SafeAddToItemsNtAccountsDictionary before
            // GetSidFromItemsNamesDictionary is called for them, both here and in
            // GetFirstMatchingGroup, which adds nothing itself.
            _myAgentSettings.RuntimeValues.SafeAddToItemsNtAccountsDictionary(testResultList);

            // The first entry whose looked-up value is in UserGroups makes the user a member.
            // Entries are not trimmed, so spacing around ';' is part of the name passed to the
            // lookup.
            if (testResultList.Any(tstResult => myRedirector.Contains(_myAgentSettings.RuntimeValues.GetSidFromItemsNamesDictionary(tstResult))))
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.userMemberOfSpecifiedNt,GetFirstMatchingGroup(myTestResult), myTestResult));
                return true;
            }

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.user_notMemberOfSpecifiedNt, myTestResult));

            return false;
        }

        /// <summary>
        /// Returns the first non-blank entry whose looked-up value is in UserGroups, or null when
        /// none is. It does not register entries itself, so it depends on the earlier call in
        /// IsUserMemberOfSpecifiedGroups.
        /// </summary>
        public string GetFirstMatchingGroup(string myTestResult)
        {
            var myRedirector = _myAgentSettings.UserGroups;
            return myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).FirstOrDefault(tstResult => myRedirector.Contains(_myAgentSettings.RuntimeValues.GetSidFromItemsNamesDictionary(tstResult)));
        }
        #endregion

        /// <summary>
        /// True only for text with at least one non-white-space character. It is the Where filter
        /// after every ';' split, so 'a; ;b' yields 'a' and 'b'. Entries are not trimmed, so in 'a;
        /// b' the second entry keeps its leading space.
        /// </summary>
        public bool IsConditionResultNotNullOrWhiteSpace(string tstResult)
        {
            return !string.IsNullOrEmpty(tstResult) && !string.IsNullOrWhiteSpace(tstResult);
        }

        /// <summary>
        /// True for null or empty but not for white space, and a debug exception entry is written
        /// each time. Callers use it for condition text and for looked-up values alike, so the same
        /// log message appears for either.
        /// </summary>
        public bool IsConditionResultNullOrEmpty(string myTestResult)
        {
            if (string.IsNullOrEmpty(myTestResult))
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddException(MiscUtils.GetCodePath(), Resources.testResult_didNot_laodProperly);
                return true;
            }
            return false;
        }

        public void LogDebugNoWildcardDetected()
        {
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.noWildcardDetected);
        }
        public void LogDebugWildcardDetected()
        {
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.userValue_containsWildCard);
        }

        /// <summary>
        /// Used to check if condition result contains *
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool IsConditionResultUsingWildcard(string myTestResult)
        {   
            // Looks for '*' anywhere in the text. Callers pass entries that are already filtered
            // as non-blank, or condition text that was checked earlier.
            return myTestResult.Contains('*');
        }

        /// <summary>
        /// Check if value contains ? plus some value other than null or string empty
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <param name="myTestValue"></param>
        /// <returns></returns>
        public bool DoesConditionResultMatchNonNullPattern(string myTestResult, string myTestValue)
        {
            // A '?' anywhere in the pattern turns the entry into a presence test, which succeeds
            // whenever the tested value is non-empty regardless of the other characters. Callers
            // OR this with the normal comparison, so a '?' entry that fails here is still compared
            // as text.
            if (myTestResult.Contains('?') && !string.IsNullOrEmpty(myTestValue))
            { 
                LogDebugNonNullCheck();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compare values with Wildcard support
        /// </summary>
        /// <param name="myTestValue"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool TestForWildcardAndCompareStringValues(string myTestValue, string myTestResult)
         {
            // The single dispatch point for '*' handling: entries with '*' go to the substring
            // test, and all others to case-insensitive equality. The argument order is value first
            // and condition entry second, the reverse of DoesConditionResultMatchNonNullPattern.
            if (IsConditionResultUsingWildcard(myTestResult))
            {
                LogDebugWildcardDetected();
                return TestConditionResultForWildcardStringValue(myTestValue, myTestResult);
            }
            LogDebugNoWildcardDetected();
            return CompareConditionStringValues(myTestValue, myTestResult);
        }

        /// <summary>
        /// Compare myTestValue with myTestResult
        /// </summary>
        /// <param name="myTestValue"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool CompareConditionStringValues(string myTestValue, string myTestResult)
        {
            // Uses OrdinalIgnoreCase, so the result does not depend on the current culture.
            // myTestValue must not be null, while a null myTestResult simply compares unequal and
            // is logged as not found.
            if (myTestValue.Equals(myTestResult, StringComparison.OrdinalIgnoreCase))
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.userValue_foundInTestValue, myTestValue, myTestResult));
                return true;
            }

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.userValue_didNot_foundInTestValue, myTestValue, myTestResult));

            return false;
        }
        public void LogDebugNonNullCheck()
        {
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.nonNullCheck);
        }

        #region FileVersion Filter
        /// <summary>
        /// Check if user's file version complies with filter's tested value
        /// </summary>
        /// <param name="myTestValue"></param>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetFileVersionConditionState(string myTestValue, string myTestResult)
        {
            // Only the condition text is checked for emptiness before expansion. The file path in
            // myTestValue is expanded and then probed with FileExistsAsync, using the configured
            // network timeout.
            if (IsConditionResultNullOrEmpty(myTestResult))
                return false;

            var myFile = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestValue));
            var myResult = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));

            // Covering network paths for exe and dll with vpn..
            if (!IOHelper.FileExistsAsync(myFile, _myAgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
            {
                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddException(MiscUtils.GetCodePath(), Resources.wrongPathOrFileName_doesntExist);

                return false;
            }

            //File Exists, do some version checks against query results..
            var resolvedFileVersion = FileVersionInfo.GetVersionInfo(IOHelper.FindExePath(myFile, 5000));

            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddEvent(MiscUtils.GetCodePath(), Resources.retrievedFileVersion + resolvedFileVersion.FileVersion);

            // FileVersionInfo.FileVersion is null when the file has no version resource, and that
            // case fails the test. Example: a version '10.0.1' matches the entries '10.0*'
            // (substring '10.0') and '10.0.1', but not '10.0'.
            if (IsConditionResultNullOrEmpty(resolvedFileVersion.FileVersion))
                return false;

            return myResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => TestForWildcardAndCompareStringValues(resolvedFileVersion.FileVersion, tstResult));
        }
        #endregion

        #region NetworkConnection Filter
        /// <summary>
        /// Check if user is connected to the network complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetNetworkConnectionFilterConditionState(string myTestResult)
        {
            try
            {
                // NetworkStatus.IsAvailable is read once. The condition must be exactly
                // Resources.available or Resources.notAvailable, because the comparison is
                // case-sensitive ==, and any other text returns false.
                var myCurrentState = NetworkStatus.IsAvailable;

                if (myCurrentState)
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), String.Format(Resources.isConnected,Resources.available));
                }
                else
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), String.Format(Resources.isConnected, Resources.notAvailable));
                }

                if (myTestResult == Resources.available && myCurrentState)
                    return true;

                if (myTestResult == Resources.notAvailable && !myCurrentState)
                    return true;
            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region FileFolderExist Filter
        /// <summary>
        /// Check if file/folder complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetFileFolderExistsFilterConditionState(string myTestResult)
        {
            try
            {
                // The whole condition, after expansion, is treated as one path. It is tried as a
                // file first and then as a directory, and each probe is limited by the configured
                // network timeout.
                var filePathOrDir = _myDynamicTokensController.ReplaceDynamicTokens(_myDynamicTokensController.ExpandEnvironmentVariables(myTestResult));

                if (IOHelper.FileExistsAsync(filePathOrDir, _myAgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.filePath_exists, filePathOrDir));

                    return true;
                }

                if (IOHelper.DirectoryExistsAsync(filePathOrDir, _myAgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.directoryPath_exists, filePathOrDir));

                    return true;
                }

                
                // The not-found message is written even when debug mode is off, and the filter
                // then returns false.
                _myLogger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.fileOrFolderPath_notFound, filePathOrDir));

            }
            catch (Exception ex)
            {
                _myLogger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            return false;
        }
        #endregion

        #region DateTimeMatch Filter
        /// <summary>
        /// Check if date-time complies with filter's tested value
        /// </summary>
        /// <param name="myTestResult"></param>
        /// <returns></returns>
        public bool GetDateTimeMatchFilterConditionState(string myTestResult)
        {
            // The current time is taken once per call, in local time, so every entry is judged
            // against the same instant.
            var now = DateTime.UtcNow.ToLocalTime();

            return !IsConditionResultNullOrEmpty(myTestResult) && myTestResult.Split(';').Where(IsConditionResultNotNullOrWhiteSpace).Any(tstResult => IsDateTimeCompliantWithCondition(now, tstResult));
        }

        public bool IsDateTimeCompliantWithCondition(DateTime dateTime, string myTestResult)
        {
            if (IsConditionResultNullOrEmpty(myTestResult))
                return false;

            // An entry containing '-' is a range made of the parts before the first and second
            // '-'. The dates inside a range must use a separator other than '-', because a dash
            // within a date would be taken as the range boundary.
            if (myTestResult.Contains('-')) // is a time span
            {
                var rangeStartDateItem = myTestResult.Split('-')[0];

                var rangeEndDateItem = myTestResult.Split('-')[1];

                DateTime rangeStartTime;

                // Parsing uses DateTime.TryParse with the current culture. A start or end that
                // does not parse is logged in debug mode and fails only this entry; the remaining
                // entries are still tried.
                if (!DateTime.TryParse(rangeStartDateItem, out rangeStartTime))
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.startDateTimeFromFilterRule_isNot_proper, rangeStartDateItem));

                    return false;
                }

                DateTime rangeEndTime;

                if (!DateTime.TryParse(rangeEndDateItem, out rangeEndTime))
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddException(MiscUtils.GetCodePath(), string.Format(Resources.endDateTimeFromFilterRule_isNot_proper, rangeEndDateItem));
                    return false;
                }

                // If either end has a time of day other than midnight, the range is compared as
                // full date-times with IsInRange. If both ends are exactly midnight, IsDateInRange
                // compares by date, so a range written with dates only covers whole days.
                if (rangeStartTime.Hour != 0 || rangeStartTime.Minute != 0 || rangeStartTime.Second != 0 || rangeEndTime.Hour != 0 || rangeEndTime.Minute != 0 ||
                    rangeEndTime.Second != 0)
                {
                    if (_myAgentSettings.AgentLogs.AgentDebugMode)
                        _myLogger.AddEvent(MiscUtils.GetCodePath(), $"Range start DateTime from filter rule : {rangeStartDateItem}, Range End DateTime from filter rule {rangeEndDateItem})");
                    return dateTime.IsInRange(rangeStartTime, rangeEndTime, true);
                }

                if (_myAgentSettings.AgentLogs.AgentDebugMode)
                    _myLogger.AddEvent(MiscUtils.GetCodePath(), $"Range start date from filter rule : {rangeStartDateItem}, Range End date from filter rule {rangeEndDateItem}");
                return dateTime.IsDateInRange(rangeStartTime, rangeEndTime, true);
            }

            // Case for a single Date value (no time)
            DateTime startTime;
            // A single value is compared by calendar date only, so any time written in it is
            // ignored: an entry with a date and a time matches the whole of that day.
            if (DateTime.TryParse(myTestResult, out startTime))
                return startTime.Date == dateTime.Date;

            // Invalid Start time in filter rule
            if (_myAgentSettings.AgentLogs.AgentDebugMode)
                _myLogger.AddException(MiscUtils.GetCodePath(), $"Start DateTime from filter rule : {myTestResult} is invalid");

            return false;
        }
        #endregion
    }
}
