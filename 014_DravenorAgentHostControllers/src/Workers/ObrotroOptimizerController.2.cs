/*
 * Applies optimizer settings on a timer and on demand, each time creating a new
 * VuemObrotroOptimizerController inside a lock. On each tick the timer path acts only when
 * MicrosoftUpm is enabled. With the optimizer switch on, it processes the settings. With the
 * switch off but the runtime flag ObrotroOptimizerEnabled still set, it only logs a warning and
 * clears that flag. A failed run surfaces from the private processor as an
 * InvalidOperationException: the timer swallows it after logging, and the public method turns it
 * into a false result carrying the message.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost;
using Dravenor.Vuem.Common.Libraries;
using System;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    public interface IObrotroOptimizerController : IBaseWorker
    {
        bool ProcessObrotroOptimizer(out string message);
    }

    /// <summary>
    /// Scheduled worker that applies Obrotro Optimizer settings, but only while Microsoft UPM is
    /// enabled; the timer and the public reset entry share one lock.
    /// </summary>
    public class ObrotroOptimizerController : BaseScheduledWorker, IObrotroOptimizerController
    {
        #region Fields

        /// <summary>
        /// Shared settings object: the timer path reads its switches from it and also writes the
        /// runtime flag back to it.
        /// </summary>
        private readonly IAgentServiceSettings agentServiceSettings;

        /// <summary>
        /// Serialises calls into the optimizer controller between the timer path and the public
        /// method.
        /// </summary>
        private readonly object obrotroOptimizerControllerLock = new object();
        #endregion

        #region Constructors

        public ObrotroOptimizerController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            this.agentServiceSettings = agentServiceSettings;
            
        }

        #endregion

        #region Override method

        protected override void InternalRun()
        {
            try
            {
                // When UPM is disabled nothing happens, not even clearing a stale runtime flag.
                if (agentServiceSettings.MicrosoftUpm.Enabled)
                {
                    if (agentServiceSettings.ObrotroOptimizerSettings.Enabled)
                    {
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(MiscUtils.GetCodePath(), $"The Obrotro Optimizer controller runtime has started...");
                        ProcessObrotroOptimizer();
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) Logger.AddWarning(MiscUtils.GetCodePath(), $"The Obrotro Optimizer controller runtime has ended succesfully.");
                    }
                    else if (agentServiceSettings.RuntimeValues.UpmFinalUpmSettings.ObrotroOptimizerEnabled)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(), "VUEM is not configured to used Obrotro Optimizer but Obrotro Optimizer was enable before! VUEM will revert thoses configurations for you. We recommend you to have a look to your Microsoft UPM settings");
                        // Clearing the flag means the warning is logged once. Later ticks take
                        // neither branch unless something sets the flag again.
                        agentServiceSettings.RuntimeValues.UpmFinalUpmSettings.ObrotroOptimizerEnabled = false;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected override int TimerPeriod()
        {
            // Converts the refresh delay from minutes to milliseconds, e.g. 5 gives 5 * 60 * 1000
            // = 300000.
            return agentServiceSettings.ServiceAdvancedOptions.AgentSqlSettingsRefreshDelay * 60 * 1000;
        }

        #endregion

        #region Public method

        /// <summary>
        /// Unlike the timer path, this one does not check the UPM or optimizer switches. The
        /// message is "Update done." only when processing succeeded.
        /// </summary>
        public bool ProcessObrotroOptimizer(out string message)
        {

            try
            {
                ProcessObrotroOptimizer();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
            message = "Update done.";
            return true;
        }

        #endregion

        #region Private method

        private void ProcessObrotroOptimizer()
        {
            bool result;
            // Only the controller call is locked; the result check and any throw happen after the
            // lock is released.
            lock (obrotroOptimizerControllerLock)
            {
                result = new VuemObrotroOptimizerController(Logger, agentServiceSettings).ProcessEntitySettings();
            }

            // A false result is logged and thrown, so callers see the failure.
            if (!result)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "An exception has occurred while processing Obrotro Optimizer settings.");
                throw new InvalidOperationException("An exception has occurred while processing Obrotro Optimizer settings.");
            }
        }


        #endregion
    }
}
