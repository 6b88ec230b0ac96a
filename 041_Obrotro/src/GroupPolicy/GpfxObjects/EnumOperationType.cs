namespace Obrotro.GroupPolicy.GpfxObjects
{
    /// <summary>
    /// How a VDA data-collection entry gathers its data (VdaDataCollection\Config\NNNN, value
    /// OperationType).
    /// </summary>
    public enum EnumOperationType
    {
        Timer = 0,
    }
}
