/*
 * Concrete printers form over BaseManagePrintersFrm whose constructor only sets window size, font
 * scale, the "Sharp" skin and the form name, leaving behaviour to the base.
 */
#region

using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.SelfServices;

#endregion

namespace Dravenor.Common.Forms.Agent
{
    public class ManagePrintersFrm : BaseManagePrintersFrm
    {

        public ManagePrintersFrm(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            InitializeComponent();
        }


        #region Initialize Component

        private void InitializeComponent()
        {
            SuspendLayout();

            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            ClientSize = new System.Drawing.Size(521, 417);
            LookAndFeel.SkinName = "Sharp";
            Name = "ManagePrintersFrm";

            ResumeLayout(false);
        }

        #endregion
    }
}
