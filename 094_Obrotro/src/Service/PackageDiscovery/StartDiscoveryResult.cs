/*
 * Serializable reply to a start command; command name, id, expected count and status read live
 * from the session, so they reflect it when serialized, not when built.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Obrotro.Service.PackageDiscovery
{
	public class StartDiscoveryResult
	{
		private DiscoverySession parentDiscoverySession;

		private string message;

		public string CommandName => parentDiscoverySession.CommandName;

		public Guid DiscoveryId => parentDiscoverySession.DiscoveryId;

		public int ExpectedPackageCount => parentDiscoverySession.ExpectedPackageCount;

		[JsonConverter(typeof(StringEnumConverter))]
		public DiscoveryStatus Status => parentDiscoverySession.Status;

		/// <summary>
		/// Fixed in UTC when the result is constructed.
		/// </summary>
		public DateTime StartTime { get;  } = DateTime.UtcNow;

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

		public StartDiscoveryResult(DiscoverySession discoverySession)
		{
			parentDiscoverySession = discoverySession;
		}
	}
}
