using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.ICA
{
    /// <summary>
    /// Session parameters as the remote-PC stack keeps them; the same values as
    /// Obrotro.Ica.SessionParametersAccessors, read where that stack is installed.
    /// </summary>
    public class PicaSessionParametersAccessors : PolicySettingsBase
    {
        public PicaSessionParametersAccessors(int sessionId)
        {
            ExplicitSession = sessionId;
            Init();
        }

        [PolicySetting(Phase = Phase.Session, Path = "SessionParameters", Value = "ClientName", Default = "")]
        public string ClientName => FindSetting<string>();

        [PolicySetting(Phase = Phase.Session, Path = "SessionParameters", Value = "ClientProductId", Default = 0)]
        public int ClientProductId => FindSetting<int>();

        [PolicySetting(Phase = Phase.Session, Path = "SessionParameters", Value = "ClientHardwareId", Default = 0)]
        public int ClientHardwareId => FindSetting<int>();
    }
}
