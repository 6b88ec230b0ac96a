using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obrotro.VirtApp.Studio.PowerShellManager;

namespace Obrotro.Service.PackageDiscovery
{
	/// <summary>
	/// Order matters: reporting compares with less-than Discovering, so new values must keep that
	/// ordering.
	/// </summary>
	public enum DiscoveryStatus
	{
		Pending = 0,
		Failed = 1,
		Discovering = 2,
		FinishedWithDataWaiting = 3,
		Finished = 4
	}

	public abstract class DiscoverySession
	{
		/// <summary>
		/// Upper bound on the summed compressed sizes in one progress batch; larger packages are
		/// split into parts below it.
		/// </summary>
		public int MaxProgressResultSize { get; set; } = 1000000;
		public string CommandName { get; set; }
		public Guid DiscoveryId { get; set; }
		public int ExpectedPackageCount { get; set; }
		public int TotalDiscoveredPackageCount { get; set; }
		public int TotalReportedPackageCount { get; set; }
		public DiscoveryStatus Status { get; set; }
		public string Message { get; set; }
		internal readonly Queue<DiscoveredPackage> DiscoveredPackages = new Queue<DiscoveredPackage>();

		internal readonly Queue<DiscoveredPackage> OversizeDiscoveredPackages = new Queue<DiscoveredPackage>();

		/// <summary>
		/// Guards the queues and the finishing Status, which the background discovery writes while
		/// progress calls read and drain them.
		/// </summary>
		protected readonly object queueLock = new object();

		/// <summary>
		/// Runs the discovery scripts; each session creates it on its own runspace when it starts.
		/// </summary>
		protected CommonAdminFunctions commonAdminFunctions;

		protected DiscoverySession() { }

		public abstract StartDiscoveryResult StartDiscovery();

		public virtual void ReportDiscoveryProgress(DiscoveryProgressResult discoveryProgressResult)
		{
			if (Status == DiscoveryStatus.Pending)
			{
				return;
			}
			else if (Status == DiscoveryStatus.Failed)
			{
				return;
			}
			else
			{
				if (Status == DiscoveryStatus.Finished)
				{
					if (!DiscoveredPackages.Any())
					{
						discoveryProgressResult.Message = "The discovery is already finished. There is no more data to report";
						return;
					}
				}

				lock (queueLock)
				{
					try
					{
						// Packages are taken in discovery order while their sizes stay within
						// the limit; the first one that would exceed it ends the batch and waits for
						// the next call.
						while (!(Status < DiscoveryStatus.Discovering) && DiscoveredPackages.Any())
						{
							var peeked =  DiscoveredPackages.Peek();
							if (MaxProgressResultSize >= discoveryProgressResult.CompressedDataSize + peeked.CompressedDataSize)
							{
								var dequeued = DiscoveredPackages.Dequeue();
								discoveryProgressResult.Packages.Add(dequeued);
								discoveryProgressResult.CompressedDataSize += peeked.CompressedDataSize;
								TotalReportedPackageCount++;
							}
							else
							{
								break;
							}
						}
						// Oversize parts are sent only once the normal queue is drained, and at most
						// one part per batch, on its own.
						if (Status == DiscoveryStatus.FinishedWithDataWaiting)
						{
							if (DiscoveredPackages.Any())
							{
								return;
							}
							else if (discoveryProgressResult.Packages.Any())
							{
								if (!OversizeDiscoveredPackages.Any())
								{
									Status = DiscoveryStatus.Finished;
								}
								return;
							}
							var dequeuedOverize = OversizeDiscoveredPackages.Dequeue();
							discoveryProgressResult.Packages.Add(dequeuedOverize);
							// Only the last part of a split package, with More unset, counts as a
							// reported package.
							if (!dequeuedOverize.More)
							{
								TotalReportedPackageCount++;
							}
							if (!OversizeDiscoveredPackages.Any())
							{
								Status = DiscoveryStatus.Finished;
							}
						}
					}
					catch (Exception ex)
					{
						// The error goes into the session message and the status is left as it was, so
						// later calls may still report.
						Message = string.Format(CultureInfo.InvariantCulture, "The Discovery Session encountered an unexpected, but non-terminating error whilst reporting progress. Some packages may not have been reported correctly. See the VDA logs for more details. \n{0}", ex.Message);
					}
				}
			}
		}
	}
}
