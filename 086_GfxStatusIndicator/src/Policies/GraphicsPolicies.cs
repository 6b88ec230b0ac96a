using Obrotro.GroupPolicy.GpfxObjects;

namespace GfxStatusIndicator.Policies
{
    /// <summary>
    /// The graphics policy values last read for the session.
    /// </summary>
    public class GraphicsPolicies
    {
        public EnumVisualQuality VisualQuality { get; set; }
    }
}
