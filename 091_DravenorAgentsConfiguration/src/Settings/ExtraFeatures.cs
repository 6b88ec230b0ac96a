/*
 * Reads agent configuration entries and turns them into flags, timeouts, parallelism limits and
 * retry counts. Booleans go through GetBooleanValue. Numbers are parsed with int.Parse, so a
 * non-numeric entry throws FormatException and one outside the int range throws OverflowException,
 * while a null or empty entry selects a default for that property. Parallelism limits are capped
 * at Environment.ProcessorCount * 2. Each per-action property delegates to
 * ActionMaxDegreeOfParallelism or to ActionRetryTimes, so every action in a family shares one
 * clamping rule. Every read fetches and parses the entry again.
 */
using System;
using System.Linq;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class ExtraFeatures : BaseSettings<VUEMAgentConfigurationSetting>
    {
        public ExtraFeatures()
        {

        }

        public bool InitialEnvironmentCleanUp
        {
            get
            {
                return GetBooleanValue(this[@"InitialEnvironmentCleanUp"]);
            }
        }

        public bool InitialDesktopUiCleaning
        {
            get
            {
                return GetBooleanValue(this[@"InitialDesktopUiCleaning"]);
            }
        }


        /// <summary>
        /// The key is "CheckShortcutExistence", without the "App" prefix of the property name.
        /// </summary>
        public bool CheckAppShortcutExistence
        {
            get
            {
                return GetBooleanValue(this[@"CheckShortcutExistence"]);
            }
        }

        public bool AppShortcutExpandEnvironmentVariables
        {
            get
            {
                return GetBooleanValue(this[@"AppShortcutExpandEnvironmentVariables"]);
            }
        }

        /// <summary>
        /// The key drops the "Agent" prefix and reads "EnableCrossDomainsUserGroupsSearch".
        /// </summary>
        public bool AgentEnableCrossDomainsUserGroupsSearch
        {
            get
            {
                return GetBooleanValue(this[@"EnableCrossDomainsUserGroupsSearch"]);
            }
        }

        /// <summary>
        /// Null or empty gives 10000, and any other text must parse as an int. When
        /// VuemValues.IsCloudAgent is true, the result is raised to at least 10000: "5000" gives
        /// 10000 on a cloud agent and 5000 elsewhere, while "20000" gives 20000 on both.
        /// </summary>
        public int AgentDirectoryServiceTimeoutValue
        {
            get
            {
                var agentDirectoryServiceTimeoutValueString = this[@"AgentDirectoryServiceTimeout"];
                if (string.IsNullOrEmpty(agentDirectoryServiceTimeoutValueString))
                {
                    return 10000;
                }
                // Parsed before the cloud check, so bad text throws even on a cloud agent, where
                // the floor would otherwise apply.
                var result = int.Parse(agentDirectoryServiceTimeoutValueString);

                // Minimum Directory timeout is 10 secs on Cloud machines
                if (VuemValues.IsCloudAgent)
                {
                    return Math.Max(result, 10000);
                }
                return result;
            }
        }

        /// <summary>
        /// Same default of 10000 as the directory timeout, but with no cloud floor and no cap: "0"
        /// or a negative number is returned unchanged.
        /// </summary>
        public int AgentBrokerServiceTimeoutValue
        {
            get
            {
                var agentBrokerServiceTimeoutValueString = this[@"AgentBrokerServiceTimeout"];
                if (string.IsNullOrEmpty(agentBrokerServiceTimeoutValueString))
                {
                    return 10000;
                }
                var result = int.Parse(agentBrokerServiceTimeoutValueString);
                return result;
            }
        }

        /// <summary>
        /// Null, empty or "0" gives the default, and larger values are capped at that same default.
        /// With 4 logical processors the default is 8: "" gives 8, "0" gives 8, "12" gives 8 and
        /// "3" gives 3. A negative value passes through unchanged.
        /// </summary>
        public int AgentMaxDegreeOfParallelism
        {
            get
            {
                var agentMaxDegreeOfParallelismString = this[@"AgentMaxDegreeOfParallelism"];
                // Computed on every read from the current processor count, so both the default and
                // the cap follow the machine the agent runs on.
                var defaultValue = Environment.ProcessorCount * 2;
                if (string.IsNullOrEmpty(agentMaxDegreeOfParallelismString))
                {
                    return defaultValue;
                }
                var result = int.Parse(agentMaxDegreeOfParallelismString);
                if (result == 0)
                {
                    return defaultValue;
                }

                if (result > defaultValue)
                {
                    return defaultValue;
                }

                return result;
            }
        }

        /// <summary>
        /// Shared clamp for the per-action parallelism properties. Unlike
        /// AgentMaxDegreeOfParallelism, null or empty input gives 0 rather than the default, and
        /// "0" stays 0. With 8 logical processors the cap is 16: null gives 0, "10" gives 10 and
        /// "40" gives 16.
        /// </summary>
        public int ActionMaxDegreeOfParallelism(string str)
        {
            var defaultValue = Environment.ProcessorCount * 2;
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            var result = int.Parse(str);
            // Only an upper bound is applied; negative input is returned as parsed.
            if (result > defaultValue)
            {
                return defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Delegates to ActionMaxDegreeOfParallelism, as the other per-action parallelism
        /// properties below do; each one differs only in the key it reads.
        /// </summary>
        public int AppsMaxDegreeOfParallelism
        {
            get
            {
                var appsMaxDegreeOfParallelismString = this[@"AppsMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(appsMaxDegreeOfParallelismString);
            }
        }

        public int PrintersMaxDegreeOfParallelism
        {
            get
            {
                var printersMaxDegreeOfParallelismString = this[@"PrintersMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(printersMaxDegreeOfParallelismString);
            }
        }

        public int NetDrivesMaxDegreeOfParallelism
        {
            get
            {
                var netDrivesMaxDegreeOfParallelismString = this[@"NetDrivesMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(netDrivesMaxDegreeOfParallelismString);
            }
        }

        public int VirtualDrivesMaxDegreeOfParallelism
        {
            get
            {
                var virtualDrivesMaxDegreeOfParallelismString = this[@"VirtualDrivesMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(virtualDrivesMaxDegreeOfParallelismString);
            }
        }

        public int RegValuesMaxDegreeOfParallelism
        {
            get
            {
                // This key and the other two literals that follow are written without the @
                // prefix; with no escapes in them, they look up the same text either way.
                var regValuesMaxDegreeOfParallelismString = this["RegValuesMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(regValuesMaxDegreeOfParallelismString);
            }
        }

        public int PortsMaxDegreeOfParallelism
        {
            get
            {
                var portsMaxDegreeOfParallelismString = this["PortsMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(portsMaxDegreeOfParallelismString);
            }
        }

        public int EnvVariablesMaxDegreeOfParallelism
        {
            get
            {
                var envVariablesMaxDegreeOfParallelismString = this["EnvVariablesMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(envVariablesMaxDegreeOfParallelismString);
            }
        }

        public int ExtTasksMaxDegreeOfParallelism
        {
            get
            {
                var extTasksMaxDegreeOfParallelismString = this[@"ExtTasksMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(extTasksMaxDegreeOfParallelismString);
            }
        }

        public int FileAssocsMaxDegreeOfParallelism
        {
            get
            {
                var fileAssocsMaxDegreeOfParallelismString = this[@"FileAssocsMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(fileAssocsMaxDegreeOfParallelismString);
            }
        }

        public int FileSystemOpsMaxDegreeOfParallelism
        {
            get
            {
                var fileSystemOpsMaxDegreeOfParallelismString = this[@"FileSystemOpsMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(fileSystemOpsMaxDegreeOfParallelismString);
            }
        }

        public int IniFileOpsMaxDegreeOfParallelism
        {
            get
            {
                var iniFileOpsMaxDegreeOfParallelismString = this[@"IniFileOpsMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(iniFileOpsMaxDegreeOfParallelismString);
            }
        }

        public int UserDSNsMaxDegreeOfParallelism
        {
            get
            {
                var userDSNsMaxDegreeOfParallelismString = this[@"UserDSNsMaxDegreeOfParallelism"];
                return ActionMaxDegreeOfParallelism(userDSNsMaxDegreeOfParallelismString);
            }
        }

        /// <summary>
        /// Shared clamp for the per-action retry properties: null or empty gives 0, and values
        /// above 3 are capped at 3. For example "5" gives 3, "2" gives 2 and "" gives 0; negatives
        /// are not raised.
        /// </summary>
        public int ActionRetryTimes(string str)
        {
            var defaultValue = 3;
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            var result = int.Parse(str);
            if (result > defaultValue)
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Delegates to ActionRetryTimes, as the other retry properties below do, each with its own
        /// key.
        /// </summary>
        public int AppsRetryTimes
        {
            get
            {
                var appsRetryTimesString = this[@"AppsRetryTimes"];
                return ActionRetryTimes(appsRetryTimesString);
            }
        }

        public int PrintersRetryTimes
        {
            get
            {
                var printersRetryTimesString = this[@"PrintersRetryTimes"];
                return ActionRetryTimes(printersRetryTimesString);
            }
        }

        public int NetDrivesRetryTimes
        {
            get
            {
                var netDrivesRetryTimesString = this[@"NetDrivesRetryTimes"];
                return ActionRetryTimes(netDrivesRetryTimesString);
            }
        }

        public int VirtualDrivesRetryTimes
        {
            get
            {
                var virtualDrivesRetryTimesString = this[@"VirtualDrivesRetryTimes"];
                return ActionRetryTimes(virtualDrivesRetryTimesString);
            }
        }

        public int RegValuesRetryTimes
        {
            get
            {
                var regValuesRetryTimesString = this["RegValuesRetryTimes"];
                return ActionRetryTimes(regValuesRetryTimesString);
            }
        }

        public int PortsRetryTimes
        {
            get
            {
                var portsRetryTimesString = this["PortsRetryTimes"];
                return ActionRetryTimes(portsRetryTimesString);
            }
        }

        public int EnvVariablesRetryTimes
        {
            get
            {
                var envVariablesRetryTimesString = this["EnvVariablesRetryTimes"];
                return ActionRetryTimes(envVariablesRetryTimesString);
            }
        }

        public int ExtTasksRetryTimes
        {
            get
            {
                var extTasksRetryTimesString = this[@"ExtTasksRetryTimes"];
                return ActionRetryTimes(extTasksRetryTimesString);
            }
        }

        public int FileAssocsRetryTimes
        {
            get
            {
                var fileAssocsRetryTimesString = this[@"FileAssocsRetryTimes"];
                return ActionRetryTimes(fileAssocsRetryTimesString);
            }
        }

        public int FileSystemOpsRetryTimes
        {
            get
            {
                var fileSystemOpsRetryTimesString = this[@"FileSystemOpsRetryTimes"];
                return ActionRetryTimes(fileSystemOpsRetryTimesString);
            }
        }

        public int IniFileOpsRetryTimes
        {
            get
            {
                var iniFileOpsRetryTimesString = this[@"IniFileOpsRetryTimes"];
                return ActionRetryTimes(iniFileOpsRetryTimesString);
            }
        }

        public int UserDSNsRetryTimes
        {
            get
            {
                var userDSNsRetryTimesString = this[@"UserDSNsRetryTimes"];
                return ActionRetryTimes(userDSNsRetryTimesString);
            }
        }


        /// <summary>
        /// Reads "AgentNetworkResourceCheckTimeout", even though the local variable name mentions
        /// the broker service.
        /// </summary>
        public int AgentNetworkResourceCheckTimeoutValue
        {
            get
            {
                var agentBrokerServiceTimeoutValueString = this[@"AgentNetworkResourceCheckTimeout"];
                if (string.IsNullOrEmpty(agentBrokerServiceTimeoutValueString))
                {
                    // Default is 500ms.
                    return 500;
                }
                // No floor and no cap, so "0" or a negative number is returned as parsed.
                var result = int.Parse(agentBrokerServiceTimeoutValueString);
                return result;
            }
        }
    }
}
