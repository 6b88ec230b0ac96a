using System;
using Obrotro.VirtApp.Vda.Common;
using Newtonsoft.Json;
using System.Globalization;

namespace Obrotro.Service.PackageDiscovery
{
    /// <summary>
    /// Represents the environment data neccessary to perform an AppV Server discovery.
    /// </summary>
    public class StartAppVServerDiscoveryMessage : DiscoveryCommandMessage
    {
        /// <summary>
        /// Gets or sets the management server URL.  Value shoud be of the form:
        /// [protocol]://[servername]:[port]
        /// WARNING! Some AppV Server endpoints will prohibit connections that specify a port number.
        /// </summary>
        /// <remarks>
        /// Value is of the form [protocol]://[servername]:[port]
        /// WARNING! Some AppV Server endpoints will prohibit connections that specify a port number.
        /// </remarks>
        /// <value>  
        /// The management server URL.
        ///  </value>
        public string ManagementServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the publishing server URL.
        /// Value is of the form [protocol]:://[host]:[port]
        /// Port is required.
        /// </summary>
        public string PublishingServerUrl { get; set; }

        private StartAppVServerDiscoveryMessage()
        { }

        /// <summary>
        /// Deserializes and validates in one step, so every returned message has passed the checks.
        /// </summary>
        public static StartAppVServerDiscoveryMessage Create(string commandMessge)
        {
            var startAppVServerDiscoveryMessage = JsonConvert.DeserializeObject<StartAppVServerDiscoveryMessage>(commandMessge);
            startAppVServerDiscoveryMessage.ValidateParameters();
            return startAppVServerDiscoveryMessage;
        }

        protected override void ValidateParameters()
        {
            if (CommandName != Enum.GetName(typeof(RequestTask), RequestTask.StartAppVServerDiscovery))
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The Command {0} is not valid for starting an AppVServer discovery session", CommandName));
            
            // Throws UriFormatException for a missing or malformed URL before the scheme test.
            var managementServerUriScheme = new Uri(ManagementServerUrl);
            if (!managementServerUriScheme.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
                !managementServerUriScheme.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("The ManagementServerUrl must specify either an http or https scheme");
            
            if (ManagementServerUrl.EndsWith(":" + managementServerUriScheme.Port.ToString(), true, CultureInfo.InvariantCulture))
                throw new InvalidOperationException("The ManagementServerUrl should not specify a port number");

            var publishingServerUri = new Uri(PublishingServerUrl);
            if (!publishingServerUri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
                !publishingServerUri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("The PublishingServerUrl must specify either an http or https scheme");

            if (!PublishingServerUrl.EndsWith(":" + publishingServerUri.Port.ToString(), true, CultureInfo.InvariantCulture))
                throw new InvalidOperationException("The PublishingServerUrl must specify a port number");
        }
    }
}
