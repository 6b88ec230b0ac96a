using Obrotro.VirtApp.Vda.Common;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Obrotro.Service.PackageDiscovery
{
	/// <summary>
	/// This class repesents the MiteTo StartPackageDiscovery command message
	/// </summary>
	public class StartPackageDiscoveryMessage : DiscoveryCommandMessage
	{
		/// <summary>
		/// The path to search for packages. This can be an http(s), unc or network mapped path
		/// </summary>
		public string DiscoveryRoot { get; set; }

		/// <summary>
		/// Optional. Whether to recurse the search paths. Default value is false.
		/// </summary>
		public bool Recurse { get; set; }

		/// <summary>
		/// Optional. Whether to discover App-V packages.
		/// </summary>
		public bool DiscoverAppV { get; set; }

		/// <summary>
		/// Optional. Whether to discover MSIX packages.
		/// </summary>
		public bool DiscoverMsix { get; set; }

		/// <summary>
		/// Optional. Whether to discover App Attach packages.
		/// </summary>
		public bool DiscoverAppAttach { get; set; }

		/// <summary>
		/// Serves as a default constructor when deserializing the Json.
		/// </summary>
		private StartPackageDiscoveryMessage() { }

		/// <summary>
		/// Creates a new instance of the <see cref="StartPackageDiscoveryMessage"/> from a provided Json encoded commandMessage.
		/// </summary>
		/// <param name="commandMessge">The json encoded string used to initialize the class.</param>
		/// <returns></returns>
		public static StartPackageDiscoveryMessage Create(string commandMessge)
		{
			// Validation runs before the instance is returned, so a caller never holds a message
			// whose command name or root path has not been checked.
			var startPackageDiscovery = JsonConvert.DeserializeObject<StartPackageDiscoveryMessage>(commandMessge);
			startPackageDiscovery.ValidateParameters();
			return startPackageDiscovery;
		}

		/// <summary>
		/// Validates the parameters of the class. Throws an exception if invalid.
		/// </summary>
		protected override void ValidateParameters()
		{
			// The command name must match the enum member's name exactly; the comparison is
			// ordinal and case-sensitive.
			if (CommandName != Enum.GetName(typeof(RequestTask), RequestTask.StartPackageDiscovery))
			{
				throw new InvalidOperationException($"The Command {CommandName} is not valid for starting a package discovery session");
			}
			// A relative or empty root fails here, so later checks can rely on a parsed absolute
			// URI.
			if (!Uri.TryCreate(DiscoveryRoot, UriKind.Absolute, out Uri discoverRootUri))
			{
				throw new InvalidOperationException("The value of the Discovery Root value must be a valid http(s), unc or network mapped path");
			}
			// UNC roots pass with no further checks; only http(s) and drive-letter roots are
			// examined below.
			if (!discoverRootUri.IsUnc)
			{
				if (discoverRootUri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) || discoverRootUri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
				{
					// MSIX and App Attach flags are cleared rather than rejected, so an http(s)
					// request still runs for App-V only.
					if (DiscoverMsix || DiscoverAppAttach)
					{
						Logger.LogMessage("Warning: MSIX and/or AppAttach package discovery was specified from an http(s) url. Streaming these packages over http is not supported and will be skipped.", "ValidateParameters");
						DiscoverMsix = false;
						DiscoverAppAttach = false;
					}
				}
				else
				{
					// Any absolute URI that is neither UNC nor http(s) lands here, so a local
					// drive such as a fixed disk is rejected by its drive type.
					var drive = new DriveInfo(Path.GetPathRoot(DiscoveryRoot));
					if (drive.DriveType != DriveType.Network)
					{
						throw new InvalidOperationException("The value of the Discovery Root must be a valid http(s), unc or network mapped path");
					}
					Logger.LogMessage("Warning: Package discovery is occuring on a network mapped drive. Ensure that all VDAs that will publish these packages have the same drive mappings.", "ValidateParameters");
				}
			}
		}
	}
}
