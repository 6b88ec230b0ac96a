/*
 * Checks how LaunchingDetails reads its start arguments for each launching mode, without going
 * through the launcher class. Each case passes the raw command-line arguments together with a
 * second array laid out for that mode. It then reads back the parsed wrapper fields, the paths,
 * and the parameters forwarded to the application.
 */
using System;
using Obrotro.VirtApp.Vda.Launcher;
using Xunit;

namespace Tests.Obrotro077
{
    // VirtAppLauncher itself holds WPF fields, which Mono cannot load, so its steps are followed
    // from the launching details it builds.
    public class LaunchingDetailsTests
    {
        /// <summary>
        /// The GUIDs are fixed so the manifest path can be checked for both of them, each wrapped
        /// in braces.
        /// </summary>
        private const string PackageGuid = "5b3a1c2e-0f4d-4b6a-9e1f-2a3b4c5d6e7f";
        private const string VersionGuid = "9c8b7a6d-5e4f-4a3b-8c2d-1e0f9a8b7c6d";

        [Fact]
        public void StartDetailsAreReadInTheLayoutOfTheMode()
        {
            // The single admin layout is: library id, package path, package GUID, version GUID,
            // application id.
            var appV = new LaunchingDetails(null, LaunchingMode.SingleAdmin, new[] { "lib1" },
                new[] { "lib1", @"\\server\share\pkg.appv", PackageGuid, VersionGuid, "Notepad" });
            Assert.Equal(PackageGuid, appV.ApplicationWrapper.PackageGuid);
            Assert.Equal(VersionGuid, appV.ApplicationWrapper.VersionGuid);
            Assert.Equal("Notepad", appV.ApplicationWrapper.ApplicationIdentifier);
            // The manifest path nests the version folder under the package folder, with each GUID
            // in braces.
            Assert.Contains($"{{{PackageGuid}}}\\{{{VersionGuid}}}", appV.ManifestPath);
            Assert.EndsWith("Manifest.xml", appV.ManifestPath);

            // This layout is: library id, package URL, package name, publisher, version,
            // application id. This mode reports the application as in target.
            var msix = new LaunchingDetails(null, LaunchingMode.Msix, new[] { "lib2" },
                new[] { "lib2", "http://server/share/app.msix", "Contoso.App", "CN=Contoso", "1.0.0.0", "App" });
            Assert.Equal("Contoso.App", msix.ApplicationWrapper.PackageName);
            Assert.Equal("App", msix.ApplicationWrapper.ApplicationIdentifier);
            Assert.True(msix.ApplicationWrapper.IsInTarget);

            // The dual admin layout is the one the /NOHASH switches are turned into.
            var dual = new LaunchingDetails(null, LaunchingMode.DualAdmin, new[] { "/NOHASH" },
                new[] { "Notepad", "http://pub:8082", PackageGuid, "0", "Notepad Plus" });
            Assert.Equal("http://pub:8082", dual.PublishingServerAddress);
            Assert.Equal("Notepad Plus", dual.ApplicationWrapper.ApplicationName);
            Assert.False(dual.ApplicationWrapper.IsInTarget);
            Assert.False(dual.IsShortcut);
        }

        [Fact]
        public void ArgumentsAfterTheLibraryIdArePassedOnQuotedWhereTheyHoldSpaces()
        {
            // Only the arguments after the library id are forwarded. The one containing a space is
            // wrapped in double quotes, the single-quoted one is passed as it stands, and all are
            // joined with commas.
            var details = new LaunchingDetails(null, LaunchingMode.SingleAdmin, new[] { "lib1", @"C:\My Files\a.txt", "'x y'", "/q" },
                new[] { "lib1", @"\\server\share\pkg.appv", PackageGuid, VersionGuid, "Notepad" });

            Assert.Equal("\"C:\\My Files\\a.txt\",'x y',/q", details.ApplicationWrapper.CmdLineParameters);
        }
    }
}
