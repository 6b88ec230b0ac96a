namespace Obrotro.GroupPolicy.GpfxObjects
{
    /// <summary>
    /// Event type of a VDA data-collection entry (VdaDataCollection\Config\NNNN, value EventType).
    /// </summary>
    public enum EnumEventType
    {
        None = 0,
    }
}
