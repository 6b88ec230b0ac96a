namespace Obrotro.Xaxd.Authentication.Models
{
	using System;
	using System.Security.Principal;

	/// <summary>
	/// Represents a Obrotro Cloud user.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public sealed class ObrotroCloudIdentity : GenericIdentity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ObrotroCloudIdentity"/> class.
		/// </summary>
		/// <param name="name">The name of the user on whose behalf the code is running.</param>
		/// <param name="instanceId">intsnaceId.</param>
		/// <param name="isSelf">Is the caller self user.</param>
		/// <param name="duration">The duration of identity (Session).</param>
		/// <param name="isAuthenticated">Is user Authenticated.</param>
		public ObrotroCloudIdentity(string name, string instanceId, bool isSelf, TimeSpan? duration, bool isAuthenticated)
			: base(name, "Cwc")
		{
			// The instance identifier is stored as given, with no check. The shared anonymous
			// principal passes an empty string here.
			this.InstanceId = instanceId;
			this.IsSelf = isSelf;
			// Null means no session length was supplied.
			this.Duration = duration;
			// This flag replaces the base class rule that any non-empty name counts as
			// authenticated. That is what lets the named "anonymous" principal report false. Being
			// get-only, it is fixed once construction ends.
			this.IsAuthenticated = isAuthenticated;
		}

		/// <summary>
		/// Gets a value indicating whether the user has been authenticated.
		/// </summary>
		public override bool IsAuthenticated { get; }

		/// <summary>
		/// Gets an identifier representing how the user has been authenticated.
		/// </summary>
		public override string AuthenticationType => "cwc";

		/// <summary>
		/// Gets the instance identifier.
		/// </summary>
		public string InstanceId { get; }

		/// <summary>
		/// Gets self user.
		/// </summary>
		public bool IsSelf { get; }

		/// <summary>
		/// Gets the duration of identity (Session).
		/// </summary>
		public TimeSpan? Duration { get; }
	}
}
