/*
 * Windows service host for an UpdateAgent instance. Starting the service creates the agent if none
 * exists, and stopping disposes it and clears the field so a later start creates a fresh one. The
 * finalizer disposes any agent still held.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.ServiceProcess;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Custom service base class
    /// </summary>
    [ExcludeFromCodeCoverage]
    class UpdateAgentService : ServiceBase
    {
        /// <summary>
        /// Only this container is released by Dispose; the agent is released by OnStop or the
        /// finalizer.
        /// </summary>
        private IContainer components;
        private UpdateAgent _UpdateAgent;

        /// <summary>
        /// Dispose 
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the components
        /// </summary>
        /// 
        private void InitializeComponent()
        {

            this.components = new System.ComponentModel.Container();
            this.ServiceName = "ObrotroUpgradeAgent";
        }

        public UpdateAgentService()
        {
            InitializeComponent();
        }

        ~UpdateAgentService()
        {
            // Covers a service object that is collected without OnStop having run.
            if(_UpdateAgent != null)
            {
                _UpdateAgent.Dispose();
            }
        }

        #region Overrides and helper functions

        /// <summary>
        /// On Start
        /// </summary>
        protected override void OnStart(string[] args)
        {
            CustomLogger.TraceVerb("Entry");

            StartUpdateAgent();
            CustomLogger.TraceVerb("Exit");
        }

        /// <summary>
        /// On Stop
        /// </summary>
        protected override void OnStop()
        {
            StopUpdateAgent();
        }

        /// <summary>
        /// Starts the windows service
        /// </summary>
        private void StartUpdateAgent()
        {
            CustomLogger.TraceVerb("Entry");

            // Repeated starts reuse the existing agent instead of creating a second one.
            if (_UpdateAgent == null)
            {
                _UpdateAgent = new UpdateAgent();
            }

            CustomLogger.TraceVerb("Exit");
        }

        /// <summary>
        /// Stops the Service
        /// </summary>
        private void StopUpdateAgent()
        {
            CustomLogger.TraceVerb("Entry");

            if (_UpdateAgent != null)
            {
                _UpdateAgent.Dispose();
                // Cleared so a restart after a stop builds a new agent and the finalizer does not
                // dispose this one again.
                _UpdateAgent = null;
            }

            CustomLogger.TraceVerb("Exit");
        }


        #endregion
    }
}
