namespace Obrotro.HdxWebProxy
{
    /// <summary>
    /// The following enumeration values are used for mapping these statuses along with some other custom states
    /// between the c++ unmanaged codebase and the c# managed codebase that makes up the overall web proxy
    /// </summary>
    public enum PortForwardingModeType
    {
        /// <summary>
        /// To indicate if port forwarding is disabled.
        /// </summary>
        DISABLED,

        /// <summary>
        /// To indicate that port forwarding is enabled.
        /// </summary>
        DIRECT,

        /// <summary>
        /// Static proxy configuration.
        /// </summary>
        STATICCONFIGURATION,

        /// <summary>
        /// Proxy Auto-Detection, using a PAC file.
        /// </summary>
        PACFILE,

        /// <summary>
        /// Invalid port forwarding status type.
        /// </summary>
        INVALID,
    }
}
