/*
 * Base for JSON command messages that carry a command name, a discovery id and optional
 * credentials. Each subclass checks its own fields in ValidateParameters.
 */
using System;
using Newtonsoft.Json;

namespace Obrotro.Service.PackageDiscovery
{
    public abstract class DiscoveryCommandMessage
    {
        public string CommandName { get; set; }
        public Guid DiscoveryId { get; set; }
       
        public AppVServerDiscoverySession.CredentialManager Credential { get; set; }

        protected DiscoveryCommandMessage()
        { }

        protected abstract void ValidateParameters();
    }
}
