using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;
using Obrotro.Wem.Agent.UniversalClaims.Controller;
using Xunit;

namespace Tests.DravenorAgentsConfiguration
{
    public class AgentReportScheduleTests
    {
        // The schedules the host's callers pass: executable-task results (Normal) and usage
        // reports (UploadSoon) are queued for upload; the profile-container status (Schedule)
        // waits in the local database for the scheduled upload.
        [Fact]
        public void ReportsAreQueuedOrKeptLocallyAsTheirCallersSchedule()
        {
            var settings = new AgentServiceSettings(null);
            settings.RuntimeValues.RegistrationState = AgentRegistrationState.RegisteredWithSite;
            AgentLocalMappedAccountHelper.Initialize(new CvadLocalMappedAccountHelper(null, settings));
            var helper = new VuemAgentServiceConfigurationHelper(null, settings);

            helper.AddNewAgentReport(new AgentReportData(), AgentReportUploadSchedule.Normal);
            helper.AddNewAgentReport(new AgentReportData(), AgentReportUploadSchedule.UploadSoon);
            helper.AddNewAgentReport(new AgentReportData(), AgentReportUploadSchedule.Schedule);

            Assert.Equal(2, settings.SessionsMonitoringValues.StatisticsQueue.Count);
            Assert.Equal(1, settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Count);
        }
    }
}
