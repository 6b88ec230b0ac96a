/*
 * Concrete reset-actions form over BaseResetActionsFrm that sets window size, font-based
 * autoscaling, caption and an icon read from this type's resources, and disposes its own component
 * container.
 */
#region

using System.ComponentModel;
using System.Drawing;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.SelfServices;

#endregion

namespace Dravenor.Common.Forms.Agent
{
    public class ResetActionsFrm : BaseResetActionsFrm
    {
        private IContainer components;

        public ResetActionsFrm(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The container is released only on explicit disposal, before the base form frees its
            // own resources.
            if ((disposing) && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Initialize Component

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof (ResetActionsFrm));
            SuspendLayout();
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new Size(393, 418);
            Icon = ((Icon) (resources.GetObject("$this.Icon")));
            Name = "ResetActionsFrm";
            Text = "ResetActionsFrm";
            ResumeLayout(false);
        }

        #endregion
    }
}
