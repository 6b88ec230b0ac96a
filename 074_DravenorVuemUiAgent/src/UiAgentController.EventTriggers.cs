using Dravenor.Vuem.Agent.Controllers;

namespace Dravenor.Vuem.UiAgent
{
    public partial class UiAgentController
    {
        /// <summary>
        /// Starts the event trigger controller on the messages listener, which must already run,
        /// and hands it the user process events the listener receives.
        /// </summary>
        protected void StartEventTriggerController()
        {
            EventTriggerController.Initialize(Logger, _agentSettings, _localMessagesListener);
            EventTriggerController.Instance.Start();
            _localMessagesListener.UserProcessEventReceived += EventTriggerController.Instance.ProcessTriggeredEventAsync;
        }

        protected void StopEventTriggerController()
        {
            if (!EventTriggerController.Enabled) return;
            _localMessagesListener.UserProcessEventReceived -= EventTriggerController.Instance.ProcessTriggeredEventAsync;
            EventTriggerController.Instance.Stop();
        }
    }
}
