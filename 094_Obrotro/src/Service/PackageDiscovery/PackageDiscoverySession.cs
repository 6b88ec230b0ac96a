/*
 * Discovers packages under a root location: StartDiscovery opens a PowerShell runspace, asks the
 * admin functions for candidate files, then processes them on a worker thread and returns at once.
 * Each .appv file becomes a package whose manifest and icons are zipped and their sizes summed;
 * packages within MaxProgressResultSize go to the normal queue, larger ones are split into parts
 * on the oversize queue. Other file types are only logged. At the end Status becomes
 * FinishedWithDataWaiting if either queue holds data, else Finished.
 */
using Obrotro.VirtApp.Studio.PowerShellManager;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;

namespace Obrotro.Service.PackageDiscovery
{
	public partial class PackageDiscoverySession : DiscoverySession
	{
		public string DiscoveryRoot { get; set; }
        public bool Recurse { get; set; }
        public bool DiscoverAppV { get; set; }
        public bool DiscoverMsix { get; set; }
        public bool DiscoverAppAttach { get; set; }

        #region Private Members
        private Runspace packageDiscoveryRunspace;
		/// <summary>
		/// Its length becomes ExpectedPackageCount, which counts files later skipped as non-App-V
		/// too.
		/// </summary>
		private FileInfo[] discoveredPackageFileInfos;
		private StartDiscoveryResult startDiscoveryResult;
		#endregion

		#region Constructors
		private PackageDiscoverySession() { }

		private PackageDiscoverySession(Guid discoveryId)
		{
			DiscoveryId = discoveryId;
		}

		public static PackageDiscoverySession Create(StartPackageDiscoveryMessage startPackageDiscoveryMessage)
		{
			var packageDiscoverySession = new PackageDiscoverySession(startPackageDiscoveryMessage.DiscoveryId)
			{
				CommandName = startPackageDiscoveryMessage.CommandName,
				DiscoveryRoot = startPackageDiscoveryMessage.DiscoveryRoot,
				Recurse = startPackageDiscoveryMessage.Recurse,
				DiscoverAppV = startPackageDiscoveryMessage.DiscoverAppV,
				DiscoverMsix = startPackageDiscoveryMessage.DiscoverMsix,
				DiscoverAppAttach = startPackageDiscoveryMessage.DiscoverAppAttach
			};
			return packageDiscoverySession;
		}
		#endregion

		#region Private Methods
		private void InitializeDiscoverySession()
		{
			var rsSessionState = InitialSessionState.CreateDefault();
			rsSessionState.AuthorizationManager = new AuthorizationManager("MiteTo");
            packageDiscoveryRunspace = RunspaceFactory.CreateRunspace(rsSessionState);
            packageDiscoveryRunspace.Open();

            commonAdminFunctions = new CommonAdminFunctions(ref packageDiscoveryRunspace);
        }
		#endregion

		#region Methods
		public override StartDiscoveryResult StartDiscovery()
		{
			startDiscoveryResult = new StartDiscoveryResult(this);
			// Runspace setup is outside the try, so a failure there reaches the caller instead of
			// marking the session Failed.
			InitializeDiscoverySession();
			try
			{
				InitializeDiscovery();
				// Not awaited: the worker runs on, so the returned result's Status shows whatever
				// point it has reached when read.
				ProcessDiscoveryAsync();
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "StartDiscovery");
				// Failed makes later progress calls return without packages.
				Status = DiscoveryStatus.Failed;
				Message = ex.Message;
			}
			return startDiscoveryResult;
		}

		public void InitializeDiscovery()
		{
			discoveredPackageFileInfos = commonAdminFunctions.InitializePackageDiscovery(DiscoveryRoot, Recurse, DiscoverAppV, DiscoverMsix, DiscoverAppAttach);
			ExpectedPackageCount = discoveredPackageFileInfos.Count();
		}

		private async Task ProcessDiscoveryAsync()
		{
			try
			{
				await Task.Run(() =>
				{
					// Status is written from a worker thread and read by progress calls; the queue
					// and the finishing Status are guarded by queueLock.
					Status = DiscoveryStatus.Discovering;
					foreach (var file in discoveredPackageFileInfos)
					{
						try
						{
							DiscoveredPackage discoveredPackage = null;
							if (Path.GetExtension(file.Name).Equals(".appv", StringComparison.OrdinalIgnoreCase))
							{

								var discoveredAppVPackage = new DiscoveredSingleAdminPackage(file);
								discoveredPackage = discoveredAppVPackage;
								Logger.LogMessage($"PackageDiscoverySession is discovering information for App-V package {discoveredAppVPackage.Name}", "ProcessDiscoveryAsync");
								var packageManifest = (AppVPackageManifest)discoveredAppVPackage.PackageManifest;
								var packageManifestXml = packageManifest.ToString();
								discoveredPackage.ZippedManifestBytes = DataCompressor.Zip(packageManifestXml);
								// The summed CompressedDataSize is what both the oversize check
								// and the progress batching compare against MaxProgressResultSize.
								discoveredPackage.CompressedDataSize += discoveredAppVPackage.CompressedManifestXml.Length;

								foreach (var appId in discoveredAppVPackage.AppIdList)
								{
									var icon = packageManifest.GetIcon(appId);
									if (icon != null)
									{
										try
										{
											string compressedIcon = Convert.ToBase64String(DataCompressor.Zip(icon));
											discoveredAppVPackage.CompressedIcons.Add(appId, compressedIcon);
											// Icon cost is the Base64 length, about 4/3 of the
											// zipped bytes; a failing icon is logged and left out
											// without failing the package.
											discoveredAppVPackage.CompressedDataSize += compressedIcon.Length;
										}
										catch (Exception ex)
										{
											Logger.LogError(string.Format(CultureInfo.InvariantCulture, "Failed to get compressed icon data for AppId {0}.", appId), ex, "ProcessDiscoveryAsync");
										}
									}
								}
								TotalDiscoveredPackageCount++;
								// With the default limit of 1,000,000, a package of 2,500,000
								// takes the oversize route, while one of exactly 1,000,000 stays
								// in the normal queue.
								if (discoveredPackage.CompressedDataSize > MaxProgressResultSize)
								{
									var packagePart = discoveredPackage;
									// Splitting repeats on each returned part until it returns
									// null, queueing the original object first and every later
									// part in order.
									var splitPart = packagePart.SplitOversizePackage(MaxProgressResultSize);
									OversizeDiscoveredPackages.Enqueue(packagePart);
									while (splitPart != null)
									{
										packagePart = splitPart;
										splitPart = packagePart.SplitOversizePackage(MaxProgressResultSize);
										OversizeDiscoveredPackages.Enqueue(packagePart);
									}
								}
								else
								{
									lock (queueLock)
									{
										DiscoveredPackages.Enqueue(discoveredPackage);
									}
								}
							}
							else
							{
								Logger.LogMessage($"The PackageDiscoverySession did not process {file.Name} because only App-V discovery is implemented.", "ProcessDiscoveryAsync");
							}
						}
						catch (Exception ex)
						{
							// One bad file is logged and noted in Message, and the loop moves on
							// to the next file.
							Logger.LogError("An error occcured whist discovering the package details.", ex, "ProcessDiscoveryAsync");
							Message = "One ore more packages encountered an unexpected error during the discovery. Please check the VDA logs for details.";
						}
					}
				});
				// Decided under queueLock so a concurrent progress call sees either the queued
				// data or the final Status.
				lock (queueLock)
				{
					if (DiscoveredPackages.Any() || OversizeDiscoveredPackages.Any())
					{
						Status = DiscoveryStatus.FinishedWithDataWaiting;
					}
					else
					{
						Status = DiscoveryStatus.Finished;
					}
				}
			}
			catch (Exception ex)
			{
				// Reached when the worker task faults outside the per-file catch, for example if
				// the file list is null.
				Status = DiscoveryStatus.Failed;
				Message = ex.Message;
			}
		}
		#endregion
	}
}
