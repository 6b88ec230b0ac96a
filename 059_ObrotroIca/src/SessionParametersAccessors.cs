using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.Ica
{
    /// <summary>
    /// Parameters of one remoting session (its user and client), kept per session under
    /// SessionParameters in the policy store.
    /// </summary>
    public class SessionParametersAccessors : PolicySettingsBase
    {
        public SessionParametersAccessors(int sessionId)
        {
            ExplicitSession = sessionId;
            Init();
        }

        /// <summary>SID of the session's user; null when it is not known.</summary>
        [PolicySetting(Phase = Phase.Session, Path = "SessionParameters", Value = "UserSid", Default = null)]
        public string UserSid => FindSetting<string>();

        [PolicySetting(Phase = Phase.Session, Path = "SessionParameters", Value = "ClientName", Default = "")]
        public string ClientName => FindSetting<string>();

        [PolicySetting(Phase = Phase.Session, Path = "SessionParameters", Value = "ClientProductId", Default = 0)]
        public int ClientProductId => FindSetting<int>();

        [PolicySetting(Phase = Phase.Session, Path = "SessionParameters", Value = "ClientHardwareId", Default = 0)]
        public int ClientHardwareId => FindSetting<int>();
    }
}
