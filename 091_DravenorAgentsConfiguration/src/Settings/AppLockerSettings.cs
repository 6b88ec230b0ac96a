namespace Dravenor.Agents.Configuration.Settings
{
    #region Using Directives

    using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;

    #endregion

    /// <summary>
    /// Class to get app locker values from the database
    /// </summary>
    public class AppLockerSettings : BaseSettings<WemAppLockerSetting>
    {
        #region Public Constructors

        public AppLockerSettings() { }

        #endregion

        #region Properties

        /// <summary>
        /// Return true if the process app locker should be enabled
        /// </summary>
        public bool EnableProcessesAppLocker => GetBooleanValue(this["ProcessAppLockerEnabled"]);

        /// <summary>
        /// Return true if the app locker merge mode should be enabled
        /// </summary>
        public bool EnableAppLockerMergeMode => GetBooleanValue(this["MergeModeEnabled"]);

        #endregion
    }
}
