/*
 * Checks how the App-V and app attach application types split their start strings, how a package
 * path token maps into the virtual file system, and how a broker request behaves when no service
 * answers it. The App-V start string is semicolon separated, and the tests read it by position.
 */
using System;
using System.Threading.Tasks;
using Obrotro.VirtApp.Studio.PowerShellManager;
using Obrotro.VirtApp.Vda.Common;
using Xunit;

namespace Tests.ObrotroVirtApp
{
    public class AppVApplicationTests
    {
        private const string PackageGuid = "5b3a1c2e-0f4d-4b6a-9e1f-2a3b4c5d6e7f";
        private const string VersionGuid = "9c8b7a6d-5e4f-4a3b-8c2d-1e0f9a8b7c6d";

        [Fact]
        public void StartDetailsAreReadByPosition()
        {
            // Five fields: a library name, a UNC source path, the package GUID, the version GUID
            // and the application identifier. C# escaping halves each doubled backslash, so the
            // path starts with two backslashes.
            var app = new AppVApplication($"lib1;\\\\server\\share\\pkg.appv;{PackageGuid};{VersionGuid};Notepad");

            Assert.Equal(PackageGuid, app.PackageGuid);
            Assert.Equal(VersionGuid, app.VersionGuid);
            Assert.Equal("Notepad", app.ApplicationIdentifier);
            Assert.Equal("\\\\server\\share\\pkg.appv", app.SourcePath);
        }

        [Fact]
        public void StartDetailsWithABadGuidOrALocalPathAreRejected()
        {
            // A non-GUID in the package field and a relative source path each make the constructor
            // throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new AppVApplication($"lib1;\\\\server\\share\\pkg.appv;not-a-guid;{VersionGuid};Notepad"));
            Assert.Throws<ArgumentException>(() => new AppVApplication($"lib1;relative\\pkg.appv;{PackageGuid};{VersionGuid};Notepad"));
        }

        [Fact]
        public void AppAttachPackageOnAWebUrlIsAccepted()
        {
            // The URL is split after the .vhd segment: everything up to app.vhd is the source, the
            // next segment is the parent folder and the last one is the package full name.
            var app = new AppAttachApplication("https://storage.example/msix/app.vhd/Apps/Contoso.App_1.0.0.0_x64__abc", "App");

            Assert.Equal("https://storage.example/msix/app.vhd", app.SourcePath);
            Assert.Equal("Apps", app.ParentFolder);
            Assert.Equal("Contoso.App_1.0.0.0_x64__abc", app.PackageFullName);
        }

        [Fact]
        public void AppDataPathInThePackageMapsToTheVfs()
        {
            // With the flag set to true, the [{AppData}] token becomes Root\Vfs\AppData and the
            // rest of the path is kept as given.
            Assert.Equal("Root\\Vfs\\AppData\\App\\a.ico", XmlParser.ConvertToWindowsPath("[{AppData}]\\App\\a.ico", true));
        }

        [Fact]
        public void ABrokerRequestFailsWhenTheServiceIsNotRunning()
        {
            // The send runs on a task, so its failure reaches the test wrapped in
            // AggregateException from Wait. It must throw within the 30 second wait, because a
            // timed-out Wait returns false instead of throwing.
            var send = Task.Run(() => AppVService.SendBrokerAgentPipeMessage(new Request { RequestTask = RequestTask.CleanupCache }));

            var failure = Assert.Throws<AggregateException>(() => send.Wait(30000));
            Assert.IsType<TimeoutException>(failure.InnerException);
        }
    }
}
