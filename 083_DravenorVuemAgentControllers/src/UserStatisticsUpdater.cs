/*
 * Scheduled worker that drains the shared statistics queue of boxed objects and records each
 * UserStatistic through VuemAgentConfigurationHelper. Items that fail are kept in a local list and
 * put back on the queue after draining, so they are retried on the next tick. InternalRun catches
 * every exception; thread abort and cancellation are ignored and the rest are logged.
 */
namespace Dravenor.Vuem.Agent.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Dravenor.Agents.Configuration;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Common.Libraries;

    public class UserStatisticsUpdater : BaseScheduledWorker
    {
        // Declarations
        private readonly IAgentSettings _agentSettings;
        private readonly VuemAgentConfigurationHelper _configurationHelper;

        public UserStatisticsUpdater(ILogger logger, IAgentSettings agentSettings)
            : base(logger)
        {
            _agentSettings = agentSettings;
            _configurationHelper = new VuemAgentConfigurationHelper(Logger, _agentSettings);
        }

        protected override void InternalRun()
        {
            try
            {
                ProcessUserStatisticsQueue();
            }
            catch (System.Threading.ThreadAbortException threadAbortException)
            {
            }
            catch (OperationCanceledException cancelledException)
            {
            }
            catch (Exception exception)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        protected override int TimerPeriod()
        {
            // Settings hold seconds; for example 60 becomes 60000 ms.
            return _agentSettings.StatisticsUpdaterTimerPeriod * 1000;
        }

        protected void ProcessUserStatisticsQueue()
        {
            // Returning early means an empty queue costs no list allocation.
            if (_agentSettings.SessionsMonitoringValues.StatisticsQueue.IsEmpty)
            {
                return;
            }

            var collector = new List<StrongBox<object>>();
            try
            {
                while (!_agentSettings.SessionsMonitoringValues.StatisticsQueue.IsEmpty)
                {
                    StrongBox<object> statisticContainer;
                    // A failed TryDequeue simply rechecks IsEmpty on the next loop pass.
                    if (!_agentSettings.SessionsMonitoringValues.StatisticsQueue.TryDequeue(out statisticContainer))
                        continue;

                    if (!TryRecordUserStatistic(statisticContainer.Value))
                    {
                        // Failed items are held here instead of being re-enqueued at once, because
                        // putting them back inside the loop would keep the queue non-empty and the
                        // loop would never end.
                        collector.Add(statisticContainer);
                    } else {
                        // Clearing the box's value after a successful record drops its reference
                        // to the statistic.
                        statisticContainer.Value = null;
                    }
                }
            }
            finally
            {
                // Running this in finally puts the failed items back even if recording throws
                // partway; anything not yet dequeued simply stays in the queue.
                EnqueueFailed(collector);
            }
        }

        private void EnqueueFailed(List<StrongBox<object>> collector)
        {
            collector.ForEach(this.EnqueueStatisticContainer);
        }

        protected bool TryRecordUserStatistic(object statisticObject)
        {
            // Any object that is not a UserStatistic counts as failed and is put back on the
            // queue.
            if (!(statisticObject is UserStatistic))
            {
                return false;
            }
            var uxStat = (UserStatistic)statisticObject;

            return TryUpdateUserStatistic(uxStat);
        }

        private bool TryUpdateUserStatistic(UserStatistic uxStat)
        {
            // When the runtime SessionGuid equals Guid.Empty, the statistic counts as recorded
            // without calling the helper, so it leaves the queue for good. A null SessionGuid does
            // not equal Guid.Empty and goes to the helper.
            return (_agentSettings.RuntimeValues.SessionGuid == Guid.Empty)
                   || _configurationHelper.TryUpdateUserStatistic(uxStat);
        }

        private void EnqueueStatisticContainer(StrongBox<object> statContainer)
        {
            _agentSettings.SessionsMonitoringValues.StatisticsQueue.Enqueue(statContainer);
        }
    }
}
