using System;
using System.Collections.Generic;
using System.Net;
using System.Security;

namespace JalvaRa.SyncEngine.Zones
{
    /// <summary>Stores user credentials (user + password) for accessing the StorageZoneControllers. Wrapper interface for use within the Sync Engine.</summary>
    public interface IZoneCredentialCache
    {
        /// <summary>Gets credentials to use when connecting to a specific server.</summary>
        /// <param name="zoneBaseUri">Zone URI.</param>
        /// <returns>Return user's credentials from the cache. If no credentials exist or expired, returns cached domain credentials or user's Windows credentials.</returns>
        NetworkCredential GetCredentialsForZone(Uri zoneBaseUri);

        /// <returns>Returns a dictionary containing all <see cref="NetworkCredential"/> entries.</returns>
        IDictionary<Uri, NetworkCredential> GetAllZoneCredentials();

        /// <summary>Modifies the storage for the given URL to use service ticket credentials instead if username and password</summary>
        void SetZoneAuthToWindowsIdentity(Uri zoneBaseUri);

        /// <summary>Modifies the storage for the given URL to have new username and password values</summary>
        void SetZoneAuthToDomainCredentials(Uri zoneBaseUri, string username, SecureString password);

        /// <summary>Modifies the storage for the given URL to have new domain, username and password values</summary>
        void SetZoneAuthToDomainCredentials(Uri zoneBaseUri, string domain, string username, SecureString password);

    }

    /// <summary>
    /// Records which credential source a zone uses: the Windows identity or a stored domain user
    /// name and password.
    /// </summary>
    internal enum ZoneAuthMethod { WindowsIdentity, DomainCredentials }
}
