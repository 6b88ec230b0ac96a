/*
 * Runs the external tasks bound to the screen-unlock trigger for a single session. It mirrors the
 * lock worker: the constructor resolves the user name, using empty on failure, and prepares one
 * TriggeredExtTaskHelper with the unlock trigger. InternalRun then waits a bounded time for
 * configuration and runs those tasks.
 */
namespace Dravenor.Agent.Host.Controllers
{
    using System.Threading;

    using Dravenor.Agents.Configuration;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Microsoft.RDS;
    using Dravenor.Vuem.Agent.Sens.Controllers;
    using Dravenor.Vuem.Common.Libraries;

    public class UnlockController : BaseWorker
    {
        private readonly IAgentServiceSettings agentServiceSettings;

        private readonly TriggeredExtTaskHelper taskHelper;

        private readonly string userName;

        public UnlockController(uint sessionId, ILogger logger, IAgentServiceSettings agentServiceSettings)
            : base(logger)
        {
            this.agentServiceSettings = agentServiceSettings;
            try
            {
                // The uint session id is cast to int for the lookup. An exception of any kind
                // yields an empty user name instead of failing construction.
                this.userName = RdsHelper.GetUsernameBySessionId((int)sessionId, true);
            }
            catch
            {
                this.userName = string.Empty;
            }
            if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                logger.AddEvent(
                    Utilities.Utils.MiscUtils.GetCodePath(),
                    $"{System.Environment.NewLine} Configuring on user [{this.userName}] session [{sessionId}]");
            }

            // Created once per worker, so repeated runs reuse the same user, session and unlock
            // trigger.
            this.taskHelper = new TriggeredExtTaskHelper(
                agentServiceSettings,
                BuiltinTriggerType.UserScreenUnlock,
                this.userName,
                sessionId,
                logger);
        }

        protected override void InternalRun(CancellationToken token)
        {
            if (!this.agentServiceSettings.ConfigurationLoadedEvent.IsSet)
            {
                // Waits up to 10000 ms. The result is not checked, so the tasks run whether or not
                // the configuration finished loading.
                this.agentServiceSettings.ConfigurationLoadedEvent.Wait(10000);
            }

            this.taskHelper.RunTriggeredExtTask();
        }
    }
}
