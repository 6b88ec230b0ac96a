/*
 * Builds a prepare-discovery command from JSON text. Create deserializes the text with Json.NET
 * and then validates it, so it only returns objects whose CommandName matched the expected task.
 */
using System;
using Obrotro.VirtApp.Vda.Common;
using Newtonsoft.Json;
using System.Globalization;

namespace Obrotro.Service.PackageDiscovery
{
    /// <summary>
    /// Represents the environment data neccessary to prepare an AppV Server discovery.
    /// </summary>
    public class PrepareAppVServerDiscoveryMessage : DiscoveryCommandMessage
    {
        private PrepareAppVServerDiscoveryMessage()
        { }

        public static PrepareAppVServerDiscoveryMessage Create(string commandMessge)
        {
            var prepareAppVServerDiscoveryMessage = JsonConvert.DeserializeObject<PrepareAppVServerDiscoveryMessage>(commandMessge);
            prepareAppVServerDiscoveryMessage.ValidateParameters();
            return prepareAppVServerDiscoveryMessage;
        }

        protected override void ValidateParameters()
        {
            // The name must equal the RequestTask.PrepareAppVServerDiscovery enum member name
            // exactly. The string comparison is ordinal and case-sensitive, so a name differing
            // only in case, or a missing (null) name, throws.
            if (CommandName != Enum.GetName(typeof(RequestTask), RequestTask.PrepareAppVServerDiscovery))
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The Command {0} is not valid for starting an AppVServer discovery session", CommandName));
        }
    }
}
