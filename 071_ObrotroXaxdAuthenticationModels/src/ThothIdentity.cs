namespace Obrotro.Xaxd.Authentication.Models
{
	using System;
	using System.Security.Principal;

	/// <summary>
	/// Represents a Thoth user.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public sealed class ThothIdentity : GenericIdentity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ThothIdentity"/> class.
		/// </summary>
		/// <param name="name">The name of the user on whose behalf the code is running.</param>
		/// <param name="duration">The duration of identity (Session).</param>
		/// <param name="isAuthenticated">Is user Authenticated.</param>
		public ThothIdentity(string name, TimeSpan? duration, bool isAuthenticated)
			: base(name, "Toth")
		{
			// Null means no session length was given, so readers must handle the null case
			// themselves.
			this.Duration = duration;
			// This flag overrides the base class rule that a non-empty name means authenticated.
			// The caller's value is the only source, and it cannot change after construction.
			this.IsAuthenticated = isAuthenticated;
		}

		/// <summary>
		/// Gets a value indicating whether the user has been authenticated.
		/// </summary>
		public override bool IsAuthenticated { get; }

		/// <summary>
		/// Gets an identifier representing how the user has been authenticated.
		/// </summary>
		public override string AuthenticationType => "thoth";

		/// <summary>
		/// Gets the duration of identity (Session).
		/// </summary>
		public TimeSpan? Duration { get; }
	}
}
