namespace Dravenor.Common.Data.Agent
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using Dravenor.Common.Data.Contracts;
    using Dravenor.Common.Data.Tasks;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Extensions.Threading;
    using Dravenor.Vuem.Common.Libraries;
    using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
    using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
    using Dravenor.Vuem.Common.Libraries.GroupPolicy;
    using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
    using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
    using Dravenor.Vuem.Common.Libraries.Report;
    using Obrotro.Wem.Common.Data.Shared;
    using Newtonsoft.Json;

    /// <summary>
    /// Real-time service used by the agents.
    /// </summary>
    public class AgentBrokerClient : BaseBrokerClient<IAgentContract>, IAgentBrokerHostDataProvider
    {
        public AgentBrokerClient(ILogger logger)
            : base(logger, GetHostName(), AgentBrokerServiceConstants.AgentBrokerServiceEncodingKey, null)
        {
            // The override is read once, here, so assigning ServiceKeyAuthOverride later does not
            // change clients that already exist. Non-cloud agents never call it. If it was set to
            // null, constructing a cloud agent client throws NullReferenceException.
            ServiceKeyAuth = VuemValues.IsCloudAgent ? ServiceKeyAuthOverride() : ServiceKeyAuthMode.RequestedByClient;
        }

        /// <summary>
        /// This is static, so one assignment applies to every AgentBrokerClient created afterwards
        /// in the process. The default gives the same mode that non-cloud agents get.
        /// </summary>
        private static Func<ServiceKeyAuthMode> serviceKeyAuthOverride = () => ServiceKeyAuthMode.RequestedByClient;

        /// <summary>
        /// This is a factory rather than a plain value, so it is only evaluated when a cloud agent
        /// client is constructed.
        /// </summary>
        public static Func<ServiceKeyAuthMode> ServiceKeyAuthOverride
        {
            get { return serviceKeyAuthOverride; }
            set { serviceKeyAuthOverride = value; }
        }

        /// <summary>
        /// This is static because its result is passed to the base constructor, before the instance
        /// exists. Cloud agents and on-premises agents address different host names.
        /// </summary>
        private static string GetHostName()
        {
            // This must agree with the IsCloudAgent check in the constructor. Otherwise the host
            // name and the service key mode would describe different deployments.
            return VuemValues.IsCloudAgent ? WemCloudContractValues.CloudBrokeredAgentHostName : DravenorValues.ServiceName;
        }

        /// <summary>
        /// Gets the VUEM assigned action group. 
        /// </summary>
        public IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(string assignedUserId)
        {
            // Every user-assigned getter captures assignedUserId in the lambda, and the shared
            // helper makes the call.
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedActionGroupsList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned Action Group properties. 
        /// </summary>
        public IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedActionGroupsPropertiesList(assignedUserId));
        }

        /// <summary>
        /// Gets the Applications list
        /// </summary>
        public IList<VUEMApplication> GetVuemAppsList()
        {
            // Each list getter builds a lambda so that GetItems controls when the channel is
            // obtained and called.
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemAppsList());
        }

        /// <summary>
        /// Gets the Environment variables list
        /// </summary>
        public IList<VUEMEnvVariable> GetVuemEnvVariablesList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemEnvVariablesList());
        }

        /// <summary>
        /// Gets the external task list
        /// </summary>
        public IList<VUEMExtTask> GetVuemExtTasksList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemExtTasksList());
        }

        /// <summary>
        /// Gets the file association list
        /// </summary>
        public IList<VUEMFileAssoc> GetVuemFileAssocsList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemFileAssocsList());
        }

        /// <summary>
        /// Gets the file system operations list
        /// </summary>
        public IList<VUEMFileSystemOp> GetVuemFileSystemOpsList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemFileSystemOpsList());
        }

        /// <summary>
        /// Gets the ini files operations list
        /// </summary>
        public IList<VUEMIniFileOp> GetVuemIniFilesOpsList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemIniFilesOpsList());
        }

        /// <summary>
        /// Gets the network drives list
        /// </summary>
        public IList<VUEMNetDrive> GetVuemNetDrivesList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemNetDrivesList());
        }

        /// <summary>
        /// Gets the ports list
        /// </summary>
        public IList<VUEMPort> GetVuemPortsList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemPortsList());
        }

        /// <summary>
        /// Gets the printers list
        /// </summary>
        public IList<VUEMPrinter> GetVuemPrintersList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemPrintersList());
        }

        /// <summary>
        /// Gets the registry value list
        /// </summary>
        public IList<VUEMRegValue> GetVuemRegValuesList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemRegValuesList());
        }

        /// <summary>
        /// Gets the user dsn list
        /// </summary>
        public IList<VUEMUserDSN> GetVuemUserDsNsList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserDsNsList());
        }

        /// <summary>
        /// Gets the virtual drives list
        /// </summary>
        public IList<VUEMVirtualDrive> GetVuemVirtualDrivesList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemVirtualDrivesList());
        }

        /// <summary>
        /// Gets the VUEM Configuration Settings for the Agent. 
        /// </summary>
        public IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings()
        {
            // The agent configuration settings and the general configuration settings below come
            // from different contract operations.
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemAgentConfigurationSettings());
        }

        /// <summary>
        /// Gets the VUEM Configuration Settings. 
        /// </summary>
        public IList<VUEMConfigurationSetting> GetVuemConfigurationSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemConfigurationSettings());
        }

        /// <summary>
        /// Gets the VUEM Environment Settings. 
        /// </summary>
        public IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemEnvironmentalSettings());
        }

        /// <summary>
        /// Gets the VUEM Monitoring Settings. 
        /// </summary>
        public IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemSystemMonitoringSettings());
        }

        /// <summary>
        /// Gets the VUEM filter conditions. 
        /// </summary>
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemFiltersConditionsList());
        }

        /// <summary>
        /// This calls a separate contract operation from GetVuemFiltersConditionsList, although
        /// both return the same element type.
        /// </summary>
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsEx()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemFiltersConditionsEx());
        }

        /// <summary>
        /// Gets the VUEM filter rules. 
        /// </summary>
        public IList<VUEMFilterRule> GetVuemFiltersRulesList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemFiltersRulesList());
        }

        /// <summary>
        /// This calls a separate contract operation from GetVuemFiltersRulesList, although both
        /// return the same element type.
        /// </summary>
        public IList<VUEMFilterRule> GetVuemFiltersRulesEx()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemFiltersRulesEx());
        }

        /// <summary>
        /// Gets the VUEM items.
        /// </summary>
        public IList<VUEMItem> GetVuemItemsList()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemItemsList());
        }

        /// <summary>
        /// Gets the VUEM items
        /// </summary>
        public IList<VUEMItem> GetVuemItemsEx()
        {
            // This is a distinct operation from GetVuemItemsList, even though both return VUEMItem
            // lists.
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemItemsEx());
        }

        /// <summary>
        /// Gets the VUEM kiosk settings.
        /// </summary>
        public IList<VUEMKioskSettings> GetVuemKioskSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemKioskSettings());
        }

        /// <summary>
        /// Gets the VUEM storefront items. 
        /// </summary>
        public IList<VUEMStorefrontItem> GetVuemStorefrontSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemStorefrontSettings());
        }

        /// <summary>
        /// Gets the site settings
        /// </summary>
        public VUEMSite GetVuemSite()
        {
            // This uses GetItem because the site is a single object rather than a list.
            return GetItem(() => BrokerServiceClient.GetChannel().GetVuemSite());
        }

        /// <summary>
        /// Set the public key from the agent machine.
        /// </summary>
        /// <param name="agentPublicKey"></param>
        /// <returns></returns>
        public bool SetAgentPublicKey(string agentPublicKey)
        {
            // This goes through the class-item helper instead of the struct or value helper that
            // the other RecordOrUpdate methods use.
            return RecordOrUpdateClass(agentPublicKey, e => BrokerServiceClient.GetChannel().SetAgentPublicKey(e));
        }

        /// <summary>
        /// Gets the encrypted data for the given process group and the corresponding scope
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public IList<EncryptedDataItem> GetEncryptedData(AgentDataScope scope)
        {
            // The scope is captured by the lambda and is read when the helper invokes it.
            // The broker answers as it does to the cache sync client: Item1 is the random key
            // encrypted for this agent, Item2 the items encrypted with that key. The values are
            // kept encrypted with the agent key, as the local cache holds them.
            var encryptedData = GetClassItem(() => BrokerServiceClient.GetChannel().GetEncryptedData(scope));
            if (encryptedData == null)
                return new List<EncryptedDataItem>();
            using (var helper = new RSAEncryptionHelper())
            {
                var randomKey = Convert.FromBase64String(helper.GetDecryptedString(encryptedData.Item1));
                var items = JsonConvert.DeserializeObject<List<EncryptedDataItem>>(ProtectedDataHelper.GetDecryptedString(encryptedData.Item2, "EncryptedData", randomKey));
                items.ForEach(item => item.Value = helper.GetEncryptedString(item.Value));
                return items;
            }
        }

        /// <summary>
        /// Gets the VUEM system utilities settings.
        /// </summary>
        public IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemSystemUtilitiesSettings());
        }

        /// <summary>
        /// Gets the VUEM Universal User Profile settings. 
        /// </summary>
        public IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUpmConfigurationSettings());
        }

        /// <summary>
        /// Gets the VUEM Obrotro Optimizer configuration settings. 
        /// </summary>
        public IList<VUEMObrotroOptimizerConfiguration> GetVuemObrotroOptimizerConfigurationSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemObrotroOptimizerConfigurationSettings());
        }

        /// <summary>
        /// Gets the VUEM Obrotro Optimizer template info. 
        /// </summary>
        public IList<VUEMObrotroOptimizerTemplateHash> GetVuemObrotroOptimizerTemplateHash()
        {
            // This returns the hash entries only. The hash and the content for a single template
            // are fetched by id through the methods below.
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemObrotroOptimizerTemplateHash());
        }

        /// <summary>
        /// Get Obrotro Optimizer Template Hash value by id
        /// </summary>
        public string GetVuemObrotroOptimizerTemplateHashById(long idContent)
        {
            // This method calls the channel directly instead of going through a shared helper. Any
            // exception from the call or from the state check reaches the caller, and the read
            // lock is released when the using block ends.
            using (BrokerServiceClientLock.GetReadLock())
            {
                // The state check runs while the read lock is held, so the client it checks is the
                // same one whose channel is used on the next line.
                CheckBrokerServiceClientState();

                return BrokerServiceClient.GetChannel().GetVuemObrotroOptimizerTemplateHashById(idContent);
            }
        }

        /// <summary>
        /// Get the content of the Obrotro Optimizer Template by its id
        /// </summary>
        /// <param name="idContent">Unique identifier of the template</param>
        /// <returns></returns>
        public string GetVuemObrotroOptimizerTemplateContentById(long idContent)
        {
            // This uses the same direct-call pattern as the hash lookup. The raw string result is
            // returned unchanged to the caller.
            using (BrokerServiceClientLock.GetReadLock())
            {
                CheckBrokerServiceClientState();

                return BrokerServiceClient.GetChannel().GetVuemObrotroOptimizerTemplateContentById(idContent);
            }
        }

        /// <summary>
        /// Gets the VUEM Persona settings. 
        /// </summary>
        public IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemPersonaConfigurationSettings());
        }

        /// <summary>
        /// Gets the VUEM USV settings. 
        /// </summary>
        public IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings()
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUsvConfigurationSettings());
        }

        /// <summary>
        /// Gets the VUEM assigned apps. 
        /// </summary>
        public IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedAppsList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned environmental variables. 
        /// </summary>
        public IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedEnvVariablesList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned external tasks. 
        /// </summary>
        public IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedExtTasksList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned file associations. 
        /// </summary>
        public IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedFileAssocsList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned operations on file system. 
        /// </summary>
        public IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedFileSystemOpsList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned ini files operations. 
        /// </summary>
        public IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedIniFilesOpsList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned network drives. 
        /// </summary>
        public IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedNetDrivesList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned ports. 
        /// </summary>
        public IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedPortsList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned printers. 
        /// </summary>
        public IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedPrintersList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM user assigned registry values. 
        /// </summary>
        public IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedRegValuesList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM user assigned user DSN's. 
        /// </summary>
        public IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedUserDsnsList(assignedUserId));
        }

        /// <summary>
        /// Gets the VUEM assigned virtual drives. 
        /// </summary>
        public IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string assignedUserId)
        {
            return GetItems(() => BrokerServiceClient.GetChannel().GetVuemUserAssignedVirtualDrivesList(assignedUserId));
        }

        /// <summary>
        /// Creates/updates an agent inventory item, returns true is successfull else false.
        /// </summary>
        public bool RecordOrUpdateAgentInformation(AgentInformation agentInformation)
        {
            // This has a single argument. The statistic and user methods below also pass the agent
            // hardware id.
            return RecordOrUpdate(agentInformation, e => BrokerServiceClient.GetChannel().RecordOrUpdateAgentInformation(e));
        }

        /// <summary>
        /// Record or update an agent's statistic on the service side. Return true if succeed.
        /// </summary>
        /// <param name="agentStatistic"></param>
        /// <param name="agentHardwareId"></param>
        public bool RecordOrUpdateAgentStatistic(AgentStatistic agentStatistic, string agentHardwareId)
        {
            // The lambda parameters map to the helper's two arguments in order: first the
            // statistic, then the hardware id.
            return RecordOrUpdate(agentStatistic, agentHardwareId, (e, a) => BrokerServiceClient.GetChannel().RecordOrUpdateAgentStatistic(e, a));
        }

        /// <summary>
        /// Creates/updates an user inventory item, returns true is successfull else false.
        /// </summary>
        public bool RecordOrUpdateUserInformation(UserInformation userInformation, string agentHardwareId)
        {
            return RecordOrUpdate(userInformation, agentHardwareId, (e, a) => BrokerServiceClient.GetChannel().RecordOrUpdateUserInformation(e, a));
        }

        /// <summary>
        /// Determines whether the specified user name is a registered user.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>Returns true if the specified user is registered user, else false.</returns>
        public bool IsUserRegistered(string userName)
        {
            // The user name is passed through the helper, not captured, so the helper receives it
            // as its argument.
            return IsItem(userName, e => BrokerServiceClient.GetChannel().IsUserRegistered(e));
        }

        /// <summary>
        /// Record or update an user's statistic on the service side. Return true if succeed.
        /// </summary>
        /// <param name="userStatistic"></param>
        /// <param name="agentHardwareId"></param>
        public bool RecordOrUpdateUserStatistic(UserStatistic userStatistic, string agentHardwareId)
        {
            return RecordOrUpdate(userStatistic, agentHardwareId, (e, a) => BrokerServiceClient.GetChannel().RecordOrUpdateUserStatistic(e, a));
        }

        /// <summary>
        /// Record the agent running logs
        /// </summary>
        /// <param name="agentLogs"></param>
        /// <returns></returns>
        public bool RecordOrUpdateAgentLogs(List<VUEMAgentLogItem> agentLogs)
        {
            // The list is sent as a single call, with no splitting into batches on this side. A
            // large list therefore means a single large message.
            using (BrokerServiceClientLock.GetReadLock())
            {
                CheckBrokerServiceClientState();

                return BrokerServiceClient.GetChannel().RecordOrUpdateAgentLogs(agentLogs);
            }
        }

        /// <summary>
        /// Gets the object of applied task for the given host.
        /// </summary>
        /// <param name="agentHardwareId">The endpoint's host name</param>
        /// <returns>the applied task</returns>
        public AppliedTask GetAppliedTask(string agentHardwareId)
        {
            // agentHardwareId is captured by the lambda, and GetItem decides how a missing task is
            // returned.
            return GetItem(() => BrokerServiceClient.GetChannel().GetAppliedTask(agentHardwareId));
        }

        /// <summary>
        /// Gets all pending applied tasks that are pending.
        /// </summary>
        /// <param name="agentHardwareId"></param>
        /// <returns></returns>
        public IList<AppliedTask> GetPendingAppliedTasks(string agentHardwareId)
        {
            // This uses GetClassItems, while the single-task getters nearby use GetItem.
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetPendingAppliedTasks(agentHardwareId));
        }

        /// <summary>
        /// Gets the object of applied task for the given host with updated configiration.
        /// </summary>
        /// <param name="agentHardwareId">The endpoint's host name</param>
        /// <returns>the updated task</returns>
        public AppliedTask GetUpdatedTask(string agentHardwareId)
        {
            // This mirrors GetAppliedTask but calls a separate contract operation for tasks with
            // updated configuration.
            return GetItem(() => BrokerServiceClient.GetChannel().GetUpdatedTask(agentHardwareId));
        }

        /// <summary>
        /// Set current task status.
        /// </summary>
        /// <param name="agentHardwareId"></param>
        /// <param name="appliedTask"></param>
        /// <param name="applyStatus"></param>
        /// <param name="taskResult"></param>
        /// <returns></returns>
        public bool SetTaskStatus(string agentHardwareId, AppliedTask appliedTask, ApplyStatus applyStatus, TaskResult taskResult)
        {
            // The appliedTask object is passed to the channel as given, together with the status
            // and result for the same hardware id.
            using (BrokerServiceClientLock.GetReadLock())
            {
                CheckBrokerServiceClientState();

                return BrokerServiceClient.GetChannel().SetTaskStatus(agentHardwareId, appliedTask, applyStatus, taskResult);
            }
        }

        /// <summary>
        /// Register a set of processes with the current logged on user id.
        /// </summary>
        /// <returns></returns>
        public bool RegisterUserProcesses(IList<LocalProcessEntry> entries)
        {
            // Unlike the monitoring registrations below, no agent hardware id is sent with these
            // entries.
            return RegisterItems(entries, e => BrokerServiceClient.GetChannel().RegisterUserProcesses(e));
        }

        /// <summary>
        /// Register a set of system monitoring entries for the given agent.
        /// </summary>
        /// <returns></returns>
        public bool RegisterSystemMonitoringData(string agentHardwareId, IList<LocalSystemMonitoringEntry> entries)
        {
            // The argument order differs from the helper lambda's names: e receives the hardware
            // id and a receives the entries, matching the contract's parameter order.
            return RegisterItems(agentHardwareId, entries, (e, a) => BrokerServiceClient.GetChannel().RegisterSystemMonitoringData(e, a));
        }

        /// <summary>
        /// Register a set of activity monitoring entries for the given agent.
        /// </summary>
        /// <returns></returns>
        public bool RegisterActivityMonitoringData(string agentHardwareId, IList<LocalProcessMonitoringEntry> entries)
        {
            // This has the same argument order as RegisterSystemMonitoringData.
            return RegisterItems(agentHardwareId, entries, (e, a) => BrokerServiceClient.GetChannel().RegisterActivityMonitoringData(e, a));
        }

        /// <summary>
        /// Register a set of user experience monitoring entries for the given agent.
        /// </summary>
        /// <returns></returns>
        public bool RegisterUserExperienceMonitoringData(string agentHardwareId, IList<LocalUxMonitoringEntry> entries)
        {
            // This has the same argument order as RegisterSystemMonitoringData.
            return RegisterItems(agentHardwareId, entries, (e, a) => BrokerServiceClient.GetChannel().RegisterUserExperienceMonitoringData(e, a));
        }

        /// <summary>
        /// Register a set of resource optimization entries for the given agent.
        /// </summary>
        /// <returns></returns>
        public bool RegisterResourceOptimizationData(string agentHardwareId, IList<LocalProcessOptimizationEntry> entries)
        {
            // This has the same argument order as RegisterSystemMonitoringData.
            return RegisterItems(agentHardwareId, entries, (e, a) => BrokerServiceClient.GetChannel().RegisterResourceOptimizationData(e, a));
        }

        /// <summary>
        /// Gets the app locker rules for the given user name.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public IList<WemAppLockerRule> GetAppLockerRules(string userName)
        {
            // The user name is captured and sent as given. This code does no normalisation.
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetAppLockerRules(userName));
        }

        /// <summary>
        /// Gets the app locker settings.
        /// </summary>
        /// <returns></returns>
        public IList<WemAppLockerSetting> GetAppLockerSettings()
        {
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetAppLockerSettings());
        }

        /// <summary>
        /// When agent first registers or restarts, this method is used to report the agent's call back relay information.
        /// </summary>
        /// <param name="relay">The agent listening end information</param>
        /// <param name="agentHardwareId">Agent hardware id</param>
        /// <returns>Returns whether recording succeeded</returns>
        public bool RecordOrUpdateAgentCallback(CallbackRelayPoint relay, string agentHardwareId)
        {
            // This is reported when the agent registers or restarts. Exceptions are not caught
            // here, so the caller sees a failed registration as an exception rather than as false.
            using (BrokerServiceClientLock.GetReadLock())
            {
                CheckBrokerServiceClientState();

                return BrokerServiceClient.GetChannel().RecordOrUpdateAgentCallback(relay, agentHardwareId);
            }
        }

        /// <summary>
        /// Gets group policy global setting.
        /// </summary>
        public IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings()
        {
            // This uses GetItems, while the related per-user group policy objects use
            // GetClassItems.
            return GetItems(() => BrokerServiceClient.GetChannel().GetGroupPolicyGlobalSettings());
        }

        /// <summary>
        /// Gets group policy objects for a specific user sid.
        /// </summary>
        public IList<AssignedGroupPolicyObject> GetGroupPolicyObjects(string userSid)
        {
            // The rules are fetched per user SID, while the global settings are fetched without a
            // user.
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetGroupPolicyObjects(userSid));
        }

        /// <summary>
        /// Reports group policy result.
        /// </summary>
        public bool ReportGroupPolicyResult(string agentHardwareId, GroupPolicyReport report)
        {
            // This uses the same locked direct-call pattern as the other report methods. Its
            // failures propagate to the caller.
            using (BrokerServiceClientLock.GetReadLock())
            {
                CheckBrokerServiceClientState();

                return BrokerServiceClient.GetChannel().ReportGroupPolicyResult(agentHardwareId, report);
            }
        }

        /// <summary>
        /// Get the global and internal parameters in the database.
        /// </summary>
        /// <returns>The parameters</returns>
        public IList<GlobalParameter> GetGlobalParameters()
        {
            // Both global and internal parameters come back in this one list.
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetGlobalParameters());
        }

        /// <summary>
        /// Gets the agent upgrade information.
        /// </summary>
        /// <param name="initialVersion"></param>
        /// <param name="isManual">Whether manual or usage tracking related.</param>
        /// <returns></returns>
        public AgentUpgradeInformation GetAgentUpgradeInformation(string initialVersion, bool isManual)
        {
            // isManual is forwarded as given. This client does not look at initialVersion at all.
            using (BrokerServiceClientLock.GetReadLock())
            {
                CheckBrokerServiceClientState();

                return BrokerServiceClient.GetChannel().GetAgentUpgradeInformation(initialVersion, isManual);
            }
        }

        /// <summary>
        /// Gets the elevation settings.
        /// </summary>
        public IList<WemPrivilegeMgmtSetting> GetElevationSettings()
        {
            // The public name says elevation, but the contract operation called is
            // GetPrivilegeMgmtSettings.
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetPrivilegeMgmtSettings());
        }

        /// <summary>
        /// Gets the elevation rules.
        /// </summary>
        public IList<WemPrivilegeMgmtRule> GetElevationRules()
        {
            // The public name says elevation, but the contract operation called is
            // GetPrivilegeMgmtRules.
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetPrivilegeMgmtRules());
        }

        /// <summary>
        /// Gets the Process Hierarchy Control settings.
        /// </summary>
        public IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings()
        {
            // The settings and the rules for process hierarchy control are fetched by separate
            // calls, so they can come from different moments.
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetProcessHierarchyControlSettings());
        }

        /// <summary>
        /// Gets the Process Hierarchy Control rules.
        /// </summary>
        public IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules()
        {
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetProcessHierarchyControlRules());
        }

        /// <summary>
        /// Record or update an agent's report on the service side. Return true if succeed.
        /// </summary>
        /// <param name="reports"></param>
        /// <param name="agentHardwareId"></param>
        public IList<bool> RecordOrUpdateAgentReports(IList<AgentReportData> reports, string agentHardwareId)
        {
            // The result is a list of flags rather than a single bool. It is returned exactly as
            // the channel produces it.
            using (BrokerServiceClientLock.GetReadLock())
            {
                CheckBrokerServiceClientState();

                return BrokerServiceClient.GetChannel().RecordOrUpdateAgentReports(reports, agentHardwareId);
            }
        }

        /// <summary>
        /// Gets the event trigger definitions.
        /// </summary>
        public IList<EventTrigger> GetEventTriggers()
        {
            // The trigger definitions and their associations are fetched separately. A caller that
            // joins them should allow for ids that do not match.
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetEventTriggers());
        }

        /// <summary>
        /// Gets the event trigger associations.
        /// </summary>
        public IList<EventTriggerAssociation> GetEventTriggerAssociations()
        {
            return GetClassItems(() => BrokerServiceClient.GetChannel().GetEventTriggerAssociations());
        }

        /// <summary>
        /// Gets the executable task definition specified by an ID
        /// </summary>
        public ExecutableTask GetExecutableTaskDefinitionById(long id)
        {
            // The id is captured, and GetItem decides what an unknown id yields.
            return GetItem(() => BrokerServiceClient.GetChannel().GetExecutableTaskDefinitionById(id));
        }

        /// <summary>
        /// Gets the executable task settings together with the executable task definitions
        /// </summary>
        public Tuple<IList<ExecutableTaskSetting>, IList<ExecutableTask>> GetExecutableTaskSettings()
        {
            // The settings and the task definitions arrive together in one tuple from one call, so
            // both lists come from the same response.
            return GetItem(() => BrokerServiceClient.GetChannel().GetExecutableTaskSettings());
        }

        /// <summary>
        /// Gets a universal claim item
        /// </summary>
        public UniversalClaimItem GetUniversalClaimItem(string oid, string directoryContext)
        {
            // Both oid and directoryContext are passed to the contract unchanged.
            return GetClassItem(() => BrokerServiceClient.GetChannel().GetUniversalClaimItem(oid, directoryContext));
        }
    }
}
