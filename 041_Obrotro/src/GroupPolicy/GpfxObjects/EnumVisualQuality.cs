namespace Obrotro.GroupPolicy.GpfxObjects
{
    /// <summary>
    /// Visual quality set by the graphics policy (GraphicsPolicies, value VisualQuality).
    /// </summary>
    public enum EnumVisualQuality
    {
        NotConfigured = 0,
        AlwaysLossless,

        // The graphics status tray names the same value this way.
        VisualQuality_AlwaysLossless = AlwaysLossless,
    }
}
