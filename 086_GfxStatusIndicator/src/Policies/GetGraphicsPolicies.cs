using Obrotro.GroupPolicy.GpfxObjects;
using GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator.Policies
{
    /// <summary>
    /// Reads the session's graphics policies (user policy first, then machine policy) into the
    /// GraphicsPolicies it was given. Every call reads the policy store again, so a policy change
    /// is seen at once.
    /// </summary>
    public class GetGraphicsPolicies
    {
        private readonly GraphicsPolicies graphicsPolicies;

        public GetGraphicsPolicies(GraphicsPolicies policies)
        {
            graphicsPolicies = policies;
        }

        public EnumVisualQuality GetVisualQuality(int sessionId)
        {
            GraphicsAccessors accessors = new GraphicsAccessors(sessionId);
            graphicsPolicies.VisualQuality = accessors.VisualQuality;
            GfxStatusIndicatorTracer.Cdf.TraceMsg("GetGraphicsPolicies::GetVisualQuality: {0}", graphicsPolicies.VisualQuality);
            return graphicsPolicies.VisualQuality;
        }

        public bool IsVisualQualitySetToAlwaysLossless()
        {
            return GetVisualQuality(Program.sessionID) == EnumVisualQuality.AlwaysLossless;
        }
    }
}
