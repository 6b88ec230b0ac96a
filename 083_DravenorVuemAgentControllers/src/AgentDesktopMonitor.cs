/*
 * Waits for the desktop shell to appear, then signals it. Each run checks whether the agent is in
 * a USER shell context with the shell UI still hidden; if so it adds one wait tick and returns.
 * Otherwise, or once the tick count reaches DesktopVisibleMaximumWaitDelay, it sets
 * settings.DesktopVisible and stops the worker. Waiters are released even if the shell never
 * shows.
 */
using System;
using System.Threading;


using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Libraries;
using Dravenor.Utilities.Utils;




namespace Dravenor.Vuem.Agent.Controllers
{
	public class AgentDesktopMonitor : BaseScheduledWorker
	{
		private readonly IAgentSettings settings;

		private int waitTicks;

		public AgentDesktopMonitor(ILogger logger, IAgentSettings agentSettings)
			: base(logger)
		{
			settings = agentSettings;
		}

		private int GetWaitTicks()
		{
			return Interlocked.CompareExchange(ref waitTicks, 0, 0);
		}

		private void SetWaitTicks(int value)
		{
			Interlocked.Exchange(ref waitTicks, value);
		}

		protected override void InternalRun()
		{
			try
			{
				// The limit counts runs, not time. With a limit of 30, thirty hidden checks return
				// early and the thirty-first run sets the signal.
				if (settings.RuntimeValues.ShellExecutionContext == ShellExecutionContext.USER && !TaskbarNative.IsShellUiVisible() && GetWaitTicks() < settings.DesktopVisibleMaximumWaitDelay)
				{
					int ticks = GetWaitTicks();
					SetWaitTicks(ticks + 1);
					return;
				}
				settings.DesktopVisible.Set();
				Stop();
			}
			catch (ThreadAbortException)
			{
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// Abort and cancellation end the run silently. Any other exception is logged, and
				// if it happens before Stop the signal is not set in this run.
				Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
			}
		}

		protected override int TimerPeriod()
		{
			return 100;
		}
	}
}
