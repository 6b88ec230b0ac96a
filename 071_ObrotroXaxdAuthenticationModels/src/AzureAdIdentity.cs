namespace Obrotro.Xaxd.Authentication.Models
{
	using System;
	using System.Security.Principal;

	/// <summary>
	/// Represents an Azure AD user.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public sealed class AzureAdIdentity : GenericIdentity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AzureAdIdentity"/> class.
		/// </summary>
		/// <param name="name">The name of the user on whose behalf the code is running.</param>
		/// <param name="isSelf">Is the caller self user.</param>
		/// <param name="duration">The duration of identity (Session).</param>
		/// <param name="isAuthenticated">Is user Authenticated.</param>
		public AzureAdIdentity(string name, bool isSelf, TimeSpan? duration, bool isAuthenticated)
			: base(name, "AzureAd")
		{
			this.IsSelf = isSelf;
			// Null means no session length was supplied. Callers must handle the null case rather
			// than assume a zero or default length.
			this.Duration = duration;
			// This flag replaces the base class's own check, which treats any non-empty name as
			// authenticated. So a named user can still report false, as the shared anonymous
			// principal does, and the value can only be set here.
			this.IsAuthenticated = isAuthenticated;
		}

		/// <summary>
		/// Gets a value indicating whether the user has been authenticated.
		/// </summary>
		public override bool IsAuthenticated { get; }

		/// <summary>
		/// Gets an identifier representing how the user has been authenticated.
		/// </summary>
		public override string AuthenticationType => "azuread";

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
