/*
 * Keeps a WCF callback connection to the agent messaging host open and turns host callbacks into
 * .NET events. Start launches a long-running listener task and, once, a watcher task. The listener
 * opens the client with this object as the callback instance, registers for commands for
 * RdsSessionId, then blocks on a stop event. The watcher reconnects whenever the client is not
 * open. Start, Reconnect and Stop serialise listener restarts through syncRoot.
 * SetMonitoredUserProcesses and SetMonitoredSessionEvents forward requests over the open client.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;


using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Obrotro.Wem.JsonUtilities;




namespace Dravenor.Vuem.Agent.Controllers
{
	public class AgentMessagesListener : IAgentMessagesListener, IAgentCommands
	{
		private readonly ILogger logger;

		private readonly IAgentSettings settings;

		/// <summary>
		/// Volatile because the listener task replaces it while Connected and the Set methods read
		/// it from other threads. It is set to null whenever CloseClient runs.
		/// </summary>
		private volatile AgentMessagingClient messagingClient;

		private Task listenerTask;

		/// <summary>
		/// Created and cleared together with listenerTask. Setting it lets Listen return and close
		/// the client.
		/// </summary>
		private ManualResetEvent listenerStopEvent;

		private Task watcherTask;

		private ManualResetEvent watcherStopEvent;

		private readonly object syncRoot = new object();

		public event Action RefreshRequestReceived;

		public event Action CloseRefreshReceived;

		public event Action SilentRefreshRequestReceived;

		public event Action<bool> UpgradeUpToDateReceived;

		public event Action UpgradeStartReceived;

		public event Action UpgradeRestartReceived;

		public event Action<ConnectivityState> ConnectivityStateChangeReceived;

		public event Action<dynamic> UserProcessEventReceived;

		public event Action<BuiltinTriggerType> TriggeredExtTaskEventReceived;

		public event Action StartedListeningForCommands;

		public AgentMessagesListener(ILogger logger, IAgentSettings agentSettings)
		{
			this.logger = logger;
			settings = agentSettings;
		}

		private void WatchConnection(ManualResetEvent stopEvent)
		{
			try
			{
				// Wakes every MessagesListenerStateWatcherTimerPeriod seconds (for example 30
				// gives at most one reconnect attempt per 30 seconds) and exits as soon as the
				// stop event is set.
				while (!stopEvent.WaitOne(TimeSpan.FromSeconds(settings.MessagesListenerStateWatcherTimerPeriod)))
				{
					if (!Connected)
					{
						if (settings.AgentLogs.AgentDebugMode)
						{
							logger.AddEvent(MiscUtils.GetCodePath(), StringTable.GetString(-1811740411));
						}
						try
						{
							// A failed reconnect is logged and retried on the next period instead
							// of ending the watcher.
							Reconnect();
						}
						catch (Exception ex)
						{
							logger.AddException(MiscUtils.GetCodePath(), StringTable.GetString(-1811740227) + ex.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.AddException(MiscUtils.GetCodePath(), string.Format(StringTable.GetString(-1811740189), ex));
			}
		}

		/// <summary>
		/// Best-effort teardown: errors from unregistering or closing are ignored. The finally
		/// clears the field so Connected reports false afterwards.
		/// </summary>
		private void CloseClient()
		{
			if (messagingClient == null)
			{
				return;
			}
			try
			{
				messagingClient.StopListeningForCommands();
			}
			catch
			{
			}
			try
			{
				((BaseIpcClient<IAgentMessaging>)messagingClient).Close();
				return;
			}
			catch
			{
				return;
			}
			finally
			{
				messagingClient = null;
			}
		}

		private void Listen(ManualResetEvent stopEvent, ManualResetEventSlim readySignal)
		{
			try
			{
				// Using this object as the callback instance is how host calls reach
				// ExecuteCommand and the Notify methods.
				System.ServiceModel.InstanceContext instanceContext = new System.ServiceModel.InstanceContext(this);
				uint sessionId = (uint)settings.RuntimeValues.RdsSessionId;
				messagingClient = new AgentMessagingClient(logger, instanceContext);
				((BaseIpcClient<IAgentMessaging>)messagingClient).Open();
				messagingClient.StartListeningForCommands(sessionId);
				StartedListeningForCommands?.Invoke();
				// Releases StartListener only after registration, so Start returns with the client
				// already listening.
				readySignal.Set();
				// Holds the connection until StopListener sets the event. The finally then closes
				// the client on this same task.
				stopEvent.WaitOne();
			}
			catch
			{
				// Also set on failure, otherwise StartListener would wait forever. Connected stays
				// false, so the watcher retries later.
				readySignal.Set();
				logger.AddException(MiscUtils.GetCodePath(), StringTable.GetString(-1811740142));
			}
			finally
			{
				CloseClient();
			}
		}

		public bool Connected
		{
			get
			{
				// A null client counts as disconnected.
				return ((BaseIpcClient<IAgentMessaging>)messagingClient)?.IsOpened ?? false;
			}
		}

		public void Start()
		{
			lock (syncRoot)
			{
				StartListener();
			}
			// The watcher is created only once. Later Start calls only restart the listener when
			// it is disconnected.
			if (watcherTask == null)
			{
				ManualResetEvent stopEvent = new ManualResetEvent(false);
				watcherTask = Task.Factory.StartNew(delegate
				{
					WatchConnection(stopEvent);
				}, TaskCreationOptions.LongRunning);
				watcherStopEvent = stopEvent;
			}
		}

		private void Reconnect()
		{
			lock (syncRoot)
			{
				// Stop and start happen under one lock so the watcher and Start cannot launch two
				// listeners at once.
				StopListener();
				StartListener();
			}
		}

		public void Stop()
		{
			// The watcher is stopped first so it cannot reconnect the listener after the listener
			// is stopped.
			if (watcherTask != null)
			{
				watcherStopEvent.Set();
				watcherTask.Wait();
				watcherStopEvent.Dispose();
				watcherStopEvent = null;
				watcherTask = null;
			}
			lock (syncRoot)
			{
				StopListener();
			}
		}

		private void StartListener()
		{
			if (Connected)
			{
				return;
			}
			// Clears a listener task left from a failed attempt before a new one starts.
			StopListener();
			ManualResetEvent stopEvent = new ManualResetEvent(false);
			ManualResetEventSlim readySignal = new ManualResetEventSlim(false);
			listenerTask = Task.Factory.StartNew(delegate
			{
				Listen(stopEvent, readySignal);
			}, TaskCreationOptions.LongRunning);
			listenerStopEvent = stopEvent;
			// Blocks the caller, while it holds syncRoot, until Listen signals success or failure.
			readySignal.Wait();
		}

		private void StopListener()
		{
			if (listenerTask != null)
			{
				listenerStopEvent.Set();
				// Waiting includes Listen's CloseClient, so the next listener starts with no
				// client.
				listenerTask.Wait();
				listenerStopEvent.Dispose();
				listenerStopEvent = null;
				listenerTask = null;
			}
		}

		public void ExecuteCommand(AgentCommand command)
		{
			try
			{
				if (settings.AgentLogs.AgentDebugMode)
				{
					logger.AddEvent(MiscUtils.GetCodePath(), string.Format(StringTable.GetString(-1811740068), command));
				}
				// UpgradeUpToDate and UpgradeNotRequired share one event, told apart by true and
				// false. Any other command throws into the catch below and is only logged.
				switch (command)
				{
				case AgentCommand.Refresh:
					RefreshRequestReceived?.Invoke();
					break;
				case AgentCommand.SilentRefresh:
					SilentRefreshRequestReceived?.Invoke();
					break;
				case AgentCommand.CloseRefresh:
					CloseRefreshReceived?.Invoke();
					break;
				case AgentCommand.UpgradeUpToDate:
					UpgradeUpToDateReceived?.Invoke(true);
					break;
				case AgentCommand.UpgradeStart:
					UpgradeStartReceived?.Invoke();
					break;
				case AgentCommand.UpgradeRestart:
					UpgradeRestartReceived?.Invoke();
					break;
				case AgentCommand.UpgradeNotRequired:
					UpgradeUpToDateReceived?.Invoke(false);
					break;
				default:
					throw new InvalidOperationException(StringTable.GetString(-1811739993));
				}
			}
			catch (Exception ex)
			{
				// Handler exceptions are logged here too, so a failing subscriber never propagates
				// back to the host call.
				logger.AddException(MiscUtils.GetCodePath(), string.Format(StringTable.GetString(-1811740028), command, ex.Message));
			}
		}

		public void NotifyUserProcessEvent(string userProcessEvent)
		{
			try
			{
				if (string.IsNullOrEmpty(userProcessEvent))
				{
					throw new ArgumentException(StringTable.GetString(-1811739946));
				}
				// The event payload is passed to handlers as a dynamic object; it must have a CallbackName
				// member or the binder throws and the event is not raised.
				dynamic eventData = JsonHelper.DeserializeExpandoObject(userProcessEvent);
				if (eventData == null)
				{
					throw new ArgumentNullException(StringTable.GetString(-1811739863));
				}
				string callbackName = eventData.CallbackName;
				if (settings.AgentLogs.AgentDebugMode)
				{
					logger.AddEvent(MiscUtils.GetCodePath(), StringTable.GetString(-1811739786) + callbackName);
				}
				UserProcessEventReceived?.Invoke(eventData);
			}
			catch (Exception ex)
			{
				logger.AddException(MiscUtils.GetCodePath(), StringTable.GetString(-1811739725) + ex.Message);
			}
		}

		public void NotifyConnectivityStateChange(ConnectivityState state)
		{
			// The address is refreshed before subscribers hear of the change. The call sits
			// outside the try because it handles its own errors.
			UpdateMainIpAddress();
			try
			{
				if (settings.AgentLogs.AgentDebugMode)
				{
					logger.AddEvent(MiscUtils.GetCodePath(), string.Format(StringTable.GetString(-1811739659), state));
				}
				ConnectivityStateChangeReceived?.Invoke(state);
			}
			catch (Exception ex)
			{
				logger.AddException(MiscUtils.GetCodePath(), string.Format(StringTable.GetString(-1811741670), ex.Message));
			}
		}

		public void NotifyTriggeredExtTaskEvent(BuiltinTriggerType type)
		{
			try
			{
				// None is rejected so subscribers never receive an empty trigger.
				if (type == BuiltinTriggerType.None)
				{
					throw new ArgumentException(StringTable.GetString(-1811741607));
				}
				if (settings.AgentLogs.AgentDebugMode)
				{
					logger.AddEvent(MiscUtils.GetCodePath(), string.Format(StringTable.GetString(-1811741505), type));
				}
				TriggeredExtTaskEventReceived?.Invoke(type);
			}
			catch (Exception ex)
			{
				logger.AddException(MiscUtils.GetCodePath(), StringTable.GetString(-1811741567) + ex.Message);
			}
		}

		private void UpdateMainIpAddress()
		{
			try
			{
				// With no network the previous MainIpAddress is kept.
				if (!NetworkStatus.IsAvailable)
				{
					return;
				}
				IPAddress ipAddress = SystemHelper.GetIpAddress();
				// A null address stores a fixed string-table value instead.
				settings.RuntimeValues.MainIpAddress = ((ipAddress == null) ? StringTable.GetString(-1811741389) : ipAddress.ToString());
			}
			catch (Exception ex)
			{
				logger.AddException(MiscUtils.GetCodePath(), string.Format(StringTable.GetString(-1811741395), ex.Message));
			}
		}

		public bool SetMonitoredUserProcesses(string processEvent, IList<string> processList)
		{
			try
			{
				// Both Set methods return false rather than throw when disconnected or when the
				// call fails; the exception is only logged.
				if (!Connected)
				{
					throw new InvalidOperationException(StringTable.GetString(-1811741332));
				}
				return messagingClient.SetMonitoredUserProcesses(processEvent, processList);
			}
			catch (Exception ex)
			{
				logger.AddException(MiscUtils.GetCodePath(), StringTable.GetString(-1811741256) + ex.Message);
			}
			return false;
		}

		public bool SetMonitoredSessionEvents(long eventsFlag)
		{
			try
			{
				if (!Connected)
				{
					throw new InvalidOperationException(StringTable.GetString(-1811741332));
				}
				return messagingClient.SetMonitoredSessionEvents(eventsFlag);
			}
			catch (Exception ex)
			{
				logger.AddException(MiscUtils.GetCodePath(), StringTable.GetString(-1811741306) + ex.Message);
			}
			return false;
		}
	}
}
