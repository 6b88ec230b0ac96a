using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;


namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Raises an event for each kind of message sent by the broker, and pushes monitored processes
    /// and session events to it.
    /// </summary>
    public interface IAgentMessagesListener
    {
        /// <summary>
        /// Occurs when a broker server sends a message of Refresh workspace.
        /// </summary>
        event Action RefreshRequestReceived;

        /// <summary>
        /// Occurs when a broker server sends a message of Close refresh workspace.
        /// </summary>
        event Action CloseRefreshReceived;

        /// <summary>
        /// Occurs when a broker server sends a message of Silent Refresh workspace.
        /// </summary>
        event Action SilentRefreshRequestReceived;

        /// <summary>
        /// Occurs when a broker server sends a message of UpgradeCheck.
        /// </summary>
        event Action<bool> UpgradeUpToDateReceived;

        /// <summary>
        /// Occurs when a broker server sends a message of Upgrade.
        /// </summary>
        event Action UpgradeStartReceived;

        /// <summary>
        /// Occurs when a broker server sends a message of Restart.
        /// </summary>
        event Action UpgradeRestartReceived;

        /// <summary>
        /// Occurs when a broker server sends a message of ConnectivityStateChange.
        /// </summary>
        event Action<ConnectivityState> ConnectivityStateChangeReceived;

        /// <summary>
        /// Occurs when a broker server sends a message of an User Process Event.
        /// The message objet will be either AgentMessage.UserProcessEvent or AgentMessage.UserSessionEvent.
        /// </summary>
        event Action<object> UserProcessEventReceived;

        /// <summary>
        /// Occurs when listenning for commands starts.
        /// This event will happend after connection with the broker succeeds, or when reconnecting
        /// after a canceled reconnection.      
        /// </summary>
        event Action StartedListeningForCommands;

        /// <summary>
        /// Carries the built-in trigger type of an external task event received from the broker.
        /// </summary>
        event Action<BuiltinTriggerType> TriggeredExtTaskEventReceived;

        /// <summary>
        /// Gets whether the agent is connected.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Updates the monitored process names.
        /// </summary>
        /// <param name="processList"></param>
        /// <returns></returns>
        bool SetMonitoredUserProcesses(string processEvent, IList<string> processList);

        /// <summary>
        /// Updates the session events.
        /// </summary>
        /// <param name="eventsFlag"></param>
        /// <returns></returns>
        bool SetMonitoredSessionEvents(long eventsFlag);

        /// <summary>
        /// Starts the listener.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the listener.
        /// </summary>
        void Stop();
    }
}
