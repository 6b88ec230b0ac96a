/*
 * Holds an application's id, name, version, target, whether that target lies inside the package,
 * and icon path as settable properties with no logic.
 */
namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    using System;
    using System.Management.Automation;
    using System.Security;

    public class ManifestApplication
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Target { get; set; }
        public bool TargetInPackage { get; set; }
        public string IconPath { get; set; }
    }
}
