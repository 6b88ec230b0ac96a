/*
 * Runs a local-cache synchronization both on the scheduled worker's timer and on demand. Each run
 * builds a fresh VuemAgentHelperController and returns its success flag and report. Timer ticks
 * and outside callers go through the same lock, so within one worker instance two synchronizations
 * never overlap.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Agents.Configuration.Controllers;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Agent.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    public interface IAgentLocalCacheSync : IBaseWorker
    {
        void SynchonizeData();
        bool SynchonizeData(out string report);

    }

    public class AgentLocalCacheWorker : BaseScheduledWorker, IAgentLocalCacheSync
    {

        #region Fields & Properties

        private readonly IAgentServiceSettings agentServiceSettings;
        /// <summary>
        /// Guards the whole synchronization. It belongs to one instance, so separate worker
        /// instances do not exclude each other.
        /// </summary>
        private readonly object SynchonizeDataLock;

        #endregion

        #region Constructor

        public AgentLocalCacheWorker(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            this.agentServiceSettings = agentServiceSettings;
            SynchonizeDataLock = new object();
        }

        #endregion

        #region Implementation abstract class

        protected override void InternalRun()
        {
            SynchonizeData();
        }
        #endregion

        #region Public method
        public void SynchonizeData()
        {
            // Discards the report, so the timer path keeps no record of the outcome.
            SynchonizeData(out _);
        }
        
        public bool SynchonizeData(out string report)
        {
            bool result;

            lock (SynchonizeDataLock)
            {

                var agentHelperController = new VuemAgentHelperController(Logger, agentServiceSettings);

                result = agentHelperController.SynchonizeLocalCache(out report);
            }

            return result;
        }
        #endregion
    }
}
