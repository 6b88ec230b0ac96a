namespace Dravenor.Common.Data
{
	/// <summary>
	/// Describes the available options for service key verification.
	/// </summary>
	public enum ServiceKeyAuthMode
	{
		/// <summary>
		/// Service key verification disabled, all traffic to WCF is allowed.
		/// </summary>
		None,
		/// <summary>
		/// Only Vuem Connector can communicate with our services
		/// </summary>
		Connector,
		/// <summary>
		/// Version !=  5.3
		/// </summary>
		FMATrust,

		// Names other parts use for these values.
		RequestedByClient = None,
		UseConnectorHost = Connector,
		ConnectorSTSAuth = Connector,
		UseFMATrust = FMATrust,
		FMATrustAuth = FMATrust,
		ServiceKey = Connector
	}
}
