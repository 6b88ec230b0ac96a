/*
 * Keeps a map of listening session agents in the shared settings, keyed by session id. Each client
 * session gets its own instance, which remembers the id it registered so that later calls find the
 * same entry. A session agent calls StartListeningForCommands first. The process and session event
 * setters succeed only after that call and before StopListeningForCommands.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agent.Host.Controllers.Services
{
    /// <summary>
    /// The host side of IAgentMessaging: a listening session agent is registered under its session
    /// id with its callback channel, where the connectivity monitor, the triggered tasks and the
    /// process event relay find it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AgentMessagingService : IAgentMessaging
    {
        private readonly ILogger logger;
        private readonly IAgentServiceSettings settings;
        /// <summary>
        /// Null until StartListeningForCommands runs, and set back to null when listening stops.
        /// </summary>
        private uint? sessionId;

        public AgentMessagingService(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            this.logger = logger;
            this.settings = agentServiceSettings;
        }

        /// <summary>
        /// The back-channel of the calling session agent.
        /// </summary>
        protected virtual IAgentCommands CallbackChannel => OperationContext.Current?.GetCallbackChannel<IAgentCommands>();

        private WorkspaceAgentRegistration Registration
        {
            get
            {
                WorkspaceAgentRegistration registration = null;
                // Null when no id is set or the shared map no longer holds an entry for it.
                return sessionId.HasValue && settings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(sessionId.Value, out registration) ? registration : null;
            }
        }

        public void StartListeningForCommands(uint sessionId)
        {
            this.sessionId = sessionId;
            // GetOrAdd keeps an existing entry for the id. A second start for the same session
            // therefore only swaps in the new callback channel and leaves the entry's lists and
            // event flags as they were.
            var registration = settings.WorkspaceAgents.ConnectedListeningAgents.GetOrAdd(sessionId, id => new WorkspaceAgentRegistration());
            registration.CallbackChannel = CallbackChannel;
            logger.AddEvent(MiscUtils.GetCodePath(), $"The agent of session {sessionId} listens for commands.");
        }

        public void StopListeningForCommands()
        {
            if (!sessionId.HasValue) return;
            WorkspaceAgentRegistration registration;
            // Only an entry removed here is cleared. The id is forgotten either way, so a repeated
            // stop does nothing.
            if (settings.WorkspaceAgents.ConnectedListeningAgents.TryRemove(sessionId.Value, out registration))
                registration.Clear();
            sessionId = null;
        }

        public bool SetMonitoredUserProcesses(string processEvent, IList<string> processList)
        {
            var registration = Registration;
            if (registration == null) return false;
            // Event names match case-insensitively. An unknown name changes nothing and returns
            // false, as does a missing registration.
            if (string.Equals(processEvent, VuemValues.Registry.OnStartedHive, StringComparison.OrdinalIgnoreCase))
                registration.SetProcessStartList(processList);
            else if (string.Equals(processEvent, VuemValues.Registry.OnStoppedHive, StringComparison.OrdinalIgnoreCase))
                registration.SetProcessStopList(processList);
            else
                return false;
            return true;
        }

        public bool SetMonitoredSessionEvents(long eventsFlag)
        {
            var registration = Registration;
            if (registration == null) return false;
            // The flag value is stored as given; the method returns false only when this session
            // is not registered.
            registration.SetSessionEvents(eventsFlag);
            return true;
        }
    }
}
