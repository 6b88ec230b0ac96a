namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Permissions;
    using Obrotro.Authentication.UserCredentialServices;
    using Microsoft.Win32;

    /// <summary>
    /// This class provides a set of static methods that provide an interface to host the certificates required
    /// to provide virtual smartcards
    /// </summary>
    public static class ManagedCertificates
    {
        /// <summary>
        /// Each virtual smart card is backed by a certificate. The thumbprint of each certificate is
        /// also a key in a local machine hive. The value is the same, but the hive provides an independent
        /// 'manifest' of the certificates currently created. This means that the list can be enumerated
        /// and any certificate foun in the list - that can't be found in the certificate store - indicates
        /// an ungraceful shutdown. Any certificates that are found by this mechanism will be removed when the agent
        /// is started
        /// </summary>
        public const string ManagedCertificatesKeyHive = @"Software\Obrotro\Authentication\VirtualSmartcard";

        /// <summary>
        /// The Obrotro Crypto provider brand
        /// </summary>
        public const string ObrotroCsp = @"ObrotroVirtualSmartcardCsp";

        /// <summary>
        /// The Obrotro Crypto Key Storage provider brand
        /// </summary>
        public const string ObrotroKsp = @"Obrotro Virtual Smartcard Key Storage Provider";

        /// <summary>
        /// The prefix to allow key handles to reference keys on the 'virtual smartcard'
        /// </summary>
        public const string ContainerPrefix = @"\\.\VirtualSmartcard\";

        /// <summary>
        /// The RSA full provider type
        /// </summary>
        private const int RsaFullProviderType = 1;

        /// <summary>
        /// The lock that protects the shut down flag
        /// </summary>
        private static readonly object ShutdownLock = new object();

        /// <summary>
        /// Indicates whether the service is shutting down. If this is true, no new certificates will be created
        /// </summary>
        private static bool _shuttingDown = false;

        /// <summary>
        /// Find all thumbprints that have been hosted by this service
        /// </summary>
        /// <returns>The current list of thumbprints</returns>
        public static string[] List()
        {
            // The registry value names are the thumbprints; each value holds the same thumbprint,
            // so the names alone form the list.
            using (var key = OpenHive())
            {
                return key.GetValueNames();
            }
        }

        /// <summary>
        /// Install the given certificate (or host certificate)
        /// </summary>
        /// <param name="constCertificate">The certificate to serve via a virtual smartcard</param>
        public static void InstallCertificate(X509Certificate2 constCertificate)
        {
            // Holding the shutdown lock for the whole install means ShutDown cannot set the flag
            // halfway through, so an install either finishes and is recorded in the registry or
            // never starts.
            lock (ShutdownLock)
            {
                // Once shutdown has begun no new certificates are added, so the cleanup in
                // ShutDown does not race with fresh installs.
                if (_shuttingDown)
                {
                    return;
                }

                // Work on a fresh instance built from the raw bytes so the caller's certificate
                // object and its handle are neither changed nor disposed here.
                using (var certificate = new X509Certificate2(constCertificate.RawData))
                {
                    // Add the providede certificate to our certificates
                    var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

                    store.Open(OpenFlags.ReadWrite);
                    try
                    {
                        store.Add(certificate);
                    }
                    finally
                    {
                        store.Close();
                    }

                    // Keep a record of this certificate, so that on an ungraceful shutdown it can be removed from the certificate store
                    using (var managedCertificates = OpenHive())
                    {
                        // The registry record is written before the key is bound, so if binding or
                        // the second store add fails the thumbprint is still listed and
                        // DeleteCertificates removes the plain certificate later.
                        managedCertificates.SetValue(certificate.Thumbprint, certificate.Thumbprint);
                    }

                    // Open the key-container and host the certificate and key as a virtual smartcard
                    var container = Obrotro.Authentication.UserCredentialServices.Configuration.IsVirtualSmartcardKspToggledOn ?
                        BindKspKeyToCertificate(certificate)
                        : BindCspKeyToCertificate(certificate);

                    // Add the 'virtual smartcard' to our certificates
                    try
                    {
                        // The store is reopened because it was closed after the first add; this
                        // second add stores the copy that carries the virtual smart card private
                        // key.
                        store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                        store.Open(OpenFlags.ReadWrite);
                        try
                        {
                            store.Add(container);
                        }
                        finally
                        {
                            store.Close();
                        }
                    }
                    finally
                    {
                        // The container may hold a provider or key handle; disposing it after the
                        // add releases that handle.
                        container?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Binds the certificate to a CSP key container named by the prefix plus thumbprint,
        /// opening an existing key only, so a container the provider does not already know fails
        /// instead of creating a new key.
        /// </summary>
        private static X509Certificate2 BindCspKeyToCertificate(X509Certificate2 certificate)
        {
            Logging.TraceInformation("ManagedCertificates.BindCspKeyToCertificate");

            // Open the key-container and host the certificate and key as a virtual smartcard
            var parameters = new CspParameters(RsaFullProviderType, ObrotroCsp, ContainerPrefix + certificate.Thumbprint)
            {
                Flags = CspProviderFlags.UseExistingKey
            };
            var containerCertificate = new RSACryptoServiceProvider(parameters);
            var container = new X509Certificate2(certificate);
            container.PrivateKey = containerCertificate;
            return container;
        }


        /// <summary>
        /// Opens the KSP key under the same prefix plus thumbprint name and returns a copy of the
        /// certificate joined to that key.
        /// </summary>
        private static X509Certificate2 BindKspKeyToCertificate(X509Certificate2 certificate)
        {
            Logging.TraceInformation("ManagedCertificates.BindKspKeyToCertificate");

            var keyName = ContainerPrefix + certificate.Thumbprint;
            var cngProvider = new CngProvider(ObrotroKsp);
            using (var ksgKey = CngKey.Open(keyName, cngProvider))
            {
                var rsaKeyDetails = new RSACng(ksgKey);
                // The returned copy keeps the key association after the CngKey handle opened here
                // is disposed.
                return certificate.CopyWithPrivateKey(rsaKeyDetails);
            }
        }

        /// <summary>
        /// Get the certificate associated with the given thumbprint and host it via the virtual smartcard
        /// </summary>
        /// <param name="thumbprint">The thumbprint to identify the certificate. This is effectively used as the container name</param>
        /// <returns>The certificate, or `null` if the certificate could not be found in the certificate store</returns>
        public static X509Certificate2 FindCertificate(string thumbprint)
        {
            // A null thumbprint gives null rather than an exception, which lets
            // ExtractCertificateName fall back to showing the raw hash.
            if (thumbprint == null)
            {
                return null;
            }

            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = null;

            try
            {
                certificates = store.Certificates;
                foreach (var constCertificate in certificates)
                {
                    // Thumbprint hex may differ in case, so the match ignores case.
                    if (thumbprint.Equals(constCertificate.Thumbprint, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A new instance is returned because FreeNativeHandles resets every
                        // certificate in the enumerated collection in the finally block.
                        return new X509Certificate2(constCertificate);
                    }
                }
            }
            finally
            {
                // Resets each enumerated certificate so its native handle is released now rather
                // than at finalization.
                FreeNativeHandles(certificates);
                store.Close();
            }

            return null;
        }

        /// <summary>
        /// Remove the given certificate from the Windows Certificate Store, and remove the 'scar' from the MY\ky/ManagedCertificates registry
        /// </summary>
        /// <param name="thumbprint">The certificate to remove i.e. certificate thumbprint</param>
        public static void DeleteCertificate(string thumbprint)
        {
            // Removes every store entry with the thumbprint, then the registry record; a missing
            // registry value makes DeleteValue throw after the store removal.
            Logging.TraceInformation("ManagedCertificates::DeleteCertificate() Thumbprint: {0}", thumbprint);

            if (thumbprint == null)
            {
                return;
            }

            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            X509Certificate2Collection certificates = null;
            
            try
            {
                certificates = store.Certificates;

                // Remove all certificates that match the thumbprint, some could be the master while others might be the 'virtual smartcard' of the same thumbprint
                var certificatesToRemove = new List<X509Certificate2>();

                foreach (var constCertificate in certificates)
                {
                    // Both the plain certificate and the key-bound copy share one thumbprint, so
                    // they are collected here and then both removed.
                    if (thumbprint.Equals(constCertificate.Thumbprint, StringComparison.InvariantCultureIgnoreCase))
                    {
                        certificatesToRemove.Add(constCertificate);
                    }
                }

                // Removal happens after enumeration so the collection being walked is not changed.
                foreach (var certificate in certificatesToRemove)
                {
                    store.Remove(certificate);
                }
            }
            finally
            {
                FreeNativeHandles(certificates);
                store.Close();
            }

            // Remove the scar...
            using (var key = OpenHive())
            {
                // If this throws, the store entries are already gone; DeleteCertificates logs the
                // failure and carries on with the rest.
                key.DeleteValue(thumbprint);
            }

            Logging.TraceInformation("ManagedCertificates::DeleteCertificate() OK");
        }

        /// <summary>
        /// Remove all certificates that have been identified by being in the registry
        /// </summary>
        public static void DeleteCertificates()
        {
            Logging.TraceInformation("ManagedCertificates::DeleteCertificates()");

            // First create a list to avoid any implicit list-changed... operations
            var list = new List<string>(List());

            // One failing thumbprint must not stop cleanup of the others, so each is tried on its
            // own.
            foreach (var thumbprint in list)
            {
                try
                {
                    DeleteCertificate(thumbprint);
                }
                catch (Exception e)
                {
                    Logging.TraceWarning("ManagedCertificates::DeleteCertificates() caught exception: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Called only when the service is shut down.
        /// If a shut-down is detected, no more certificates will be created
        /// and any remaining certificates will be removed
        /// </summary>
        public static void ShutDown()
        {
            // The flag is set under the lock so any install already running completes and is
            // registered before the cleanup below lists the registry.
            lock (ShutdownLock)
            {
                _shuttingDown = true;
            }

            DeleteCertificates();
        }

        /// <summary>
        /// Close all native handles
        /// </summary>
        /// <param name="certs">The certificates to have their handles closed</param>
        private static void FreeNativeHandles(X509Certificate2Collection certs)
        {
            // Null is accepted because the callers' finally blocks run even when reading the store
            // failed before the collection was assigned.
            if (certs == null)
            {
                return;
            }

            foreach (var certificate in certs)
            {
                certificate.Reset();
            }
        }

        /// <summary>
        /// Open the registry hive, which is used to manage the managed certificates lifetimes
        /// </summary>
        /// <returns>The registry key</returns>
        private static RegistryKey OpenHive()
        {
            // CreateSubKey opens the key, creating it on first use, so List and SetValue never see
            // a missing key; it is under the current user, not the local machine.
            return Registry.CurrentUser.CreateSubKey(ManagedCertificatesKeyHive);
        }
    }
}
