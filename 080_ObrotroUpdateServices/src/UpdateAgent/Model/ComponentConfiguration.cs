/*
 * Fixed table describing how to find each component's installed version: one entry reads a
 * registry value, the other identifies an MSI by its upgrade code and product name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    [ExcludeFromCodeCoverage]
    internal sealed class ComponentConfiguration
    {
        /// <summary>
        /// Builds a new list on every call, so changes a caller makes do not affect later calls.
        /// </summary>
        public static List<ComponentConfiguration> GetAll()
        {
            return new List<ComponentConfiguration>
            {
                new ComponentConfiguration
                {
                    // VDA entry: the version is the DisplayVersion value under the product's
                    // uninstall registry key.
                    ComponentType = ComponentType.VDA,
                    VersionType = VersionType.UpdateFamilyVersion,
                    CheckType = CheckType.Registry,
                    RegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Obrotro Virtual Desktop Agent",
                    ValueName = "DisplayVersion"
                },
                new ComponentConfiguration
                {
                    ComponentType = ComponentType.VUS,
                    VersionType = VersionType.MsiVersion,
                    CheckType = CheckType.Msi,
                    UpgradeCode = "{0D5B6717-1162-4416-A1F3-C88F0FD43E6C}",
                    Name = "Obrotro VDA Upgrade Agent"
                }
            };
        }

        public ComponentType ComponentType { get; set; }

        [Required]
        public VersionType VersionType { get; set; }
            
        [Required]
        public CheckType CheckType { get; set; }

        public string UpgradeCode { get; set; }

        public string RegKey { get; set; }

        public string ValueName { get; set; }

        [Required]
        public string Name { get; set; }
    }
}
