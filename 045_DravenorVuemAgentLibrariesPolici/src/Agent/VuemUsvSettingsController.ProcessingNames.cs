namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent
{
    public partial class VuemUsvSettingsController
    {
        /// <summary>
        /// Names handed to the host before and after the folder redirections of a pass.
        /// </summary>
        protected const string UsvSettingBeforeProcessing = "UsvSettingBeforeProcessing";
        protected const string UsvSettingAfterProcessing = "UsvSettingAfterProcessing";
    }
}
