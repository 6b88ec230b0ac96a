/*
 * Chooses and runs the task for the parsed options. Main accepts only FilterOptions with a
 * non-blank group policy cache key and returns INVALID_OPTIONS (2) otherwise. It then fills
 * runtime values from GlobalValues and runs a GroupPolicyFilterWorker, whose result becomes the
 * exit code. Dispose releases that worker, and with it the host connection.
 */
using System;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Obrotro.Wem.Agent.UserSessionUtility
{
    internal enum TaskType
    {
        Unknown,
        GroupPolicyFiltering
    }

    internal class MainWorker : IDisposable
    {
        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;
        private FilterOptions _filterOptions;
        private GroupPolicyFilterWorker _groupPolicyFilterWorker;
        private bool disposedValue;

        /// <summary>
        /// GlobalValues.Logger must already be set; the new agent settings are attached back to the
        /// logger so their debug setting can turn on debug logging.
        /// </summary>
        public MainWorker()
        {
            var logger = GlobalValues.Logger;
            _logger = logger;
            _agentSettings = new AgentSettings(_logger);
            logger.AgentSettings = _agentSettings;
        }

        private TaskType CurrentTask { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_groupPolicyFilterWorker != null)
                    {
                        _groupPolicyFilterWorker.Dispose();
                        _groupPolicyFilterWorker = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public int Main()
        {
            // For example, a filter verb with no --group-policy value, or only spaces, is rejected
            // here before any connection is opened.
            if (GlobalValues.Options is FilterOptions filterOptions)
            {
                _filterOptions = filterOptions;

                if (!string.IsNullOrWhiteSpace(_filterOptions.GroupPolicyCacheKey))
                {
                    CurrentTask = TaskType.GroupPolicyFiltering;
                }
                else
                {
                    _logger.AddException(MiscUtils.GetCodePath(), "Invalid filtering task.");
                    return (int)Error.INVALID_OPTIONS;
                }
            }
            else
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Unsupported command line verb.");
                return (int)Error.INVALID_OPTIONS;
            }

            InitRuntimeValues();

            if (CurrentTask == TaskType.GroupPolicyFiltering)
            {
                _groupPolicyFilterWorker = new GroupPolicyFilterWorker(_logger, _agentSettings, _filterOptions);
                return _groupPolicyFilterWorker.Invoke();
            }

            return (int)Error.NO_ERROR;
        }

        /// <summary>
        /// A failure here is logged but does not stop Main, so the task still runs with whatever
        /// values were set; the NT account dictionary is cleared after the session id and path are
        /// stored.
        /// </summary>
        private void InitRuntimeValues()
        {
            try
            {
                _agentSettings.RuntimeValues.RdsSessionId = GlobalValues.SessionId;
                _agentSettings.RuntimeValues.ComponentsPath = GlobalValues.AgentLocation;
                _agentSettings.RuntimeValues.ClearItemsNtAccountsDictionary();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), $"Error happened while initializing runtime values. Exception: {ex}");
            }
        }
    }
}
