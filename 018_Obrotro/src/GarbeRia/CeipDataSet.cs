namespace Obrotro.GarbeRia
{
    /// <summary>
    /// CEIP client types for report display
    /// </summary>
    public enum CEIP_CLIENT_TYPE
    {
        /// <summary>
        /// Client type undefined (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_UNDEFINED,

        // Domain Windows Client Types (values 1-100)

        /// <summary>
        /// Client is running on Windows (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_WINDOWS = 1,

        /// <summary>
        /// Client is running on Epoc/PlamOS (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_EPOC = 10,

        /// <summary>
        /// Client s running on OS/2 (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_OS2 = 11,

        /// <summary>
        /// Client is running on DOS32 (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_DOS32 = 14,

        // Domain Unix/Linux Client Types (values 81-150)

        /// <summary>
        /// Client is running on Unix/Linux (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_UNIX_LINUX = 81,

        /// <summary>
        /// Client is running on Mac (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_MACINTOSH = 82,

        /// <summary>
        /// Client is running on Apple iOS (single value).
        /// Applicable for iPad, iPhone, iPod Touch
        /// </summary>
        CEIP_CLIENT_TYPE_iOS = 83,

        /// <summary>
        /// Client is running on Android platform (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_ANDROID = 84,

        /// <summary>
        /// Client is running on BlackBerry (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_BLACKBERRY = 85,

        /// <summary>
        /// Client is running on Windows Phone 8
        /// applicable for Windows phone 8, Windows RT
        /// </summary>
        CEIP_CLIENT_TYPE_WINDOWSPHONE8_WINRT = 86,

        /// <summary>
        /// Client is running on Windows Mobile
        /// </summary>
        CEIP_CLIENT_TYPE_WINDOWSMOBILE = 87,

        /// <summary>
        /// Client is running on BlackBerry Playbook
        /// </summary>
        CEIP_CLIENT_TYPE_BLACKBERRY_PLAYBOOK = 88,

        // Domain Web client types

        /// <summary>
        /// Client is running on HTML5 software (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_HTML5 = 257,

        // Domain Jave client types (values 251-350)

        /// <summary>
        /// Client is items running on Java client softwre (single value)
        /// </summary>
        CEIP_CLIENT_TYPE_JAVA = 261,

        //Domain WinOs client types (values 7901-8000)

        /// <summary>
        /// Client is running on Windows CE (single value )
        /// </summary>
        CEIP_CLIENT_TYPE_WINDOWSCE = 7945,
    }

    /// <summary>
    /// CEIP Domains from OpsDB
    /// </summary>
    public enum CEIP_DOMAIN
    {
        /// <summary>
        /// Only for testing
        /// </summary>
        CEIP_DOMAIN_UNDEFINED,

        /// <summary>
        /// HDX Multimedia domain
        /// </summary>
        HDX_DOMAIN_MULTIMEDIA,

        /// <summary>
        /// HDX Graphics domain
        /// </summary>
        HDX_DOMAIN_GRAPHICS,

        /// <summary>
        /// HDX Integration domain
        /// </summary>
        HDX_DOMAIN_INTEGRATION,

        /// <summary>
        /// HDX Printing domain
        /// </summary>
        HDX_DOMAIN_PRINTING,

        /// <summary>
        /// HDX IO domain
        /// </summary>
        HDX_DOMAIN_IO,

        /// <summary>
        /// HDX Hostcore domain
        /// </summary>
        HDX_DOMAIN_HOSTCORE,
    }

    /// <summary>
    /// This type represents the grouping of data by a given selection
    /// Only CEIP_GROUP_BY_CLIENT_TYPE is supported at this time
    /// </summary>
    public enum CEIP_GROUPING
    {
        /// <summary>
        /// No grouping
        /// </summary>
        CEIP_GROUP_UNDEFINED,

        /// <summary>
        /// Group by the client type value
        /// </summary>
        CEIP_GROUP_BY_CLIENT_TYPE,
    }

    /// <summary>
    /// This class represents the CEIP internal constants
    /// Copy from ReportGenTypes.h
    /// </summary>
    public static class CeipConstants
    {
        /// <summary>
        /// Maximum length for a single sample string for multi-value data sample
        /// </summary>
        public const int CEIP_MAX_STRING_LENGTH = 1024;

        //
        // Hints for the grouping approach
        //
        /// <summary>
        /// no hint defined, therefore ignored
        /// </summary>
        public const int CEIP_GROUPING_NO_HINT = 0;

        /// <summary>
        /// This is the 'default' value usesd for testing purpose. 
        /// HdxDataStore should never send the CEIP packet when domain is undefined.
        /// </summary>
        public const string CEIP_DOMAIN_UNDEFINED = "Undefined Domain";

        /// <summary>
        /// HDX Multimedia domain
        /// </summary>
        public const string HDX_DOMAIN_MULTIMEDIA = "HDX Multimedia";

        /// <summary>
        /// HDX Graphics domain
        /// </summary>
        public const string HDX_DOMAIN_GRAPHICS = "HDX Graphics";

        /// <summary>
        /// HDX Integration domain
        /// </summary>
        public const string HDX_DOMAIN_INTEGRATION = "HDX Integration";

        /// <summary>
        /// HDX Printing domain
        /// </summary>
        public const string HDX_DOMAIN_PRINTING = "HDX Printing";

        /// <summary>
        /// HDX IO domain
        /// </summary>
        public const string HDX_DOMAIN_IO = "HDX Io";

        /// <summary>
        /// HDX Hostcore domain
        /// </summary>
        public const string HDX_DOMAIN_HOSTCORE = "HDX Hostcore";

        /// <summary>
        /// HDX Smartcard domain (currently unsupported in the CEIP)
        /// </summary>
        public const string HDX_DOMAIN_SMARTCARD = "HDX Smartcard";
    }
}
