namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Windows editions a product version supports.
    /// </summary>
    public enum WindowsEditionType
    {
        Both,
        MultiSession,
        SingleSession
    }
}
