/*
 * Carries the values needed to call a cloud service with a signed service key.
 * GetFMATrustAuthContext builds it.
 */
using System.Security.Cryptography;
using Obrotro.Wem.Cloud.Apis;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Common.Data
{
	public class FMATrustAuthContext
	{
		public string CloudServiceFQDN { get; set; }

		/// <summary>
		/// Ends with "?", as built by GetFMATrustAuthContext.
		/// </summary>
		public string CloudServiceUrl { get; set; }

		public string CustomerId { get; set; }
        
		/// <summary>
		/// Holds the hashed short form of the host id, not the raw value.
		/// </summary>
		public string VdaHostId { get; set; }
		
		public string MachineName { get; set; }

		public string ServiceKey { get; set; }
	}
	
}
