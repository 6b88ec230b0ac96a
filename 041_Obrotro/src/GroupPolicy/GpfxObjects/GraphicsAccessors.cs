using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.GroupPolicy.GpfxObjects
{
    /// <summary>
    /// Supports accessing the graphics Group Policy settings of one session.
    /// </summary>
    public class GraphicsAccessors : PolicySettingsBase
    {
        /// <summary>Creates PolicySetting object for the specified session, using defaults for locking and caching.</summary>
        public GraphicsAccessors(int sessionId)
        {
            ExplicitSession = sessionId;
            Init();
        }

        /// <summary>
        /// The session's user policy (Obrotro\&lt;session&gt;\User\GraphicsPolicies) comes before
        /// the machine policy.
        /// </summary>
        [PolicySetting(Phase = Phase.Session, Path = @"GraphicsPolicies", Value = "VisualQuality", Default = EnumVisualQuality.NotConfigured)]
        public EnumVisualQuality VisualQuality => FindSetting<EnumVisualQuality>();
    }
}
