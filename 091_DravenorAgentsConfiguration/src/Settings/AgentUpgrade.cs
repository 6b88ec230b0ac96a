/*
 * Carries agent upgrade options: a feature-toggle flag set by callers and three boolean upgrade
 * modes read from the agent configuration settings. It also returns the execution window start and
 * end and the target version as the raw setting strings.
 */
namespace Dravenor.Agents.Configuration.Settings
{
    using Dravenor.Vuem.Common.Libraries;

    public class AgentUpgrade : BaseSettings<VUEMAgentConfigurationSetting>
    {
        #region Public Constructors

        public AgentUpgrade() { }

        #endregion

        #region Properties

        /// <summary>
        /// The AgentUpgrade feature toggle state
        /// </summary>
        private bool _isEnabled;

        /// <summary>
        /// Return the AgentUpgrade feature toggle state
        /// </summary>
        public bool AgentUpgradeFeatureToggleOn
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
            }
        }

        public bool EnableAutoUpgrade => GetBooleanValue(this["AgentUpgradeAutoEnabled"]);

        public bool EnableSpecifiedUpgrade => GetBooleanValue(this["AgentUpgradeSpecifiedEnabled"]);

        public bool EnableManualUpgrade => GetBooleanValue(this["AgentUpgradeManualEnabled"]);

        /// <summary>
        /// No parsing or validation happens here; callers get whatever string the setting holds,
        /// possibly empty.
        /// </summary>
        public string AgentUpgradeExecutionStartTime => this["AgentUpgradeExecutionStartTime"];

        public string AgentUpgradeExecutionEndTime => this["AgentUpgradeExecutionEndTime"];

        public string UpgradeToVersion => this["UpgradeToVersion"];
        #endregion

    }
}
