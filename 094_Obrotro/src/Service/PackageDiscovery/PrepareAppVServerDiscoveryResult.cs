/*
 * Serializable reply to the App-V server prepare command, exposing the session's id, command name
 * and its public key modulus and exponent as Base64.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Obrotro.Service.PackageDiscovery
{
	public class PrepareAppVServerDiscoveryResult
	{
		private AppVServerDiscoverySession parentDiscoverySession;
		private string message;

		public string CommandName => parentDiscoverySession.CommandName;

		public bool OeapPadding { get; } = true;

		public Guid DiscoveryId => parentDiscoverySession.DiscoveryId;

		[JsonConverter(typeof(StringEnumConverter))]
		public DiscoveryStatus Status { get; }

		public string PublicKeyModulus => Convert.ToBase64String(parentDiscoverySession.PublicKey.Modulus);

		public string PublicKeyExponent => Convert.ToBase64String(parentDiscoverySession.PublicKey.Exponent);

		public string Message
		{
			get
			{
				return message ?? parentDiscoverySession.Message;
			}
			set
			{
				message = value;
			}
		}

		public PrepareAppVServerDiscoveryResult(AppVServerDiscoverySession discoverySession)
		{
			parentDiscoverySession = discoverySession;
		}
	}
}
