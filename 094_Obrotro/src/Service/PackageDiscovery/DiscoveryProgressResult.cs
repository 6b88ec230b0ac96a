/*
 * Serializable progress snapshot for one session: most properties read through to the owning
 * session when serialized, while Packages and CompressedDataSize hold the batch the session fills
 * during a report call. Message prefers a value set on this result over the session's.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Obrotro.Service.PackageDiscovery
{
	public class DiscoveryProgressResult
	{
		private DiscoverySession parentDiscoverySession;

		private string message;

		public string CommandName => parentDiscoverySession.CommandName;

		public Guid DiscoveryId => parentDiscoverySession.DiscoveryId;

		[JsonIgnore]
		public int CompressedDataSize
		{
			get;
			set;
		}

		[JsonConverter(typeof(StringEnumConverter))]
		public DiscoveryStatus Status => parentDiscoverySession.Status;

		public int ExpectedPackageCount => parentDiscoverySession.ExpectedPackageCount;

		public int TotalDiscoveredPackageCount => parentDiscoverySession.TotalDiscoveredPackageCount;

		public int TotalReportedPackageCount => parentDiscoverySession.TotalReportedPackageCount;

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

		public int PercentComplete
		{
			get
			{
				if (Status == DiscoveryStatus.Pending)
				{
					return 0;
				}
				if (Status == DiscoveryStatus.Finished || ExpectedPackageCount == 0)
				{
					return 100;
				}
				if (TotalDiscoveredPackageCount == 0)
				{
					return 0;
				}
				// Uses reported, not discovered, packages: 3 of 8 reported gives 37.5, which
				// Convert.ToInt32 rounds to the even neighbour 38.
				return Convert.ToInt32((Convert.ToDecimal(TotalReportedPackageCount) / Convert.ToDecimal(ExpectedPackageCount)) * 100M);
			}
		}

		public List<DiscoveredPackage> Packages = new List<DiscoveredPackage>();

		private DiscoveryProgressResult()
		{
		}

		internal DiscoveryProgressResult(DiscoverySession discoverySession)
		{
			parentDiscoverySession = discoverySession;
		}
	}
}
