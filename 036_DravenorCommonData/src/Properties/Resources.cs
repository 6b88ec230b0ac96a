namespace Dravenor.Common.Data.Properties
{
    /// <summary>
    /// The texts of PortAlreadyInUseException; {0} is the port.
    /// </summary>
    internal static class Resources
    {
        internal static string PortAlreadyInUseExceptionMessage => "The port {0} is already in use by another application.";

        internal static string PortAlreadyInUseExceptionTitle => "Port {0} already in use";
    }
}
