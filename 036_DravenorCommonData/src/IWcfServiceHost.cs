namespace Dravenor.Common.Data
{
	/// <summary>
	/// Encapsulates the life time of a WCF service host.
	/// </summary>
	public interface IWcfServiceHost
	{
		/// <summary>
		/// Starts the WCF service host.
		/// </summary>
		void Start();

		/// <summary>
		/// Stops the WCF service host.
		/// </summary>
		void Stop();

		/// <summary>
		/// Gets the port that the host uses to publish endpoints.
		/// </summary>
		int HostingPort {get;}
	}
}
