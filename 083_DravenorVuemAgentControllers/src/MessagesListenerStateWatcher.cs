/*
 * Scheduled worker that, on each timer tick, checks whether the agent messages listener reports a
 * connection and logs a warning when it does not. The timer period and the first delay come from
 * agent settings given in seconds. Thread abort and cancellation exceptions are swallowed
 * silently, and any other exception is logged by its message.
 */
namespace Dravenor.Vuem.Agent.Controllers
{
    using System;
    using System.Runtime.CompilerServices;
    using Dravenor.Agents.Configuration;
    using Dravenor.Common.Data.Agent;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Utils;

    /// <summary>
    /// Marked obsolete with the error flag set, so any code that references this class fails to
    /// compile instead of only raising a warning.
    /// </summary>
    [Obsolete("MessagesListenerStateWatcher is obsolete", true)]
    public class MessagesListenerStateWatcher : BaseScheduledWorker
    {
        // Declarations
        private readonly IAgentSettings _agentSettings;
        private readonly IAgentMessagesListener _messagesListener;

        /// <summary>
        /// Provides protection for not initialized proxy listener connections. 
        /// </summary>
        public MessagesListenerStateWatcher(ILogger logger, IAgentSettings agentSettings, IAgentMessagesListener messagesListener)
            : base(logger)
        {
            _agentSettings = agentSettings;
            _messagesListener = messagesListener;
        }

        protected override void InternalRun()
        {
            try
            {
                // Return if listener connection is established
                if (_messagesListener.Connected)
                {
                    return;
                }

                // Or show warning about that and not initialized proxy consumer
                this.Logger.AddWarning(MiscUtils.GetCodePath(), "Proxy messages listener connnection is not established!");
            }
            catch (System.Threading.ThreadAbortException threadAbortException)
            {
            }
            catch (OperationCanceledException cancelledException)
            {
            }
            catch (Exception exception)
            {
                this.Logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        protected override int TimerPeriod()
        {
            // Settings hold seconds, so multiplying by 1000 gives milliseconds; for example 30
            // becomes 30000.
            return this._agentSettings.MessagesListenerStateWatcherTimerPeriod * 1000;
        }

        protected override int TimerDueTime()
        {
            return this._agentSettings.MessagesListenerStateWatcherTimerDueTime * 1000;
        }
    }
}
