/*
 * Reports whether a trusted Active Directory network is reachable, plus a nullable current network
 * identifier.
 */
using System;

namespace JalvaRa.Network
{
    public interface INetworkStatusManager
    {
        bool IsTrustedActiveDirectoryNetworkAvailable { get; }
        Guid? CurrentNetworkId { get; }
    }
}
