namespace Obrotro.Xaxd.Authentication.Models
{
	using System.Security.Principal;

	/// <summary>
	/// Contains well known values.
	/// </summary>
	public static class CoreConstants
	{
		/// <summary>
		/// Principle that references anonymous user
		/// </summary>
		public static readonly GenericPrincipal AnonymousUser = new GenericPrincipal(
			new ObrotroCloudIdentity("anonymous", string.Empty, false, null, false),
			new string[] { "User", "Service", "Instance" });
	}
}
