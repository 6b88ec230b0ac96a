using System;
using System.Reflection;

#nullable enable

namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// Helper class for extracting version and informational version from an assembly
    ///
    /// Microsoft and the community have historically used a number of annotations for labelling assemblies with version numbers to indicate binary compatibility or informational identification.
    /// These definitions are the defacto standard and approach this project has taken to version labelling assemblies during building.
    /// https://docs.microsoft.com/en-us/dotnet/api/system.reflection.assemblyinformationalversionattribute?view=netframework-4.7.2
    /// https://docs.microsoft.com/en-us/dotnet/api/system.reflection.assemblyversionattribute?view=netframework-4.7.2
    /// https://docs.microsoft.com/en-us/dotnet/api/system.reflection.assemblyfileversionattribute?view=netframework-4.7.2
    /// </summary>
    public static class AssemblyVersionHelper
    {
        /// <summary>
        /// Find an informational version from an assembly where AssemblyInformationalVersionAttribute exists, or otherwise fall back to AssemblyFileVersionAttribute or AssemblyVersionAttribute
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns>textual description of the assembly's version</returns>
        public static string? LocateDescriptiveVersion(this Assembly assembly)
        {
            // The most descriptive attribute is preferred: informational, then file version, then
            // assembly version.
            var informationalAttr = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (informationalAttr != null)
            {
                return informationalAttr.InformationalVersion;
            }

            var fileAttr = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            if (fileAttr != null)
            {
                return fileAttr.Version;
            }

            var nonFullAttr = assembly.GetCustomAttribute<AssemblyVersionAttribute>();
            if (nonFullAttr != null)
            {
                // The compiler does not normally emit AssemblyVersionAttribute as a readable
                // custom attribute, so this fallback may find nothing.
                return nonFullAttr.Version;
            }

            return null;
        }

        /// <summary>
        /// Find binary compatibility version of an assembly where AssemblyFileVersionAttribute or AssemblyVersionAttribute exists
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns>System.Version object detailing the version of an assembly, or null where AssemblyInformationalVersionAttribute or AssemblyFileVersionAttribute were not present or not in a suitable format.</returns>
        public static Version? LocateVersionNumber(this Assembly assembly)
        {
            var fileAttr = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            // Unparsable versions, for example ones with suffixes, fall through to the next
            // attribute instead of throwing.
            if (fileAttr != null && Version.TryParse(fileAttr.Version, out var fileVersion))
            {
                return fileVersion;
            }

            var nonFullAttr = assembly.GetCustomAttribute<AssemblyVersionAttribute>();
            if (nonFullAttr != null && Version.TryParse(nonFullAttr.Version, out var nonFullVersion))
            {
                return nonFullVersion;
            }

            return null;
        }

    }
}
