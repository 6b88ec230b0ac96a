namespace Dravenor.Agents.Configuration.Settings
{
    #region Using Directives

    using Dravenor.Vuem.Common.Libraries;
    #endregion

    /// <summary>
    /// Class to get Obrotro optimization values from the database
    /// </summary>
    public class ObrotroOptimizer : BaseSettings<VUEMSystemUtilitiesSetting>
    {
        #region Private Variables

        private bool _isEnabled;
        #endregion

        #region Public Constructors

        public ObrotroOptimizer() { }

        #endregion

        #region Properties

        /// <summary>
        /// Return true if the Obrotro optimizer should be processed
        /// </summary>
        public bool ProcessObrotroOptimizerEnabled => GetBooleanValue(this["ProcessObrotroOptimizerEnabled"]);

        /// <summary>
        /// Read from the weekly run setting on every access.
        /// </summary>
        public bool ProcessObrotroOptimizerRunWeeklyEnabled =>
            GetBooleanValue(this["ProcessObrotroOptimizerRunWeeklyEnabled"]);


        public bool ObrotroOptimizerAutoSelectEnabled => GetBooleanValue(this["ObrotroOptimizerAutoSelectEnabled"]);

        public string ObrotroOptimizerCustomizedPrefix => this["ObrotroOptimizerCustomizedPrefix"];

        /// <summary>
        /// The ObrotroOptimizer feature toggle state
        /// </summary>
        public bool ObrotroOptimizerFeatureToggleEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                this._isEnabled = value;
            }
        }
        #endregion
    }
}
