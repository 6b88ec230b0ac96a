/*
 * Wraps two helpers, AgentControllersHelper and VuemAgentConfigurationHelper, so that callers can
 * drive agent startup through one object. All three share the same logger and settings instance,
 * so values written by one step are what later steps read. Startup runs in this order: set up the
 * log, log the connection state and environment values, then read configuration and filter data.
 * After that, a working set is filled and sorted. The sorted set reaches the shared settings only
 * through SortWorkingSetAccordingToConfiguredPriorities, so CreateWorkingSet must run before it.
 */
using System;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using System.Collections.Concurrent;
using Dravenor.Vuem.Common.Libraries;


namespace Dravenor.Vuem.Agent.Controllers
{
    public class AgentUtilitiesHelper
    {
        /// <summary>
        /// Shared map of items to strings that CreateWorkingSet fills and the sort step reorders.
        /// It is created once per helper and later published as-is to the settings.
        /// </summary>
        private readonly ConcurrentDictionary<VUEMItem, string> _workingSet;
        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;
        private readonly AgentControllersHelper _controllersHelper;
        private readonly VuemAgentConfigurationHelper _agentConfigurationHelper;

        public AgentUtilitiesHelper(ILogger logger, IAgentSettings agentSettings)
        {
            _workingSet = new ConcurrentDictionary<VUEMItem, string>();
            _logger = logger;
            _agentSettings = agentSettings;
            // Both helpers get the same logger and settings, so changes one helper makes to the
            // settings are visible to the other and to this class.
            _controllersHelper = new AgentControllersHelper(_logger, _agentSettings);
            _agentConfigurationHelper = new VuemAgentConfigurationHelper(_logger,_agentSettings);
        }

        public bool OpenDataConnection()
        {
            return _controllersHelper.OpenDataConnection();
        }

        public void CloseDataConnection()
        {
            _controllersHelper.CloseDataConnection();
        }

        public void CheckIfUserAdmin()
        {
            _controllersHelper.CheckIfUserAdmin();
        }

        public void CreateInitLogFile(string strlogFile)
        {
            // The log path must be stored in the settings before InitLog, which is expected to
            // read it from there.
            _agentSettings.AgentLogs.VuemAgentLogFile = strlogFile;
            _logger.InitLog();
        }

        public void ReadAgentStartupConfiguration()
        {
            //Read Agent Configuration 
            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading Agent Settings");
            _agentConfigurationHelper.ReadAgentStartupConfiguration(false);
        }

        /// <summary>
        /// Runs log setup, the connectivity report, the startup-value report and special-folder
        /// retrieval, in that order.
        /// </summary>
        public void ProcessAgentInitOperations(string strlogFile)
        {
            InitAgentLog(strlogFile);

            // Disconnected is checked first, so when the database connection failed, offline mode
            // is not reported even if it is enabled.
            if (_agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Disconnected)
                _logger.AddEvent(MiscUtils.GetCodePath(), "Connection to DB didn't succeed");
            else if (_agentSettings.OfflineMode.OfflineModeEnabled)
                _logger.AddEvent(MiscUtils.GetCodePath(), "Running in OfflineMode");
            ProcessAgentStartupValues();
            RetrieveSpecialFolders();
        }

        public void ProcessAgentStartupValues()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), @"EnableLogging : " + _agentSettings.AgentLogs.EnableAgentLogging);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"GetLogFile : " + _agentSettings.AgentLogs.AgentLogFile);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"EnableDebugLogging : " + _agentSettings.AgentLogs.AgentDebugMode);
         
            // Writes an empty event as a visual separator between the logging values and the
            // broker and runtime values.
            _logger.AddEvent(MiscUtils.GetCodePath(), @"");

            _logger.AddEvent(MiscUtils.GetCodePath(), @"OfflineBrokerServiceName : " + _agentSettings.BrokerSvcName );
            _logger.AddEvent(MiscUtils.GetCodePath(), @"OfflineBrokerServicePort : " + _agentSettings.BrokerSvcPort);
            _agentSettings.RuntimeValues.UserName = string.Format(@"{0}\{1}", Environment.UserDomainName, Environment.UserName);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"Running As : " + _agentSettings.RuntimeValues.UserName);
             // OSVersion is called once for the major part and once for the minor part. The log
             // line then reads them back from the settings, for example "OS Version : 10.0".
             _agentSettings.RuntimeValues.WindowsMajorVersion = VersionInfo.OSVersion().Major;
            _agentSettings.RuntimeValues.WindowsMinorVersion = VersionInfo.OSVersion().Minor;
            _logger.AddEvent(MiscUtils.GetCodePath(), string.Format(@"OS Version : {0}.{1}",_agentSettings.RuntimeValues.WindowsMajorVersion, _agentSettings.RuntimeValues.WindowsMinorVersion));
        }

        public void InitAgentLog(string strlogFile)
        {
            // This event is written before InitLog switches to the new file, so it goes to
            // whatever log was set up before.
            _logger.AddEvent(MiscUtils.GetCodePath(), "Creating LogFile Destination");
            _agentSettings.AgentLogs.VuemAgentLogFile = strlogFile;
            _logger.InitLog();
        }

        public void RetrieveSpecialFolders()
        {
            _controllersHelper.RetrieveSpecialFolders();
        }

        public bool ReadAgentConfiguration()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading Agent Settings");
            // Returns false and logs an exception when the configuration helper reports failure,
            // so the caller can stop startup.
            if (!_agentConfigurationHelper.ReadAgentConfiguration(false))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Can't retrieve agent settings");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs four reads in sequence and stops at the first one that fails, so later groups are
        /// not read. The event logged before each read shows which step was reached, because the
        /// failure messages are all the same.
        /// </summary>
        public bool ReadAgentAdvancedSettings()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading Agent Settings");
            if (!_agentConfigurationHelper.ReadAgentUsvConfigurationSettings(false))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Failed reading agent settings");
                return false;
            }

            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading Environmental Settings");
            if (!_agentConfigurationHelper.ReadAgentEnvironmentalSettings(false))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Failed reading agent settings");
                return false;
            }

            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading SystemUtilities Settings");
            if (!_agentConfigurationHelper.ReadAgentSystemUtilitiesSettings(false))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Failed reading agent settings");
                return false;
            }

            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading Agent Settings");
            if (!_agentConfigurationHelper.ReadAgentSystemMonitoringSettings(false))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Failed reading agent settings");
                return false;
            }
            return true;
        }

        public bool CheckDomainType()
        {
            return _controllersHelper.CheckDomainType();
        }

        public bool RetrieveConfiguredUsers()
        {
            return _agentConfigurationHelper.RetrieveConfiguredUsers();
        }

        public void CreateWorkingSet()
        {
            // Fills _workingSet from the user groups held in the settings. The result is not
            // visible through the settings until the sort step runs.
            _controllersHelper.CreateWorkingSet(_workingSet, _agentSettings.UserGroups);
        }

        public void SortWorkingSetAccordingToConfiguredPriorities()
        {
            _controllersHelper.SortWorkingSetAccordingToConfiguredPriorities(_workingSet);
            // Publishes the same dictionary instance to the settings, so later changes to
            // _workingSet also show there.
            _agentSettings.WorkingSet = _workingSet;
        }

        /// <summary>
        /// Rules are read first. Conditions are read only if rules succeed, and the method returns
        /// false at the first failure.
        /// </summary>
        public bool RetrieveFilterRulesandConditions()
        {
            if (!RetrieveFilterRules())
                return false;
            if (!RetrieveFilterConditions())
                return false;
            return true;
        }

        public bool RetrieveFilterConditions()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading VUEM Filters Conditions");
            return _agentConfigurationHelper.RetrieveVuemFiltersConditions();
        }

        public bool RetrieveFilterRules()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Reading VUEM Filters Rules");
            return _agentConfigurationHelper.RetrieveVuemFiltersRules();
        }
    }

}
