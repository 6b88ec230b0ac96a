/*
 * Concrete screen-capture form over BaseScreenCaptureFrm whose constructor only sets window size,
 * scaling base, name and an empty caption, leaving behaviour to the base class.
 */
#region

using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.SelfServices;

#endregion

namespace Dravenor.Common.Forms.Agent
{
    public class ScreenCaptureFrm : BaseScreenCaptureFrm
    {
        public ScreenCaptureFrm(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            InitializeComponent();
        }


        #region Initialize Component

        private void InitializeComponent()
        {
            SuspendLayout();

            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            ClientSize = new System.Drawing.Size(521, 417);
            Name = "ScreenCaptureFrm";
            Text = string.Empty;

            ResumeLayout(false);
        }

        #endregion
    }
}
