/*
 * Decides whether a filter rule lets an action go ahead by looking the rule up by id in the agent
 * settings' data repository and ANDing its conditions together. GetFilterRuleState handles the
 * bypass id and the rule's State. It then hands the rule to RuleConditionsMet, which splits the
 * semicolon-separated condition ids and sends each one to GetFilterConditionState. That method
 * repeats the bypass and State checks for the single condition, then calls
 * ProcessSpecifiedConditionId. That method switches on the condition Type and calls one check on
 * the condition controller, negating the result for the inverted types. Debug events are written
 * only while AgentLogs.AgentDebugMode is set.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DirectoryServices.Controller;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Agent.Libraries;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Filters.Controllers
{
    /// <summary>
    /// Holds no mutable fields of its own, so each call reads whatever the repository lists and the
    /// debug switch hold at that moment.
    /// </summary>
    public class VuemFilterController : IVuemFilterController
    {
        /// <summary>
        /// Built in the constructor from the same logger and settings rather than supplied by the
        /// caller, so every type check made in ProcessSpecifiedConditionId goes through this one
        /// instance.
        /// </summary>
        private readonly VuemFilterConditionController _vuemFilterConditionController;
        private readonly ILogger _logger;
        /// <summary>
        /// Source of both the debug switch (AgentLogs.AgentDebugMode) and the rule and condition
        /// lists (DataRepository.FiltersRulesList and FiltersConditionsList) read on every call.
        /// </summary>
        private readonly IAgentSettings _agentSettings;

        public VuemFilterController(ILogger logger, IAgentSettings agentSettings)
        {
            _logger = logger;
            _agentSettings = agentSettings;

            // Must stay after the two assignments above: it passes the fields, and moving it
            // earlier would hand the condition controller unassigned (null) references.
            _vuemFilterConditionController = new VuemFilterConditionController(_logger, _agentSettings);
        }

        /// <summary>
        /// Returns true for the bypass id 1, for a rule whose State is off, or when every condition
        /// listed in the rule is met; otherwise false. Example: an enabled rule with Conditions
        /// "4;9" where condition 4 is false returns false, and condition 9 is never checked.
        /// </summary>
        public bool GetFilterRuleState(long idRule)
        {
            // Every log call in this method sits behind the AgentDebugMode test, so with debug
            // mode off the method only does the lookup and the evaluation.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), "getFilterRuleState->idRule: " + idRule);
            }


            // If it's the Bypass Rule ID -> return true
            if (idRule == 1)
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterRuleState->Bypass required by IdFliterRule:{idRule} //Start the run");
                }
                // Id 1 is answered before the repository is searched, so it passes whether or not
                // FiltersRulesList contains a rule with that id.
                return true;
            }

            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterRuleState->searching FiltersList for filter {idRule}");
            }


            // Get the VUEMFilterRule object from the Globals
            var myFilterRule = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(item => item.IdFilterRule == idRule);

            // The rule used from here on comes from FirstOrDefault, so if two rules share an id,
            // the first one in list order is the one evaluated.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterRuleState->Rule {myFilterRule.Name}/{idRule} is in FiltersList");
                _logger.AddEvent(MiscUtils.GetCodePath(), "getFilterRuleState->Conditions: " + myFilterRule.Conditions);
            }


            // If is not to run
            if (!MiscUtils.IntToBool(myFilterRule.State))
            {
                // A rule whose State MiscUtils.IntToBool turns into false counts as passed rather
                // than blocked. Its conditions are not evaluated at all, so none of their checks
                // run.
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterRuleState->Filter rule {myFilterRule.Name}/{idRule} is disabled, returning true and launching the program");
                }
                // Return that this rule has been successful to run the program
                return true;
            }


            // Aggregate returns the boolean list of evaluation condition by condition
            // For example the return is the boolean for checking every item with the filter is true
            var result = RuleConditionsMet(myFilterRule);

            // By this point result is final; the debug entry only records it next to the rule id.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterRuleState->filter rule {idRule} ConditionsResults: {result}");
            }

            // For an enabled rule, the answer is exactly the AND of its conditions. Conditions
            // that are bypassed, disabled, skipped or of an unknown type count as true within it.
            return result;
        }

        /// <summary>
        /// Splits Conditions on ';' and folds the ids left to right, starting from true. Because
        /// &amp;&amp; short-circuits, once the running value is false the remaining ids are still
        /// walked but GetFilterConditionState is no longer called for them. Example: with "3;8;12"
        /// and condition 8 false, the fold goes true&amp;&amp;c3 = true, then true&amp;&amp;c8 =
        /// false, then false&amp;&amp;… stays false without evaluating 12.
        /// </summary>
        internal bool RuleConditionsMet(VUEMFilterRule myFilterRule)
        {
            // Ids are evaluated in the order they appear in the string. An id listed twice is
            // evaluated twice unless an earlier false has already stopped the calls.
            return myFilterRule.Conditions.Split(';').Aggregate(true, (a, b) => (a && GetFilterConditionState(long.Parse(b))));
        }



        /// <summary>
        /// Evaluates one condition by id and returns whether it is met. Four paths give true
        /// without a real check result: id 1, a condition whose State is off, a Type with no case,
        /// and a check that throws FilterSkippedException. Other exception types are not caught
        /// here and pass up through RuleConditionsMet to GetFilterRuleState's caller.
        /// </summary>
        public bool GetFilterConditionState(long filterConditionId)
        {
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), "getFilterConditionState->idCondition=" + filterConditionId);
            }

            // If it's the Bypass Condition ID -> return true
            if (filterConditionId == 1)
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterConditionState->Bypass required by FilterCondition Id {filterConditionId} -> return true");
                }

                // As with rules, id 1 is answered before FiltersConditionsList is searched, so it
                // needs no entry there.
                return true;
            }

            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterConditionState->searching FiltersConditionsList for Condition Id {filterConditionId}");

            // Get the VUEMFilterCondition object from the Globals
            var myFilterCondition = _agentSettings.DataRepository.FiltersConditionsList.FirstOrDefault(item => item.IdFilterCondition == filterConditionId);

            // The condition's Name, Type, TestValue and TestResult are logged before the State
            // check, so in debug mode disabled conditions also leave their settings in the log.
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterConditionState->myFilterCondition '{myFilterCondition.Name}/{filterConditionId}'");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterConditionState->myFilterCondition Type: '{myFilterCondition.Type}'");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterConditionState->myFilterCondition TestValue: '{myFilterCondition.TestValue}'");
                _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterConditionState->myFilterCondition TestResult: '{myFilterCondition.TestResult}'");
            }

            // A disabled condition returns true so that, inside the AND fold, it neither blocks
            // the rule nor decides it; the outcome rests on the rule's other conditions.
            if (!MiscUtils.IntToBool(myFilterCondition.State))
            {
                
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterConditionState->Filter condition {myFilterCondition.Name}/{filterConditionId} is disabled, skip it");
                // Test to Return True to evaluate next condition or don't return this value because next filter maybe return false
                return true;
            }

            // Only the type dispatch sits inside the try. For the inverted types, an exception
            // leaves before the ! is applied, so a skipped NOT condition also yields true rather
            // than false.
            try
			{
	            // We get a boolean value from checking this condition
	            var valueToReturn = ProcessSpecifiedConditionId(myFilterCondition);
	            // Logged only when the dispatch returns normally; a skipped condition produces no
	            // result entry.
	            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"getFilterConditionState->idCondition {filterConditionId} return :{valueToReturn}");

	            return valueToReturn;
	        }
	        catch ( FilterSkippedException )
			{
	        	// A skipped condition counts as met, the same as a disabled one, so the fold moves
	        	// on to the next id.
	        	return true;
	        }
        }

        /// <summary>
        /// Maps myFilterCondition.Type to one check on _vuemFilterConditionController. Every check
        /// receives TestResult. Types 8, 9, 24, 25, 31, 32, 42, 43, 46, 47, 52, 53, 56 and 57 also
        /// pass TestValue as the first argument. Each inverted type returns ! applied to the same
        /// call its positive partner makes. Every Type from 2 to 61 has a case; anything outside
        /// that range goes to default.
        /// </summary>
        public bool ProcessSpecifiedConditionId(VUEMFilterCondition myFilterCondition)
        {
            switch (myFilterCondition.Type)
            {
                #region Computer

                // Types 2 to 25 return the check's result unchanged; their inverted forms mostly
                // live in 26 to 43.
                case 2: // ConditionComputerName
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getComputerNameFilterCondtionState");
                    return _vuemFilterConditionController.GetComputerNameFilterConditionState(myFilterCondition.TestResult);

                case 3: // ConditionClientName
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getClientNameFilterCondtionState");
                    return _vuemFilterConditionController.GetClientNameFilterConditionState(myFilterCondition.TestResult);

                case 4: // ConditionIpAddress
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getIpAddressFilterCondtionState");
                    return _vuemFilterConditionController.GetIpAddressFilterConditionState(myFilterCondition.TestResult);

                case 5: // ConditionClientIpAddress
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getClientIpAddressFilterCondtionState");
                    return _vuemFilterConditionController.GetClientIpAddressFilterConditionState(myFilterCondition.TestResult);

                case 6: // ConditionAdSite
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getAdSiteFilterCondtionState");
                    return _vuemFilterConditionController.GetAdSiteFilterConditionState(myFilterCondition.TestResult);

                case 7: // ConditionScheduling
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getSchedulingFilterCondtionState");
                    return _vuemFilterConditionController.GetSchedulingFilterConditionState(myFilterCondition.TestResult);


                case 8: // ConditionEnvironmentVariable
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getEnvironmentVariableFilterCondtionState");
                    // TestValue comes first and TestResult second, the same order used by the
                    // other two-argument checks below.
                    return _vuemFilterConditionController.GetEnvironmentVariableFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 9: // ConditionRegistryValue
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getRegistryValueFilterCondtionState");
                    return _vuemFilterConditionController.GetRegistryValueFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 10: // ConditionWmiQueryResult
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getWmiQueryResultFilterCondtionState");
                    // Only TestResult is passed for the WMI type; TestValue is not used by this
                    // case.
                    return _vuemFilterConditionController.GetWmiQueryResultFilterConditionState(myFilterCondition.TestResult);

                case 11: // ConditionUserCountry
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getUserCountryFilterCondtionState");
                    return _vuemFilterConditionController.GetUserCountryFilterConditionState(myFilterCondition.TestResult);

                case 12: // ConditionUserUiLanguage
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getUserUiLanguageFilterCondtionState");
                    return _vuemFilterConditionController.GetUserUiLanguageFilterConditionState(myFilterCondition.TestResult);

                case 13: // ConditionUserSbcResourceType
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getUserSbcResourceTypeFilterCondtionState");
                    // Types 13, 14 and 15 have no inverted counterpart anywhere in this switch.
                    return _vuemFilterConditionController.GetUserSbcResourceTypeFilterConditionState(myFilterCondition.TestResult);

                case 14: // ConditionUserPlatformType
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getUserPlatformTypeFilterCondtionState");
                    return _vuemFilterConditionController.GetUserPlatformTypeFilterConditionState(myFilterCondition.TestResult);

                case 15: // ConditionUserConnectionState
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getUserConnectionStateFilterCondtionState");
                    return _vuemFilterConditionController.GetUserConnectionStateFilterConditionState(myFilterCondition.TestResult);

                case 16: // ConditionXenAppVersion
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getXenappVersionFilterCondtionState");
                    return _vuemFilterConditionController.GetXenAppVersionFilterConditionState(myFilterCondition.TestResult);

                case 17: // ConditionXenAppFarmName
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getXenappFarmNameFilterCondtionState");
                    return _vuemFilterConditionController.GetXenAppFarmNameFilterConditionState(myFilterCondition.TestResult);

                case 18: // ConditionXenAppZoneName
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getXenappZoneNameFilterCondtionState");
                    return _vuemFilterConditionController.GetXenAppZoneNameFilterConditionState(myFilterCondition.TestResult);

                case 19: // ConditionXenDeskoptFarmName
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getXenDeskoptFarmNameFilterCondtionState");
                    return _vuemFilterConditionController.GetXenDesktopFarmNameFilterConditionState(myFilterCondition.TestResult);

                case 20: // ConditionXenDesktopDesktopGroupName
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getXenDesktopDesktopGroupNameFilterCondtionState");
                    return _vuemFilterConditionController.GetXenDesktopDesktopGroupNameFilterConditionState(myFilterCondition.TestResult);

                case 21: // ConditionPvsImageType
#pragma warning disable 612,618
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getPvsImageTypeFilterCondtionState");
                    return _vuemFilterConditionController.GetPvsImageTypeFilterConditionState(myFilterCondition.TestResult);
#pragma warning restore 612,618

                case 22: // ConditionClientOSName
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getClientOsNameFilterCondtionState");
                    // Type 22 is inverted by type 49, not by a case in the 26 to 43 block.
                    return _vuemFilterConditionController.GetClientOsNameFilterConditionState(myFilterCondition.TestResult);

                case 23: // ConditionActiveDirectoryPath
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->GetActiveDirectoryPathFilterConditionState");
                    return _vuemFilterConditionController.GetActiveDirectoryPathFilterConditionState(myFilterCondition.TestResult);

                case 24: // ConditionActiveDirectoryAttribute
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->GetActiveDirectoryAttributeFilterConditionState");
                    return _vuemFilterConditionController.GetActiveDirectoryAttributeFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 25: // ConditionNameValueIsInList
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->GetActiveDirectoryAttributeFilterConditionState");
                    // Types 24 and 25 each take TestValue and TestResult; their inversions are 42
                    // and 43.
                    return _vuemFilterConditionController.GetNameValueIsInListFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                #endregion Computer

                #region NOT_Computer

                case 26: // ConditionComputerNameNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTComputerNameFilterCondtionState");
                    // Types 26 to 43 repeat the checks of 2 to 6, 8 to 12, 16 to 20 and 23 to 25,
                    // in that order, each negated with !; types 7, 13 to 15, 21 and 22 have no
                    // entry in this block.
                    return !_vuemFilterConditionController.GetComputerNameFilterConditionState(myFilterCondition.TestResult);

                case 27: // ConditionClientNameNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTClientNameFilterCondtionState");
                    return !_vuemFilterConditionController.GetClientNameFilterConditionState(myFilterCondition.TestResult);

                case 28: // ConditionIpAddressNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTIpAddressFilterCondtionState");
                    return !_vuemFilterConditionController.GetIpAddressFilterConditionState(myFilterCondition.TestResult);

                case 29: // ConditionClientIpAddressNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTClientIpAddressFilterCondtionState");
                    return !_vuemFilterConditionController.GetClientIpAddressFilterConditionState(myFilterCondition.TestResult);

                case 30: // ConditionAdSiteNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTAdSiteFilterCondtionState");
                    return !_vuemFilterConditionController.GetAdSiteFilterConditionState(myFilterCondition.TestResult);

                case 31: // ConditionEnvironmentVariableNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTEnvironmentVariableFilterCondtionState");
                    // Same two-argument call as type 8, so a change to either argument order must
                    // be made in both cases.
                    return !_vuemFilterConditionController.GetEnvironmentVariableFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 32: // ConditionRegistryValueNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTRegistryValueFilterCondtionState");
                    return !_vuemFilterConditionController.GetRegistryValueFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 33: // ConditionWmiQueryResultNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTWmiQueryResultFilterCondtionState");
                    return !_vuemFilterConditionController.GetWmiQueryResultFilterConditionState(myFilterCondition.TestResult);

                case 34: // ConditionUserCountryNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTUserCountryFilterCondtionState");
                    return !_vuemFilterConditionController.GetUserCountryFilterConditionState(myFilterCondition.TestResult);

                case 35: // ConditionUserUiLanguageNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTUserUiLanguageFilterCondtionState");
                    return !_vuemFilterConditionController.GetUserUiLanguageFilterConditionState(myFilterCondition.TestResult);

                case 36: // ConditionXenAppVersionNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTXenappVersionFilterCondtionState");
                    return !_vuemFilterConditionController.GetXenAppVersionFilterConditionState(myFilterCondition.TestResult);

                case 37: // ConditionXenAppFarmNameNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTXenappFarmNameFilterCondtionState");
                    return !_vuemFilterConditionController.GetXenAppFarmNameFilterConditionState(myFilterCondition.TestResult);

                case 38: // ConditionXenAppZoneNameNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTXenappZoneNameFilterCondtionState");
                    return !_vuemFilterConditionController.GetXenAppZoneNameFilterConditionState(myFilterCondition.TestResult);

                case 39: // ConditionXenDesktopFarmNameNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTXenDeskoptFarmNameFilterCondtionState");
                    return !_vuemFilterConditionController.GetXenDesktopFarmNameFilterConditionState(myFilterCondition.TestResult);

                case 40: // ConditionXenDesktopDesktopGroupNameNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTXenDesktopDesktopGroupNameFilterCondtionState");
                    return !_vuemFilterConditionController.GetXenDesktopDesktopGroupNameFilterConditionState(myFilterCondition.TestResult);

                case 41: // ConditionActiveDirectoryPathNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTActiveDirectoryPathFilterConditionState");
                    return !_vuemFilterConditionController.GetActiveDirectoryPathFilterConditionState(myFilterCondition.TestResult);

                case 42: // ConditionActiveDirectoryAttributeNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTActiveDirectoryAttributeFilterConditionState");
                    // Same call as type 24 with TestValue and TestResult, negated.
                    return !_vuemFilterConditionController.GetActiveDirectoryAttributeFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 43: // ConditionNameValueIsInListNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTNameValueIsInListFilterConditionState");
                    return !_vuemFilterConditionController.GetNameValueIsInListFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                #endregion NOT_Computer

                #region other_result

                case 44: // ConditionClientRemoteOSPlatform
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getClientRemoteOsFilterConditionState");
                    // Types 44 and 45 call the same remote OS check with TestResult; 45 returns
                    // its inverse.
                    return _vuemFilterConditionController.GetClientRemoteOsFilterConditionState(myFilterCondition.TestResult);

                case 45: // ConditionClientRemoteOSPlatformNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTClientRemoteOsFilterConditionState");
                    return !_vuemFilterConditionController.GetClientRemoteOsFilterConditionState(myFilterCondition.TestResult);

                #endregion other_result

                #region DynamicValue

                case 46: // ConditionDynamicValue
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getDynamicValueFilterConditionState");
                    // Type 47 makes the same call as 46 and inverts it, so for identical TestValue
                    // and TestResult the two types give opposite results within one evaluation.
                    return _vuemFilterConditionController.GetDynamicValueFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 47: // ConditionDynamicValueNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTDynamicValueFilterConditionState");
                    return !_vuemFilterConditionController.GetDynamicValueFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                #endregion DynamicValue

                #region End

                case 48: // Transformer Mode
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->Transformer Mode");
                    // Type 48 has no inverted form in this switch.
                    return _vuemFilterConditionController.GetUserTransformerModeFilterConditionState(myFilterCondition.TestResult);

                case 49: // ConditionClientOSNameNOT
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getNOTClientOsNameFilterConditionState");
                    return !_vuemFilterConditionController.GetClientOsNameFilterConditionState(myFilterCondition.TestResult);

                case 50: // Is user member of group
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->Is user member of group");
                    // TestResult is handed to the membership check as-is; type 51 is true exactly
                    // when this call returns false.
                    return _vuemFilterConditionController.IsUserMemberOfSpecifiedGroups(myFilterCondition.TestResult);

                case 51: // Is not user member of group
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->Is not user member of group");
                    return !_vuemFilterConditionController.IsUserMemberOfSpecifiedGroups(myFilterCondition.TestResult);

                case 52: // File version is newer than
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->File version is newer than");
                    // Type 53 negates this call, so whenever 52's check returns false for any
                    // reason, 53 returns true.
                    return _vuemFilterConditionController.GetFileVersionConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 53: // File version is not newer than
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->File version is not newer than");
                    return !_vuemFilterConditionController.GetFileVersionConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 54: // Condition Network Connection
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->Network Connection Type");
                    // Types 54 and 55 have no inverted form here; each passes only TestResult.
                    return _vuemFilterConditionController.GetNetworkConnectionFilterConditionState(myFilterCondition.TestResult);

                case 55: // ConditionUserGetPublishedResourceName
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "ProcessSpecifiedConditionId->getClientPublishedResourceNameFilterConditionState");
                    return _vuemFilterConditionController.GetPublishedResourceNameFilterConditionState(myFilterCondition.TestResult);

                case 56: // ConditionNameIsInList
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getClientPublishedResourceNameFilterConditionState");
                    // Types 56 and 57 pass TestValue and TestResult to the same list check, and 57
                    // inverts it.
                    return _vuemFilterConditionController.GetNameIsInListFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 57: // ConditionNameIsNOTInList
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $"ProcessSpecifiedConditionId->getClientPublishedResourceNameFilterConditionState");
                    return !_vuemFilterConditionController.GetNameIsInListFilterConditionState(myFilterCondition.TestValue, myFilterCondition.TestResult);

                case 58: // FileFolder Exist
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "ProcessSpecifiedConditionId->getClientPublishedResourceNameFilterConditionState");
                    // Type 59 is the inverse, so it passes whenever this existence check returns
                    // false.
                    return _vuemFilterConditionController.GetFileFolderExistsFilterConditionState(myFilterCondition.TestResult);

                case 59: // FileFolder No-Exist
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "ProcessSpecifiedConditionId->getClientPublishedResourceNameFilterConditionState");
                    return !_vuemFilterConditionController.GetFileFolderExistsFilterConditionState(myFilterCondition.TestResult);

                case 60: // DateTime Match
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "ProcessSpecifiedConditionId->getClientPublishedResourceNameFilterConditionState");
                    // Type 61 is the inverse of this call and passes whenever the date and time
                    // check returns false.
                    return _vuemFilterConditionController.GetDateTimeMatchFilterConditionState(myFilterCondition.TestResult);

                case 61: // DateTime No-Match
                    if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), "ProcessSpecifiedConditionId->getClientPublishedResourceNameFilterConditionState");
                    return !_vuemFilterConditionController.GetDateTimeMatchFilterConditionState(myFilterCondition.TestResult);

                // Reached only for a Type below 2 or above 61, since every value in between has a
                // case. Returning true keeps an unknown condition from blocking the rule in the
                // AND fold.
                default:
                    // this not is a condition id for us we return true to evaluate next filters
                    return true;

                    #endregion End
            }
        }
    }
}
