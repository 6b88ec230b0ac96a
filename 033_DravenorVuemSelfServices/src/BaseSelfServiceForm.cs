using System.Windows.Forms;
using DevExpress.XtraEditors;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.SelfServices
{
    /// <summary>
    /// Common base of the self-service windows: holds the logger and agent settings they share and
    /// shows the wait cursor while a window loads its data.
    /// </summary>
    public class BaseSelfServiceForm : XtraForm
    {
        /// <summary>
        /// Standalone programs create their own logger and settings; the logger writes through
        /// those settings.
        /// </summary>
        protected BaseSelfServiceForm()
        {
            var logger = new Dravenor.Vuem.Agent.Logging.Logger();
            AgentSettings = new Dravenor.Agents.Configuration.AgentSettings(logger);
            logger.Settings = AgentSettings;
            Logger = logger;
        }

        /// <summary>
        /// The tray agent hands in the logger and settings it already holds.
        /// </summary>
        protected BaseSelfServiceForm(ILogger logger, IAgentSettings agentSettings)
        {
            Logger = logger;
            AgentSettings = agentSettings;
        }

        protected ILogger Logger { get; }

        protected IAgentSettings AgentSettings { get; }

        /// <summary>
        /// Shows the wait cursor over the window until StopWaitInterface.
        /// </summary>
        protected void InitWaitInterface()
        {
            UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
        }

        protected void StopWaitInterface()
        {
            UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
        }
    }
}
