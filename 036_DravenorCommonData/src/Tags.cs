namespace Dravenor.Common.Data
{
    /// <summary>
    /// Names shared by the clients: the identity headers that ClientMessageInspector adds to each
    /// request, and the parts of a cloud service URL that FMATrustHelper joins.
    /// </summary>
    public static class Tags
    {
        public static class Identity
        {
            public const string Namespace = "urn:dravenor:common:data:identity";

            public const string HostName = "HostName";

            public const string Version = "Version";
        }

        public static class Transport
        {
            /// <summary>
            /// Cloud services are reached over HTTPS only.
            /// </summary>
            public const string Scheme = "https://";
        }

        public static class WemService
        {
            /// <summary>
            /// Joins the FQDN and the service path, as the connector path does ("https://" + FQDN + "/" + path).
            /// </summary>
            public const string Path = "/";
        }
    }
}
