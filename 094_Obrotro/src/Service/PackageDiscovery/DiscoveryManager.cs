/*
 * Routes JSON command messages to discovery sessions keyed by discovery id. Each entry point
 * parses its message with a Create method, which throws on invalid input, then checks one
 * dictionary kept across calls. App-V server discovery takes a prepare call that registers the
 * session and a later start call that fills in its server details. Package discovery registers and
 * starts in one call, and progress reports look up either kind.
 */
using System;
using System.Collections.Generic;

namespace Obrotro.Service.PackageDiscovery
{
    internal class DiscoveryManager
    {
        /// <summary>
        /// Holds both session kinds under their base type; nothing in this class removes an entry,
        /// so an id stays taken after its session ends.
        /// </summary>
        private readonly Dictionary<Guid, DiscoverySession> DiscoverySessions = new Dictionary<Guid, DiscoverySession>();

        public PrepareAppVServerDiscoveryResult PrepareAppVServerDiscovery(string commandMessage)
        {
            var prepareAppVServerDiscoveryMessage = PrepareAppVServerDiscoveryMessage.Create(commandMessage);
            if (DiscoverySessions.ContainsKey(prepareAppVServerDiscoveryMessage.DiscoveryId))
            {
                throw new InvalidOperationException($"The Discovery Manager is already running a discovery with the id '{prepareAppVServerDiscoveryMessage.DiscoveryId}'");
            }
            var appVServerDiscoverySession = AppVServerDiscoverySession.Prepare(prepareAppVServerDiscoveryMessage);
            DiscoverySessions.Add(appVServerDiscoverySession.DiscoveryId, appVServerDiscoverySession);
            return new PrepareAppVServerDiscoveryResult(appVServerDiscoverySession);
        }

        public StartDiscoveryResult StartAppVServerDiscovery(string commandMessage)
        {
            var startAppVServerDiscoveryMessage = StartAppVServerDiscoveryMessage.Create(commandMessage);
            if (DiscoverySessions.ContainsKey(startAppVServerDiscoveryMessage.DiscoveryId))
            {
                // The cast assumes the id belongs to a prepared App-V server session; an id
                // registered by package discovery makes it throw InvalidCastException.
                var discoverySession = (AppVServerDiscoverySession)DiscoverySessions[startAppVServerDiscoveryMessage.DiscoveryId];
                discoverySession.CommandName = startAppVServerDiscoveryMessage.CommandName;
                discoverySession.ManagementServerUrl = startAppVServerDiscoveryMessage.ManagementServerUrl;
                discoverySession.PublishingServerUrl = startAppVServerDiscoveryMessage.PublishingServerUrl;
                // Server addresses and credentials arrive only with the start message, so they are
                // set here just before discovery begins.
                discoverySession.Credential = startAppVServerDiscoveryMessage.Credential;
                return discoverySession.StartDiscovery();
            }
            else
            {
                throw new InvalidOperationException($"The Discovery Manager is not running a discovery with the id '{startAppVServerDiscoveryMessage.DiscoveryId}'");
            }
        }

        public StartDiscoveryResult StartPackageDiscovery(string commandMessage)
        {
            var startPackageDiscoveryMessage = StartPackageDiscoveryMessage.Create(commandMessage);
            if (DiscoverySessions.ContainsKey(startPackageDiscoveryMessage.DiscoveryId))
            {
                throw new InvalidOperationException($"The Discovery Manager is already running a discovery with the id '{startPackageDiscoveryMessage.DiscoveryId}'");
            }
            var discoverySession = PackageDiscoverySession.Create(startPackageDiscoveryMessage);
            DiscoverySessions.Add(discoverySession.DiscoveryId, discoverySession);
            // The session is registered before it starts, so even a start that throws or records
            // Failed keeps the id in use.
            return discoverySession.StartDiscovery();
        }
        public DiscoveryProgressResult ReportDiscoveryProgress(string commandMessage)
        {
            var reportDiscoveryMessage = ReportDiscoveryMessage.Create(commandMessage);
            if (DiscoverySessions.ContainsKey(reportDiscoveryMessage.DiscoveryId))
            {
                var discoverySession = DiscoverySessions[reportDiscoveryMessage.DiscoveryId];
                // Overwrites the session's command name, so this result and later ones echo the
                // reporting command.
                discoverySession.CommandName = reportDiscoveryMessage.CommandName;
                var discoveryProgressResult = new DiscoveryProgressResult(discoverySession);
                // The result is built first so the session can add packages and their sizes to it
                // in place.
                discoverySession.ReportDiscoveryProgress(discoveryProgressResult);
                return discoveryProgressResult;
            }
            else
            {
                throw new InvalidOperationException($"The Discovery Manager is not running a discovery with the id '{reportDiscoveryMessage.DiscoveryId}'");
            }
        }
    }
}
