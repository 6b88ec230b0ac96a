/*
 * Concrete applications form that adds data access and grid layout to BaseManageApplicationsFrm.
 * The constructor lays out the grid first, then builds a helper from the base Logger and
 * AgentSettings. InitVuemInformations opens the connection through that helper and loads
 * associated identities, and CloseDataConnection closes it through the same helper.
 */
#region

using System;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.SelfServices;

#endregion

namespace Dravenor.Common.Forms.Agent
{
    public class ManageApplicationsFrm : BaseManageApplicationsFrm
    {
        private readonly AgentUtilitiesHelper _agentUtilitiesHelper;

        public ManageApplicationsFrm(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            InitializeComponent();
            _agentUtilitiesHelper = new AgentUtilitiesHelper(Logger, AgentSettings);
        }

        protected override void InitVuemInformations()
        {
            // Opening the connection sits outside the try, so a connection failure propagates,
            // while a failed identity lookup is only logged and the form still loads.
            _agentUtilitiesHelper.OpenDataConnection();
            try
            {
                AgentSettings.DataRepository.GetAssociatedIdentities();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Could not retrieve identity information due to: " + ex.Message);
            }
        }

        protected override void CloseDataConnection()
        {
            _agentUtilitiesHelper.CloseDataConnection();
        }

        #region Initialize Component

        /// <summary>
        /// The grid is read-only with a find panel that is always shown, and the filter panel,
        /// group panel, indicator and detail buttons are hidden.
        /// </summary>
        private void InitializeComponent()
        {
            ((ISupportInitialize) (_mainGridView)).BeginInit();
            SuspendLayout();

            _mainGridView.OptionsBehavior.Editable = false;
            _mainGridView.OptionsFind.AlwaysVisible = true;
            _mainGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            _mainGridView.OptionsSelection.EnableAppearanceHideSelection = false;
            _mainGridView.OptionsView.AllowHtmlDrawGroups = false;
            _mainGridView.OptionsView.ShowDetailButtons = false;
            _mainGridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Never;
            _mainGridView.OptionsView.ShowGroupExpandCollapseButtons = false;
            _mainGridView.OptionsView.ShowGroupPanel = false;
            _mainGridView.OptionsView.ShowHorizontalLines = DefaultBoolean.True;
            _mainGridView.OptionsView.ShowIndicator = false;

            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            ClientSize = new System.Drawing.Size(532, 417);
            LookAndFeel.SkinName = "Sharp";
            Name = "ManageApplicationsFrm";

            ((ISupportInitialize) (_mainGridView)).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
