using Obrotro.VirtApp.Vda.Common;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Obrotro.Service.PackageDiscovery
{
    /// <summary>
    /// This class repesents the MiteTo ReportDiscovery command message
    /// </summary>
    public class ReportDiscoveryMessage : DiscoveryCommandMessage
    {
        /// <summary>
        /// Serves as a default constructor when deserializing the Json.
        /// </summary>
        private ReportDiscoveryMessage() { }

        /// <summary>
        /// Creates a new instance of the <see cref="ReportDiscoveryMessage"/> from a provided Json encoded commandMessage.
        /// </summary>
        /// <param name="commandMessge">The json encoded string used to initialize the class.</param>
        /// <returns></returns>
        public static ReportDiscoveryMessage Create(string commandMessge)
        {
            // Validation runs before the instance is returned, so a mismatched command name throws
            // instead of yielding a message.
            var startPackageDiscovery = JsonConvert.DeserializeObject<ReportDiscoveryMessage>(commandMessge);
            startPackageDiscovery.ValidateParameters();
            return startPackageDiscovery;
        }

        /// <summary>
        /// Validates the parameters of the class. Throws an exception if invalid.
        /// </summary>
        protected override void ValidateParameters()
        {
            // Only the command name is checked; the discovery id is looked up later by the
            // manager, which throws if it is unknown.
            if (CommandName != Enum.GetName(typeof(RequestTask), RequestTask.ReportDiscoveryProgress))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The Command {0} is not valid for reporting the status of a discovery session", CommandName));
            }
        }
    }
}
