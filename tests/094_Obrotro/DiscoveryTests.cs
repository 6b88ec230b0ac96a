/*
 * Covers package discovery in two parts. An .appv archive is built on the fly from an inline
 * manifest and read back with its version and application ids. A discovery session that is
 * waiting, with one queued package exactly at the maximum progress size, must hand that package
 * out and move to Finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using Obrotro.Service;
using Obrotro.Service.PackageDiscovery;
using Obrotro.VirtApp.Studio.PowerShellManager;
using Obrotro.VirtApp.Vda.Common;
using Xunit;

namespace Tests.Obrotro094
{
    public class DiscoveryTests
    {
        /// <summary>
        /// A minimal manifest with two applications; their Id values are the strings the test
        /// expects back from AppIds.
        /// </summary>
        private const string Manifest = @"<Package xmlns=""http://schemas.microsoft.com/appx/2010/manifest"" xmlns:appv=""http://schemas.microsoft.com/appv/2010/manifest"">
  <Identity Name=""Editor"" Publisher=""CN=Test"" Version=""1.0.0.0"" appv:PackageId=""5b3a1c2e-0f4d-4b6a-9e1f-2a3b4c5d6e7f"" appv:VersionId=""9c8b7a6d-5e4f-4a3b-8c2d-1e0f9a8b7c6d"" />
  <Properties><DisplayName>Editor</DisplayName><PublisherDisplayName>Test</PublisherDisplayName><appv:AppVPackageDescription>Test</appv:AppVPackageDescription></Properties>
  <appv:Applications>
    <appv:Application Id=""[{AppVPackageRoot}]\editor.exe""><appv:VisualElements><appv:Name>Editor</appv:Name></appv:VisualElements></appv:Application>
    <appv:Application Id=""[{AppVPackageRoot}]\viewer.exe""><appv:VisualElements><appv:Name>Viewer</appv:Name></appv:VisualElements></appv:Application>
  </appv:Applications>
</Package>";

        [Fact]
        public void AnAppVPackageIsDiscoveredWithItsApplications()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".appv");
            // The nested usings dispose the entry writer first and then the archive, so the file
            // is complete on disk before discovery opens it.
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("AppxManifest.xml").Open()))
            {
                writer.Write(Manifest);
            }

            var package = new DiscoveredSingleAdminPackage(new FileInfo(path));

            // AppIds is a comma-separated list. Items are trimmed before comparing, so spacing
            // after the commas does not matter.
            Assert.Equal(new[] { "[{AppVPackageRoot}]\\editor.exe", "[{AppVPackageRoot}]\\viewer.exe" }, package.AppIds.Split(',').Select(a => a.Trim()));
            Assert.Equal("1.0.0.0", ((AppVPackageManifest)package.PackageManifest).PackageVersion);
            File.Delete(path);
        }

        [Fact]
        public void APackageOfExactlyTheMaximumSizeIsReportedAndDiscoveryFinishes()
        {
            // Session, package and progress result are built through non-public constructors, and
            // the package queue is filled by reflection, so no real discovery runs.
            var session = (DiscoverySession)Activator.CreateInstance(typeof(PackageDiscoverySession), true);
            session.Status = DiscoveryStatus.FinishedWithDataWaiting;
            var package = (DiscoveredPackage)Activator.CreateInstance(typeof(DiscoveredSingleAdminPackage), true);
            package.CompressedDataSize = session.MaxProgressResultSize;
            ((Queue<DiscoveredPackage>)typeof(DiscoverySession).GetField("DiscoveredPackages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session)).Enqueue(package);
            var result = (DiscoveryProgressResult)Activator.CreateInstance(typeof(DiscoveryProgressResult), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { session }, null);

            // A package whose size equals MaxProgressResultSize must still be returned as the
            // single result, and the session status must change from FinishedWithDataWaiting to
            // Finished.
            session.ReportDiscoveryProgress(result);

            Assert.Same(package, Assert.Single(result.Packages));
            Assert.Equal(DiscoveryStatus.Finished, session.Status);
        }
    }
}
