namespace Dravenor.Utilities.Common
{
    /// <summary>
    /// The XML namespace of the custom address headers that BaseIpcClient sends.
    /// </summary>
    internal static class BaseExceptionBuilder
    {
        public const string NamespaceUri = "urn:dravenor:utilities:common";
    }
}
