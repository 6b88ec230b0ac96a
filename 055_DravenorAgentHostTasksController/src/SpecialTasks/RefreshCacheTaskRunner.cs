/*
 * Synchronises the local cache through the agent host service's SynchonizeLocalCache and returns a
 * TaskResult holding the boolean outcome, the runner's trace and UTC start and end times. The
 * service call's own trace is logged after it returns or fails. Exceptions from the service do not
 * escape; they are logged and reported as false.
 */
using System;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Tasks;
using Dravenor.Common.Data.Tasks.Special;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    public class RefreshCacheTaskRunner 
        : TaskRunner
    {
        private readonly IAgentHostService m_agentHostService;

        public RefreshCacheTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService)
            :base(logger, agentServiceSettings)
        {
            m_agentHostService = agentHostService;
        }

        protected override TaskResult InternalRun(Task task)
        {
            // The cast returns null both for a null task and for any other task type, and both are
            // rejected below.
            var refreshCacheTask = task as RefreshCacheTask;
            if (refreshCacheTask == null)
            {
                throw new ArgumentException(@"refreshCacheTask Is null or wrong type", nameof(task));
            }
            
            // These timestamps bracket only the synchronisation call.
            var start = DateTime.UtcNow;
            var cacheHasBeenRefreshed = InternalRefreshCache(refreshCacheTask);
            var end = DateTime.UtcNow;

            return new TaskResult(cacheHasBeenRefreshed,GetTrace(), start, end);
        }

        private bool InternalRefreshCache(RefreshCacheTask refreshSettingsTask)
        {
            // Left as string.Empty when the service throws before filling the out value, so the
            // finally block logs an empty line instead of failing.
            var refreshCacheTrace = string.Empty;
            try
            {
                LogEvent("Executing RefreshCache Task");
                // The out value holds the service's trace. Because finally runs after this return
                // value is computed, that trace is logged before InternalRun reads GetTrace.
                return m_agentHostService.SynchonizeLocalCache(out refreshCacheTrace);
                
            }
            catch ( Exception ex )
            {
                // A failure is recorded with the full exception text and turned into false, so the
                // caller always gets a TaskResult here.
                LogEvent($"Failure: {ex}");
                return false;
            }
            finally
            {
                // write whatever logged into the events.
                LogEvent(refreshCacheTrace);
            }
        }
    }
}
