/*
 * Derives the cloud service address and signed credentials from the host id, private key and
 * customer id stored in VuemValues. HasValidFMATrustData checks the same preconditions that
 * GetFMATrustAuthContext throws on, so callers can test before building a context. The host id is
 * never sent raw; it is replaced by a SHA-256 based short value.
 */
using System;
using System.Text;
using Obrotro.Wem.Cloud.Apis;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Dravenor.Common.Data
{

	public static class FMATrustHelper
	{

        /// <summary>
        /// Expression-bodied, so every read recomputes the FQDN from current settings.
        /// </summary>
        public static string CloudServiceFQDN => GetCloudServiceFQDN();

		public static string AgentIdentifier
		{
			get
			{
				var hostId = VuemValues.VdaHostId;
				if (string.IsNullOrEmpty(hostId))
					return null;

				// For example, machine "PC1" gives "PC1@" followed by the eight dot-separated
				// numbers from GetSafeVdaHostShortValue; null when no host id is set.
				return $"{Environment.MachineName}@{GetSafeVdaHostShortValue(hostId)}";
			}
		}

		public static bool HasValidFMATrustData
		{
			get {
				if (string.IsNullOrEmpty(VuemValues.VdaHostId) || string.IsNullOrEmpty(VuemValues.VdaPrivateKey) || string.IsNullOrEmpty(VuemValues.VdaCustomerId))
					return false;

				if (string.IsNullOrEmpty(CloudServiceFQDN))
					return false;

				return true;
			}
		}

		public static FMATrustAuthContext GetFMATrustAuthContext(string serviceUrl)
		{
			string url;

			string hostId = VuemValues.VdaHostId;
			string privateKey = VuemValues.VdaPrivateKey;
			string customerId = VuemValues.VdaCustomerId;

			if (String.IsNullOrEmpty(hostId) || string.IsNullOrEmpty(privateKey) || string.IsNullOrEmpty(customerId))
				throw new ArgumentException("FMA Credential was not ready");

            var fqdn = CloudServiceFQDN;
			if (string.IsNullOrEmpty(fqdn))
				throw new ArgumentException("Can't get cloud server FQDN, pls check registry and debugoverride setting");
			// Builds scheme, FQDN, service path and serviceUrl, trims trailing slashes and
			// backslashes, then appends "?". A serviceUrl of "users/" therefore ends in "users?".
			url = $@"{Tags.Transport.Scheme}{fqdn}{Tags.WemService.Path}{serviceUrl}".TrimEnd('/','\\');
			url = url + "?";

			var shortHostId = GetSafeVdaHostShortValue(hostId);

			var machineName = Environment.MachineName;

			// The string that gets signed is the URL, customer id, short host id and machine name
			// joined with "&".
			string authKey = Obrotro.Wem.Cloud.Apis.CCAuthHelper.CreateServiceKey($@"{url}&{customerId}&{shortHostId}&{machineName}", privateKey, CCAuthHelper.VDAServiceName, hostId);

			if (string.IsNullOrEmpty(authKey))
			{
				throw new ArgumentException("Can't get Authkey, please make sure host id & key are valid");
			}

			return new FMATrustAuthContext
			{
				CloudServiceFQDN = fqdn,
				CloudServiceUrl = url,
				CustomerId = customerId,
				VdaHostId = shortHostId,
				MachineName = machineName,
				ServiceKey = authKey
			};

		}

        /// <summary>
        /// Accepts only DNS names and IPv4 addresses; IPv6, empty and malformed values return
        /// false.
        /// </summary>
        private static bool IsFormat(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            var success = Uri.CheckHostName(value);
            if (success == UriHostNameType.Dns ||
                success == UriHostNameType.IPv4)
                return true;
            return false;
        }

        /// <summary>
        /// A well-formed override wins. Otherwise the FQDN is derived from the customer id and the
        /// routing template URI, and null is returned when either is missing.
        /// </summary>
        private static string GetCloudServiceFQDN()
		{
			var serviceFQDN = VuemValues.CloudServiceAddressOverride;
            
			if (IsFormat(serviceFQDN))
                return serviceFQDN;


			var customerId = VuemValues.VdaCustomerId;
			if (string.IsNullOrEmpty(customerId))
				return null;

			var serviceAddress =
				CvadRegistryHelper.VdaState.RoutingTemplateUri;
			if (string.IsNullOrEmpty(serviceAddress))
				return null;

			return CloudServerHelper.GetServerFQDNViaServiceAddress(customerId, serviceAddress);
		}

		/// <summary>
		/// Hashes a fixed prefix plus the value with SHA-256 and reads all 32 bytes as eight UInt32
		/// values in the machine's byte order. The result is eight decimal numbers, each from 0 to
		/// 4294967295, joined with dots.
		/// </summary>
		private static string GetSafeVdaHostShortValue(string value)
		{
			List<string> parts = new List<string>();
			using (SHA256 sha256Hash = SHA256.Create())
			{
				byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes("hash salt" + value));
				for (int i = 0; i < 8; i++)
				{
					parts.Add(BitConverter.ToUInt32(bytes, i * 4).ToString());
				}
			}

			return string.Join(".", parts);
		}

	}
}
