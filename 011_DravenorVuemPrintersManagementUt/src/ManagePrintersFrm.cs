/*
 * Specializes the printer-management form by running the agent start-up sequence through a helper
 * built with the form's logger and settings. It creates the init log file, checks admin rights,
 * opens the data connection, reads startup and agent configuration, stops when offline without
 * offline mode, then runs init operations with the printer manager log file.
 */
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.SelfServices;
using System;
using System.Windows.Forms;
using Dravenor.Common.Data;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.PrintersManagementUtility
{
    public class ManagePrintersFrm : BaseManagePrintersFrm
    {
        private readonly AgentUtilitiesHelper _agentUtilitiesHelper;

        public ManagePrintersFrm()
        {
            _agentUtilitiesHelper = new AgentUtilitiesHelper(this.Logger, this.AgentSettings);
        }

        protected override void InitVuemInformations()
        {
            try
            {
                // Init Agents Utils Helper
                _agentUtilitiesHelper.CreateInitLogFile(AgentSettings.AgentValues.PrinterManagerInitLogFile);
                _agentUtilitiesHelper.CheckIfUserAdmin();
                // A failed open or a failed configuration read ends initialization without logging
                // here, and the finally block still runs.
                if (!_agentUtilitiesHelper.OpenDataConnection())
                    return;
                _agentUtilitiesHelper.ReadAgentStartupConfiguration();
                if (!_agentUtilitiesHelper.ReadAgentConfiguration())
                    return;
                // An offline state is accepted only when offline mode is enabled. Otherwise the
                // init operations are skipped.
                if (AgentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Offline && !AgentSettings.OfflineMode.OfflineModeEnabled)
                {
                    this.Logger.AddException(MiscUtils.GetCodePath(), "Offline Mode not allowed while Offline State Detected -> Exiting");
                    return;
                }
                _agentUtilitiesHelper.ProcessAgentInitOperations(AgentSettings.AgentValues.PrinterManagerLogFile);
            }
            catch (Exception ex)
            {
                this.Logger.AddException(MiscUtils.GetCodePath(),ex.Message);
            }
            finally
            {
                // Runs after every early return and every logged exception, so it is reached even
                // when the connection was never opened.
                _agentUtilitiesHelper.CloseDataConnection();
            }
        }
    }
}
